using Nova.DMLayer.Common.Enums;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    public class PluginTests
    {
        [Fact]
        public void FilledModuleInfo_SetsGroupsShiftGclkAndMuxCode()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);

            Assert.True(chip.FilledModuleInfoToScanBoardProperty());

            Assert.Equal(8, card.VarData.LogicalDataGroupCount);
            Assert.Equal(320u, card.ConstData.CapabilityParam.ShiftUnitCount);
            Assert.Equal(10u, card.ConstData.CapabilityParam.GclkUnitCycle);
            Assert.Equal(5u, card.ConstData.CapabilityParam.GclkHigh);
            Assert.Equal(1u, (card.ConstData.ChipRegisterGroups[0].VRed >> 9) & 0xF);
            Assert.Equal(7u, (card.ConstData.ChipRegisterGroups[0].Red >> 8) & 0x7);
        }
    }
}
