/*
 * Exercises the frequency-point panel model, taken as CardParam[0] of a chip built by
 * TestHost.NewChipWithFrequency. The tests cover its option lists and initial values, and how
 * edits reach both the card's CapabilityParam and ChipRegisterGroups and the chip's own Register
 * list. They also cover loading from and saving to the card, setter validation, error highlighting
 * on controls registered in ExpandHelper.FrequencyControls, and writing the scan count into
 * registers.
 */
using ChipCommon.Helper;
using System.Collections.Generic;
using System.Linq;
using ChipCommon.ConstValues;
using ChipCommon.Model;
using Chip_MBI5051B_ND_Pro.SupportFreqency2_1;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.SampleFrameWork.UI.Wpf.Controls;
using Nova.SampleFrameWork.Utilities;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    /// <summary>
    /// 频点参数页模型 Chip_MBI5051B_ND_Capability
    /// </summary>
    public class PanelTests
    {
        [Fact]
        public void Init_BuildsOptionListsAndLoadsCardValues()
        {
            var panel = TestHost.NewChipWithFrequency(TestHost.NewCard(8)).CardParam[0];

            // There are 61 clock options, running from key 64 (shown as 1.95 MHz) down to key 4.
            // The 12.50 MHz default is the entry for the unit cycle of 10 that
            // FilledModuleInfoToScanBoardProperty stores on the card.
            Assert.Equal(61, panel.GclkClock_ItemSourse.Count);
            Assert.Equal(64, panel.GclkClock_ItemSourse.First().Key);
            Assert.Equal("1.95 MHz", panel.GclkClock_ItemSourse.First().DispalyName);
            Assert.Equal(4, panel.GclkClock_ItemSourse.Last().Key);
            Assert.Equal(Enumerable.Range(0, 10), panel.GclkPhase_ItemSourse);
            Assert.Equal(Enumerable.Range(1, 8), panel.GclkMutiplierMode_ItemSourse);
            Assert.Equal(new[] { 1, 2, 4 }, panel.PartNumPerRef_ItemSourse);
            Assert.Equal("12.50 MHz", panel.GclkClock.DispalyName);
            Assert.Equal(50, panel.GclkDuty);
            Assert.Equal(1, panel.GclkMutiplierMode);
            // At 60 Hz, 128 refreshes per Vs × 60 = 7680.
            Assert.Equal(7680, panel.RefreshRate);
        }

        [Fact]
        public void Edits_ReachCardAndRegisters_AndRecomputeRefreshAndGreyDepth()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card);
            var panel = chip.CardParam[0];
            var registers = chip.Register[0].Registers;
            var cap = card.ConstData.CapabilityParam;
            var groups = card.ConstData.ChipRegisterGroups;

            // Key 20 becomes GclkUnitCycle 20, and a duty of 30% of 20 gives GclkHigh 6. The duty
            // percentage itself is stored unchanged in group 2 VRed and in register 2's V.
            panel.GclkClock = panel.GclkClock_ItemSourse.First(x => x.Key == 20);
            panel.GclkPhase = 3;
            panel.GclkDuty = 30;
            Assert.Equal(20u, cap.GclkUnitCycle);
            Assert.Equal(3u, cap.GclkPhase);
            Assert.Equal(6u, cap.GclkHigh);
            Assert.Equal(30u, groups[2].VRed);
            Assert.Equal(30u, registers[2].V);
            // 100% 占空比的高电平不超过周期减一
            panel.GclkDuty = 100;
            // The high time is 20 × 100% = 20, capped to 19.
            Assert.Equal(19u, cap.GclkHigh);

            // 模式 6：倍频位 1、计数位 0、时钟沿位 1
            panel.GclkMutiplierMode = 6;
            // The mode lands in VRed bits 12..9 in both the card group and the register copy. The
            // derived bits go to group 0 Blue bits 7..6 and group 1 Green bit 10.
            Assert.Equal(6u, UIntOperation.GetBitsValue(groups[0].VRed, 12, 9));
            Assert.Equal(6u, UIntOperation.GetBitsValue(registers[0].V, 12, 9));
            Assert.Equal(2u, UIntOperation.GetBitsValue(groups[0].Blue, 7, 6));
            Assert.Equal(2u, UIntOperation.GetBitsValue(registers[0].G, 7, 6));
            Assert.Equal(1u, UIntOperation.GetBitsValue(groups[1].Green, 10, 10));
            // Mode 6 gives 256 clocks per scan, stored as 257, and 14-bit grey. The refresh rate
            // halves to 64 × 60 = 3840.
            Assert.Equal(257u, cap.GclkCountPerScan);
            Assert.Equal(14, panel.GrayDepth);
            Assert.Equal(3840, panel.RefreshRate);

            // Two parts per refresh go into VRed bits 15..13 and double the refresh rate back to
            // 7680.
            panel.PartNumPerRef = 2;
            Assert.Equal(2u, UIntOperation.GetBitsValue(groups[0].VRed, 15, 13));
            Assert.Equal(2u, UIntOperation.GetBitsValue(registers[0].V, 15, 13));
            Assert.Equal(7680, panel.RefreshRate);
        }

        [Fact]
        public void SaveAndLoad_BetweenPanelAndCard()
        {
            var card = TestHost.NewCard(8);
            var panel = TestHost.NewChipWithFrequency(card).CardParam[0];
            var cap = card.ConstData.CapabilityParam;

            // The card is changed behind the panel's back. UpdateReceiverCardToUIParam pulls in
            // the unit cycle of 40 and mode 5 from VRed bits 12..9.
            cap.GclkUnitCycle = 40;
            card.ConstData.ChipRegisterGroups[0].VRed = 5u << 9;
            panel.UpdateReceiverCardToUIParam();
            Assert.Equal(40, panel.GclkClock.Key);
            Assert.Equal(5, panel.GclkMutiplierMode);

            // These stale card values are overwritten when saving, because the panel's own values
            // win.
            cap.GclkUnitCycle = 8;
            cap.GclkPhase = 7;
            card.ConstData.ChipRegisterGroups[0].VRed = 0;
            panel.SaveUIParamToReceiverCard();
            Assert.Equal(40u, cap.GclkUnitCycle);
            Assert.Equal((uint)panel.GclkPhase, cap.GclkPhase);
            Assert.Equal(5u, UIntOperation.GetBitsValue(card.ConstData.ChipRegisterGroups[0].VRed, 12, 9));
        }

        [Fact]
        public void Setters_RejectValuesOutsideTheirLists()
        {
            var card = TestHost.NewCard(8);
            var panel = TestHost.NewChipWithFrequency(card).CardParam[0];
            var cap = card.ConstData.CapabilityParam;

            // Phase 12 is outside the 0..9 list and key 3 is not a clock option. The panel keeps
            // phase 0 and falls back to key 10, and the card follows both.
            panel.GclkPhase = 12;
            panel.GclkClock = new KeyAndValue { Key = 3 };

            Assert.Equal(0, panel.GclkPhase);
            Assert.Equal(0u, cap.GclkPhase);
            Assert.Equal(10, panel.GclkClock.Key);
            Assert.Equal(10u, cap.GclkUnitCycle);
        }

        [Fact]
        public void ErrorHighlighting_FlagsClockThatDoesNotFit_SkippedWhileSending()
        {
            var card = TestHost.NewCard(8);
            var clock = new NovaComboBox();
            // The control starts flagged, so the test can see the recomputation clear it.
            var grayDepth = new NovaTextBlock { IsError = true };
            ExpandHelper.FrequencyControls[("GclkClock", FreqyencyGroupEnum.HIGH)] = clock;
            ExpandHelper.FrequencyControls[("GrayDepth", FreqyencyGroupEnum.HIGH)] = grayDepth;
            // While IsSending is true, the chip is built without any error highlighting taking
            // effect.
            CommonConstValue.Instance.IsSending = true;
            var panel = TestHost.NewChipWithFrequency(card).CardParam[0];
            Assert.False(clock.IsError);

            CommonConstValue.Instance.IsSending = false;
            // With sending off, the default 12.50 MHz clock at mode 1 is flagged as not fitting,
            // while the grey-depth flag is cleared.
            panel.UpdateCapability();
            Assert.True(clock.IsError);
            Assert.False(grayDepth.IsError);

            // Mode 8 with the last clock option (key 4) fits, so the flag clears.
            panel.GclkMutiplierMode = 8;
            panel.GclkClock = panel.GclkClock_ItemSourse.Last();
            Assert.False(clock.IsError);
        }

        [Fact]
        public void GetFrequencyModel_IsTheChipsModelAtThePanelsIndex()
        {
            var chip = TestHost.NewChipWithFrequency(TestHost.NewCard(8));

            Assert.Same(chip.FrequencyDefaults[0], chip.CardParam[0].GetFrequencyModel());
            // A panel that no chip created has no model to return.
            Assert.Null(new Chip_MBI5051B_ND_Capability().GetFrequencyModel());
        }

        [Fact]
        public void SetScanCountToRegister_WritesScanMinusOneToAllColours()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card);
            var registers = chip.Register[0].Registers;
            // G is cleared first so the write is visible. Scan 8 is written as 7 into bits 10..8,
            // and the second call with an empty list must not disturb that.
            registers[0].G = 0;

            chip.CardParam[0].SetScanCountToRegister(registers);
            chip.CardParam[0].SetScanCountToRegister(new List<Register>());

            Assert.Equal(7u, UIntOperation.GetBitsValue(registers[0].G, 10, 8));
            Assert.Equal(7u, UIntOperation.GetBitsValue(card.ConstData.ChipRegisterGroups[0].Blue, 10, 8));
        }
    }
}
