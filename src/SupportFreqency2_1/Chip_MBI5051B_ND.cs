/*
 * Builds the plugin for the MBI5051B_ND chip at receiver-card frequency version 2.1, along with a
 * calculator that derives its capability values. The chip class writes values from the shared
 * receiver card's ConstData into fixed offsets of the 02 and cbb byte buffers. It keeps CardParam
 * entries in step with Register entries as frequencies are added, edited, removed or copied. At
 * three scan-setting steps it resets shift counts, GCLK timing and register bits, then runs
 * Chip_MBI5051B_ND_Caculator.UpdateCapability at a chosen Vs frequency. That run reads register
 * groups and capability parameters and writes unit counts, GCLK counts, refresh count, brightness
 * efficiency, max gamma and gray depth back to the card.
 */
using System;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ConstParamCbbData;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Attributes;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using ScanBoardAccessor;
using Nova.SampleFrameWork.Common;
using Chip_MBI5051B_ND_Pro.ViewModel;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.DMLayer.Common.Enums;
using ChipCommon.Helper;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using ChipCommon.Attributes;
using Common.Public.Enums;

namespace Chip_MBI5051B_ND_Pro.SupportFreqency2_1
{
    /// <summary>
    /// 单色颗粒相关操作类
    /// </summary>
    /// <remarks>
    /// 单色颗粒不用实现ISIChippluginFor03,直接继承ChipAbstract<T>即可
    /// </remarks>
    [ChipPlugin(
        "MBI5051B_ND",
        "1",
        true,
        "1.0.0.1",
        "MBI5051B_ND",
        VsFreqVersion = FreVerionEnum.Ver2_1,
        MainFrmDllFullName = "Nova.PDLayer.Plugins.ChipCommonUI.dll,Nova.PDLayer.Plugins.ChipCommon.CommonUI.UC_FrequencyContent",
        AddFrequencyFullName = "Nova.PDLayer.Plugins.ChipCommonUI.dll,Nova.PDLayer.Plugins.ChipCommon.AddFrequencyUIs.AddFrequency_CPNZSY2",
        UpdateCapabilityFullName = "ChipCommon.dll,ChipCommon.Instances.UpdateCapabilityByCharp"
        )]
    public class Chip_MBI5051B_ND : ChipAbstract2<Chip_MBI5051B_ND_Capability>
    {
        /// <summary>
        /// 单个接收卡引用
        /// </summary>
        private ReceiverCard _receiverCard = CommonConstValue.Instance.ReceiverCardInstance;
        /// <summary>
        /// 获取创建本IC用的接收卡应用版本
        /// </summary>
        public override float VsFreqVersion
        {
            // A fixed constant; it does not depend on the card or the selected frequency.
            get { return 2.1f; }
        }

        protected override void ClearCardParamReferences()
        {
            // Each CardParam entry releases its own references before the base class clears the
            // collection-level ones.
            foreach (var item in CardParam)
            {
                item.ClearReferences();
            }
            base.ClearCardParamReferences();
        }
        protected override void ClearRegisterVMReferences()
        {
            // A null Register makes the comparison false, so the loop is skipped. The cast below
            // gives null for any view model of another type, and that item is passed over.
            if (Register?.Count > 0)
            {
                foreach (var item in Register)
                {
                    var tmpVM = item.UC_Resister?.DataContext as UC_MBI5051B_ND_ExtendViewModel;
                    tmpVM?.ClearReferences();
                }
            }
            base.ClearRegisterVMReferences();
        }

        // 旧版本兼容代码1-开始
        public override void SynAllFreParam(ReceiverParamEnum obj)
        {
            // The ReceiverParamEnum argument is ignored; every preinstalled parameter set is
            // refreshed whatever value is passed.
            UpdateAllPreinstallsParams();
        }

        // 旧版本兼容代码1-结束
        public override object UpdateCapability<T1>(params object[] param)
        {
            // A fresh calculator is made per call and the param array is forwarded unchanged. It
            // returns false when fewer than two params are given, and true otherwise.
            Chip_MBI5051B_ND_Caculator calc = new Chip_MBI5051B_ND_Caculator();
            return calc.UpdateCapability<T1>(param);
        }

