// 替身：厂商打印机SDK的操作结果，由 BY_281 替身在内存中给出，不是厂商的代码。
using System.Text;

namespace Beeprt.Printers
{
    /// <summary>
    /// 打印机对一次读写的应答
    /// </summary>
    public class OperationResult
    {
        public OperationResult(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// 应答的原始数据，打印机未连接时为null
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// 把数据当作高字节在前的数
        /// </summary>
        public int ToInt()
        {
            int value = 0;
            if (Data != null)
            {
                foreach (byte b in Data)
                {
                    value = (value << 8) | b;
                }
            }
            return value;
        }

        /// <summary>
        /// 把数据当作文字
        /// </summary>
        public override string ToString()
        {
            return Data == null ? "" : Encoding.UTF8.GetString(Data);
        }
    }
}
