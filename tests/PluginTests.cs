/*
 * Drives Chip_MBI5051B_ND the way a host calls it: filling module info, computing capability, the
 * scan-setting and distribution hooks, and patching the 0x02 and cbb byte buffers. It also covers
 * building the bad-point buffers, managing frequency points and clearing references. Several tests
 * call FilledModuleInfoToScanBoardProperty first, because figures such as ShiftUnitCount,
 * GclkUnitCycle and TotalUnitCount are read from what it stores on the card.
 */
using ChipCommon.Helper;
using System.Dynamic;
using System.Linq;
using ChipCommon.Enums;
using ChipCommon.Model;
using Common.Public.Enums;
using Common.SmartSetting.CommonData;
using Nova.DMLayer.Common.Enums;
using Xunit;

namespace Chip_MBI5051B_ND_Pro.Tests
{
    /// <summary>
    /// 插件类 Chip_MBI5051B_ND，如宿主一样调用
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void PluginAttribute_NamesChipAndFrequencyVersion()
        {
            var chip = TestHost.NewChip(TestHost.NewCard());

            Assert.Equal("MBI5051B_ND", chip.ChipPlugin.ChipName);
            Assert.Equal("1.0.0.1", chip.ChipPlugin.Version);
            Assert.Equal(FreVerionEnum.Ver2_1, chip.ChipPlugin.VsFreqVersion);
            Assert.Equal(2.1f, chip.VsFreqVersion);
        }

        [Theory]
        [InlineData(ModuleScreenDriverType.Normal, 8, 320u)]
        [InlineData(ModuleScreenDriverType.IC_005, 16, 960u)]
        public void FilledModuleInfo_SetsGroupsShiftGclkAndMuxCode(ModuleScreenDriverType driverType, int groups, uint shift)
        {
            var card = TestHost.NewCard(8, driverType);
            var chip = TestHost.NewChip(card);
            // Group 0 Red bits 7..6 (0xC0) and group 1 Red bit 10 are preset so the test can see
            // that filling clears them.
            card.ConstData.ChipRegisterGroups[0].Red = 0xC0;
            card.ConstData.ChipRegisterGroups[1].Red = 0x400;

            Assert.True(chip.FilledModuleInfoToScanBoardProperty());

            var cap = card.ConstData.CapabilityParam;
            Assert.Equal(groups, card.VarData.LogicalDataGroupCount);
            // The Normal driver gives 8 data groups and 320 shift units, while IC_005 gives 16
            // groups and 960 units.
            Assert.Equal(shift, cap.ShiftUnitCount);
            Assert.Equal(10u, cap.GclkUnitCycle);
            Assert.Equal(5u, cap.GclkHigh);
            // Filling sets the default frequency mode 1, a unit cycle of 10 and half of that, 5,
            // as high time.
            Assert.Equal(1u, UIntOperation.GetBitsValue(card.ConstData.ChipRegisterGroups[0].VRed, 12, 9));
            // MUX 译码 = 扫描数 - 1；FE、计数与防摩尔纹位清零
            Assert.Equal(0x700u, card.ConstData.ChipRegisterGroups[0].Red);
            Assert.Equal(0u, card.ConstData.ChipRegisterGroups[1].Red);
        }

