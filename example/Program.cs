/*
 * Builds a receiver card with one module and three register groups, then publishes it through
 * CommonConstValue so that the plugin's base AddItem and the panel models' Init can read it. It
 * then selects the MBI5051B_ND plugin, adds one frequency, runs the scan-setting and bad-point
 * steps, and prints the capability values and buffers before and after. Finally it binds the
 * register page so that each property change is written both to the selected frequency's register
 * list and to the card, and runs the bad-point command against ScanBoardStandIn.
 */
using System;
using System.Linq;
using ChipCommon.Helper;
using Chip_MBI5051B_ND_Pro.SupportFreqency2_1;
using Chip_MBI5051B_ND_Pro.ViewModel;
using ChipCommon.Model;
using Common.SmartSetting.CommonData;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.RegValue;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon;
using ScanBoardAccessor;

namespace Chip_MBI5051B_ND_Pro.Example
{
    /// <summary>
    /// 代替宿主：建接收卡、加载插件、增加频点、打开寄存器页面
    /// 用法：mono Chip_MBI5051B_ND_Pro.Example.exe [扫描类型=16] [帧频=60]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // A missing argument falls back to 16 scans and 60 Hz. float.Parse uses the current
            // culture, so "59.94" may fail where the decimal mark is a comma.
            int scanType = args.Length > 0 ? int.Parse(args[0]) : 16;
            float frameRate = args.Length > 1 ? float.Parse(args[1]) : 60;

            // 接收卡：一个模组，三组寄存器
            var card = new ReceiverCard();
            // CabinetConstructionInfo.ModuleScanType takes the first module's ScanType, so this
            // single module sets the cabinet's scan type.
            card.ConstData.CabinetConstructionInfo.ModuleInfos.Add(new ModuleInfo { ScanType = scanType, DriverChipType = "MBI5051B_ND" });
            card.ConstData.CapabilityParam.DclkUnitCycle = 4;
            card.ConstData.DecodeParamCBB.BlankTime = 40;
            // AddItem copies each group into a Register numbered from 1, mapping
            // Red/Green/Blue/VRed to R/G/B/V. For example, the first group becomes Index 1 with
            // R=G=B=0x802B and V=0.
            card.ConstData.ChipRegisterGroups = new[]
            {
                new RegValueGroup { Red = 0x802B, Green = 0x802B, Blue = 0x802B },
                new RegValueGroup { Red = 0x2016, Green = 0x2016, Blue = 0x2016 },
                new RegValueGroup { VRed = 50 }
            };
            // This must happen before AddItem, which dereferences ReceiverCardInstance and would
            // throw a NullReferenceException if it were still null.
            CommonConstValue.Instance.ReceiverCardInstance = card;

            // 加载插件并选中
            var chip = new Chip_MBI5051B_ND();
            card.ChipList.Add(chip);
            card.SelectChipModelIndex = 0;
            ChipCommon.ConstValue.NowSelectChipCommon = chip;
            // GetCustomAttribute returns null when the runtime type has no ChipPluginAttribute,
            // and the next line would then throw.
            var plugin = chip.ChipPlugin;
            Console.WriteLine("插件: {0} {1} 版本 {2} 频点版本 {3} ({4})", plugin.ChipName, plugin.ChipId, plugin.Version, plugin.VsFreqVersion, chip.VsFreqVersion);

            chip.FilledModuleInfoToScanBoardProperty();
            // AddItem moves SelectIndex from -1 to the new last index, which is 0 here, so the
            // CardParam and Register lookups below depend on this call coming first.
            chip.AddItem(new AddFrequencyModel { FixedValue = frameRate });
            var panel = chip.CardParam[chip.SelectIndex];
            Console.WriteLine("频点 {0} Hz: 刷新率 {1} Hz, 灰度 {2} bit, 亮度效率 {3}", frameRate, panel.RefreshRate, panel.GrayDepth, panel.BrightEfficiency);
            PrintCapability(card);

            chip.UpdateScanBoardParamAfterScanSetting(new AutoSetStepParam());
            chip.SetRegisterBadPoint();
            Console.WriteLine("扫描设置之后:");
            PrintCapability(card);
            PrintPatched("显示", card.Scanboard02Info.SendDataDisplay);
            PrintPatched("坏点", card.Scanboard02Info.SendDataBadPoint);
            PrintPatched("上电", card.Scanboard02Info.SendDataPowerOn);

            // 寄存器页面：属性改变写入选中频点的寄存器与接收卡
            var registers = chip.Register[chip.SelectIndex].Registers;
            var vm = new UC_MBI5051B_ND_ExtendViewModel();
            // StartBitIndex is passed as the high bit and EndBitIndex as the low bit. With bits
            // 5..0 and Value 10, word 0x802B becomes (0x802B & ~0x3F) | 0x0A = 0x800A. R or Red
            // writes only R, Mon or ALL write R, G and B, and COMMON writes only V. The same
            // zero-based index is used for both the card groups and the list.
            vm.UCPropertyNotify = list => list.ForEach(x => WriteRegisterHelper.SaveRegister(card, registers, x.RGBType, x.Index, x.StartBitIndex, x.EndBitIndex, (uint)x.Value));
            vm.SetAllRegisterToNormalMode(registers);
            Console.WriteLine("电流增益 R/G/B: {0}/{1}/{2}, 低灰消除 {3}, 消影时间 {4}, 灰度均匀性 {5}, 失灵灯消隐 {6}",
                vm.RCurrentGain, vm.GCurrentGain, vm.BCurrentGain, vm.REliminateAfterLow?.DispalyName,
                vm.RFirstSweepElimination?.DispalyName, vm.RGrayscaleUniformitySettingEn, vm.FailureLEDEliminationEn);

            // The accessor is null until it is assigned here. SendData records each package in
            // SentPackages and returns Result, which is Normal unless it is changed.
            SendScanBoardParameters.Instance.Accessor = new ScanBoardStandIn();
            vm.RemoveBadPointSwitchCommand.Execute(null);
        }

        private static void PrintCapability(ReceiverCard card)
        {
            var cap = card.ConstData.CapabilityParam;
            Console.WriteLine("  TotalUnitCount {0}, GclkCountPerScan {1}, RefNumPerVs {2}, TotalGclkUintCountPerScan {3}, GrayDepth {4}, MaxGamma 0x{5:X}",
                cap.TotalUnitCount, cap.GclkCountPerScan, cap.RefNumPerVs, cap.TotalGclkUintCountPerScan, cap.GrayDepth, cap.MaxGamma);
        }

        /// <summary>
        /// 替身生成的缓冲全为 0，非 0 的字节即插件写入的
        /// </summary>
        private static void PrintPatched(string name, byte[] data)
        {
            // Only the non-zero bytes are listed, as offset=value. For example, 0x2A at offset 16
            // prints "010=2A", and an all-zero buffer prints nothing after the colon.
            Console.WriteLine("  {0}缓冲 {1} 字节: {2}", name, data.Length,
                string.Join(" ", Enumerable.Range(0, data.Length).Where(i => data[i] != 0).Select(i => string.Format("{0:X3}={1:X2}", i, data[i]))));
        }
    }
}
