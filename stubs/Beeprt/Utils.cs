// 替身：厂商SDK的工具类，只有 MainWindow 调用的成员，不是厂商的代码。
namespace Beeprt.Utils
{
    /// <summary>
    /// 字节转换工具
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 4个字节（高字节在前）转为int，负数亦可
        /// </summary>
        public static int GetIntFrom4Bytes(byte[] bytes)
        {
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }
    }
}
