// 宿主插件公共库的替身（stand-in）：芯片插件基类、频点参数页基类与宿主登记的数据，只含本插件调用的成员。
using System;
using System.Collections.Generic;
using System.Linq;
using ChipCommon.ConstValues;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Common.Public.Enums;
using Common.SmartSetting.CommonData;
using GalaSoft.MvvmLight;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Attributes;
using Nova.SampleFrameWork.Common;
using RegisterWord = ChipCommon.Model.Register;

namespace Nova.PDLayer.Plugins.ChipCommon
{
    public class CommonConstValue : NormalSingleton<CommonConstValue>
    {
        /// <summary>
        /// 宿主当前的接收卡，宿主在创建插件和页面模型之前设置
        /// </summary>
        public ReceiverCard ReceiverCardInstance { get; set; }
        /// <summary>
        /// 宿主是否正在发送
        /// </summary>
        public bool IsSending { get; set; }
        /// <summary>
        /// 芯片参数是否实时发送
        /// </summary>
        public bool IsDriverChipParamsSendRealTime { get; set; }
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ChipPluginAttribute : Attribute
    {
        public ChipPluginAttribute(string chipName, string chipId, bool isEnabled, string version, string displayName)
        {
            ChipName = chipName;
            ChipId = chipId;
            IsEnabled = isEnabled;
            Version = version;
            DisplayName = displayName;
        }

        public string ChipName { get; }
        public string ChipId { get; }
        public bool IsEnabled { get; }
        public string Version { get; }
        public string DisplayName { get; }
        public FreVerionEnum VsFreqVersion { get; set; }
        public string MainFrmDllFullName { get; set; }
        public string AddFrequencyFullName { get; set; }
        public string UpdateCapabilityFullName { get; set; }
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Abstracts
{
    /// <summary>
    /// 频点参数页模型基类
    /// </summary>
    public class Chip_CapabilityBaseV2_1 : ViewModelBase
    {
        protected ReceiverCard _receiverCard;
        private int _refreshRate;
        private decimal _brightEfficiency;

        public List<RegisterWord> Registers { get; set; }
        public AddFrequencyModel FrequencyModel { get; set; }

        /// <summary>
        /// 刷新率
        /// </summary>
        public int RefreshRate
        {
            get { return _refreshRate; }
            set { _refreshRate = value; RaisePropertyChanged(nameof(RefreshRate)); }
        }

        /// <summary>
        /// 亮度效率
        /// </summary>
        public decimal BrightEfficiency
        {
            get { return _brightEfficiency; }
            set { _brightEfficiency = value; RaisePropertyChanged(nameof(BrightEfficiency)); }
        }

        public virtual void Init(object chipTemp, List<RegisterWord> regs, AddFrequencyModel frequencyModel, bool isFirst = true)
        {
            Registers = regs;
            FrequencyModel = frequencyModel;
            _receiverCard = CommonConstValue.Instance.ReceiverCardInstance;
        }

        protected virtual void InitDclkItemList() { }
        protected virtual void InitDclkPhaseItemList() { }
        public virtual void SaveUIParamToReceiverCard() { }
        protected virtual void SaveRowBlankingTime() { }
        protected virtual void SaveCtrEndPoint() { }
        protected virtual void SaveRowChangPoint() { }
        public virtual void UpdateReceiverCardToUIParam() { }
        protected virtual void UpdateRowBlankingTime() { }
        public virtual void SetControlRed() { }
        public virtual void SetControlStatus() { }
        public virtual void UpdateCapability(float vsfreq = -1) { }
        public virtual void SetScanCountToRegister(List<RegisterWord> registers, ushort index = 0, byte startBit = 5, byte endBit = 0) { }

        public virtual AddFrequencyModel GetFrequencyModel()
        {
            return FrequencyModel;
        }

        internal Chip_CapabilityBaseV2_1 Copy()
        {
            return (Chip_CapabilityBaseV2_1)MemberwiseClone();
        }
    }

    /// <summary>
    /// 芯片插件基类：每个频点一份参数页模型、一份寄存器与一个帧频
    /// </summary>
    public class ChipAbstract<T> : IChipCommon where T : Chip_CapabilityBaseV2_1, new()
    {
        public List<T> CardParam { get; } = new List<T>();
        public List<RegisterModel> Register { get; } = new List<RegisterModel>();
        public List<AddFrequencyModel> FrequencyDefaults { get; } = new List<AddFrequencyModel>();
        public int SelectIndex { get; set; } = -1;

        public ChipPluginAttribute ChipPlugin
        {
            get { return (ChipPluginAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ChipPluginAttribute)); }
        }

        public virtual float VsFreqVersion
        {
            get { return 0; }
        }

        /// <summary>
        /// 宿主卸载插件时调用
        /// </summary>
        public void ClearReferences()
        {
            ClearCardParamReferences();
            ClearRegisterVMReferences();
        }

        protected virtual void ClearCardParamReferences() { }
        protected virtual void ClearRegisterVMReferences() { }
        protected virtual void UpdateGrainSync() { }
        public virtual void SynAllFreParam(ReceiverParamEnum obj) { }
        public virtual void EditItem(AddFrequencyModel addFrequencyModel) { }
        public virtual void IReplace02Address(ref byte[] data, bool isSmartMode = false) { }
        public virtual void IReplacecbbAddress(byte[] data, bool isSmartMode = false) { }
        public virtual void UpdateScanParamBeforeReturnScanSetting(ReceiverCard receiverCard) { }

        public virtual object UpdateCapability<T1>(params object[] param)
        {
            return null;
        }

        public virtual bool FilledModuleInfoToScanBoardProperty()
        {
            return true;
        }

        public virtual bool UpdateScanBoardParamAfterScanSetting(AutoSetStepParam param)
        {
            return true;
        }

        public virtual bool UpdateScanBoardParamAfterDistributionFinish(AutoSetStepParam param)
        {
            return true;
        }

        private static RegisterWord CopyRegister(int index, uint r, uint g, uint b, uint v)
        {
            return new RegisterWord { Index = index, R = r, G = g, B = b, V = v };
        }

        /// <summary>
        /// 新增频点：参数页模型为新建，寄存器取自接收卡，并选中新频点
        /// </summary>
        public virtual void AddItem(AddFrequencyModel addFrequencyModel)
        {
            var groups = CommonConstValue.Instance.ReceiverCardInstance.ConstData.ChipRegisterGroups;
            FrequencyDefaults.Add(addFrequencyModel);
            CardParam.Add(new T());
            Register.Add(new RegisterModel { Registers = groups.Select((x, i) => CopyRegister(i + 1, x.Red, x.Green, x.Blue, x.VRed)).ToList() });
            SelectIndex = Register.Count - 1;
        }

        /// <summary>
        /// 复制选中的频点
        /// </summary>
        public virtual void CopyItem(AddFrequencyModel addFrequencyModel)
        {
            FrequencyDefaults.Add(addFrequencyModel);
            CardParam.Add((T)CardParam[SelectIndex].Copy());
            Register.Add(new RegisterModel { Registers = Register[SelectIndex].Registers.Select(x => CopyRegister(x.Index, x.R, x.G, x.B, x.V)).ToList() });
        }

        public virtual void RemoveItem(int index)
        {
            if (index < 0 || index >= CardParam.Count)
                return;
            FrequencyDefaults.RemoveAt(index);
            CardParam.RemoveAt(index);
            Register.RemoveAt(index);
        }

        protected int FindSelectedFrequencyIndex(AddFrequencyModel addFrequencyModel)
        {
            return FrequencyDefaults.IndexOf(addFrequencyModel);
        }

        /// <summary>
        /// 把第 index 个频点的寄存器写回接收卡
        /// </summary>
        protected void SaveRegisterDataToReceiver(ReceiverCard receiverCard, int index)
        {
            var groups = receiverCard.ConstData.ChipRegisterGroups;
            var registers = Register[index].Registers;
            for (int i = 0; i < Math.Min(groups.Length, registers.Count); i++)
            {
                groups[i].Red = registers[i].R;
                groups[i].Green = registers[i].G;
                groups[i].Blue = registers[i].B;
                groups[i].VRed = registers[i].V;
            }
        }

        /// <summary>
        /// 由接收卡刷新全部频点参数页
        /// </summary>
        protected void UpdateAllPreinstallsParams()
        {
            foreach (var item in CardParam)
            {
                item.UpdateReceiverCardToUIParam();
            }
        }
    }

    public class ChipAbstract2<T> : ChipAbstract<T> where T : Chip_CapabilityBaseV2_1, new()
    {
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Helper
{
    public static class ExpandHelper
    {
        /// <summary>
        /// 宿主登记的频点参数页控件，按名称与分组
        /// </summary>
        public static Dictionary<(string, FreqyencyGroupEnum), object> FrequencyControls { get; } = new Dictionary<(string, FreqyencyGroupEnum), object>();

        public static object FindFrequencyControl(string name, FreqyencyGroupEnum group)
        {
            FrequencyControls.TryGetValue((name, group), out object control);
            return control;
        }
    }

    public static class ModuleChipTypeHelpher
    {
        public static ModuleChipType Parse(string driverChipType)
        {
            return Enum.TryParse(driverChipType, out ModuleChipType chipType) ? chipType : ModuleChipType.Unknown;
        }
    }
}

namespace Nova.PDLayer.Plugins.ChipsLoader
{
    public static class FourthChipLoader
    {
        /// <summary>
        /// 宿主为各芯片型号登记的默认接收卡
        /// </summary>
        public static Dictionary<ModuleChipType, ReceiverCard> DefaultReceiverCards { get; } = new Dictionary<ModuleChipType, ReceiverCard>();

        public static ReceiverCard GetFourthGenerationReceiverCard(ModuleChipType chipType)
        {
            DefaultReceiverCards.TryGetValue(chipType, out ReceiverCard receiverCard);
            return receiverCard;
        }
    }
}
