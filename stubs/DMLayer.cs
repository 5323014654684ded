// 宿主数据层库的替身（stand-in）：接收卡、模组与增益数据，只含本插件调用的成员。
using System;
using System.Collections.Generic;
using ChipCommon.Interfaces;
using Nova.DMLayer.Common.Enums;
using Nova.DMLayer.Object.ConstParamCbbData;
using Nova.DMLayer.Object.RegValue;

namespace Nova.DMLayer.Common
{
    /// <summary>
    /// 模组驱动芯片型号
    /// </summary>
    public enum ModuleChipType
    {
        Unknown = 0,
        MBI5051B_ND
    }
}

namespace Nova.DMLayer.Common.Enums
{
    public enum ModuleScreenDriverType
    {
        Normal = 0,
        IC_005
    }
}

namespace Nova.DMLayer.Object.RegValue
{
    /// <summary>
    /// 一组芯片寄存器字：红、绿、蓝及公共（VRed）
    /// </summary>
    public class RegValueGroup
    {
        public uint Red { get; set; }
        public uint Green { get; set; }
        public uint Blue { get; set; }
        public uint VRed { get; set; }
    }
}

namespace Nova.DMLayer.Object.ConstParamCbbData
{
    public class DecodeParamCBB
    {
        /// <summary>
        /// 消隐时间
        /// </summary>
        public uint BlankTime { get; set; }
    }
}

namespace Nova.DMLayer.Object
{
    public class CapabilityParam
    {
        public uint ShiftUnitCount { get; set; }
        public uint TotalGclkUintCountPerScan { get; set; }
        public uint GclkCountPerScan { get; set; }
        public uint DclkUnitCycle { get; set; }
        public uint GclkUnitCycle { get; set; }
        public uint GclkHigh { get; set; }
        public uint GclkPhase { get; set; }
        public uint AddrExtend { get; set; }
        public uint RefNumPerVs { get; set; }
        public uint BlankOptPreSet { get; set; }
        public uint TotalUnitCount { get; set; }
        public float BrightEfficiency { get; set; }
        public uint MaxGamma { get; set; }
        public uint GrayDepth { get; set; }
    }

    public class ModuleInfo
    {
        public ModuleScreenDriverType ScreenDriverType { get; set; }
        public int ScanType { get; set; }
        /// <summary>
        /// 驱动芯片型号名称
        /// </summary>
        public string DriverChipType { get; set; }
    }

    public class CabinetConstructionInfo
    {
        public List<ModuleInfo> ModuleInfos { get; set; } = new List<ModuleInfo>();

        /// <summary>
        /// 箱体的扫描类型，取第一个模组的扫描类型
        /// </summary>
        public int ModuleScanType
        {
            get { return ModuleInfos.Count > 0 ? ModuleInfos[0].ScanType : 0; }
        }
    }

    public class ReceiverCardConstData
    {
        public RegValueGroup[] ChipRegisterGroups { get; set; } = new RegValueGroup[0];
        public RegValueGroup[] ChipRegisterLatPower { get; set; } = new RegValueGroup[0];
        public CapabilityParam CapabilityParam { get; set; } = new CapabilityParam();
        public DecodeParamCBB DecodeParamCBB { get; set; } = new DecodeParamCBB();
        public CabinetConstructionInfo CabinetConstructionInfo { get; set; } = new CabinetConstructionInfo();
    }
}

namespace Nova.DMLayer.Object.ScanBoard
{
    public class ReceiverCardVarData
    {
        public int LogicalDataGroupCount { get; set; }
    }

    /// <summary>
    /// 发往扫描板的参数缓冲
    /// </summary>
    public class Scanboard02Info
    {
        public byte[] SendDataDisplay { get; set; }
        public byte[] SendDataBadPoint { get; set; }
        public byte[] SendDataPowerOn { get; set; }
    }

    public class ReceiverCard
    {
        public Nova.DMLayer.Object.ReceiverCardConstData ConstData { get; set; } = new Nova.DMLayer.Object.ReceiverCardConstData();
        public ReceiverCardVarData VarData { get; set; } = new ReceiverCardVarData();
        public Scanboard02Info Scanboard02Info { get; set; } = new Scanboard02Info();
        /// <summary>
        /// 接收卡上加载的芯片插件
        /// </summary>
        public List<IChipCommon> ChipList { get; set; } = new List<IChipCommon>();
        public int SelectChipModelIndex { get; set; }
    }
}

namespace Nova.DMLayer.Object.ChipCommonData
{
    public class RegistorGainMapping
    {
        public int RegistorValue { get; set; }
        public float CurrentGain { get; set; }
    }

    /// <summary>
    /// 电流增益档位表
    /// </summary>
    public class CurrentGainStepInfo
    {
        public int TotalStep { get; set; }
        public Dictionary<int, RegistorGainMapping> GainStepMapping { get; } = new Dictionary<int, RegistorGainMapping>();
    }

    public class GainInfo
    {
        public bool IsSynAdjust { get; set; }
        public int RGain { get; set; }
        public int GGain { get; set; }
        public int BGain { get; set; }
    }

    public class DefaultGain
    {
        public int RLevel { get; set; }
        public int GLevel { get; set; }
        public int BLevel { get; set; }
    }
}

namespace Nova.DMLayer.Object.XxController
{
    public class GetBadPointHelper
    {
        /// <summary>
        /// 替身把下发的去坏点配置块打印出来
        /// </summary>
        public void OnButtonSetConfig(List<byte[]> regsBytesList)
        {
            foreach (var bytes in regsBytesList)
            {
                Console.WriteLine("[去坏点配置] " + BitConverter.ToString(bytes));
            }
        }
    }
}