        [Fact]
        public void ScanSettingAndDistribution_SwitchToMode8At60Hz_ReturnRestores20HzFigures()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);
            var cap = card.ConstData.CapabilityParam;
            var groups = card.ConstData.ChipRegisterGroups;
            chip.FilledModuleInfoToScanBoardProperty();
            // These are the figures the test name ties to 20 Hz.
            Assert.Equal(12174u, cap.TotalUnitCount);
            Assert.Equal(599u, cap.TotalGclkUintCountPerScan);

            // Scan setting moves to mode 8 at 60 Hz, with unit cycle 20 and high time 10. Group 0
            // Red becomes 0x7C0, the 0x700 MUX code plus 0xC0, and group 1 gets its 0x400 bit
            // back.
            Assert.True(chip.UpdateScanBoardParamAfterScanSetting(new AutoSetStepParam()));
            Assert.Equal(8u, UIntOperation.GetBitsValue(groups[0].VRed, 12, 9));
            Assert.Equal(20u, cap.GclkUnitCycle);
            Assert.Equal(10u, cap.GclkHigh);
            Assert.Equal(0x7C0u, groups[0].Red);
            Assert.Equal(0x400u, groups[1].Red);
            Assert.Equal(4036u, cap.TotalUnitCount);
            // Mode 8 gives 128 clocks per scan, stored as 129.
            Assert.Equal(129u, cap.GclkCountPerScan);
            Assert.Equal(91u, cap.TotalGclkUintCountPerScan);

            // Returning from scan setting restores the values from filling, and finishing
            // distribution applies the mode 8 values again.
            chip.UpdateScanParamBeforeReturnScanSetting(card);
            Assert.Equal(10u, cap.GclkUnitCycle);
            Assert.Equal(5u, cap.GclkHigh);
            Assert.Equal(12174u, cap.TotalUnitCount);

            Assert.True(chip.UpdateScanBoardParamAfterDistributionFinish(new AutoSetStepParam()));
            Assert.Equal(20u, cap.GclkUnitCycle);
            Assert.Equal(4036u, cap.TotalUnitCount);
        }

        [Fact]
        public void UpdateCapability_ComputesFiguresAtFrameRate_RefusesMissingRate()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);
            chip.FilledModuleInfoToScanBoardProperty();

            // At 60 Hz with mode 1, there are 1024 clocks per scan, stored as 1025, 128 refreshes
            // per Vs, and 16-bit grey.
            Assert.Equal(true, chip.UpdateCapability<bool>(card, 60f));
            var cap = card.ConstData.CapabilityParam;
            Assert.Equal(4036u, cap.TotalUnitCount);
            Assert.Equal(1025u, cap.GclkCountPerScan);
            Assert.Equal(128u, cap.RefNumPerVs);
            Assert.Equal(192u, cap.TotalGclkUintCountPerScan);
            Assert.InRange(cap.BrightEfficiency, 5.03f, 5.04f);
            Assert.Equal(16u, cap.GrayDepth);
            Assert.Equal(0xFFFFu, cap.MaxGamma);

            // Without a frame rate argument, the call returns false.
            Assert.Equal(false, chip.UpdateCapability<bool>(card));
        }

        [Fact]
        public void Replace02Address_PatchesMuxAndVRed_LeavesShortBufferAlone()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);
            var data = new byte[512];
            var shortData = new byte[511];

            // The first pass writes 0x54 at 0x1a9. Once group 1 Red bit 11 (0x800) is set, the
            // same byte becomes 0x55 and 0x1d9 becomes 0x80.
            chip.IReplace02Address(ref data);
            Assert.Equal(0x54, data[0x1a9]);
            card.ConstData.ChipRegisterGroups[1].Red = 0x800;
            chip.IReplace02Address(ref data);
            // This buffer is one byte shorter than the 512-byte one and is left all zero.
            chip.IReplace02Address(ref shortData);

            Assert.Equal(0x55, data[0x1a9]);
            Assert.Equal(0x80, data[0x1d9]);
            Assert.Equal(0x40, data[0x18a]);
            Assert.Equal(0x01, data[0x18b]);
            Assert.All(shortData, b => Assert.Equal(0, b));
        }

        [Fact]
        public void ReplacecbbAddress_WritesShiftGclkAndBlankCounts_LeavesShortBufferAlone()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);
            chip.FilledModuleInfoToScanBoardProperty();
            var data = new byte[1024];
            var shortData = new byte[1023];

            chip.IReplacecbbAddress(data);
            // This buffer is one byte shorter than the 1024-byte one and is left all zero.
            chip.IReplacecbbAddress(shortData);

            // 320、599、40/4、1025，均为小端
            Assert.Equal(new byte[] { 0x40, 0x01 }, data.Skip(0x3e).Take(2));
            Assert.Equal(new byte[] { 0x40, 0x01 }, data.Skip(0x4c).Take(2));
            // The shift count 320 is at 0x3e and 0x4c. The clock count 599 is at 0x5b, 0x5f and
            // 0x6f, and the blank count 10 at 0x5d and 0x69. The 1025 clocks per scan are at 0x75.
            Assert.Equal(new byte[] { 0x57, 0x02, 0x0A, 0x00, 0x57, 0x02 }, data.Skip(0x5b).Take(6));
            Assert.Equal(new byte[] { 0x0A, 0x00 }, data.Skip(0x69).Take(2));
            Assert.Equal(new byte[] { 0x57, 0x02 }, data.Skip(0x6f).Take(2));
            Assert.Equal(new byte[] { 0x01, 0x04 }, data.Skip(0x75).Take(2));
            Assert.Equal(0x03, data[0x7b]);
            Assert.Equal(0x07, data[0x8c]);
            Assert.Equal(0x22, data[0xe6]);
            Assert.All(shortData, b => Assert.Equal(0, b));
        }

        [Fact]
        public void SetRegisterBadPoint_BuildsThreeBuffers_WithBadPointWordAndLatPower()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChip(card);
            chip.FilledModuleInfoToScanBoardProperty();
            var group1 = card.ConstData.ChipRegisterGroups[1];
            // Red and Blue have bit 15 set. The bad-point word copies them with that bit cleared,
            // so 0x8123 gives 23 01 and 0xFF78 gives 78 7F.
            group1.Red = 0x8123;
            group1.Green = 0x0456;
            group1.Blue = 0xFF78;

            chip.SetRegisterBadPoint();

            var info = card.Scanboard02Info;
            // All three buffers are 1024 bytes long and carry the low byte of the 320 shift count
            // at 0x3e.
            Assert.All(new[] { info.SendDataDisplay, info.SendDataBadPoint, info.SendDataPowerOn }, b =>
            {
                Assert.Equal(1024, b.Length);
                Assert.Equal(0x40, b[0x3e]);
            });
            Assert.Equal(new byte[] { 0x23, 0x01, 0x56, 0x04, 0x78, 0x7F }, info.SendDataBadPoint.Skip(0x10).Take(6));
            // The display buffer leaves the bad-point word zero.
            Assert.Equal(new byte[6], info.SendDataDisplay.Skip(0x10).Take(6));
            Assert.Equal(new uint[] { 0xC72B, 0x3010, 0x0400 }, card.ConstData.ChipRegisterLatPower.Select(x => x.Red));
            Assert.Equal(new uint[] { 0xC72B, 0x3010, 0x0400 }, card.ConstData.ChipRegisterLatPower.Select(x => x.Blue));
        }

        [Fact]
        public void FrequencyPoints_AddEditRemoveCopyAndSync()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card, 60);
            // NewChipWithFrequency adds one 60 Hz point and selects it. Its register indices start
            // at 1.
            Assert.Equal(0, chip.SelectIndex);
            Assert.Equal(new[] { 1, 2, 3 }, chip.Register[0].Registers.Select(x => x.Index));
            Assert.Equal(7680, chip.CardParam[0].RefreshRate);

            // 新增前，选中频点的寄存器先写回接收卡
            chip.Register[0].Registers[0].G = 0x1234;
            // The new 120 Hz point takes over the written-back value, becomes selected and
            // refreshes at 128 × 120 = 15360.
            chip.AddItem(new AddFrequencyModel { FixedValue = 120 });
            Assert.Equal(0x1234u, card.ConstData.ChipRegisterGroups[0].Green);
            Assert.Equal(0x1234u, chip.Register[1].Registers[0].G);
            Assert.Equal(1, chip.SelectIndex);
            Assert.Equal(15360, chip.CardParam[1].RefreshRate);

            var first = chip.FrequencyDefaults[0];
            // Editing a listed model to 30 Hz recomputes its panel to 128 × 30 = 3840. Editing a
            // model that is not in the list leaves that figure alone.
            first.FixedValue = 30;
            chip.EditItem(first);
            chip.EditItem(new AddFrequencyModel { FixedValue = 240 });
            Assert.Equal(3840, chip.CardParam[0].RefreshRate);

            // Index -1 is ignored. Removing index 0 drops the 60 Hz point together with its panel
            // and register entry.
            chip.RemoveItem(-1);
            chip.RemoveItem(0);
            Assert.Equal(new[] { 120f }, chip.FrequencyDefaults.Select(x => x.FixedValue));
            Assert.Single(chip.CardParam);
            Assert.Single(chip.Register);

            chip.SelectIndex = 0;
            chip.CardParam[0].GclkMutiplierMode = 3;
            // Copying takes the selected point's panel settings and register values, but into
            // distinct Register objects.
            chip.CopyItem(new AddFrequencyModel { FixedValue = 60 });
            Assert.Equal(3, chip.CardParam[1].GclkMutiplierMode);
            Assert.Equal(7680, chip.CardParam[1].RefreshRate);
            Assert.NotSame(chip.Register[0].Registers[0], chip.Register[1].Registers[0]);
            Assert.Equal(chip.Register[0].Registers.Select(x => x.V), chip.Register[1].Registers.Select(x => x.V));

            // Every panel then reloads mode 4 from the card's VRed bits.
            card.ConstData.ChipRegisterGroups[0].VRed = 4u << 9;
            chip.SynAllFreParam(ReceiverParamEnum.All);
            Assert.All(chip.CardParam, x => Assert.Equal(4, x.GclkMutiplierMode));
        }

        [Fact]
        public void ClearReferences_DropsPanelModelsAndRegisterViewModels()
        {
            var card = TestHost.NewCard(8);
            var chip = TestHost.NewChipWithFrequency(card);
            // An ExpandoObject with a DataContext property serves as the register view, which is
            // how the chip reaches the view model.
            var vm = TestHost.NewRegisterPanel(card, chip.Register[0].Registers);
            dynamic view = new ExpandoObject();
            view.DataContext = vm;
            chip.Register[0].UC_Resister = view;

            chip.ClearReferences();

            Assert.Null(chip.CardParam[0].FrequencyModel);
            Assert.Null(vm.RegisterList);
            Assert.Null(vm.UCPropertyNotify);
        }
    }
}
