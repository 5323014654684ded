/*
 * Checks the register page view model, which loads its properties from a frequency point's
 * Register list and turns each property change into bit writes through UCPropertyNotify. TestHost
 * wires that callback to WriteRegisterHelper.SaveRegister, so each write lands in both the
 * register copy and the card's ChipRegisterGroups. Further tests cover real-time sending through
 * SendScanBoardParameters, the current-gain step table, the bad-point switch and removal commands,
 * restoring defaults, low-grey elimination encoding and the ghosting-time options.
 */
using ChipCommon.Helper;
using System.Linq;
using ChipCommon.Interfaces;
using ChipCommon.Model;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ChipCommonData;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using Nova.PDLayer.Plugins.ChipsLoader;
using ProtocalLibComomon;
using ScanBoardAccessor;
using SI.ControllerMode.Equipment;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    /// <summary>
    /// 寄存器页面模型 UC_MBI5051B_ND_ExtendViewModel，属性改变经 UCPropertyNotify 写入寄存器与接收卡
    /// </summary>
    public class RegisterPanelTests
    {
        [Fact]
        public void LoadRegisters_SetsProperties_EditsBecomeBitWrites()
        {
            var card = TestHost.NewCard(8);
            var registers = TestHost.NewChipWithFrequency(card).Register[0].Registers;
            // Current gains are bits 5..0 of word 0 for each colour. Word 1 R bit 11 enables
            // failure-LED elimination, and bits 3..1 hold the first-sweep value (5 here). Word 2
            // bit 10 is set when grey uniformity is off, so G reads false.
            registers[0].R = 20;
            registers[0].G = 21;
            registers[0].B = 22;
            registers[1].R = 0x0800 | (5 << 1);
            registers[2].G = 0x0400;

            var vm = TestHost.NewRegisterPanel(card, registers);
            Assert.Equal(new ushort[] { 20, 21, 22 }, new[] { vm.RCurrentGain, vm.GCurrentGain, vm.BCurrentGain });
            Assert.True(vm.FailureLEDEliminationEn);
            Assert.Equal((byte)5, vm.RFirstSweepElimination.Value);
            Assert.True(vm.RGrayscaleUniformitySettingEn);
            Assert.False(vm.GGrayscaleUniformitySettingEn);

            vm.RCurrentGain = 33;
            vm.FailureLEDEliminationEn = false;
            // Option 3 carries value 3, which goes into word 1 G bits 3..1.
            vm.GFirstSweepElimination = vm.GFirstSweepEliminationCollection[3];
            vm.BGrayscaleUniformitySettingEn = false;

            var groups = card.ConstData.ChipRegisterGroups;
            // Only the R gain changes, and G keeps 21.
            Assert.Equal(33u, UIntOperation.GetBitsValue(registers[0].R, 5, 0));
            Assert.Equal(33u, UIntOperation.GetBitsValue(groups[0].Red, 5, 0));
            Assert.Equal(21u, UIntOperation.GetBitsValue(registers[0].G, 5, 0));
            // Turning elimination off clears bit 11 in R, G and B of word 1 and in card group 1
            // Green.
            Assert.Equal(0u, UIntOperation.GetBitsValue(registers[1].R | registers[1].G | registers[1].B | groups[1].Green, 11, 11));
            Assert.Equal(3u, UIntOperation.GetBitsValue(registers[1].G, 3, 1));
            // Turning B uniformity off sets word 2 B bit 10 in both the register and the card.
            Assert.Equal(1u, UIntOperation.GetBitsValue(registers[2].B, 10, 10));
            Assert.Equal(1u, UIntOperation.GetBitsValue(groups[2].Blue, 10, 10));
        }

        [Fact]
        public void SetUCPropertyValue_SendsRegistersOnlyWhenRealTimeAndNotEditing()
        {
            var card = TestHost.NewCard(8);
            var registers = TestHost.NewChipWithFrequency(card).Register[0].Registers;
            var vm = TestHost.NewRegisterPanel(card, registers);
            // The board records each package passed to the accessor.
            var board = new ScanBoardStandIn();
            SendScanBoardParameters.Instance.Accessor = board;
            // Equipment is selected and an accessor is installed, so sending depends only on the
            // real-time and editing flags tried below.
            Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Add(new object());

            // NewCard turned real-time sending off, so nothing goes out.
            vm.SetUCPropertyValue(registers[0]);
            Assert.Empty(board.SentPackages);

            CommonConstValue.Instance.IsDriverChipParamsSendRealTime = true;
            vm.SetUCPropertyValue(registers[0]);
            var sent = Assert.Single(board.SentPackages);
            // The first data byte is the low byte of word 0 R.
            Assert.Equal((byte)registers[0].R, sent.DataThree[0]);

            // While the host is editing, sending is suppressed, so the count stays at one.
            Common.Params.ConstValue.Instance.IsEditing = true;
            vm.SetUCPropertyValue(registers[0]);
            Assert.Single(board.SentPackages);
        }

        [Fact]
        public void CurrentGain_StepTable_GainInfoWithAndWithoutSync_DefaultGain()
        {
            var card = TestHost.NewCard(8);
            IChipCurrentGain gain = TestHost.NewRegisterPanel(card, TestHost.NewChipWithFrequency(card).Register[0].Registers);

            // The table has 64 steps, starting at 0.125. Gain rises to about 0.488 at step 31,
            // steps to about 0.507 at 32, and reaches about 1.015 at step 43.
            var table = gain.GetGainStepInfo();
            Assert.Equal(64, table.TotalStep);
            Assert.Equal(64, table.GainStepMapping.Count);
            Assert.Equal(0.125f, table.GainStepMapping[0].CurrentGain);
            Assert.InRange(table.GainStepMapping[31].CurrentGain, 0.488f, 0.489f);
            Assert.InRange(table.GainStepMapping[32].CurrentGain, 0.507f, 0.508f);
            Assert.InRange(table.GainStepMapping[43].CurrentGain, 1.015f, 1.016f);

            // Without sync, each colour keeps its own gain.
            gain.SetGainInfo(new GainInfo { IsSynAdjust = false, RGain = 10, GGain = 20, BGain = 30 });
            var info = gain.GetGainInfo();
            Assert.Equal(new[] { 10, 20, 30 }, new[] { info.RGain, info.GGain, info.BGain });

            // With sync, the flag is kept and all three colours read back as 31.
            gain.SetGainInfo(new GainInfo { IsSynAdjust = true, RGain = 11, GGain = 21, BGain = 31 });
            info = gain.GetGainInfo();
            Assert.True(info.IsSynAdjust);
            Assert.Equal(new[] { 31, 31, 31 }, new[] { info.RGain, info.GGain, info.BGain });

            var defaults = gain.GetDefaultGain();
            // The default level is 43 for each colour, the step whose gain is about 1.015.
            Assert.Equal(new[] { 43, 43, 43 }, new[] { defaults.RLevel, defaults.GLevel, defaults.BLevel });
        }

        [Theory]
        [InlineData(true, 0x08, 0x55)]
        [InlineData(false, 0x00, 0x54)]
        public void RemoveBadPointSwitch_SendsEveryFrequencysRegistersThenBlanking(bool blanking, byte data, byte readBack)
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card);
            chip.AddItem(new AddFrequencyModel { FixedValue = 120 });
            var vm = TestHost.NewRegisterPanel(card, chip.Register[1].Registers);
            // The first Execute runs while NewCard has left the accessor null, so the board only
            // records the second run.
            vm.FailureLEDEliminationEn = blanking;
            vm.RemoveBadPointSwitchCommand.Execute(null);
            var board = new ScanBoardStandIn();
            SendScanBoardParameters.Instance.Accessor = board;

            vm.RemoveBadPointSwitchCommand.Execute(null);

            var sent = board.SentPackages;
            // The second run sends one package for each of the two frequency points, then six to
            // 0x010000B5, then one to 0x020001A9.
            Assert.Equal(new uint[] { 0x37000400, 0x37002400 }.Concat(Enumerable.Repeat(0x010000B5u, 6)).Concat(new uint[] { 0x020001A9 }),
                sent.Select(x => x.ScanboardAddr));
            Assert.Equal(18, sent[1].DataThree.Length);
            Assert.Equal(new byte[] { 0x09, 0x0B, 0x0D, 0x89, 0x8B, 0x8D }, sent.Skip(2).Take(6).Select(x => x.DataThree[0]));
            // Byte 5 of each of the six packages is 0x08 when blanking is on and 0 when it is off.
            // The last package is the one byte 0x55 or 0x54, matching offset 0x1a9 in the 0x02
            // buffer test.
            Assert.All(sent.Skip(2).Take(6), x => Assert.Equal(data, x.DataThree[5]));
            Assert.Equal(new[] { readBack }, sent[8].DataThree);
        }

        [Fact]
        public void RemoveBadPointSwitch_StopsAtFirstFailedSend()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card);
            chip.AddItem(new AddFrequencyModel { FixedValue = 120 });
            var vm = TestHost.NewRegisterPanel(card, chip.Register[0].Registers);
            // The board reports SendFailed, so the command stops after its first package.
            var board = new ScanBoardStandIn { Result = PackageResult.SendFailed };
            SendScanBoardParameters.Instance.Accessor = board;

            vm.RemoveBadPointSwitchCommand.Execute(null);

            Assert.Single(board.SentPackages);
        }

        [Fact]
        public void RemoveBadPoints_SendsBlockWithWord1AndCounts_ThenMarksWord1()
        {
            var card = TestHost.NewCard(8);
            var registers = TestHost.NewChipWithFrequency(card).Register[0].Registers;
            registers[1].R = 0x8123;
            registers[1].G = 0x0456;
            registers[1].B = 0x0078;
            var vm = TestHost.NewRegisterPanel(card, registers);
            // This first run happens before the board is installed, so only the second run's block
            // is recorded.
            vm.RemoveBadPointsCommand.Execute(null);
            var board = new ScanBoardStandIn();
            SendScanBoardParameters.Instance.Accessor = board;

            vm.RemoveBadPointsCommand.Execute(null);

            var sent = Assert.Single(board.SentPackages);
            Assert.Equal(0x37205000u, sent.ScanboardAddr);
            Assert.Equal(1024, sent.DataThree.Length);
            // Word 1 goes out with R bit 15 cleared (0x8123 gives 23 01). The shift count 320 sits
            // at 62, and the blank count 40 / 4 = 10 at 93.
            Assert.Equal(new byte[] { 0x23, 0x01, 0x56, 0x04, 0x78, 0x00 }, sent.DataThree.Skip(16).Take(6));
            Assert.Equal(new byte[] { 0x40, 0x01 }, sent.DataThree.Skip(62).Take(2));
            Assert.Equal(10, sent.DataThree[93]);
            Assert.Equal(new byte[] { 0x03, 0x07, 0x22 }, new[] { sent.DataThree[123], sent.DataThree[140], sent.DataThree[230] });
            // After sending, bit 15 is set in all three colours of word 1.
            Assert.Equal(new uint[] { 1, 1, 1 }, new[] { registers[1].R, registers[1].G, registers[1].B }.Select(x => UIntOperation.GetBitsValue(x, 15, 15)));
        }

        [Fact]
        public void RestoreDefaults_CopiesHostDefaultCard_KeepsThreeCardBits()
        {
            var card = TestHost.NewCard(8);
            var registers = TestHost.NewChipWithFrequency(card).Register[0].Registers;
            var vm = TestHost.NewRegisterPanel(card, registers);
            var groups = card.ConstData.ChipRegisterGroups;
            // These card bits are set before restoring, and the asserts afterwards check group 0
            // Blue and group 1 Green.
            groups[0].Red |= 0x80;
            groups[0].Green |= 0x40;
            groups[1].Red |= 0x400;
            var before = registers.Select(x => (x.R, x.G, x.B, x.V)).ToList();

            // A null register list, and then the lack of any host default card (NewCard cleared
            // them), both leave the registers as they were.
            vm.RegisterList = null;
            vm.BtnSettingDefault.Execute(null);
            vm.RegisterList = registers;
            vm.BtnSettingDefault.Execute(null);
            Assert.Equal(before, registers.Select(x => (x.R, x.G, x.B, x.V)));

            var defaults = new ReceiverCard();
            defaults.ConstData.ChipRegisterGroups = new[]
            {
                new RegValueGroup { Red = 0x2B, Green = 0x2C, Blue = 0x2D, VRed = 0x200 },
                new RegValueGroup { Red = 0x2010, Green = 0x2010, Blue = 0x2010 },
                new RegValueGroup { VRed = 50 }
            };
            // Once a default card exists for this chip type, its three groups are copied into the
            // registers, and the G gain follows 0x2C.
            FourthChipLoader.DefaultReceiverCards[ModuleChipType.MBI5051B_ND] = defaults;
            vm.BtnSettingDefault.Execute(null);

            Assert.Equal(defaults.ConstData.ChipRegisterGroups.Select(x => (x.Red, x.Green, x.Blue, x.VRed)), registers.Select(x => (x.R, x.G, x.B, x.V)));
            Assert.Equal(0x2C, vm.GCurrentGain);
            Assert.Equal(3u, UIntOperation.GetBitsValue(groups[0].Blue, 7, 6));
            Assert.Equal(1u, UIntOperation.GetBitsValue(groups[1].Green, 10, 10));
        }

        [Fact]
        public void LowGreyElimination_RoundTripsThroughWord0Bit15AndWord1Bits()
        {
            var card = TestHost.NewCard(8);
            var registers = TestHost.NewChipWithFrequency(card).Register[0].Registers;
            var vm = TestHost.NewRegisterPanel(card, registers);
            // The options are 0 followed by 8 to 15.
            Assert.Equal(new byte[] { 0, 8, 9, 10, 11, 12, 13, 14, 15 }, vm.BEliminateAfterLowCollection.Select(x => (byte)x.Value));

            // Each option written by one view model must be read back unchanged by a fresh one
            // built on the same registers.
            foreach (var option in vm.REliminateAfterLowCollection)
            {
                vm.REliminateAfterLow = option;
                Assert.Equal(option.Value, TestHost.NewRegisterPanel(card, registers).REliminateAfterLow.Value);
            }

            // Value 14 sets word 0 R bit 15. On word 1 R it sets 0x2000 and 0x0010 within the
            // 0x3010 mask, while G stays clear.
            vm.REliminateAfterLow = vm.REliminateAfterLowCollection.First(x => (byte)x.Value == 14);
            Assert.Equal(1u, UIntOperation.GetBitsValue(registers[0].R, 15, 15));
            Assert.Equal(0x2010u, registers[1].R & 0x3010);
            Assert.Equal(0u, registers[1].G & 0x3010);
        }

        [Fact]
        public void GhostingTime_OffersEightStepsOf5ns()
        {
            var card = TestHost.NewCard(8);
            var vm = TestHost.NewRegisterPanel(card, TestHost.NewChipWithFrequency(card).Register[0].Registers);

            // There are eight options with values 0 to 7, shown in steps of 5 ns.
            Assert.Equal(Enumerable.Range(0, 8).Select(i => i * 5 + "ns"), vm.RFirstSweepEliminationCollection.Select(x => x.DispalyName));
            Assert.Equal(Enumerable.Range(0, 8).Select(i => (byte)i), vm.BFirstSweepEliminationCollection.Select(x => (byte)x.Value));
        }
    }
}
