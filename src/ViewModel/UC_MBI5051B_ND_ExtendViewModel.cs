/*
 * Maps the register words of one MBI5051B_ND chip to bindable selections and switches, and maps
 * edits of those back into bit-field change requests. Data comes in through
 * SetAllRegisterToNormalMode and SetUCPropertyValue. They decode these values from the R, G and B
 * parts of the register words: current gain, low-gray elimination, blanking time, failure-LED
 * elimination and grayscale uniformity. Data goes out from the property setters as
 * UCPropertyNotifyModel lists passed to the UCPropertyNotify callback; each names a word index, a
 * colour and a bit range, and SetUCPropertyValue can also push the whole register list to the scan
 * board. Three commands talk to the scan board directly: the failure-LED blanking switch,
 * bad-point removal and restore-defaults. The stored register list is the caller's own list, so
 * the default restore and the bad-point code change the caller's Register objects too.
 */
using ChipCommon.Helper;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Chip_MBI5051B_ND_Pro.SupportFreqency2_1;
using Common.Public.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ChipCommonData;
using Nova.DMLayer.Object.ScanBoard;
using Nova.DMLayer.Object.XxController;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.PDLayer.Plugins.ChipsLoader;
using Nova.SampleFrameWork.Utilities;
using Newtonsoft.Json;
using ProtocalLibComomon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SI.ControllerMode.Equipment;
using ThirdGenProtocolLib;
using System.Threading;
using Controls.MessageBox;
using Nova.Base.SplashToWPF;
using Nova.SampleFrameWork.Common;

namespace Chip_MBI5051B_ND_Pro.ViewModel
{
	/// <summary>
	/// Implements IUCPropertyNotify through the UCPropertyNotify callback and IChipCurrentGain
	/// through the 64-step gain table and the default level 43.
	/// </summary>
	public class UC_MBI5051B_ND_ExtendViewModel : ViewModelBase, IUCPropertyNotify,IChipCurrentGain
    {
        #region 变量声明
        /// <summary>
        /// Holds the list reference it is given, not a copy. The bad-point builders need exactly
        /// three entries, and low-gray decoding needs at least two.
        /// </summary>
        private List<Register> _registerList;
        /// <summary>
        /// Newtonsoft skips this callback when serialising. While it is null, setters still update
        /// their fields and raise PropertyChanged, but no change request reaches anyone.
        /// </summary>
        [JsonIgnore]
        public Action<List<UCPropertyNotifyModel>> UCPropertyNotify { get; set; }
        /// <summary>
        /// Raises no PropertyChanged and decodes nothing, so assigning a list here changes no shown
        /// value; SetAllRegisterToNormalMode stores the list and refreshes every property.
        /// </summary>
        public List<Register> RegisterList
        {
            get { return _registerList; }
            set
            {
                _registerList = value;
            }
        }

        /// <summary>
        /// Selected entries for each colour. After a setter or a decode runs they always reference
        /// an item of the matching collection; before the first decode they are null.
        /// </summary>
        KeyAndValue _rEliminateAfterLow;
        KeyAndValue _gEliminateAfterLow;
        KeyAndValue _bEliminateAfterLow;

        KeyAndValue _rFirstSweepElimination;
        KeyAndValue _gFirstSweepElimination;
        KeyAndValue _bFirstSweepElimination;