        /// <summary>
        /// 此三行代码支持超过320的大芯片，不支持2.1版本，请勿参照；
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isSmartMode"></param>
        public override void IReplace02Address(ref byte[] data, bool isSmartMode = false)
        {
            base.IReplace02Address(ref data, isSmartMode);
            // The base patch runs first and these writes overwrite it. The length check covers the
            // highest offset written here, 0x1d9 (473). A null or shorter buffer keeps only the
            // base changes. Byte 0x1a9 becomes 0x55 when bit 11 of ChipRegisterGroups[1].Red is 1,
            // and 0x54 when it is not.
            if (data == null || data.Length < 512)
            {
                return;
            }
            // 支持超过320的大芯片， MUX 译码分组 使能；
            data[0x01a9] = (byte)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Red, 11, 11) == 1 ? 0x55 : 0x54);
            // RX_VNCT_FAIL_B 失效；
            data[0x01d9] = 0b10000000;
            // VRED 0B 设置
            data[0x018a] = 0x40;
            data[0x018b] = 0x01;
        }

        /// <summary>
        /// 此8行代码支持超过320的大芯片，不支持2.1版本，请勿参照；
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isSmartMode"></param>
        public override void IReplacecbbAddress(byte[] data, bool isSmartMode = false)
        {
            // Unlike IReplace02Address, this check comes before the base call, so a null buffer or
            // one under 1024 bytes gets no base changes either. The highest offset written below
            // is 0xe7.
            if (data == null || data.Length < 1024)
            {
                return;
            }
            base.IReplacecbbAddress(data, isSmartMode);
            // SHIFT_UNIT_COUNT使用ShiftUnitCount，支持大屏320以上；
            data[0x3e] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount);
            // Each 16-bit value is stored low byte first, then high byte. Example: ShiftUnitCount
            // 960 (0x03C0) puts 0xC0 at 0x3e and 0x03 at 0x3f, and the same pair goes to
            // 0x4c/0x4d. Bits above 16 are dropped.
            data[0x3f] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);
            data[0x4c] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount);
            data[0x4d] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);

            // TOTAL_GCLK_UNIT_COUNT_TEMP_H，TOTAL_GCLK_UNIT_COUNT_NORMAL_H使用TotalGclkUintCountPerScan，支持大屏320以上；
            data[0x5b] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan);
            data[0x5c] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            data[0x5f] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan);
            data[0x60] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);

            // BLANK_TIME_H和T_LAT_BLANK_H使用（DecodeParamCBB.BlankTime / DclkUnitCycle）；
            data[0x5d] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            // Division binds tighter than >>, so the quotient itself is shifted. Because >> is
            // applied to it, the quotient is integral and truncates: BlankTime 100 with
            // DclkUnitCycle 3 writes 33. The calculator's blank count rounds the same division up
            // instead, giving 34.
            data[0x5e] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle >> 8);
            data[0x69] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            data[0x6a] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle >> 8);

            // BLANK_NUM_PT_H，TOTAL_GCLK_UNIT_COUNT_MAX_PT_H使用TotalGclkUintCountPerScan，支持大屏320以上；
            data[0x6f] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan);
            data[0x70] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            // GclkCountPerScan is set by the calculator to the GCLK count plus one, so mode 1
            // writes 1025 (0x0401) across 0x75/0x76.
            data[0x75] = (byte)(_receiverCard.ConstData.CapabilityParam.GclkCountPerScan);
            data[0x76] = (byte)(_receiverCard.ConstData.CapabilityParam.GclkCountPerScan >> 8);
            // NOP_NUM_NORMAL_L最小值为3
            data[0x7b] = 0x03;
            // RF_T1_SFT_L  该值等于操作时钟SFT_CLK的周期数；
            data[0x8c] = 7;

            //LE_LAT_P_AUTO_M1_L
            data[0xe6] = 0x22;
            data[0xe7] = 0x00;
        }

        public void SetRegisterBadPoint(bool isSmartMode = false)
        {
            // Three cbb buffers are built one after another: display, bad point and power on. Each
            // gets the standard cbb patches. IReplacecbbAddress is called without isSmartMode, so
            // the patches use its default whatever this method was given.
            _receiverCard.Scanboard02Info.SendDataDisplay = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            IReplacecbbAddress(_receiverCard.Scanboard02Info.SendDataDisplay);
            _receiverCard.Scanboard02Info.SendDataBadPoint = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            IReplacecbbBadPoint(_receiverCard.Scanboard02Info.SendDataBadPoint);

            // ChipRegisterLatPower is replaced between the second and third ScanboardCbbData
            // calls. Any effect it has on the built data can reach only the power-on buffer. The
            // new groups stay on the card after this method returns.
            _receiverCard.ConstData.ChipRegisterLatPower = new RegValueGroup[]
               {
                    new RegValueGroup(){ Red=0xC72B,Green=0xC72B,Blue=0xC72B},
                    new RegValueGroup(){ Red=0x3010,Green=0x3010,Blue=0x3010},
                    new RegValueGroup(){ Red=0x0400,Green=0x0400,Blue=0x0400}
               };
            _receiverCard.Scanboard02Info.SendDataPowerOn = NormalSingleton<ReceiverCardOperate>.Instance.ScanboardCbbData(_receiverCard, isSmartMode);
            IReplacecbbAddress(_receiverCard.Scanboard02Info.SendDataPowerOn);
        }

        private void IReplacecbbBadPoint(byte[] data)
        {
            // The standard cbb patches go in first. The three colour values of register group 1
            // then fill 0x10–0x15 as low byte and high byte, with the high byte masked to 7 bits
            // so bit 15 is dropped. Example: Red 0x8123 gives 0x23 and 0x01.
            IReplacecbbAddress(data);
            //Red[15]:进入多点校正模式；Red[14:0]：进入多点校正模式时，插入低功耗模式时间的替换数值，该数值仅在开启插入模式使用，单位为Tcyc；
            data[0x10] = (byte)UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Red, 7, 0);
            data[0x11] = (byte)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Red, 15, 8) & 0b1111111);
            data[0x12] = (byte)UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Green, 7, 0);
            data[0x13] = (byte)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Green, 15, 8) & 0b1111111);
            data[0x14] = (byte)UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Blue, 7, 0);
            data[0x15] = (byte)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Blue, 15, 8) & 0b1111111);
        }

        public override void AddItem(AddFrequencyModel addFrequencyModel)
        {
            // The current selection's register data is saved to the card before the base call
            // changes the list, but only when SelectIndex is in range.
            if (SelectIndex >= 0 && SelectIndex < Register.Count)
            {
                SaveRegisterDataToReceiver(_receiverCard, SelectIndex);
            }

            base.AddItem(addFrequencyModel);
            // The last CardParam entry is taken to be the one just added. Register[SelectIndex] is
            // read after base.AddItem, so it uses whatever SelectIndex holds at that point, and
            // FrequencyDefaults is indexed by the new entry's position.
            CardParam[CardParam.Count - 1].Init(this, Register[SelectIndex].Registers, FrequencyDefaults[CardParam.Count - 1]);
            UpdateGrainSync();
        }

        public override void EditItem(AddFrequencyModel addFrequencyModel)
        {
            // A negative index means no matching frequency was found; the method returns with
            // nothing changed and no resync.
            var editSelectedFreIdx = FindSelectedFrequencyIndex(addFrequencyModel);
            if (editSelectedFreIdx < 0)
                return;//如果选中的帧频标识为的检查，不做编辑处理；
                       // 更新增加的参数
            CardParam[editSelectedFreIdx].Update(_receiverCard, addFrequencyModel);
            UpdateGrainSync();
        }

        public override void RemoveItem(int index)
        {
            // The base removal runs even for a negative index; only the sync below is skipped in
            // that case.
            base.RemoveItem(index);

            if (index < 0)
                return;

            //更新字母表数据和ST中数据；
            UpdateGrainSync();
        }

        public override void CopyItem(AddFrequencyModel addFrequencyModel)
        {
            base.CopyItem(addFrequencyModel);

            // Unlike AddItem, the copied entry is paired with the Register at the same last index,
            // not SelectIndex. It is initialised with false as the fourth argument and then has
            // its capability recalculated from FixedValue. No grain sync follows.
            var capa = CardParam[CardParam.Count - 1];
            if (capa != null)
            {
                capa.Init(this, Register[CardParam.Count - 1].Registers, addFrequencyModel, false);
                capa.UpdateCapability(addFrequencyModel.FixedValue);
            }
        }



        /// <summary>
        /// 配置的模组信息转换到扫描参数结构体 MBI5051B-ND 芯片
        /// </summary>
        /// <returns></returns>
        public override bool FilledModuleInfoToScanBoardProperty()
        {
            // When the base step fails, nothing on the card is changed here.
            if (base.FilledModuleInfoToScanBoardProperty() == false)
            {
                return false;
            }

            // Only the first module's driver type is checked. IC_005 gets 16 logical data groups
            // and 960 shift units; every other type gets 8 and 320.
            if (_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScreenDriverType == ModuleScreenDriverType.IC_005)
            {
                _receiverCard.VarData.LogicalDataGroupCount = 16;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 960;
            }
            else
            {
                _receiverCard.VarData.LogicalDataGroupCount = 8;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 320;
            }

            //MUX 译码分组 关闭
            _receiverCard.ConstData.ChipRegisterGroups[0].VRed = UIntOperation.SetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].VRed, 12, 9, 1);

            // 支持超过320的大芯片，GCLK_UNIT_CYCLE：10*DCLK_UNIT_CYCLE；GCLK_HIGH：5*DCLK_UNIT_CYCLE;
            _receiverCard.ConstData.CapabilityParam.GclkUnitCycle = 10;
            // The VRed bits 12..9 set to 1 above are what the calculator reads as the frequency
            // mode, and 1 maps to 1024 GCLKs per scan. With GclkUnitCycle 10 and GclkHigh 5, these
            // values feed the capability run below.
            _receiverCard.ConstData.CapabilityParam.GclkHigh = 5;
            _receiverCard.ConstData.CapabilityParam.AddrExtend = 5;//支持超过320的大芯片

            // 频点能力值计算
            Chip_MBI5051B_ND_Caculator capCalc = new Chip_MBI5051B_ND_Caculator();
            // The run uses a 20 Hz Vs, a 50 ms period. The calculator reads only the card and the
            // frequency; the type argument and the third value have no effect.
            capCalc.UpdateCapability<ModuleChipType>(_receiverCard, 20f, false);

            // 根据实际扫描
            byte val = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            // ScanType is cast to byte and reduced by one before it goes into bits 10..8 of Red
            // group 0, so ScanType 8 writes 7. For a ScanType of 0, the int −1 cast to byte gives
            // 255.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 10, 8, (byte)(val - 1));// MUX_CODE_DEC
            // These three bits are cleared after the capability run. Bit 7 of group 0 Red and bit
            // 10 of group 1 Red are the positions the calculator reads as the FE and anti-moire
            // flags.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 6, 6, 0);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 7, 7, 0);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 1, 10, 10, 0);

            return true;
        }

        public override bool UpdateScanBoardParamAfterScanSetting(Common.SmartSetting.CommonData.AutoSetStepParam param)
        {
            // The base result is ignored; this method always returns true. The frequency-mode bits
            // are set to 8, which the calculator maps to 128 GCLKs per scan, and ShiftUnitCount is
            // left as the earlier step set it.
            base.UpdateScanBoardParamAfterScanSetting(param);
            _receiverCard.ConstData.ChipRegisterGroups[0].VRed = UIntOperation.SetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].VRed, 12, 9, 8);
            // 支持超过320的大芯片，GCLK_UNIT_CYCLE：20*DCLK_UNIT_CYCLE；GCLK_HIGH：10*DCLK_UNIT_CYCLE;
            _receiverCard.ConstData.CapabilityParam.GclkUnitCycle = 20;
            _receiverCard.ConstData.CapabilityParam.GclkHigh = 10;
            // 频点能力值计算
            Chip_MBI5051B_ND_Caculator capCalc = new Chip_MBI5051B_ND_Caculator();
            // The run uses a 60 Hz Vs, a period of about 16.667 ms, with the doubled GCLK unit
            // cycle of 20.
            capCalc.UpdateCapability<bool>(_receiverCard, 60f, false);

            // 根据实际扫描
            byte val = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 10, 8, (byte)(val - 1));
            // These set to 1 the same three bits that FilledModuleInfoToScanBoardProperty clears.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 6, 6, 1);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 0, 7, 7, 1);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Red, 1, 10, 10, 1);
            return true;
        }

        public override bool UpdateScanBoardParamAfterDistributionFinish(Common.SmartSetting.CommonData.AutoSetStepParam param)
        {
            base.UpdateScanBoardParamAfterDistributionFinish(param);
            // The base result is discarded, and the scan-setting step is repeated in full on top
            // of the base changes.
            return UpdateScanBoardParamAfterScanSetting(param);
        }

        /// <summary>
        /// 进行收卡操作前对逻辑处理部分寄存器及功能做了修改，需要进行还原
        /// </summary>
        /// <param name="receiverCard"></param>
        public override void UpdateScanParamBeforeReturnScanSetting(ReceiverCard receiverCard)
        {
            // Shift and GCLK settings go to the field _receiverCard, while the capability run and
            // the MUX write use the receiverCard argument; the two are the same only when the
            // caller passes the shared instance. The VRed mode bits and the three Red bits are not
            // touched here, so they keep whatever the last step wrote.
            base.UpdateScanParamBeforeReturnScanSetting(receiverCard);

            if (_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScreenDriverType == ModuleScreenDriverType.IC_005)
            {
                _receiverCard.VarData.LogicalDataGroupCount = 16;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 960;
            }
            else
            {
                _receiverCard.VarData.LogicalDataGroupCount = 8;
                _receiverCard.ConstData.CapabilityParam.ShiftUnitCount = 320;
            }

            // 支持超过320的大芯片，GCLK_UNIT_CYCLE：10*DCLK_UNIT_CYCLE；GCLK_HIGH：5*DCLK_UNIT_CYCLE;
            _receiverCard.ConstData.CapabilityParam.GclkUnitCycle = 10;
            _receiverCard.ConstData.CapabilityParam.GclkHigh = 5;
            _receiverCard.ConstData.CapabilityParam.AddrExtend = 5;//支持超过320的大芯片

            // 频点能力值计算
            Chip_MBI5051B_ND_Caculator capCalc = new Chip_MBI5051B_ND_Caculator();
            // The run returns to the 20 Hz Vs used by FilledModuleInfoToScanBoardProperty.
            capCalc.UpdateCapability<bool>(receiverCard, 20f, false);

            // 根据实际扫描
            byte val = (byte)receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            WriteRegisterHelper.WriteReceiverRegister(receiverCard, RGBType.Red, 0, 10, 8, (byte)(val - 1));
        }
    }

    /// <summary>
    /// Capability calculator for this chip. SetPreNumer must run first, because every getter reads
    /// _receiverCard and the cached fields it sets. Some getters also depend on each other's side
    /// effects: GetBrightEfficiency uses _gclkNumPerScan from GetGclkNumPerScan and _refNumPerVs
    /// from GetRefNumPerVs. The fields persist between calls on the same instance.
    /// </summary>
    internal class Chip_MBI5051B_ND_Caculator : IUpdateCapability, ICommonCaculator
    {
        protected float _vsPeriod = 0;                 // Vs周期
        protected int _shiftNumPerSubField = 0;        // 每个子场移位数
        protected byte _dclkUnitCycle = 0;             // DCLK单位周期
        protected byte _gclkUnitCycle = 0;             // GCLK单位周期
        protected int _totalUnitNumPerSubField = 0;    // 每个SubField包含的Unit个数（包括非整数的）

        /// <summary>
        /// This 0.1 ms is taken off the Vs period in both unit-count formulas. The formulas read
        /// the constant directly, not _fieldWaitTime.
        /// </summary>
        private static readonly float FieldWaitTimeMs = 0.1f;//field 等待时间（ms）
        protected float _fieldWaitTime = 0;//vs 切换时field等待的时间（ms）

        private ReceiverCard _receiverCard;


        private int _scanCount; //扫描次数
        private int _refNumPerVs; //每个vs周期刷行数
        private int _partNumPerRef; //每个刷行的子刷行数
        private int _multiFrqMode; //LED驱动频率模式
        private int _gclkNumPerScan; //每扫描一次GCLK的个数
        private int _gclkUnitNumPerScan; //每扫描一次GCLK单位数（包括REL）
        private int _blankUnitNumPerScan; //每扫描一次BLANK时间

        /// <summary>
        /// Divides the per-scan time in GetTotalUnitNumPerSubfield, so each unit spans 16 DCLK unit
        /// cycles.
        /// </summary>
        private static readonly int ChannelCnt = 16; //芯片物理通道数

        /// <summary>
        /// 本地变量赋值
        /// </summary>
        /// <param name="receiverCard"></param>
        /// <param name="vsFreq"></param>
        private void SetPreNumer(ReceiverCard receiverCard, float vsFreq)
        {
            // Example: vsFreq 20 gives a _vsPeriod of 50 ms, and 60 gives about 16.667 ms. A
            // vsFreq of 0 gives float infinity rather than an exception.
            _receiverCard = receiverCard;

            _fieldWaitTime = FieldWaitTimeMs;
            _shiftNumPerSubField = (int)_receiverCard.ConstData.CapabilityParam.ShiftUnitCount;

            // 根据期望的vs频率为本类中的相关变量赋值 单位 ms
            _vsPeriod = 1000f / vsFreq;

            _scanCount = (int)_receiverCard.ConstData.CabinetConstructionInfo.ModuleInfos[0].ScanType;
            // The byte casts keep only the low 8 bits of the DCLK and GCLK cycle values.
            _dclkUnitCycle = (byte)_receiverCard.ConstData.CapabilityParam.DclkUnitCycle;
            _gclkUnitCycle = (byte)_receiverCard.ConstData.CapabilityParam.GclkUnitCycle;

            _multiFrqMode = (int)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].VRed, 12, 9));
            // A zero field is treated as 1 in both places. A zero mode then yields 1024 GCLKs, and
            // the part count never zeroes the refresh multiplier.
            if (_multiFrqMode == 0) _multiFrqMode = 1;
            _partNumPerRef = (int)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].VRed, 15, 13));
            if (_partNumPerRef == 0) _partNumPerRef = 1;
            // This value from the card is what _refNumPerVs holds until GetRefNumPerVs replaces
            // it.
            _refNumPerVs = (int)_receiverCard.ConstData.CapabilityParam.RefNumPerVs;
            // Rounds up to whole DCLK units: BlankTime 100 with DclkUnitCycle 3 gives 34.
            _blankUnitNumPerScan = (int)Math.Ceiling(
                (double)_receiverCard.ConstData.DecodeParamCBB.BlankTime / _dclkUnitCycle
                );
        }

        /// <summary>
        /// 获取亮度效率值（cd/W/m2）
        /// </summary>
        /// <returns></returns>
        public float GetBrightEfficiency()
        {
            // The value scales with the GCLKs emitted per Vs period. Example: with 1024 GCLKs, 32
            // scans, 64 refreshes, a GCLK unit of 10, and 16.667 ms, 1024*32*64*8*10 / 16.667e6 ≈
            // 10.07. The product is taken in double, so large inputs cannot overflow it.
            return (float)((double)_gclkNumPerScan * _scanCount * _refNumPerVs * 8 * _gclkUnitCycle / (_vsPeriod * Math.Pow(10, 6)));
        }


        /// <summary>
        /// 获取每扫描一次GCLK的个数
        /// </summary>
        /// <param name="receiverCard"></param>
        /// <returns></returns>
        public int GetGclkNumPerScan(ReceiverCard receiverCard)
        {
            // The mode comes from a 4-bit field (0–15). Modes 9–15 fall to the default of 1024,
            // and 0 was already turned into 1.
            switch (_multiFrqMode)
            {
                case 1:
                    _gclkNumPerScan = 1024;
                    break;
                case 2:
                case 3:
                case 5:
                    _gclkNumPerScan = 512;
                    break;
                case 4:
                case 6:
                case 7:
                    _gclkNumPerScan = 256;
                    break;
                case 8:
                    _gclkNumPerScan = 128;
                    break;
                default:
                    _gclkNumPerScan = 1024;
                    break;
            }

            return _gclkNumPerScan;
        }

        /// <summary>
        /// 获取每扫描一次GCLK单位数（包括REL）
        /// </summary>
        /// <param name="receiverCard"></param>
        /// <returns></returns>
        public int GetGclkUnitNumPerScan(ReceiverCard receiverCard)
        {
            // One unit is added for REL: mode 1 gives 1025 and mode 8 gives 129. The call also
            // refreshes _gclkNumPerScan.
            _gclkUnitNumPerScan = 1 + GetGclkNumPerScan(receiverCard);

            return _gclkUnitNumPerScan;
        }

        /// <summary>
        /// 获取灰阶深度值
        /// </summary>
        /// <param name="receiverCard"></param>
        /// <returns></returns>
        public byte GetGrayDepth(ReceiverCard receiverCard)
        {
            // Reads the _receiverCard field, not the argument, so SetPreNumer must have run. With
            // bit 7 set the depth is 14, otherwise 16.
            return (byte)(UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].Red, 7, 7) == 1 ? 14 : 16);
        }

        public int GetM1TranCntNum()
        {
            // Returns a fixed 0 whatever the card state.
            return 0;
        }
      
        public int GetM2TranCntNum()
        {
            return 0;
        }

        /// <summary>
        /// 获取每个VSYNC的Field个数
        /// </summary>
        /// <returns></returns>
        public int GetRefNumPerVs(ReceiverCard receiverCard)
        {
            // Both flags come from the _receiverCard field; the argument is not read.
            uint feDecode = UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].Red, 7, 7); // FE功能增强模式
            uint emiOpt = UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[1].Red, 10, 10); // 防摩尔纹增强模式

            int maxRef = 0;
            // The maximum refreshes per Vs depend on the FE bit and the anti-moire bit: both off
            // (standard) gives 128, FE alone gives 32, and anti-moire on gives 64. The result is
            // then multiplied by the parts-per-refresh value.
            if (feDecode == 0 && emiOpt == 0)
            {
                maxRef = 128; // 标准128行
            }
            else if (feDecode == 1 && emiOpt == 0)
            {
                maxRef = 32; // FE增强32行
            }
            else
            {
                maxRef = 64; // 防摩尔纹增强64行
            }
            // Example: FE on with a part count of 2 gives 32 × 2 = 64. The result is also stored
            // in _refNumPerVs, which later calls read.
            _refNumPerVs = maxRef * _partNumPerRef;
            return _refNumPerVs;
        }

        /// <summary>
        /// 获取全扫一次GCLK单位数（包括REL）的空闲时间，减去多点校正/插入BlankLine补偿时间，计算的结果放在TOTAL_GCLK_UNIT_COUNT_NORMAL
        /// </summary>
        /// <returns></returns>
        public int GetTotalGclkUnitNumPerScan()
        {
            try
            {
                //可能存在相应结果小于0的问题，需要进行异常捕获，将错误的数值转化为0，去掉无效的异常信息；
                if (_refNumPerVs>0)
                {
                    // Vs由多点校正+插入BlankLine+回读位置+免疫钝化位置一起决定
                    float delay_time_vs_0 = _receiverCard.ConstData.CapabilityParam.BlankOptPreSet * 0.001f; // 插入冻结时间
                    // BlankOptPreSet is scaled by 0.001, so a preset of 500 takes 0.5 off the
                    // period.
                    double vs_time_need = 125 * (_vsPeriod - delay_time_vs_0 - FieldWaitTimeMs) * 1000;                                                             // 需要按整数个处理
                    double vs_od_gclk_time = (6 * _dclkUnitCycle + 2 * _gclkUnitCycle);                                                              // 插入多点校正的时间+后面免疫钝化位置的时间
                    double vs_time_rel = 2 * _dclkUnitCycle;                                                                                          // VS结束前时间
                    // Example: at 60 Hz, _vsPeriod is about 16.667 ms. With BlankOptPreSet 0,
                    // vs_time_need = 125 * (16.667 - 0.1) * 1000 ≈ 2,070,833. This is divided
                    // across refreshes and scans, then the blank units are subtracted. The result
                    // can go negative; a negative count becomes 0.
                    double total_gclk_unit_count_normal = (((vs_time_need - vs_od_gclk_time) / _refNumPerVs - vs_time_rel) / _scanCount / _gclkUnitCycle) - _blankUnitNumPerScan;
                    // Worked example at 60 Hz with preset 0, DCLK cycle 4, GCLK cycle 20, 128
                    // refreshes, 16 scans and 10 blank units. That is (2,070,833 − 64)/128 ≈
                    // 16,177.9, minus 8 gives 16,169.9, then /16/20 ≈ 50.53, minus 10 gives 40.53,
                    // which floors to 40.
                    return Math.Max(0, (int)(Math.Floor(total_gclk_unit_count_normal)));
                }
                else
                {
                    return 0;
                }
              
            }
            catch (Exception e)
            {
                // Any exception thrown inside the block is logged under the chip caption and gives
                // 0, the same result as a non-positive refresh count.
                Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo
                {
                    Caption = "MBI5051B_ND",
                    Content = "GetTotalGclkUnitNumPerScan " + e.Message,
                    ErrLevel = Common.Log.ErrLevel.ERROR
                });
                return 0;
            }
        }

        /// <summary>
        /// 获取每个subField包含的Unit个数（包含非整数的），及每次发包前的INIT_BLANK的UNIT个数
        /// </summary>
        /// <returns></returns>
        public int GetTotalUnitNumPerSubfield()
        {
            // Unlike the per-scan GCLK total, this does not subtract BlankOptPreSet.
            float vsTime = 125 * (_vsPeriod - FieldWaitTimeMs) * 1000; // us     
            // The front overhead is counted in DCLK units and multiplied into clock counts, like
            // vsTimeRear. For example, with shift 320 and a DCLK cycle of 4: (10 + 1032) * 4 = 4168.
            float vsTimeFront = (10 + (22 + _shiftNumPerSubField + 2) * 3) * _dclkUnitCycle;                 // SHIFT_CODE_SUM + RF_CNT_SUM + RF_CNT_TMP_SUM 
            float vsTimeRear = 2 * _dclkUnitCycle;                                           // 建议值

            // Example at 60 Hz with shift 320, DCLK cycle 4 and 16 scans: (2,070,833 − 4,168)/16 ≈
            // 129,166.6, minus 8 gives 129,158.6, and /64 ≈ 2018.1, which the int cast truncates
            // to 2018. Shift 960 raises the front part to 11,848.
            _totalUnitNumPerSubField = (int)(((vsTime - vsTimeFront) / _scanCount - vsTimeRear) / (ChannelCnt * _dclkUnitCycle));               // 包含3次fifo空位复位+INIT标志位，+15次“多点校正”标志位预留一部分
            return _totalUnitNumPerSubField;
        }


        public object UpdateCapability<T>(params object[] param)
        {
            // On a null array or one with fewer than two entries, nothing on the card is changed
            // and false is returned.
            if (param == null || param.Length < 2)
            {
                return false;
            }

            // param[1] is unboxed directly to float, so it must be a boxed float; an int or double
            // argument throws InvalidCastException. Entries after the second and the type argument
            // T are not used.
            _receiverCard = (ReceiverCard)param[0];
            float inputVsFrq = (float)param[1];


            // 期望的vs频率赋值
            // 本地变量赋值
            SetPreNumer(_receiverCard, inputVsFrq);
            // The order below matters: GetRefNumPerVs must run before GetTotalGclkUnitNumPerScan,
            // which divides by _refNumPerVs; before that call, _refNumPerVs still holds the value
            // that SetPreNumer copied from CapabilityParam.RefNumPerVs. The (ushort) casts keep
            // only the low 16 bits, so an out-of-range unit count wraps instead of failing.
            _receiverCard.ConstData.CapabilityParam.TotalUnitCount = (ushort)GetTotalUnitNumPerSubfield();
            // GclkCountPerScan receives the GCLK count plus one, while GetBrightEfficiency below
            // uses _gclkNumPerScan without it.
            _receiverCard.ConstData.CapabilityParam.GclkCountPerScan = (uint)GetGclkUnitNumPerScan(_receiverCard);
            // After this line, _refNumPerVs and the card's RefNumPerVs both hold the newly derived
            // count, which the next two calls use.
            _receiverCard.ConstData.CapabilityParam.RefNumPerVs = (uint)GetRefNumPerVs(_receiverCard);
            _receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan = (ushort)GetTotalGclkUnitNumPerScan();
            _receiverCard.ConstData.CapabilityParam.BrightEfficiency = GetBrightEfficiency();
            // FE mode (bit 7 of Red group 0) lowers the gamma ceiling to 0xFFFC; otherwise it is
            // 0xFFFF.
            _receiverCard.ConstData.CapabilityParam.MaxGamma = (uint)((UIntOperation.GetBitsValue(_receiverCard.ConstData.ChipRegisterGroups[0].Red, 7, 7) == 1) ? 0xFFFC : 0xFFFF);
            _receiverCard.ConstData.CapabilityParam.GrayDepth = GetGrayDepth(_receiverCard);
            return true;
        }
    }
}
