using System.Linq;
using ChipCommon.ConstValues;
using ChipCommon.Model;
using Nova.PDLayer.Plugins.ChipCommon.Helper;
using Nova.SampleFrameWork.UI.Wpf.Controls;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    public class CaculatorTests
    {
        [Fact]
        public void SlowGclkAtHighMode_ClampsUnitCountToZero_KeepsEfficiencyPositive_FlagsClock()
        {
            var card = TestHost.NewCard(16);
            var chip = TestHost.NewChip(card);
            var clock = new NovaComboBox();
            ExpandHelper.FrequencyControls[("GclkClock", FreqyencyGroupEnum.HIGH)] = clock;
            try
            {
                chip.FilledModuleInfoToScanBoardProperty();
                chip.AddItem(new AddFrequencyModel { FixedValue = 60 });
                var panel = chip.CardParam[0];

                panel.GclkClock = panel.GclkClock_ItemSourse.First(x => x.Key == 64);
                panel.GclkMutiplierMode = 2;
                panel.PartNumPerRef = 4;

                var cap = card.ConstData.CapabilityParam;
                Assert.Equal(0u, cap.TotalGclkUintCountPerScan);
                Assert.InRange(cap.BrightEfficiency, 128.8f, 128.9f);
                Assert.InRange(panel.BrightEfficiency, 12880m, 12890m);
                Assert.True(clock.IsError);
            }
            finally
            {
                ExpandHelper.FrequencyControls.Clear();
            }
        }
    }
}
