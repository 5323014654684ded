using Chip_MBI5051B_ND_Pro.SupportFreqency2_1;
using Nova.DMLayer.Common.Enums;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using Xunit;

// 宿主的接收卡与当前芯片是进程内单例，测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chip_MBI5051B_ND_Pro.Tests
{
    /// <summary>
    /// 如宿主一样：建卡并设为宿主的卡，再创建插件、放入卡的芯片列表并选中
    /// </summary>
    internal static class TestHost
    {
        public static ReceiverCard NewCard(int scanType = 8, ModuleScreenDriverType driverType = ModuleScreenDriverType.Normal)
        {
            var card = new ReceiverCard();
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(new ModuleInfo { ScanType = scanType, ScreenDriverType = driverType, DriverChipType = "MBI5051B_ND" });
            card.ConstData.CapabilityParam.DclkUnitCycle = 4;
            card.ConstData.DecodeParamCBB.BlankTime = 40;
            card.ConstData.ChipRegisterGroups = new[] { new RegValueGroup(), new RegValueGroup(), new RegValueGroup { VRed = 50 } };
            CommonConstValue.Instance.ReceiverCardInstance = card;
            return card;
        }

        public static Chip_MBI5051B_ND NewChip(ReceiverCard card)
        {
            var chip = new Chip_MBI5051B_ND();
            card.ChipList.Add(chip);
            card.SelectChipModelIndex = card.ChipList.Count - 1;
            global::ChipCommon.ConstValue.NowSelectChipCommon = chip;
            return chip;
        }
    }
}