        /// <summary>
        /// Backing field of GainStepInfo, filled by the constructor with the 64-step table.
        /// </summary>
        CurrentGainStepInfo _currentGainStepInfo;
        private RelayCommand _removeBadPointSwitchCommand;
        private RelayCommand _removeBadPointsCommand;
        /// <summary>
        /// The object last passed to SetGainInfo. GetGainInfo later overwrites its four fields and
        /// returns that same instance.
        /// </summary>
        private GainInfo _gainInfo;
        private RelayCommand _btnSettingDefault;
        /// <summary>
        /// Both fields are read from the CommonConstValue singleton once, when this instance is
        /// created. SetRegisterDefaultValue reads the bits it preserves from _recieverConstData.
        /// </summary>
        private readonly ReceiverCardConstData _recieverConstData = CommonConstValue.Instance.ReceiverCardInstance.ConstData;
        private readonly ReceiverCard _receiverCard = CommonConstValue.Instance.ReceiverCardInstance;
        /// <summary>
        /// Receives the final bad-point register block in HandleRemoveBadPoint.
        /// </summary>
        private readonly GetBadPointHelper _getBadPointHelper = new GetBadPointHelper();
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public UC_MBI5051B_ND_ExtendViewModel()
        {
            // The option collections must be filled before any decode runs, because the setters
            // and the Update methods only accept values found in them.
            GainStepInfo = CreateDefineCurrentGainStepInfo();
            InitREliminateAfterLowCollection();
            InitFirstSweepEliminationCollection();
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~UC_MBI5051B_ND_ExtendViewModel()
        {
            // Only drops the two references; nothing is sent to the device here.
            RegisterList = null;
            UCPropertyNotify = null;
        }

        /// <summary>
        /// 清理引用
        /// </summary>
        public void ClearReferences()
        {
            // After this call setters still work, but their change requests go nowhere, and
            // GetBadPoint and GetRemoveBad3720_5000RegsBytes return empty results until
            // SetAllRegisterToNormalMode supplies a list again.
            RegisterList = null;
            UCPropertyNotify = null;
        }
        #endregion

        #region 属性

        /// <summary>
        /// 红色低灰时消除属性集合
        /// </summary>
        public KeyAndValue REliminateAfterLow
        {
            get
            {
                return _rEliminateAfterLow;
            }
            set
            {
                // A null value or the same instance is ignored. The lookup matches by byte Value,
                // so an equal KeyAndValue from elsewhere is swapped for the collection's own item.
                // A value not in the list, such as 3, is dropped silently.
                if (value == null || _rEliminateAfterLow == value) return;
                KeyAndValue obj = REliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _rEliminateAfterLow = obj;

                RaisePropertyChanged("REliminateAfterLow");
                // Runs after PropertyChanged, so bindings already show the new choice when the
                // three bit-field requests go out.
                SetEliminateAfterLow(RGBType.R, _rEliminateAfterLow);
            }
        }

        /// <summary>
        /// 红色低灰时消除属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> REliminateAfterLowCollection
        {
            get
            {
                return _rEliminateAfterLowCollection;
            }
            set
            {
                _rEliminateAfterLowCollection = value;
                RaisePropertyChanged("REliminateAfterLowCollection");
            }
        }
        ObservableCollection<KeyAndValue> _rEliminateAfterLowCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 绿色低灰时消除属性集合
        /// </summary>
        public KeyAndValue GEliminateAfterLow
        {
            get
            {
                return _gEliminateAfterLow;
            }
            set
            {
                // Same lookup and ignore rules as the red setter; the requests are tagged
                // RGBType.G.
                if (value == null || _gEliminateAfterLow == value) return;
                KeyAndValue obj = GEliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _gEliminateAfterLow = obj;

                RaisePropertyChanged("GEliminateAfterLow");
                SetEliminateAfterLow(RGBType.G, _gEliminateAfterLow);
            }
        }

        /// <summary>
        /// 绿色低灰时消除属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> GEliminateAfterLowCollection
        {
            get
            {
                return _gEliminateAfterLowCollection;
            }
            set
            {
                _gEliminateAfterLowCollection = value;
                RaisePropertyChanged("GEliminateAfterLowCollection");
            }
        }
        ObservableCollection<KeyAndValue> _gEliminateAfterLowCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 蓝色低灰时消除属性集合
        /// </summary>
        public KeyAndValue BEliminateAfterLow
        {
            get
            {
                return _bEliminateAfterLow;
            }
            set
            {
                // Same lookup and ignore rules as the red setter; the requests are tagged
                // RGBType.B.
                if (value == null || _bEliminateAfterLow == value) return;
                KeyAndValue obj = BEliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _bEliminateAfterLow = obj;

                RaisePropertyChanged("BEliminateAfterLow");
                SetEliminateAfterLow(RGBType.B, _bEliminateAfterLow);
            }
        }

        /// <summary>
        /// 蓝色低灰时消除属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> BEliminateAfterLowCollection
        {
            get
            {
                return _bEliminateAfterLowCollection;
            }
            set
            {
                _bEliminateAfterLowCollection = value;
                RaisePropertyChanged("BEliminateAfterLowCollection");
            }
        }
        ObservableCollection<KeyAndValue> _bEliminateAfterLowCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 红色消影时间属性集合
        /// </summary>
        public KeyAndValue RFirstSweepElimination
        {
            get
            {
                return _rFirstSweepElimination;
            }
            set
            {
                // Same lookup rules as the low-gray setters; the chosen value 0..7 goes to bits
                // 3..1 of word 1 through SetFirstSweepElimination.
                if (value == null || _rFirstSweepElimination == value) return;
                KeyAndValue obj = RFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _rFirstSweepElimination = obj;

                RaisePropertyChanged("RFirstSweepElimination");
                SetFirstSweepElimination(RGBType.R, _rFirstSweepElimination);
            }
        }

        /// <summary>
        /// 红色消影时间属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> RFirstSweepEliminationCollection
        {
            get
            {
                return _rFirstSweepEliminationCollection;
            }
            set
            {
                _rFirstSweepEliminationCollection = value;
                RaisePropertyChanged("RFirstSweepEliminationCollection");
            }
        }
        ObservableCollection<KeyAndValue> _rFirstSweepEliminationCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 绿色消影时间属性集合
        /// </summary>
        public KeyAndValue GFirstSweepElimination
        {
            get
            {
                return _gFirstSweepElimination;
            }
            set
            {
                // Green variant; the request is tagged RGBType.G.
                if (value == null || _gFirstSweepElimination == value) return;
                KeyAndValue obj = GFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _gFirstSweepElimination = obj;

                RaisePropertyChanged("GFirstSweepElimination");
                SetFirstSweepElimination(RGBType.G, _gFirstSweepElimination);
            }
        }

        /// <summary>
        /// 绿色消影时间属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> GFirstSweepEliminationCollection
        {
            get
            {
                return _gFirstSweepEliminationCollection;
            }
            set
            {
                _gFirstSweepEliminationCollection = value;
                RaisePropertyChanged("GFirstSweepEliminationCollection");
            }
        }
        ObservableCollection<KeyAndValue> _gFirstSweepEliminationCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 蓝色消影时间属性集合
        /// </summary>
        public KeyAndValue BFirstSweepElimination
        {
            get
            {
                return _bFirstSweepElimination;
            }
            set
            {
                if (value == null || _bFirstSweepElimination == value) return;
                KeyAndValue obj = BFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)value.Value);
                if (obj == null) return;

                _bFirstSweepElimination = obj;

                RaisePropertyChanged("BFirstSweepElimination");
                SetFirstSweepElimination(RGBType.B, _bFirstSweepElimination);
            }
        }

        /// <summary>
        /// 蓝色消影时间属性集合
        /// </summary>
        public ObservableCollection<KeyAndValue> BFirstSweepEliminationCollection
        {
            get
            {
                return _bFirstSweepEliminationCollection;
            }
            set
            {
                _bFirstSweepEliminationCollection = value;
                RaisePropertyChanged("BFirstSweepEliminationCollection");
            }
        }
        ObservableCollection<KeyAndValue> _bFirstSweepEliminationCollection = new ObservableCollection<KeyAndValue>();

