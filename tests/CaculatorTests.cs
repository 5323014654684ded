/*
 * Checks the capability figures that UpdateCapability derives from register bits on the card at a
 * given frame rate. Each case builds a fresh card and chip through TestHost, sets bits in
 * ChipRegisterGroups, calls UpdateCapability and reads CapabilityParam. The last case works
 * through the frequency panel instead and watches the error flag of a registered clock control.
 */
using System.Linq;
using ChipCommon.ConstValues;
using ChipCommon.Model;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.SampleFrameWork.UI.Wpf.Controls;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    /// <summary>
    /// 能力值计算的规则，经插件的 UpdateCapability
    /// </summary>
    public class CaculatorTests
    {
        [Theory]
        [InlineData(0, 1024)]
        [InlineData(1, 1024)]
        [InlineData(2, 512)]
        [InlineData(4, 256)]
        [InlineData(8, 128)]
        [InlineData(9, 1024)]
        public void GclkPerScan_FollowsFrequencyMode(int mode, int gclks)
        {
            var card = TestHost.NewCard();
            var chip = TestHost.NewChip(card);
            // The frequency mode sits in group 0 VRed bits 12..9. Modes 0 and 1 both give 1024,
            // and so does mode 9, which is not one of the power-of-two values.
            card.ConstData.ChipRegisterGroups[0].VRed = (uint)mode << 9;

            chip.UpdateCapability<bool>(card, 60f);

            // The stored count is one more than the per-scan figure, so mode 4 gives 256 + 1 =
            // 257.
            Assert.Equal((uint)gclks + 1, card.ConstData.CapabilityParam.GclkCountPerScan);
        }

        [Theory]
        [InlineData(1, 0, 1, 32)]
        [InlineData(1, 1, 1, 64)]
        [InlineData(0, 1, 4, 256)]
        [InlineData(0, 0, 0, 128)]
        public void RefreshesPerVs_FollowFeAndAntiMoireBitsTimesParts(int fe, int antiMoire, int parts, int refNum)
        {
            var card = TestHost.NewCard();
            var chip = TestHost.NewChip(card);
            var groups = card.ConstData.ChipRegisterGroups;
            // FE is group 0 Red bit 7, anti-moire is group 1 Red bit 10, and the part count is
            // group 0 VRed from bit 13. For example, FE 0, anti-moire 1 and 4 parts give 64 × 4 =
            // 256 refreshes per Vs.
            groups[0].Red = (uint)fe << 7;
            groups[1].Red = (uint)antiMoire << 10;
            groups[0].VRed = (uint)parts << 13;

            chip.UpdateCapability<bool>(card, 60f);

            Assert.Equal((uint)refNum, card.ConstData.CapabilityParam.RefNumPerVs);
        }

        [Theory]
        [InlineData(0, 16, 0xFFFF)]
        [InlineData(1, 14, 0xFFFC)]
        public void GreyDepthAndMaxGamma_FollowFeBit(int fe, int grayDepth, int maxGamma)
        {
            var card = TestHost.NewCard();
            var chip = TestHost.NewChip(card);
            // Setting FE drops the grey depth from 16 to 14 bits and the maximum gamma from 0xFFFF
            // to 0xFFFC.
            card.ConstData.ChipRegisterGroups[0].Red = (uint)fe << 7;

            chip.UpdateCapability<bool>(card, 60f);

            Assert.Equal((uint)grayDepth, card.ConstData.CapabilityParam.GrayDepth);
            Assert.Equal((uint)maxGamma, card.ConstData.CapabilityParam.MaxGamma);
        }

        [Fact]
        public void SlowGclkAtHighMode_ClampsUnitCountToZero_KeepsEfficiencyPositive_FlagsClock()
        {
            var card = TestHost.NewCard(16);
            var clock = new NovaComboBox();
            // The control is registered under the GclkClock key of the HIGH group before the chip
            // is built, so the test can read its error flag afterwards.
            ExpandHelper.FrequencyControls[("GclkClock", FreqyencyGroupEnum.HIGH)] = clock;
            var chip = TestHost.NewChipWithFrequency(card);
            var panel = chip.CardParam[0];

            // Key 64 with multiplier mode 2 and 4 parts per refresh leaves too few clocks. The
            // unit count per scan stops at 0 rather than going below it, and efficiency stays near
            // 64.42; the panel shows it scaled by 100.
            panel.GclkClock = panel.GclkClock_ItemSourse.First(x => x.Key == 64);
            panel.GclkMutiplierMode = 2;
            panel.PartNumPerRef = 4;

            var cap = card.ConstData.CapabilityParam;
            Assert.Equal(0u, cap.TotalGclkUintCountPerScan);
            Assert.InRange(cap.BrightEfficiency, 64.42f, 64.43f);
            Assert.InRange(panel.BrightEfficiency, 6442m, 6443m);
            Assert.True(clock.IsError);
        }
    }
}
