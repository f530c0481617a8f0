// 替身：厂商的固件更新程序 Bootloader_Cmd.exe，不是厂商的代码。
// 没有打印机可写：读出固件文件，按块“发送”，每块打印一行“进度#信息”，最后打印“100#…”。
// 用法：Bootloader_Cmd.exe "<固件文件>" -r（-r 接受但不做别的）
using System;
using System.IO;

namespace Bootloader_Cmd
{
    class Program
    {
        //每次发送的字节数
        const int ChunkSize = 1024;

        static int Main(string[] args)
        {
            byte[] app;
            try
            {
                app = File.ReadAllBytes(args[0]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("无法读取固件文件：" + ex.Message);
                return 1;
            }

            int sent = 0;
            while (sent < app.Length)
            {
                sent = Math.Min(sent + ChunkSize, app.Length);
                Console.WriteLine("{0}#正在发送固件 {1}/{2} 字节", (long)sent * 100 / app.Length, sent, app.Length);
            }
            Console.WriteLine("100#固件更新完成");
            return 0;
        }
    }
}