        /// <summary>
        /// 红色灰度均匀性使能属性绑定
        /// </summary>
        public bool RGrayscaleUniformitySettingEn
        {
            get
            {
                return _rGrayscaleUniformitySettingEn;
            }
            set
            {
                // The encoding is inverted: true sends 0 and false sends 1 for bit 10 of word 2,
                // matching the decode in SetUCPropertyValue, which treats bit value 0 as enabled.
                if (_rGrayscaleUniformitySettingEn == value) return;
                _rGrayscaleUniformitySettingEn = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 2,
                    RGBType = RGBType.R,
                    StartBitIndex = 10,
                    EndBitIndex = 10,
                    Value = value ? 0 : 1
                });
                // The callback fires before PropertyChanged, but the field already holds the new
                // value when it does.
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("RGrayscaleUniformitySettingEn");
            }
        }
        bool _rGrayscaleUniformitySettingEn = false;

        /// <summary>
        /// 绿色灰度均匀性使能属性绑定
        /// </summary>
        public bool GGrayscaleUniformitySettingEn
        {
            get
            {
                return _gGrayscaleUniformitySettingEn;
            }
            set
            {
                // Green variant of the inverted bit-10 encoding.
                if (_gGrayscaleUniformitySettingEn == value) return;
                _gGrayscaleUniformitySettingEn = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 2,
                    RGBType = RGBType.G,
                    StartBitIndex = 10,
                    EndBitIndex = 10,
                    Value = value ? 0 : 1
                });
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("GGrayscaleUniformitySettingEn");
            }
        }
        bool _gGrayscaleUniformitySettingEn = false;

        /// <summary>
        /// 蓝色灰度均匀性使能属性绑定
        /// </summary>
        public bool BGrayscaleUniformitySettingEn
        {
            get
            {
                return _bGrayscaleUniformitySettingEn;
            }
            set
            {
                // Blue variant of the inverted bit-10 encoding.
                if (_bGrayscaleUniformitySettingEn == value) return;
                _bGrayscaleUniformitySettingEn = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 2,
                    RGBType = RGBType.B,
                    StartBitIndex = 10,
                    EndBitIndex = 10,
                    Value = value ? 0 : 1
                });
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("BGrayscaleUniformitySettingEn");
            }
        }
        bool _bGrayscaleUniformitySettingEn = false;

        /// <summary>
        /// 故障灯消除使能属性绑定
        /// </summary>
        public bool FailureLEDEliminationEn
        {
            get
            {
                return _failureLEDEliminationEn;
            }
            set
            {
                // Unlike the colour properties, this raises PropertyChanged before the change
                // request is built.
                if (_failureLEDEliminationEn == value) return;
                _failureLEDEliminationEn = value;

                RaisePropertyChanged("FailureLEDEliminationEn");

                // One request tagged RGBType.Mon for bit 11 of word 1, not inverted: true sends 1.
                // It is read back from the R part of that word only.
                var x = new UCPropertyNotifyModel
                {
                    Index = 1,
                    RGBType = RGBType.Mon,
                    StartBitIndex = 11,
                    EndBitIndex = 11,
                    Value = _failureLEDEliminationEn ? 1 : 0
                };

                UCPropertyNotify?.Invoke(new List<UCPropertyNotifyModel> { x });
            }
        }
        bool _failureLEDEliminationEn = false;

        /// <summary>
        /// 红色电流增益属性绑定
        /// </summary>
        public ushort RCurrentGain
        {
            get { return _rCurrentGain; }
            set
            {
                // Six-bit field, bits 5..0 of word 0, so values 0..63 line up with the 64-step
                // table from CreateDefineCurrentGainStepInfo.
                if (value == _rCurrentGain) return;
                _rCurrentGain = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                // Bit ranges run from high to low (5 down to 0), the same order that
                // GetBitsValue(x, 5, 0) uses when SetUCPropertyValue reads the gain back.
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 0,
                    RGBType = RGBType.R,
                    StartBitIndex = 5,
                    EndBitIndex = 0,
                    Value = value
                });
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("RCurrentGain");
                
                // When sync is on, the equality guard ends the recursion. Setting R to 10 sets G
                // to 10; G's setter then finds R unchanged and sets B to 10; B's setter finds R
                // and G unchanged; back in R, setting B is a no-op.
                if (SynAdjustEnable)
                {
                    GCurrentGain = value;
                    BCurrentGain = value;
                }
            }
        }
        /// <summary>
        /// 43 (0x2B) is also the level that GetDefaultGain reports for each colour.
        /// </summary>
        private ushort _rCurrentGain = 43;

        /// <summary>
        /// 绿色电流增益属性绑定
        /// </summary>
        public ushort GCurrentGain
        {
            get { return _gCurrentGain; }
            set
            {
                if (value == _gCurrentGain) return;
                _gCurrentGain = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 0,
                    RGBType = RGBType.G,
                    StartBitIndex = 5,
                    EndBitIndex = 0,
                    Value = value
                });
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("GCurrentGain");
                
                // Green variant; under sync it pulls red and blue to the same value.
                if (SynAdjustEnable)
                {
                    RCurrentGain = value;
                    BCurrentGain = value;
                }
            }
        }
        private ushort _gCurrentGain = 43;

        /// <summary>
        /// 蓝色电流增益属性绑定
        /// </summary>
        public ushort BCurrentGain
        {
            get { return _bCurrentGain; }
            set
            {
                if (value == _bCurrentGain) return;
                _bCurrentGain = value;

                List<UCPropertyNotifyModel> lst = new List<UCPropertyNotifyModel>();
                lst.Add(new UCPropertyNotifyModel
                {
                    Index = 0,
                    RGBType = RGBType.B,
                    StartBitIndex = 5,
                    EndBitIndex = 0,
                    Value = value
                });
                UCPropertyNotify?.Invoke(lst);

                RaisePropertyChanged("BCurrentGain");
                
                // Blue variant; under sync it pulls red and green to the same value.
                if (SynAdjustEnable)
                {
                    RCurrentGain = value;
                    GCurrentGain = value;
                }
            }
        }
        private ushort _bCurrentGain = 43;

        /// <summary>
        /// 同步调节启用属性绑定
        /// </summary>
        public bool SynAdjustEnable
        {
            get { return synAdjustEnable; }
            set
            {
                // Turning sync on does not align gains that differ already; only the next gain
                // change copies across.
                if (value == synAdjustEnable) return;
                synAdjustEnable = value;

                RaisePropertyChanged("SynAdjustEnable");
            }
        }
        private bool synAdjustEnable = false;
        #endregion

        #region Gain
        /// <summary>
        /// 电流增益
        /// </summary>
        public CurrentGainStepInfo GainStepInfo
        {
            // Raises PropertyChanged on every assignment, even when the same table is assigned
            // again.
            get { return _currentGainStepInfo; }
            set
            {
                _currentGainStepInfo = value;
                RaisePropertyChanged("GainStepInfo");
            }
        }
        #endregion

        #region Comand
        /// <summary>
        /// 去除坏点开关
        /// </summary>
        public RelayCommand RemoveBadPointSwitchCommand
        {
            get
            {
                // Created on first access and reused after that, so bindings always get the same
                // command instance.
                if (_removeBadPointSwitchCommand == null)
                {
                    _removeBadPointSwitchCommand = new RelayCommand(()=>HandleRemoveBadPointSwitch(), false);
                }
                return _removeBadPointSwitchCommand;
            }
        }

        /// <summary>
        /// 处理去除坏点开关
        /// </summary>
        private void HandleRemoveBadPointSwitch()
        {
            // Without an accessor nothing is sent. Otherwise three stages follow in order: every
            // register group of the selected chip, six blanking-select writes, then a last write
            // of 0x54 or 0x55 to 0x020001A9, chosen by FailureLEDEliminationEn.
            if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor == null)
            {
                return;
            }
            PackageResult packageResult = PackageResult.Normal;
            // The selected chip must be a ChipAbstract<Chip_MBI5051B_ND_Capability>, or the cast
            // throws. Its Register list, not this view model's RegisterList, is the data source
            // here.
            List<RegisterModel> registerList = ((ChipAbstract<Chip_MBI5051B_ND_Capability>)CommonConstValue.Instance.ReceiverCardInstance.ChipList[CommonConstValue.Instance.ReceiverCardInstance.SelectChipModelIndex]).Register;
            for(int i = 0; i < registerList.Count; i++)
            {
                List<Register> registers = registerList[i].Registers;
                byte[] dataThreeBytes = ChipRegisterHelper.GetSpecialGroupBytes(registers);
                // Addresses step by 8192 (0x2000) per group: group 0 goes to 0x37000400, group 1
                // to 0x37002400 and group 2 to 0x37004400.
                packageResult = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = (uint)(0x37000400 + i * 8192),
                    DataThree = dataThreeBytes
                }, true);
                // The first failed group shows the error and returns. Later groups and all
                // blanking writes are skipped, while groups already sent stay applied.
                if (packageResult != PackageResult.Normal)
                {
                    NovaMessageBox.ShowError(LangStrResource.ModeBase.GetLangStrEx("去除坏点失败", "Chip_RemoveFail"));
                    return;
                }
            }
            //决定失灵灯消隐使能的寄存器
            //字0x9 bit8 ele_en_R
            //字0x9 bit11 ele_en_G
            //字0xB bit8 ele_en_B
            //取消消隐选择寄存器0x1b Data[247]
            byte data;
            // The same byte, 0x08 or 0x00, is the last byte of all six writes that follow.
            if (FailureLEDEliminationEn)
            {
                data = 0x08;
            }else
            {
                data = 0x00;
            }
            // All six writes go to the same address and differ only in their leading bytes. Each
            // is sent even if an earlier one failed, because the results are checked together
            // afterwards.
            PackageResult packageResult1 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x09, 0x00, 0x00, 0x1B, 0xf7, data }
                }, true);
            PackageResult packageResult2 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x0B, 0x00, 0x00, 0x1B, 0xf7, data }
                }, true);
            PackageResult packageResult3 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x0D, 0x00, 0x00, 0x1B, 0xf7, data }
                }, true);
            //失灵灯消隐选择寄存器0x37 Data[247]
            PackageResult packageResult4 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x89, 0x0E, 0x20, 0x37, 0xf7, data }
                }, true);
            PackageResult packageResult5 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x8B, 0x0E, 0x20, 0x37, 0xf7, data }
                }, true);
            PackageResult packageResult6 = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x010000B5,
                    DataThree = new byte[] { 0x8D, 0x0E, 0x20, 0x37, 0xf7, data }
                }, true);
            // The message names the first failed send's description. After the message, execution
            // continues to the read-back write.
            if (packageResult1 != PackageResult.Normal || packageResult2 != PackageResult.Normal || packageResult3 != PackageResult.Normal
                || packageResult4 != PackageResult.Normal || packageResult5 != PackageResult.Normal || packageResult6 != PackageResult.Normal)
            {
                PackageResult failResult = new[] { packageResult1, packageResult2, packageResult3, packageResult4, packageResult5, packageResult6 }.First(x => x != PackageResult.Normal);
                // The status text is shown in a splash for one second while Thread.Sleep blocks
                // the calling thread; execution then continues with the read-back write.
                Splasher.Status = LangStrResource.ModeBase.GetLangStrEx(string.Format("发送失败，{0}", failResult.Description()), "Device_SendFialPleaseLink");
                Splasher.Show(typeof(WaitWindow), false, null);
                Thread.Sleep(1000);
                Splasher.Close();
            }
            //Mon RGB 故障行应用于读回
            ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
            new PackageRequestV3
            {
                ScanboardAddr = 0x020001A9,
                DataThree = new[] { (byte)(0x54 | (FailureLEDEliminationEn ? 1 : 0) ) }
            }, true);
        }

        /// <summary>
        /// 去除坏点命令
        /// </summary>
        public RelayCommand RemoveBadPointsCommand
        {
            get
            {
                if (_removeBadPointsCommand == null)
                {
                    // Created on first access and reused, like the switch command.
                    _removeBadPointsCommand = new RelayCommand(()=>HandleRemoveBadPoint(), false);
                }
                return _removeBadPointsCommand;
            }
        }
        /// <summary>
        /// 关联的寄存器模型集合
        /// </summary>
        public List<RegisterModel> ListTransfer { get; set; }

        /// <summary>
        /// 设置去除坏点命令
        /// </summary>
        private void HandleRemoveBadPoint()
        {
            // Both the accessor and the current chip selection must exist; if either is missing,
            // the method returns without any message.
            if (ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor == null || ChipCommon.ConstValue.NowSelectChipCommon == null) return;
            byte[] regBytes = GetRemoveBad3720_5000RegsBytes();
            PackageResult packageResult = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(
                new PackageRequestV3
                {
                    ScanboardAddr = 0x37205000,
                    DataThree = regBytes
                }, true);
            // A failed send, or an empty block when the register list is not three words, stops
            // here with an error instead of configuring the bad points.
            if (packageResult != PackageResult.Normal || regBytes.Length == 0)
            {
                NovaMessageBox.ShowError(LangStrResource.ModeBase.GetLangStrEx("去除坏点失败", "Chip_RemoveFail"));
                return;
            }
            // Only after the first block has been sent does GetBadPoint set bit 15 of word 1 and
            // pack words 0 and 1; the resulting list goes to the helper.
            List<byte[]> regsBytesList = GetBadPoint();
            _getBadPointHelper.OnButtonSetConfig(regsBytesList);
        }
        #endregion

        #region 去除坏点
        /// <summary>
        /// 供自动去除坏点功能调用的获取相关寄存器的方法
        /// </summary>
        /// <returns></returns>
        private List<byte[]> GetBadPoint()
        {
            List<byte[]> regsBytesList = new List<byte[]>();
            // Returns an empty list unless exactly three registers are held, and changes nothing
            // in that case.
            if (RegisterList == null || RegisterList.Count != 3) return regsBytesList;
            //将注册版的gProData[1]bit15置为1
            RegisterList[1].R = UIntOperation.SetBitsValue(RegisterList[1].R, 15, 15, 1);
            RegisterList[1].G = UIntOperation.SetBitsValue(RegisterList[1].G, 15, 15, 1);
            RegisterList[1].B = UIntOperation.SetBitsValue(RegisterList[1].B, 15, 15, 1);
            // Only words 0 and 1 are packed; the third register is not part of this block.
            byte[] bytes = ChipRegisterHelper.GetSpecialGroupBytes(new List<Register> {RegisterList[0], RegisterList[1] });
            regsBytesList.Add(bytes);
            return regsBytesList;
        }

        /// <summary>
        /// 去除坏点切换获取去除坏点的寄存器内容
        /// </summary>
        /// <returns>去除坏点切换的寄存器内容</returns>
        private byte[] GetRemoveBad3720_5000RegsBytes()
        {
            // An empty array signals HandleRemoveBadPoint to show its error.
            if (RegisterList == null || RegisterList.Count != 3)
            {
                return new byte[0];
            }

            // Starts from the receiver card's full CBB block and then patches fixed offsets, so
            // every byte not set below keeps the value from that block.
            var regsBytes = NormalSingleton<ScanBoardAccessor.ReceiverCardOperate>.Instance.ScanboardCbbData(CommonConstValue.Instance.ReceiverCardInstance, false);
            // Each word is split low byte first, and & 0x7F clears bit 15 of the high byte. For
            // example, an R of 0x8123 gives 0x23 at offset 16 and 0x01 at offset 17.
            regsBytes[16] = (byte)UIntOperation.GetBitsValue(RegisterList[1].R, 7, 0);
            regsBytes[17] = (byte)(UIntOperation.GetBitsValue(RegisterList[1].R, 15, 8) & 0x7F);
            regsBytes[18] = (byte)UIntOperation.GetBitsValue(RegisterList[1].G, 7, 0);
            regsBytes[19] = (byte)(UIntOperation.GetBitsValue(RegisterList[1].G, 15, 8) & 0x7F);
            regsBytes[20] = (byte)UIntOperation.GetBitsValue(RegisterList[1].B, 7, 0);
            regsBytes[21] = (byte)(UIntOperation.GetBitsValue(RegisterList[1].B, 15, 8) & 0x7F);

            // 16-bit values are stored low byte first in adjacent offsets. ShiftUnitCount is
            // written to two places, 62/63 and 76/77, and TotalGclkUintCountPerScan to 91/92 and
            // 111/112.
            regsBytes[62] = (byte)_receiverCard.ConstData.CapabilityParam.ShiftUnitCount;
            regsBytes[63] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);
            regsBytes[76] = (byte)_receiverCard.ConstData.CapabilityParam.ShiftUnitCount;
            regsBytes[77] = (byte)(_receiverCard.ConstData.CapabilityParam.ShiftUnitCount >> 8);
            regsBytes[91] = (byte)_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan;
            regsBytes[92] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            // The shift operator requires integer operands, so this is an integer quotient, and a
            // DclkUnitCycle of zero would throw DivideByZeroException. For example, 1000 / 3 gives
            // 333 (0x014D), stored as 0x4D then 0x01.
            regsBytes[93] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            regsBytes[94] = (byte)((_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle) >> 8);
            regsBytes[105] = (byte)(_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle);
            regsBytes[106] = (byte)((_receiverCard.ConstData.DecodeParamCBB.BlankTime / _receiverCard.ConstData.CapabilityParam.DclkUnitCycle) >> 8);
            regsBytes[111] = (byte)_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan;
            regsBytes[112] = (byte)(_receiverCard.ConstData.CapabilityParam.TotalGclkUintCountPerScan >> 8);
            regsBytes[117] = (byte)_receiverCard.ConstData.CapabilityParam.GclkCountPerScan;
            regsBytes[118] = (byte)(_receiverCard.ConstData.CapabilityParam.GclkCountPerScan >> 8);

            //GH/GV 广播
            regsBytes[123] = 0x03; 
            //锁ABCD clock
            regsBytes[140] = 0x07;

            //sclk
            regsBytes[230] = 0x22;
            // The block from ScanboardCbbData must be at least 232 bytes long, or these writes
            // throw IndexOutOfRangeException.
            regsBytes[231] = 0x00;
            return regsBytes;
        }
        #endregion 去除坏点 

        #region 低灰消除属性设置
        /// <summary>
        /// 初始红色低灰消除属性字典集合
        /// </summary>
        private void InitREliminateAfterLowCollection()
        {
            // Clearing first means a repeated call rebuilds the lists instead of growing them.
            // Each colour gets its own equal but separate items.
            REliminateAfterLowCollection.Clear();
            GEliminateAfterLowCollection.Clear();
            BEliminateAfterLowCollection.Clear();
            // i runs from 7 to 15 and gives nine entries. i = 7 maps to Key 1 with Value 0, and i
            // = 8..15 map to Keys 2..9 with Values 8..15. Values 1..7 therefore never appear in
            // the lists.
            for (int i = 7; i < 16; i++)
            {
                byte value;
                if (i < 8)
                {
                    value = 0;
                }
                else
                {
                    value = (byte)i;
                }
                KeyAndValue eliminateAfterLow = new KeyAndValue { Key = i - 6, Value = value, DispalyName = (i - 6).ToString() };
                REliminateAfterLowCollection.Add(eliminateAfterLow);

                KeyAndValue eliminateAfterLowG = new KeyAndValue { Key = i - 6, Value = value, DispalyName = (i - 6).ToString() };
                GEliminateAfterLowCollection.Add(eliminateAfterLowG);

                KeyAndValue eliminateAfterLowB = new KeyAndValue { Key = i - 6, Value = value, DispalyName = (i - 6).ToString() };
                BEliminateAfterLowCollection.Add(eliminateAfterLowB);
            }
        }

        /// <summary>
        /// 此接收卡模块 的电流曲线， 默认是43(0X2B)
        /// </summary>
        private CurrentGainStepInfo CreateDefineCurrentGainStepInfo()
        {
            // Builds 64 steps keyed by register value 0..63, in two linear pieces. The lower piece
            // divides by 256 and the upper piece divides by 65.
            CurrentGainStepInfo stepInfo = new CurrentGainStepInfo();
            stepInfo.TotalStep = 64;
            for (int i = 0; i < stepInfo.TotalStep; i++)
            {
                RegistorGainMapping map = new RegistorGainMapping();
                map.RegistorValue = i;
                if (i <= 31)
                {
                    // For example, i = 0 gives 32/256 = 0.125 and i = 31 gives 125/256 ≈ 0.488.
                    map.CurrentGain = (i * 3 + 32) / 256f;
                }
                else
                {
                    // For example, i = 32 gives 33/65 ≈ 0.508, the default 43 gives 66/65 ≈ 1.015,
                    // and i = 63 gives 126/65 ≈ 1.938.
                    map.CurrentGain = ((i - 32) * 3 + 33) / 65f;
                }
                stepInfo.GainStepMapping.Add(i, map);
            }

            return stepInfo;
        }

        /// <summary>
        /// 更新低灰消除属性
        /// </summary>
        /// <param name="registers"></param>
        private void UpdateEliminateAfterLow(List<Register> registers)
        {
            // With fewer than two registers nothing is decoded and the current selections stay.
            if (registers == null || registers.Count < 2) return;

            //获取红色低灰属性值
            ushort data = (ushort)registers[0].R;
            // Bit 15 of word 0 shifted right by 12 becomes 0x08, so value is 8 when the bit is set
            // and 0 when it is clear.
            byte value = (byte)((data & 0x8000) >> 12);
            data = (ushort)registers[1].R;
            // Combines 8 or 0 with the 0..7 code from word 1. For example, word 0 = 0x8000 and
            // word 1 = 0x2010 give 8 | 6 = 14, the entry with Key 8. With bit 15 clear, only code
            // 0 finds an entry; any other code leaves the selection unchanged.
            value = (byte)((value & 0x08) | GetEliminateAfterLow(data));

            var rEliminateAfterLow = REliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (rEliminateAfterLow != null)
            {
                // Writes the backing field directly and raises only PropertyChanged, so decoding
                // does not send the value back out through UCPropertyNotify.
                _rEliminateAfterLow = rEliminateAfterLow;
                RaisePropertyChanged("REliminateAfterLow");
            }

            //获取绿色低灰属性值
            data = (ushort)registers[0].G;
            value = (byte)((data & 0x8000) >> 12);
            data = (ushort)registers[1].G;
            value = (byte)((value & 0x08) | GetEliminateAfterLow(data));

            var gEliminateAfterLow = GEliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (gEliminateAfterLow != null)
            {
                _gEliminateAfterLow = gEliminateAfterLow;
                RaisePropertyChanged("GEliminateAfterLow");
            }

            //获取蓝色低灰属性值
            data = (ushort)registers[0].B;
            value = (byte)((data & 0x8000) >> 12);
            data = (ushort)registers[1].B;
            value = (byte)((value & 0x08) | GetEliminateAfterLow(data));

            var bEliminateAfterLow = BEliminateAfterLowCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (bEliminateAfterLow != null)
            {
                _bEliminateAfterLow = bEliminateAfterLow;
                RaisePropertyChanged("BEliminateAfterLow");
            }
        }

        /// <summary>
        /// 获取低灰消除属性
        /// </summary>
        private byte GetEliminateAfterLow(ushort data)
        {
            // The mask keeps bits 13, 12 and 4, and the result is bits 13..12 plus 4 when bit 4 is
            // set. For example, 0x2010 gives 2 + 4 = 6. All eight bit combinations are listed, and
            // the default handles 0x0000.
            int value = (data & 0x3010);
            switch (value)
            {
                case 0x3010:
                    return 7;
                case 0x2010:
                    return 6;
                case 0x1010:
                    return 5;
                case 0x0010:
                    return 4;
                case 0x3000:
                    return 3;
                case 0x2000:
                    return 2;
                case 0x1000:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 设置低灰消除属性
        /// </summary>
        private void SetEliminateAfterLow(RGBType rgbType, KeyAndValue eliminateAfterLow)
        {
            // This is the inverse of the decode: values above 7 set bit 15 of word 0, and bit 2 of
            // the value drives bit 4 of word 1. For example, Value 14 sends 1 for bit 15 and 1 for
            // bit 4.
            var x = new UCPropertyNotifyModel
            {
                Index = 0,
                RGBType = rgbType,
                StartBitIndex = 15,
                EndBitIndex = 15,
                Value = (byte)eliminateAfterLow.Value > 7 ? 1 : 0
            };
            UCPropertyNotify?.Invoke(new List<UCPropertyNotifyModel> { x });

            // The full value is passed for bits 13..12. For Value 14 its low two bits, 2, are what
            // the decode later reads from those bits, and fitting the value into the field is left
            // to the callback's handler.
            var y = new UCPropertyNotifyModel
            {
                Index = 1,
                RGBType = rgbType,
                StartBitIndex = 13,
                EndBitIndex = 12,
                Value = Convert.ToUInt16(eliminateAfterLow.Value)
            };
            UCPropertyNotify?.Invoke(new List<UCPropertyNotifyModel> { y });

            // Three separate callback calls are made, each with a one-item list, instead of one
            // list of three.
            var z = new UCPropertyNotifyModel
            {
                Index = 1,
                RGBType = rgbType,
                StartBitIndex = 4,
                EndBitIndex = 4,
                Value = (((byte)eliminateAfterLow.Value) & 0x04) == 0x04 ? 1 : 0
            };
            UCPropertyNotify?.Invoke(new List<UCPropertyNotifyModel> { z });
        }
        #endregion

        #region 消影时间设置属性
        /// <summary>
        /// 初始消影时间属性字典集合
        /// </summary>
        private void InitFirstSweepEliminationCollection()
        {
            // Clearing first keeps the lists from growing on a repeated call.
            RFirstSweepEliminationCollection.Clear();
            GFirstSweepEliminationCollection.Clear();
            BFirstSweepEliminationCollection.Clear();
            // Eight entries with Key = Value = i, shown as i × 5 ns, which gives 0 ns to 35 ns in
            // steps of 5.
            for (int i = 0; i < 8; i++)
            {
                byte value = (byte)i;
                KeyAndValue firstSweepEliminationR = new KeyAndValue { Key = value, Value = value, DispalyName = (i * 5).ToString()+"ns" };
                RFirstSweepEliminationCollection.Add(firstSweepEliminationR);

                KeyAndValue firstSweepEliminationG = new KeyAndValue { Key = value, Value = value, DispalyName = (i * 5).ToString() + "ns" };
                GFirstSweepEliminationCollection.Add(firstSweepEliminationG);

                KeyAndValue firstSweepEliminationB = new KeyAndValue { Key = value, Value = value, DispalyName = (i * 5).ToString() + "ns" };
                BFirstSweepEliminationCollection.Add(firstSweepEliminationB);
            }
        }

        /// <summary>
        /// 获取消影时间设置属性
        /// </summary>
        private void UpdateFirstSweepElimination(List<Register> registers)
        {
            //获取红色消影时间属性值
            byte value = (byte)UIntOperation.GetBitsValue(registers[1].R, 3, 1);
            // Callers must pass at least two registers; SetAllRegisterToNormalMode ensures three.
            // Like the low-gray decode, this sets backing fields and raises PropertyChanged only,
            // sending nothing.
            var rFirstSweepElimination = RFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (rFirstSweepElimination != null)
            {
                _rFirstSweepElimination = rFirstSweepElimination;
                RaisePropertyChanged("RFirstSweepElimination");
            }

            //获取绿色消影时间属性值
            value = (byte)UIntOperation.GetBitsValue(registers[1].G, 3, 1);
            var gFirstSweepElimination = GFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (gFirstSweepElimination != null)
            {
                _gFirstSweepElimination = gFirstSweepElimination;
                RaisePropertyChanged("GFirstSweepElimination");
            }

            //获取蓝色消影时间属性值
            value = (byte)UIntOperation.GetBitsValue(registers[1].B, 3, 1);

            var bFirstSweepElimination = BFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == value);
            if (bFirstSweepElimination != null)
            {
                _bFirstSweepElimination = bFirstSweepElimination;
                RaisePropertyChanged("BFirstSweepElimination");
            }
        }

        /// <summary>
        /// 设置消影时间设置属性
        /// </summary>
        private void SetFirstSweepElimination(RGBType rgbType, KeyAndValue firstSweepElimination)
        {
            // Writes the 0..7 value into bits 3..1 of word 1. For example, the 15 ns entry sends
            // Value 3.
            var x = new UCPropertyNotifyModel
            {
                Index = 1,
                RGBType = rgbType,
                StartBitIndex = 3,
                EndBitIndex = 1,
                Value = (byte)firstSweepElimination.Value
            };
            UCPropertyNotify?.Invoke(new List<UCPropertyNotifyModel> { x });
        }
        #endregion 消影时间设置属性

        #region 公共方法

        /// <summary>
        /// 更新字典集合
        /// </summary>
        public void UpdateDataFromRecvcard()
        {
        }

        public void SetAllRegisterToNormalMode(List<Register> registers)
        {
            // Lists with fewer than three registers are ignored completely, and the previous list
            // stays in use.
            if (registers == null || registers.Count < 3) return;

            // Stored before the loop because SetUCPropertyValue decodes low-gray values from
            // _registerList and sends _registerList.
            _registerList = registers;

            // Each register goes through SetUCPropertyValue, so with real-time sending on, the
            // whole list can be sent once per register.
            foreach (Register register in registers)
            {
                SetUCPropertyValue(register);
            }
            // A final decode after every word has been applied, so the shown selections match the
            // complete list.
            UpdateEliminateAfterLow(registers);
            UpdateFirstSweepElimination(registers);
                
        }

        public void SetGainInfo(GainInfo gainInfo)
        {
            // A null argument is ignored and the previous GainInfo stays.
            if (gainInfo == null) return;

            _gainInfo = gainInfo;
            // Sync is set before the gains, so with sync on the last gain wins. For example, R =
            // 10, G = 20 and B = 30 end as 30 for all three, because each setter copies its value
            // to the other two colours.
            SynAdjustEnable = _gainInfo.IsSynAdjust;
            RCurrentGain = (ushort)_gainInfo.RGain;
            GCurrentGain = (ushort)_gainInfo.GGain;
            BCurrentGain = (ushort)_gainInfo.BGain;
        }

        public GainInfo GetGainInfo()
        {
            // Created on demand. Otherwise the instance given to SetGainInfo is updated in place,
            // which also changes the caller's object.
            if (_gainInfo == null)
            {
                _gainInfo = new GainInfo();
            }

            _gainInfo.IsSynAdjust = SynAdjustEnable;
            _gainInfo.RGain = RCurrentGain;
            _gainInfo.GGain = GCurrentGain;
            _gainInfo.BGain = BCurrentGain;

            return _gainInfo;
        }

        /// <summary>
        /// 按照registers的键值赋值相关属性
        /// </summary>
        /// <param name="register"></param>
        public void SetUCPropertyValue(Register register)
        {
            // Register.Index is 1-based, and values below 1 are ignored. An index above 3 reaches
            // the default case but can still trigger the real-time send.
            if (register == null || register.Index < 1) return;

            int index = register.Index - 1;

            //先更新分光FlowData2的数据EliminateAfterLow，再更新分光FlowData1的数据，否则EliminateAfterLow获得的数值不正确
            UpdateEliminateAfterLow(_registerList);
            // The switch assigns through the public setters, so each changed value also sends its
            // own change request, while unchanged values send nothing.
            switch (index)
            {
                // Word 0 holds the three six-bit gains in bits 5..0; with sync on, the last
                // assignment (blue) decides all three.
                case 0://更新FlowData1
                        //更新红色电流增益属性值
                    RCurrentGain = (ushort)UIntOperation.GetBitsValue(register.R, 5, 0);
                    //更新绿色电流增益属性值
                    GCurrentGain = (ushort)UIntOperation.GetBitsValue(register.G, 5, 0);
                    //更新蓝色电流增益属性值
                    BCurrentGain = (ushort)UIntOperation.GetBitsValue(register.B, 5, 0);
                    break;
                case 1://更新FlowData2

                    // Read from the R part of the word only.
                    FailureLEDEliminationEn = UIntOperation.GetBitsValue(register.R, 11, 11) > 0;

                    // If no entry matches, FirstOrDefault returns null, which the setter ignores
                    // and so keeps the previous selection.
                    RFirstSweepElimination = RFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)UIntOperation.GetBitsValue(register.R, 3, 1));
                    GFirstSweepElimination = GFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)UIntOperation.GetBitsValue(register.G, 3, 1));
                    BFirstSweepElimination = BFirstSweepEliminationCollection.FirstOrDefault(x => (byte)x.Value == (byte)UIntOperation.GetBitsValue(register.B, 3, 1));
                    // Copies the flag to every linked view. Each DataContext must be a
                    // UC_MBI5051B_ND_ExtendViewModel, or the cast throws, and each target's setter
                    // sends through its own callback.
                    if (ListTransfer!=null)
                    {
                        for (int k = 0; k < ListTransfer.Count; k++)
                        {
                            var uc_Resister = ListTransfer[k].UC_Resister;
                            UC_MBI5051B_ND_ExtendViewModel vm = (UC_MBI5051B_ND_ExtendViewModel)uc_Resister.DataContext;
                            vm.FailureLEDEliminationEn = FailureLEDEliminationEn;
                        }
                    }
                    break;
                // Word 2 bit 10 is inverted on read, just as the setters invert it on write: bit
                // value 0 means enabled.
                case 2://更新FlowData4
                       //更新红色灰度均匀性使能属性值
                    RGrayscaleUniformitySettingEn = UIntOperation.GetBitsValue(register.R, 10, 10) == 0;
                    //更新绿色灰度均匀性使能属性值
                    GGrayscaleUniformitySettingEn = UIntOperation.GetBitsValue(register.G, 10, 10) == 0;
                    //更新蓝色灰度均匀性使能属性值
                    BGrayscaleUniformitySettingEn = UIntOperation.GetBitsValue(register.B, 10, 10) == 0;
                    
                    break;
                default: break;
            }

            // Sending needs all four conditions: real-time sending is on, a chip list exists, no
            // edit is in progress, and at least one device is selected. The whole _registerList is
            // sent, not only the changed word.
            if (CommonConstValue.Instance.IsDriverChipParamsSendRealTime && CommonConstValue.Instance.ReceiverCardInstance.ChipList != null
                && !Common.Params.ConstValue.Instance.IsEditing && Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count > 0)
            {
                if (_registerList != null)
                {
                    IChipCommon chip = (IChipCommon)CommonConstValue.Instance.ReceiverCardInstance.ChipList[CommonConstValue.Instance.ReceiverCardInstance.SelectChipModelIndex];
                    var package = ChipRegisterHelper.GetSpecialGroupPackage(_registerList, chip);
                    ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(package, true);
                    // For the Fre6Bit frequency version, a second package from GetFramChage
                    // follows the register package.
                    if(chip.ChipPlugin.VsFreqVersion == FreVerionEnum.Fre6Bit)
                    {
                        var package1 = ChipRegisterHelper.GetFramChage();
                        ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(package1, true);
                    }
                }
            }
        }


        #endregion

        public RelayCommand BtnSettingDefault
        {
            get
            {
                if (_btnSettingDefault == null)
                {
                    _btnSettingDefault = new RelayCommand(() =>
                    {
                        // Acts on whatever list RegisterList holds when the command runs.
                        SetRegisterDefaultValue(RegisterList);
                    }, false);
                }
                return _btnSettingDefault;
            }
        }
        private void SetRegisterDefaultValue(List<Register> registers)
        {
            // A null or empty list only writes a debug log entry; nothing is changed.
            if (registers == null || registers.Count == 0)
            {
                Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo() { Caption = "MBI5051B_ND芯片RegisterList为空", Content="Function = OnRestoreDefault" , ErrLevel = Common.Log.ErrLevel.DEBUG });
                return;
            }

            // The chip type of the first module decides which default receiver card is loaded, so
            // ModuleInfos must have at least one entry.
            var moduleChipType = ModuleChipTypeHelpher.Parse(CommonConstValue.Instance.ReceiverCardInstance.ConstData.CabinetConstructionInfo.ModuleInfos[0].DriverChipType);
            var constData = FourthChipLoader.GetFourthGenerationReceiverCard(moduleChipType);

            if (constData == null)
            {
                Common.Log.LogHelper.WriteLog(new Common.Log.MsgInfo() { Caption = "MBI5051B_ND芯片未拿到默认接收卡对象", Content = "Function = SetRegisterDefaultValue", ErrLevel = Common.Log.ErrLevel.DEBUG });
                return;
            }
            // These three bits come from the live const data before anything is overwritten: group
            // 0 Red bit 7, group 0 Green bit 6 and group 1 Red bit 10.
            uint oldMutiplier = UIntOperation.GetBitsValue(_recieverConstData.ChipRegisterGroups[0].Red, 7, 7);
            uint oldCounter0ToCounter5 = UIntOperation.GetBitsValue(_recieverConstData.ChipRegisterGroups[0].Green, 6, 6);
            uint oldClkEdge2 = UIntOperation.GetBitsValue(_recieverConstData.ChipRegisterGroups[1].Red, 10, 10);
            var groups = constData.ConstData.ChipRegisterGroups;
            // Only as many registers as both sides have are copied. For example, three registers
            // and four default groups copy three, and registers beyond the groups keep their
            // values.
            int length = Math.Min(registers.Count, groups.Length);

            for (int i = 0; i < length; i++)
            {
                // V takes the VRed value of the default group.
                registers[i].R = groups[i].Red;
                registers[i].G = groups[i].Green;
                registers[i].B = groups[i].Blue;
                registers[i].V = groups[i].VRed;
            }

            // Writes the saved bits back after the copy so that the restore keeps them.
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Mon, 0, 7, 7, oldMutiplier);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Mon, 0, 6, 6, oldCounter0ToCounter5);
            WriteRegisterHelper.WriteReceiverRegister(_receiverCard, RGBType.Mon, 1, 10, 10, oldClkEdge2);
            // Refreshes every property from the restored list. The success message then shows
            // without checking whether the list had the three registers needed to refresh.
            SetAllRegisterToNormalMode(registers);
            NovaMessageBox.Show(LangStrResource.ModeBase.GetLangStrEx("恢复默认值成功!", "Chip_RestoreDefaultSuccess"));
        }

        /// <summary>
        /// The explicit interface member and GetGainStepInfo both build a new table on each call.
        /// </summary>
        CurrentGainStepInfo IChipCurrentGain.CreateDefineCurrentGainStepInfo()
        {
            return CreateDefineCurrentGainStepInfo();
        }

        /// <summary>
        /// Returns a new table on each call; it does not return GainStepInfo.
        /// </summary>
        public CurrentGainStepInfo GetGainStepInfo()
        {
            return CreateDefineCurrentGainStepInfo();
        }

        public DefaultGain GetDefaultGain()
        {
            // Level 43 for each colour matches the initial values of the three gain fields.
            return new DefaultGain() { RLevel = 43, GLevel = 43, BLevel = 43 };
        }
    }
}
