// 宿主芯片公共库（ChipCommon）的替身（stand-in）：只含本插件调用的类型和成员。
using System;
using System.Collections.Generic;
using ChipCommon.Model;
using Nova.DMLayer.Object.ChipCommonData;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Attributes;
using ThirdGenProtocolLib;

namespace ChipCommon
{
    public static class ConstValue
    {
        /// <summary>
        /// 宿主当前选中的芯片插件
        /// </summary>
        public static Interfaces.IChipCommon NowSelectChipCommon { get; set; }
    }
}

namespace ChipCommon.Attributes
{
    /// <summary>
    /// 频点参数页对应的寄存器界面类名
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChipChildAttribute : Attribute
    {
        public ChipChildAttribute(string childFullName)
        {
            ChildFullName = childFullName;
        }

        public string ChildFullName { get; }
    }
}

namespace ChipCommon.Enums
{
    public enum ReceiverParamEnum
    {
        All
    }
}

namespace ChipCommon.ConstValues
{
    public enum FreqyencyGroupEnum
    {
        HIGH
    }
}

namespace ChipCommon.Interfaces
{
    public interface IChipCommon
    {
        ChipPluginAttribute ChipPlugin { get; }
    }

    public interface IUpdateCapability
    {
        object UpdateCapability<T>(params object[] param);
    }

    public interface ICommonCaculator
    {
    }

    public interface IUCPropertyNotify
    {
        Action<List<UCPropertyNotifyModel>> UCPropertyNotify { get; set; }
    }

    public interface IChipCurrentGain
    {
        CurrentGainStepInfo CreateDefineCurrentGainStepInfo();
        CurrentGainStepInfo GetGainStepInfo();
        void SetGainInfo(GainInfo gainInfo);
        GainInfo GetGainInfo();
        DefaultGain GetDefaultGain();
    }
}

namespace ChipCommon.Model
{
    public enum RGBType
    {
        R,
        G,
        B,
        Red,
        Mon,
        ALL,
        COMMON
    }

    /// <summary>
    /// 一个寄存器字，Index 从 1 开始
    /// </summary>
    public class Register
    {
        public int Index { get; set; }
        public uint R { get; set; }
        public uint G { get; set; }
        public uint B { get; set; }
        public uint V { get; set; }
    }

    public class RegisterModel
    {
        public List<Register> Registers { get; set; } = new List<Register>();
        /// <summary>
        /// 宿主中为寄存器界面，调用方只读取其 DataContext
        /// </summary>
        public dynamic UC_Resister { get; set; }
    }

    public class AddFrequencyModel
    {
        /// <summary>
        /// 帧频（Hz）
        /// </summary>
        public float FixedValue { get; set; }
    }

    /// <summary>
    /// 界面属性改变时要写入的寄存器位段
    /// </summary>
    public class UCPropertyNotifyModel
    {
        public int Index { get; set; }
        public RGBType RGBType { get; set; }
        public int StartBitIndex { get; set; }
        public int EndBitIndex { get; set; }
        public int Value { get; set; }
    }
}

namespace ChipCommon.Helper
{
    public static class UIntOperation
    {
        private static uint Mask(int high, int low)
        {
            return (uint)(((1UL << (high - low + 1)) - 1) << low);
        }

        /// <summary>
        /// 取 value 的 high..low 位
        /// </summary>
        public static uint GetBitsValue(this uint value, int high, int low)
        {
            return (value & Mask(high, low)) >> low;
        }

        /// <summary>
        /// 把 field 写入 value 的 high..low 位，超出位宽的部分被截掉
        /// </summary>
        public static uint SetBitsValue(this uint value, int high, int low, uint field)
        {
            uint mask = Mask(high, low);
            return (value & ~mask) | ((field << low) & mask);
        }
    }

    public static class WriteRegisterHelper
    {
        private static uint Write(bool isTarget, uint word, int high, int low, uint value)
        {
            return isTarget ? word.SetBitsValue(high, low, value) : word;
        }

        private static bool IsRed(RGBType type)
        {
            return type == RGBType.R || type == RGBType.Red || type == RGBType.Mon || type == RGBType.ALL;
        }

        private static bool IsGreen(RGBType type)
        {
            return type == RGBType.G || type == RGBType.Mon || type == RGBType.ALL;
        }

        private static bool IsBlue(RGBType type)
        {
            return type == RGBType.B || type == RGBType.Mon || type == RGBType.ALL;
        }

        /// <summary>
        /// 写接收卡的第 index 组寄存器
        /// </summary>
        public static void WriteReceiverRegister(ReceiverCard receiverCard, RGBType type, int index, int high, int low, uint value)
        {
            RegValueGroup group = receiverCard.ConstData.ChipRegisterGroups[index];
            group.Red = Write(IsRed(type), group.Red, high, low, value);
            group.Green = Write(IsGreen(type), group.Green, high, low, value);
            group.Blue = Write(IsBlue(type), group.Blue, high, low, value);
            group.VRed = Write(type == RGBType.COMMON, group.VRed, high, low, value);
        }

        /// <summary>
        /// 写寄存器列表的第 index 个字
        /// </summary>
        public static void WriteRegister(List<Register> registers, RGBType type, int index, int high, int low, uint value)
        {
            Register register = registers[index];
            register.R = Write(IsRed(type), register.R, high, low, value);
            register.G = Write(IsGreen(type), register.G, high, low, value);
            register.B = Write(IsBlue(type), register.B, high, low, value);
            register.V = Write(type == RGBType.COMMON, register.V, high, low, value);
        }

        /// <summary>
        /// 同时写接收卡与寄存器列表
        /// </summary>
        public static void SaveRegister(ReceiverCard receiverCard, List<Register> registers, RGBType type, int index, int high, int low, uint value)
        {
            WriteReceiverRegister(receiverCard, type, index, high, low, value);
            WriteRegister(registers, type, index, high, low, value);
        }
    }

    public static class ChipRegisterHelper
    {
        /// <summary>
        /// 寄存器组在扫描板上的起始地址
        /// </summary>
        private const uint RegisterGroupAddress = 0x37000400;
        /// <summary>
        /// 换帧命令地址
        /// </summary>
        private const uint FrameChangeAddress = 0x02000000;

        /// <summary>
        /// 每个字依次输出 R、G、B，各为小端 16 位
        /// </summary>
        public static byte[] GetSpecialGroupBytes(List<Register> registers)
        {
            var bytes = new List<byte>();
            foreach (var register in registers)
            {
                foreach (uint word in new[] { register.R, register.G, register.B })
                {
                    bytes.Add((byte)word);
                    bytes.Add((byte)(word >> 8));
                }
            }
            return bytes.ToArray();
        }

        public static PackageRequestV3 GetSpecialGroupPackage(List<Register> registers, Interfaces.IChipCommon chip)
        {
            return new PackageRequestV3 { ScanboardAddr = RegisterGroupAddress, DataThree = GetSpecialGroupBytes(registers) };
        }

        public static PackageRequestV3 GetFramChage()
        {
            return new PackageRequestV3 { ScanboardAddr = FrameChangeAddress, DataThree = new byte[] { 1 } };
        }
    }
}
