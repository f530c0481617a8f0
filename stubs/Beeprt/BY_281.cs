// 替身：厂商打印机SDK中的 BY_281 与USB上的BY-281打印机。
// 打印机只在内存中：写入的值存下，下次读出；动作（自检页、校准、自学习）都应答OK。
// 没有USB、没有线程，每个应答都在调用中同步回调；未连接时应答的数据为null。
using System;
using System.Collections.Generic;
using System.Text;

namespace Beeprt.Printers
{
    /// <summary>
    /// BY-281打印机
    /// </summary>
    public class BY_281
    {
        /// <summary>
        /// 纸张类型（定位方式）
        /// </summary>
        public enum PaperType
        {
            Gap,
            Hole,
            BlackLabel
        }

        /// <summary>
        /// 打印机语言
        /// </summary>
        public enum Language
        {
            English = 0,
            Chinese = 1
        }

        //内存中的打印机：各项设置与状态的原始字节
        private readonly Dictionary<string, byte[]> _memory = new Dictionary<string, byte[]>
        {
            { "Model", Encoding.UTF8.GetBytes("BY-281") },
            { "SoftwareVersion", Encoding.UTF8.GetBytes("V1.0.0") },
            { "SN", Encoding.UTF8.GetBytes("BY281000001") },
            { "Speed", new byte[] { 2 } },
            { "Density", new byte[] { 3 } },
            { "PaperType", new byte[] { (byte)PaperType.Gap } },
            { "Language", new byte[] { (byte)Language.Chinese } },
            { "CloseLocate", new byte[] { 0 } },
            { "GapHeight", new byte[] { 0, 24 } },
            { "GapOffset", new byte[] { 0, 0, 0, 0 } },
            { "Temperature", new byte[] { 25 } },
            { "ADCTransmission", new byte[] { 2, 0 } },
            { "ADCReflection", new byte[] { 1, 44 } },
            { "PaperStatus", new byte[] { 0 } }
        };

        //成功的应答
        private static readonly byte[] OK = Encoding.UTF8.GetBytes("OK");

        /// <summary>
        /// USB连接状态改变时触发
        /// </summary>
        public event Action<bool> USBConnectionChanged;

        public bool IsUSBConnected { get; private set; }

        /// <summary>
        /// 连接打印机
        /// </summary>
        public void Connect()
        {
            IsUSBConnected = true;
            USBConnectionChanged?.Invoke(true);
        }

        /// <summary>
        /// 断开打印机
        /// </summary>
        public void DisConnect()
        {
            IsUSBConnected = false;
            USBConnectionChanged?.Invoke(false);
        }

        /// <summary>
        /// 应答：未连接时数据为null
        /// </summary>
        private void Answer(byte[] data, Action<OperationResult> callback)
        {
            callback(new OperationResult(IsUSBConnected ? data : null));
        }

        private void Read(string key, Action<OperationResult> callback)
        {
            Answer(_memory[key], callback);
        }

        private void Write(string key, byte[] value, Action<OperationResult> callback)
        {
            if (IsUSBConnected)
            {
                _memory[key] = value;
            }
            Answer(OK, callback);
        }

        public void ReadModel(int timeout, Action<OperationResult> callback)
        {
            Read("Model", callback);
        }

        public void ReadSoftwareVersion(int timeout, Action<OperationResult> callback)
        {
            Read("SoftwareVersion", callback);
        }

        public void ReadSN(int timeout, Action<OperationResult> callback)
        {
            Read("SN", callback);
        }

        public void ReadSpeed(int timeout, Action<OperationResult> callback)
        {
            Read("Speed", callback);
        }

        public void ReadDensity(int timeout, Action<OperationResult> callback)
        {
            Read("Density", callback);
        }

        public void ReadPaperType(int timeout, Action<OperationResult> callback)
        {
            Read("PaperType", callback);
        }

        public void ReadLanguage(int timeout, Action<OperationResult> callback)
        {
            Read("Language", callback);
        }

        public void ReadCloseLocate(int timeout, Action<OperationResult> callback)
        {
            Read("CloseLocate", callback);
        }

        public void ReadGapHeight(int timeout, Action<OperationResult> callback)
        {
            Read("GapHeight", callback);
        }

        public void ReadGapOffset(int timeout, Action<OperationResult> callback)
        {
            Read("GapOffset", callback);
        }

        public void ReadTemperature(int timeout, Action<OperationResult> callback)
        {
            Read("Temperature", callback);
        }

        public void ReadADCTransmission(int timeout, Action<OperationResult> callback)
        {
            Read("ADCTransmission", callback);
        }

        public void ReadADCReflection(int timeout, Action<OperationResult> callback)
        {
            Read("ADCReflection", callback);
        }

        public void ReadPaperStatus(int timeout, Action<OperationResult> callback)
        {
            Read("PaperStatus", callback);
        }

        /// <summary>
        /// 速度：1个字节，0-4
        /// </summary>
        public void WriteSpeed(int speed, int timeout, Action<OperationResult> callback)
        {
            Write("Speed", new byte[] { (byte)speed }, callback);
        }

        /// <summary>
        /// 浓度：1个字节，1-5
        /// </summary>
        public void WriteDensity(int density, int timeout, Action<OperationResult> callback)
        {
            Write("Density", new byte[] { (byte)density }, callback);
        }

        public void WritePaperType(PaperType paperType, int timeout, Action<OperationResult> callback)
        {
            Write("PaperType", new byte[] { (byte)paperType }, callback);
        }

        public void WriteLanguage(Language language, int timeout, Action<OperationResult> callback)
        {
            Write("Language", new byte[] { (byte)language }, callback);
        }

        /// <summary>
        /// 盒盖定位：1为打开
        /// </summary>
        public void WriteCloseLocate(bool closeLocate, int timeout, Action<OperationResult> callback)
        {
            Write("CloseLocate", new byte[] { (byte)(closeLocate ? 1 : 0) }, callback);
        }

        /// <summary>
        /// 缝隙高度：2个字节，高字节在前
        /// </summary>
        public void WriteGapHeight(int gapHeight, int timeout, Action<OperationResult> callback)
        {
            Write("GapHeight", new byte[] { (byte)(gapHeight >> 8), (byte)gapHeight }, callback);
        }

        /// <summary>
        /// 缝隙偏移：4个字节，高字节在前
        /// </summary>
        public void WriteGapOffset(int gapOffset, int timeout, Action<OperationResult> callback)
        {
            Write("GapOffset", new byte[] { (byte)(gapOffset >> 24), (byte)(gapOffset >> 16), (byte)(gapOffset >> 8), (byte)gapOffset }, callback);
        }

        /// <summary>
        /// 打印自检页
        /// </summary>
        public void PrintSelfInfo(Action<OperationResult> callback)
        {
            Answer(OK, callback);
        }

        /// <summary>
        /// 校准传感器
        /// </summary>
        public void CalibrateDACThreshold(int timeout, Action<OperationResult> callback)
        {
            Answer(OK, callback);
        }

        /// <summary>
        /// 纸张自学习
        /// </summary>
        public void PaperStudy(int timeout, Action<OperationResult> callback)
        {
            Answer(OK, callback);
        }

        /// <summary>
        /// 走纸到下一张标签；内存中的打印机没有纸可走，也不应答
        /// </summary>
        public void Locate()
        {
        }
    }
}
