/*
 * A view-model for this chip's advanced frequency panel. It holds the GCLK clock, phase, duty,
 * multiplier mode and part-number-per-refresh values that the UI binds to. Each setter writes its
 * value into the receiver card's constant data and the register list, then recomputes capability.
 * Init must run before anything else: it stores the registers, chip and model, calls the base
 * Init, and on the first call builds the option lists. It then pulls the card's values into the UI
 * and recomputes. The Update* methods only pick items that already exist in those lists, and every
 * Save and Update method returns early while `_receiverCard` is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ChipCommon.Attributes;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.SampleFrameWork.Utilities;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.SampleFrameWork.UI.Wpf.Controls;
using ChipCommon.Helper;
using Nova.DMLayer.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Common.Log;
using ChipCommon.ConstValues;

namespace Chip_MBI5051B_ND_Pro.SupportFreqency2_1
{
    [ChipChildAttribute("Chip_MBI5051B_ND_Pro.UC_MBI5051B_ND_Extend")]
    public class Chip_MBI5051B_ND_Capability : Chip_CapabilityBaseV2_1
    {
        private Chip_MBI5051B_ND chip = null;
        /// <summary>
        /// Performs the capability math; UpdateCapability hands it the receiver card and then reads
        /// the results back from CapabilityParam.
        /// </summary>
        private readonly Chip_MBI5051B_ND_Caculator _caculator = new Chip_MBI5051B_ND_Caculator();
        /// <summary>
        /// Display value only; UpdateCapability overwrites it from CapabilityParam.GrayDepth after
        /// each calculation.
        /// </summary>
        private int _grayDepth = 14;
        private ObservableCollection<KeyAndValue> _gclkClock_ItemSourse = new ObservableCollection<KeyAndValue>();        
        /// <summary>
        /// The default 2 is also the value UpdateGclkPhase falls back to when the card holds a
        /// phase outside 0..9.
        /// </summary>
        private int _gclkPhase = 2;
        private ObservableCollection<int> _gclkPhase_ItemSourse = new ObservableCollection<int>();
        /// <summary>
        /// Duty is a percentage; SaveGclkDuty converts it to a count of high units.
        /// </summary>
        private int _gclkDuty = 50;
        private int _line2Col4Empty;
        private ObservableCollection<int> _gclkMutiplierMode_ItemSourse = new ObservableCollection<int>();
        /// <summary>
        /// InitGclkMutiplierModeList replaces this 8 with 1 on the first Init.
        /// </summary>
        private int _gclkMutiplierMode = 8;
        private KeyAndValue _gclkClock = null;
        private int _line3Col4Empty;
        private ObservableCollection<int> partNumPerRef_ItemSourse = new ObservableCollection<int>();
        private int _partNumPerRef = 1;
        private int _line4Col3Empty;
        private int _line4Col4Empty;

        public void ClearReferences()
        {
            // Drops the frequency model reference so UpdateCapability falls back to 60 Hz until a
            // model is set again.
            base.FrequencyModel = null;
        }

        public override void Init(object chipTemp, List<Register> regs, AddFrequencyModel frequencyModel, bool isFirst = true)
        {
            Registers = regs;
            chip = (Chip_MBI5051B_ND)chipTemp;
            FrequencyModel = frequencyModel;
            // The subclass fields are assigned before base.Init, so they are already in place
            // while the base class runs.
            base.Init(chipTemp, regs, frequencyModel, isFirst);
            if (isFirst)
            {
                // The option lists are built only on the first Init; later calls keep the existing
                // lists and just reselect items from the card.
                InitDclkItemList();
                InitDclkPhaseItemList();
                InitGclkClockList();        
                InitGclkPhaseList();
                InitGclkMutiplierModeList();
                InitPartNumPerRefList();
            }
            // Reads the card into the UI. The property setters write each value back and
            // recalculate, so this also normalizes card values that are not in the lists.
            UpdateReceiverCardToUIParam();
            UpdateCapability();
        }

        #region 初始化器件高级功能多帧时钟信号参数列表
        private void InitGclkClockList()
        {
            // Unit counts 4 to 64 of a 125 MHz base give the selectable clocks.
            byte minGclkUnit = 4, maxGclkUnit = 64;

            //先清空
            GclkClock_ItemSourse.Clear();
            //再填充
            float val;
            string valStr;
            var GclkClock_ItemSourse_list = new List<KeyAndValue>();
            var valStrs = new List<string>();
            for (int i = maxGclkUnit; i >= minGclkUnit; i--)
            {
                // Example: i = 64 gives 1.953125, shown as "1.95 MHz"; i = 4 gives 31.25. Because
                // the loop counts down, the list runs from the lowest frequency to the highest.
                val = 125f / i;
                valStr = val.ToString("f2");
                // Entries whose two-decimal text repeats are dropped, keeping the one with the
                // larger unit count.
                if (!valStrs.Contains(valStr))
                {
                    GclkClock_ItemSourse_list.Add(new KeyAndValue
                    {
                        Key = i,
                        Value = val,
                        DispalyName = valStr + " MHz"
                    });
                    valStrs.Add(valStr);
                }
            }
            // A new collection is assigned through the setter so the bound control gets a change
            // notification.
            GclkClock_ItemSourse = new ObservableCollection<KeyAndValue>(GclkClock_ItemSourse_list);
        }

        /// <summary>
        /// 初始化多帧频率倍数列表
        /// </summary>
        private void InitGclkMutiplierModeList()
        {
            GclkMutiplierMode_ItemSourse?.Clear();

            for (int i = 1; i < 9; i++)
            {
                GclkMutiplierMode_ItemSourse.Add(i);
            }

            // Sets the field directly, not the property, so the default 1 is neither saved to the
            // card nor recalculated; only a change notification is raised.
            _gclkMutiplierMode = GclkMutiplierMode_ItemSourse.FirstOrDefault();

            RaisePropertyChanged("GclkMutiplierMode");
        }

        private void InitPartNumPerRefList()
        {
            PartNumPerRef_ItemSourse?.Clear();

            // 1,2,4
            for (int i = 1; i <= 4; i *= 2)
            {
                PartNumPerRef_ItemSourse.Add(i);
            }

            // Default 1, assigned to the field so that nothing is written to the registers yet.
            _partNumPerRef = PartNumPerRef_ItemSourse.FirstOrDefault();

            RaisePropertyChanged("PartNumPerRef");
        }
        #endregion

        #region 多帧时钟信号器件相位选择器件频率初始化
        /// <summary>
        /// OE\Reg1时钟信号Phase选择列表选项
        /// </summary>
        private void InitGclkPhaseList()
        {
            // With no card the phase list stays as it was. On the first Init it stays empty, and
            // the GclkPhase setter then rejects every value.
            if (_receiverCard == null)
                return;

            List<int> list = new List<int>();
            // Phases run from 0 to GclkUnitCycle - 1; for example, a cycle of 8 gives 0..7. The
            // list reflects the cycle value at the time it is built.
            for (int i = 0; i < _receiverCard.ConstData.CapabilityParam.GclkUnitCycle; i++)
            {
                list.Add(i);
            }

            GclkPhase_ItemSourse = new ObservableCollection<int>(list);
        }
        #endregion

        #region 参数

        public int GrayDepth
        {
            get { return _grayDepth; }
            set
            {
                _grayDepth = value;
                RaisePropertyChanged(nameof(GrayDepth));
            }
        }

        /// <summary>
        /// 多帧时钟信号
        /// </summary>
        public ObservableCollection<KeyAndValue> GclkClock_ItemSourse
        {
            get
            {
                return _gclkClock_ItemSourse;
            }
            set
            {
                _gclkClock_ItemSourse = value;
                RaisePropertyChanged("GclkClock_ItemSourse");
            }
        }

        public virtual int Line2Col4Empty
        {
            get { return _line2Col4Empty; }
            set { if (_line2Col4Empty == value) return; _line2Col4Empty = value; RaisePropertyChanged(nameof(Line2Col4Empty)); }
        }

        public KeyAndValue GclkClock
        {
            get
            {
                return _gclkClock;
            }
            set
            {
                // Ignores null and the same instance. Any other value must match a list entry by
                // Key, but the passed instance itself is the one stored.
                if (value == null || _gclkClock == value)
                    return;

                var tmp = _gclkClock_ItemSourse.FirstOrDefault(x => x.Key == value.Key);

                if (tmp == null)
                    return;

                _gclkClock = value;
                RaisePropertyChanged(nameof(GclkClock));
                // Saves the clock before recalculating, so the calculator sees the new
                // GclkUnitCycle.
                SaveGclkClock();
                UpdateCapability();
            }
        }

        /// <summary>
        /// OE\Reg1时钟信号Phase选择列表
        /// </summary>
        public ObservableCollection<int> GclkPhase_ItemSourse
        {
            get
            {
                return _gclkPhase_ItemSourse;
            }
            set
            {
                _gclkPhase_ItemSourse = value;
                RaisePropertyChanged("GclkPhase_ItemSourse");
            }
        }

        public int GclkPhase
        {
            get
            {
                return _gclkPhase;
            }
            set
            {
                if (_gclkPhase == value)
                    return;

                // Only phases present in the current phase list are accepted; others are silently
                // dropped.
                if (_gclkPhase_ItemSourse.IndexOf(value) == -1)
                    return;

                _gclkPhase = value;
                RaisePropertyChanged(nameof(GclkPhase));
                SaveGclkPhase();
                UpdateCapability();
            }
        }

        public int GclkDuty
        {
            get
            {
                return _gclkDuty;
            }
            set
            {
                // No range check here; SaveGclkDuty clamps the derived high count instead.
                if (_gclkDuty == value)
                    return;

                _gclkDuty = value;
                RaisePropertyChanged(nameof(GclkDuty));
                SaveGclkDuty();
                UpdateCapability();
            }
        }

        public virtual int Line3Col4Empty
        {
            get { return _line3Col4Empty; }
            set { if (_line3Col4Empty == value) return; _line3Col4Empty = value; RaisePropertyChanged(nameof(Line3Col4Empty)); }
        }

        /// <summary>
        /// 多帧频率倍数列表
        /// </summary>
        public ObservableCollection<int> GclkMutiplierMode_ItemSourse
        {
            get
            {
                return _gclkMutiplierMode_ItemSourse;
            }
            set
            {
                _gclkMutiplierMode_ItemSourse = value;
                RaisePropertyChanged("GclkMutiplierMode_ItemSourse");
            }
        }

        public int GclkMutiplierMode
        {
            get { return _gclkMutiplierMode; }
            // There is no equality guard, so every assignment, even an unchanged one, saves to the
            // card and recalculates.
            set
            {
                _gclkMutiplierMode = value;
                RaisePropertyChanged(nameof(GclkMutiplierMode));
                SaveMultiFreqMode();
                UpdateCapability();
            }
        }

        /// <summary>
        /// 频率选择1MHz gate
        /// </summary>
        public ObservableCollection<int> PartNumPerRef_ItemSourse
        {
            get => partNumPerRef_ItemSourse;
            set
            {
                partNumPerRef_ItemSourse = value;
                RaisePropertyChanged(nameof(PartNumPerRef_ItemSourse));
            }
        }

        public int PartNumPerRef
        {
            get => _partNumPerRef;
            set
            {
                if (_partNumPerRef == value)
                    return;
                // A value not in the list makes FirstOrDefault return 0, so 0 is stored and then
                // saved into the register bits.
                _partNumPerRef = PartNumPerRef_ItemSourse.FirstOrDefault(x => x == value);
                RaisePropertyChanged(nameof(PartNumPerRef));
                SavePartNumPerRef();
                UpdateCapability();
            }
        }

        public virtual int Line4Col3Empty
        {
            get { return _line4Col3Empty; }
            set { if (_line4Col3Empty == value) return; _line4Col3Empty = value; RaisePropertyChanged(nameof(Line4Col3Empty)); }
        }

        public virtual int Line4Col4Empty
        {
            get { return _line4Col4Empty; }
            set { if (_line4Col4Empty == value) return; _line4Col4Empty = value; RaisePropertyChanged(nameof(Line4Col4Empty)); }
        }
        #endregion

        #region 转换方法
        public override void SaveUIParamToReceiverCard()
        {
            if (_receiverCard == null)
                return;

            // Base values are saved first and the chip-specific fields after them. The later
            // writes to shared register groups therefore take effect last.
            base.SaveUIParamToReceiverCard();

            SaveGclkClock();
            SaveGclkPhase();
            SaveGclkDuty();
            SaveRowBlankingTime();

            SaveCtrEndPoint();
            SaveRowChangPoint();

            SaveMultiFreqMode();
            SavePartNumPerRef();
        }

        //多帧时钟信号频率
        private void SaveGclkClock()
        {
            if (_receiverCard == null || GclkClock == null)
                return;
            // The list Key is the unit count, so selecting "15.63 MHz" (125/8) stores 8 as
            // GclkUnitCycle.
            _receiverCard.ConstData.CapabilityParam.GclkUnitCycle = (uint)GclkClock.Key;
        }

        //多帧时钟信号相位
        private void SaveGclkPhase()
        {
            if (_receiverCard == null)
                return;
            _receiverCard.ConstData.CapabilityParam.GclkPhase = (uint)GclkPhase;
        }

        /// <summary>
        /// 多帧时钟信号占空比
        /// </summary>
        private void SaveGclkDuty()
        {
            if (_receiverCard == null)
                return;

            // High units = duty × cycle / 100 using integer math; for example, 50% of 8 gives 4.
            // Convert.ToByte throws if the result exceeds 255.
            byte tmpGclkHigh = Convert.ToByte(GclkDuty * _receiverCard.ConstData.CapabilityParam.GclkUnitCycle / 100);
            // Clamps so at least one unit stays low; for example, 100% of 8 would be 8 and becomes
            // 7.
            tmpGclkHigh = (byte)Math.Min(tmpGclkHigh, _receiverCard.ConstData.CapabilityParam.GclkUnitCycle-1);
            _receiverCard.ConstData.CapabilityParam.GclkHigh = tmpGclkHigh;
            // The raw duty percentage, not the high count, goes to group 2 bits 15..0. This is the
            // field UpdateGclkDuty reads back.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.COMMON, 2, 15, 0, (uint)GclkDuty);

            if (Registers == null)
                return;
            WriteRegisterHelper.WriteRegister(Registers, RGBType.COMMON, 2, 15, 0, (uint)GclkDuty);
        }

        /// <summary>
        /// 保存多帧时钟信号频率倍数模式
        /// </summary>
        private void SaveMultiFreqMode()
        {
            if (_receiverCard == null)
                return;

            var tmpGclkMutiplierMode = GclkMutiplierMode;
            // The mode number itself goes into bits 12..9 of group 0; UpdateGclkMutiplierMode
            // reads the same bits.
            _receiverCard.ConstData.ChipRegisterGroups[0].VRed = _receiverCard.ConstData.ChipRegisterGroups[0].VRed.SetBitsValue(12, 9, (uint)tmpGclkMutiplierMode);
            if (Registers != null && Registers.Count > 0)
            {
                Registers[0].V = Registers[0].V.SetBitsValue(12, 9, (uint)tmpGclkMutiplierMode);
            }

            var items = new List<int> { 1, 2, 5, 6 };

            // Worked example for mode 6: mutiplier is 1 (mode > 4), counter0ToCounter5 is 0 (6 is
            // listed), and clkEdge2 is 1 (even). For mode 3 they are 0, 1 and 0.
            var mutiplier = tmpGclkMutiplierMode <= 4 ? 0 : 1;
            var counter0ToCounter5 = items.Contains(tmpGclkMutiplierMode) ? 0 : 1;
            var clkEdge2 = (tmpGclkMutiplierMode %2 != 0) ? 0 : 1;
            // These three flags are written to all colour channels of group 0 bit 7, group 0 bit 6
            // and group 1 bit 10.
            SaveValueToReceiverCardAndRegisters(0, 7, 7, (byte)mutiplier);
            SaveValueToReceiverCardAndRegisters(0, 6, 6, (byte)counter0ToCounter5);
            SaveValueToReceiverCardAndRegisters(1, 10, 10, (byte)clkEdge2);
        }

        /// <summary>
        /// 保存频率选择1MHz gate
        /// </summary>
        private void SavePartNumPerRef()
        {
            if (_receiverCard == null)
                return;

            // The values 1, 2 and 4 fit in the three bits 15..13 of group 0 and are read back by
            // UpdatePartNumPerRef.
            _receiverCard.ConstData.ChipRegisterGroups[0].VRed = _receiverCard.ConstData.ChipRegisterGroups[0].VRed.SetBitsValue(15, 13, (uint)PartNumPerRef);
            if (Registers != null && Registers.Count > 0)
            {
                Registers[0].V = Registers[0].V.SetBitsValue(15, 13, (uint)PartNumPerRef);
            }
        }

        public override void UpdateReceiverCardToUIParam()
        {
            if (_receiverCard == null)
                return;
            // The clock is read before the phase and duty so that GclkUnitCycle is already settled
            // when they are saved and recalculated. The base update runs last.
            UpdateGclkClock();
            UpdateGclkPhase();
            UpdateGclkMutiplierMode();
            UpdateGclkDuty();
            UpdatePartNumPerRef();
            UpdateRowBlankingTime();

            base.UpdateReceiverCardToUIParam();
        }

        //多帧时钟信号频率
        private void UpdateGclkClock()
        {
            if (_receiverCard == null)
                return;

            bool isExist = false;
            for (int i = 0; i < GclkClock_ItemSourse.Count; i++)
            {
                if (GclkClock_ItemSourse[i].Key == (int)_receiverCard.ConstData.CapabilityParam.GclkUnitCycle)
                {
                    GclkClock = GclkClock_ItemSourse[i];
                    isExist = true;
                    break;
                }
            }

            // If the card's cycle is not offered, the first item (64 units, 1.95 MHz) is selected,
            // and the setter overwrites GclkUnitCycle with 64.
            if (!isExist)
            {
                if (_gclkClock_ItemSourse.Count > 0)
                {
                    GclkClock = GclkClock_ItemSourse[0];
                }
            }
        }

        //多帧时钟信号相位
        private void UpdateGclkPhase()
        {
            if (_receiverCard == null)
                return;

            int phase = (int)_receiverCard.ConstData.CapabilityParam.GclkPhase;
            // The uint is cast to int, so a very large stored value turns negative and is caught
            // here along with anything above 9.
            if (phase < 0 || phase > 9)
            {
                phase = 2;
            }
            bool isExist = false;

            for (int i = 0; i < _gclkPhase_ItemSourse.Count; i++)
            {
                if (_gclkPhase_ItemSourse[i] == phase)
                {
                    GclkPhase = _gclkPhase_ItemSourse[i];
                    isExist = true;
                    break;
                }
            }

            // A phase missing from the list falls back to the first entry, 0.
            if (!isExist && _gclkPhase_ItemSourse.Count > 0)
            {
                GclkPhase = _gclkPhase_ItemSourse[0];
            }
        }
        
        /// <summary>
        /// 多帧时钟信号占空比
        /// </summary>
        private void UpdateGclkDuty()
        {
            if (_receiverCard == null)
                return;
            //refresh gclkDuty
            GclkDuty = (int)_receiverCard.ConstData.ChipRegisterGroups[2].VRed.GetBitsValue(15, 0);

        }

        /// <summary>
        /// 更新多帧频率倍数
        /// </summary>
        private void UpdateGclkMutiplierMode()
        {
            if (_receiverCard == null)
                return;

            // The read value is a uint compared against int list items, so only values 1..8 match.
            var tmpGclkMutiplierMode = _receiverCard.ConstData.ChipRegisterGroups[0].VRed.GetBitsValue(12, 9);

            bool isExist = false;
            foreach (var item in GclkMutiplierMode_ItemSourse)
            {
                if (item == tmpGclkMutiplierMode)
                {
                    GclkMutiplierMode = item;
                    isExist = true;
                    break;
                }
            }

            if (!isExist)
            {
                // Index 7 holds 8 in the 1..8 list, so an unknown mode becomes 8.
                if (GclkMutiplierMode_ItemSourse.Count > 7)
                {
                    GclkMutiplierMode = GclkMutiplierMode_ItemSourse[7];
                }
            }
        }

        private void UpdatePartNumPerRef()
        {
            if (_receiverCard == null)
                return;

            var tmpVal = _receiverCard.ConstData.ChipRegisterGroups[0].VRed.GetBitsValue(15, 13);

            bool isExist = false;
            foreach (var item in PartNumPerRef_ItemSourse)
            {
                if (item == tmpVal)
                {
                    PartNumPerRef = item;
                    isExist = true;
                    break;
                }
            }

            // An unlisted value, such as 3 in bits 15..13, falls back to the first item, 1.
            if (!isExist)
            {
                if (PartNumPerRef_ItemSourse.Count > 0)
                {
                    PartNumPerRef = PartNumPerRef_ItemSourse[0];
                }
            }
        }

        /// <summary>
        /// Writes the same bit range into the red, green and blue values of both the card group and
        /// Registers[index], keeping the two copies in step.
        /// </summary>
        private void SaveValueToReceiverCardAndRegisters(int index, byte startBit, byte endBit, byte value)
        {
            if (_receiverCard == null)
                return;

            _receiverCard.ConstData.ChipRegisterGroups[index].Red = _receiverCard.ConstData.ChipRegisterGroups[index].Red.SetBitsValue(startBit, endBit, value);
            _receiverCard.ConstData.ChipRegisterGroups[index].Green = _receiverCard.ConstData.ChipRegisterGroups[index].Green.SetBitsValue(startBit, endBit, value);
            _receiverCard.ConstData.ChipRegisterGroups[index].Blue = _receiverCard.ConstData.ChipRegisterGroups[index].Blue.SetBitsValue(startBit, endBit, value);
            if (Registers != null && Registers.Count > 0)
            {
                Registers[index].R = Registers[index].R.SetBitsValue(startBit, endBit, value);
                Registers[index].G = Registers[index].G.SetBitsValue(startBit, endBit, value);
                Registers[index].B = Registers[index].B.SetBitsValue(startBit, endBit, value);
            }
        }
        #endregion

        #region 内部高级逻辑
        public override void SetControlRed()
        {
            base.SetControlRed();

            //灰度等级
            var grayDepthControl = ExpandHelper.FindFrequencyControl(nameof(GrayDepth), FreqyencyGroupEnum.HIGH) as NovaTextBlock;
            // Gray depth above 16 marks the text block as an error.
            if (grayDepthControl != null)
                grayDepthControl.IsError = GrayDepth > 16;

            //GCLK时钟
            var gclkClockControl = ExpandHelper.FindFrequencyControl(nameof(GclkClock), FreqyencyGroupEnum.HIGH) as NovaComboBox;
            // The clock is marked as an error when the GCLK units available per scan are fewer
            // than the units the scan needs.
            if (gclkClockControl != null)
                gclkClockControl.IsError = _receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan < _receiverCard.ConstData.CapabilityParam.GclkCountPerScan;
        }

        public override void SetControlStatus()
        {
            // Error marking is skipped while sending, so the controls keep their state during
            // transmission.
            if (CommonConstValue.Instance.IsSending)
                return;
            SetControlRed();
        }

        public override void UpdateCapability(float vsfreq = -1)
        {
            if (_receiverCard == null)
                return;

            //没有指定扫描频率时，以60Hz扫描频率计算
            float freq = 60;
            if (FrequencyModel != null && FrequencyModel.FixedValue > 0)
            {
                freq = FrequencyModel.FixedValue;
            }

            //解耦后，统一到Capculator中处理
            _caculator.UpdateCapability<ModuleChipType>(_receiverCard, freq, false);

            try
            {
                // Refresh rate = refreshes per vsync × frame rate; for example, 8 at 60 Hz gives
                // 480.
                RefreshRate = (int)(_receiverCard.ConstData.CapabilityParam.RefNumPerVs * freq);
                GrayDepth = (int)_receiverCard.ConstData.CapabilityParam.GrayDepth;
                //亮度效率
                if (_receiverCard.ConstData.CapabilityParam.BrightEfficiency > 0)
                    BrightEfficiency = decimal.Parse((_receiverCard.ConstData.CapabilityParam.BrightEfficiency * 100).ToString("f2"));
            }
            catch (DivideByZeroException ex)
            {
                LogHelper.WriteLog(new MsgInfo()
                {
                    Caption = "计算参数错误",
                    Content = "Function = UpdateCapability, Exception=" + ex.StackTrace,
                    ErrLevel = ErrLevel.FATAL
                });
            }
            SetControlStatus();
        }

        public override AddFrequencyModel GetFrequencyModel()
        {
            var chipCommon = (Chip_MBI5051B_ND)ChipCommon.ConstValue.NowSelectChipCommon;
            // This instance's position in the current chip's CardParam selects the matching
            // default in FrequencyDefaults; null is returned when there is none.
            var index = chipCommon.CardParam.IndexOf(this);
            if (index < 0 || index >= chipCommon.FrequencyDefaults.Count)
                return null;

            return chipCommon.FrequencyDefaults[index];
        }

        /// <summary>
        /// Rebinds to the currently selected chip and model, then refreshes the UI and capability.
        /// Unlike Init, it does not rebuild the option lists.
        /// </summary>
        public void Update(ReceiverCard receiver, AddFrequencyModel model)
        {
            chip = (Chip_MBI5051B_ND)ChipCommon.ConstValue.NowSelectChipCommon;

            FrequencyModel = model;

            UpdateReceiverCardToUIParam();
            UpdateCapability();
        }

        public override void SetScanCountToRegister(List<Register> registers, ushort index = 0, byte startBit = 5, byte endBit = 0)
        {
            if (registers == null || registers.Count < 1)
                return;

            // The scan type's numeric value minus one is written to group 0 bits 10..8 on all
            // colours; for example, a value of 8 writes 7.
            int val = (byte)_receiverCard.ConstData.CabinetConstructionInfo.ModuleScanType - 1;

            WriteRegisterHelper.SaveRegister(_receiverCard, registers, RGBType.ALL, 0, 10, 8, (uint)val);
        }

        #endregion
    }
}
