// 扫描板设备与其通信库的替身（stand-in）：不连接真实设备，打印并记录每个下发的包。
using System;
using System.Collections.Generic;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using ThirdGenProtocolLib;

namespace ProtocalLibComomon
{
    public enum PackageResult
    {
        Normal,
        SendFailed
    }

    public static class PackageResultExtension
    {
        public static string Description(this PackageResult result)
        {
            return result.ToString();
        }
    }
}

namespace ThirdGenProtocolLib
{
    public class PackageRequestV3
    {
        /// <summary>
        /// 扫描板地址
        /// </summary>
        public uint ScanboardAddr { get; set; }
        public byte[] DataThree { get; set; }
    }
}

namespace ScanBoardAccessor
{
    public class SendScanBoardParameters : NormalSingleton<SendScanBoardParameters>
    {
        /// <summary>
        /// 宿主连接设备之前为 null
        /// </summary>
        public ScanBoardStandIn Accessor { get; set; }
    }

    /// <summary>
    /// 扫描板设备替身：打印并记录每个包，应答 Result
    /// </summary>
    public class ScanBoardStandIn
    {
        public List<PackageRequestV3> SentPackages { get; } = new List<PackageRequestV3>();
        public PackageResult Result { get; set; } = PackageResult.Normal;

        public PackageResult SendData(PackageRequestV3 request, bool isWaitReply)
        {
            SentPackages.Add(request);
            Console.WriteLine("[扫描板] 0x{0:X8}: {1}", request.ScanboardAddr, BitConverter.ToString(request.DataThree));
            return Result;
        }
    }

    public class ReceiverCardOperate
    {
        /// <summary>
        /// 生成一块新的 1024 字节扫描板参数
        /// </summary>
        public byte[] ScanboardCbbData(ReceiverCard receiverCard, bool isSmartMode)
        {
            return new byte[1024];
        }
    }
}
