/*
 * Builds the host state each test needs. It makes a fresh ReceiverCard and sets it as the host's
 * card, then adds a plugin instance to the card's chip list and selects it. It can also fill
 * module info and add one frequency point, or build a register view model whose edits go through
 * WriteRegisterHelper. NewCard resets the process-wide flags, lists and accessors first, because
 * those singletons carry over between tests.
 */
using System.Collections.Generic;
using ChipCommon.Helper;
using ChipCommon.Model;
using Chip_MBI5051B_ND_Pro.SupportFreqency2_1;
using Chip_MBI5051B_ND_Pro.ViewModel;
using Nova.DMLayer.Common.Enums;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.PDLayer.Plugins.ChipsLoader;
using SI.ControllerMode.Equipment;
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
            // 每个测试从干净的宿主状态开始
            CommonConstValue.Instance.IsSending = false;
            CommonConstValue.Instance.IsDriverChipParamsSendRealTime = false;
            Common.Params.ConstValue.Instance.IsEditing = false;
            // Equipment, the accessor, controls and default cards left by an earlier test are
            // cleared here so they cannot affect the next one.
            Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Clear();
            ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor = null;
            ExpandHelper.FrequencyControls.Clear();
            FourthChipLoader.DefaultReceiverCards.Clear();
            global::ChipCommon.ConstValue.NowSelectChipCommon = null;

            var card = new ReceiverCard();
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(new ModuleInfo { ScanType = scanType, ScreenDriverType = driverType, DriverChipType = "MBI5051B_ND" });
            // A Dclk unit cycle of 4 and a blank time of 40 give the blank count of 10 seen in the
            // cbb buffer.
            card.ConstData.CapabilityParam.DclkUnitCycle = 4;
            card.ConstData.DecodeParamCBB.BlankTime = 40;
            // There are three register groups, and group 2 VRed 50 is the duty the panel loads as
            // GclkDuty 50.
            card.ConstData.ChipRegisterGroups = new[] { new RegValueGroup(), new RegValueGroup(), new RegValueGroup { VRed = 50 } };
            CommonConstValue.Instance.ReceiverCardInstance = card;
            return card;
        }

        public static Chip_MBI5051B_ND NewChip(ReceiverCard card)
        {
            var chip = new Chip_MBI5051B_ND();
            card.ChipList.Add(chip);
            // Selecting the last index makes this chip the card's current chip.
            card.SelectChipModelIndex = card.ChipList.Count - 1;
            global::ChipCommon.ConstValue.NowSelectChipCommon = chip;
            return chip;
        }

        /// <summary>
        /// 填充模组信息后增加一个频点
        /// </summary>
        public static Chip_MBI5051B_ND NewChipWithFrequency(ReceiverCard card, float frameRate = 60)
        {
            var chip = NewChip(card);
            // Module info is filled before the point is added, so the panel starts from the filled
            // clock and mode.
            chip.FilledModuleInfoToScanBoardProperty();
            chip.AddItem(new AddFrequencyModel { FixedValue = frameRate });
            return chip;
        }

        /// <summary>
        /// 寄存器页面：属性改变写入寄存器与接收卡，再加载寄存器
        /// </summary>
        public static UC_MBI5051B_ND_ExtendViewModel NewRegisterPanel(ReceiverCard card, List<Register> registers)
        {
            var vm = new UC_MBI5051B_ND_ExtendViewModel();
            // Each notified bit range is written into both the given register list and the card's
            // groups.
            vm.UCPropertyNotify = list => list.ForEach(x => WriteRegisterHelper.SaveRegister(card, registers, x.RGBType, x.Index, x.StartBitIndex, x.EndBitIndex, (uint)x.Value));
            // This loads the view model's properties from the registers.
            vm.SetAllRegisterToNormalMode(registers);
            return vm;
        }
    }
}
