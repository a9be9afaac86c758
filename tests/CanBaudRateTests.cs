/*
 * Checks the CAN bit-timing calculator and the dialog view model built on it. The view model
 * refills BitTimingResults when the required rate or the sample count changes. The calculator
 * searches register pairs for a rate, a 16 MHz clock and a tolerance in percent, and reading a
 * pair back through GetBaudRateKhz must give the same rate. The tests also check that a bad chip
 * type or a too-low rate is rejected, and that Maths.Compare absorbs floating-point rounding.
 */
using System;
using System.Linq;
using CAN02;
using Melmevo.Core;
using Xunit;

namespace ZalveRix.Tests
{
    public class CanBaudRateTests
    {
        [Fact]
        public void TheDialogListsTheStandardSettingForTheRequiredRate()
        {
            SetCanBaudRateViewModel viewModel = new SetCanBaudRateViewModel();
            // Setting the rate alone fills BitTimingResults, with no further call; the value 500
            // is matched below against a BitRateKhz of 500.
            viewModel.RequiredBaudRateHz = 500;

            // With the default sample count the pair 0x81, 0x32 must be found at exactly 500, and
            // no result may have bit 7 of the second byte set.
            Assert.Contains(viewModel.BitTimingResults, s => s.Btr[0] == 0x81 && s.Btr[1] == 0x32 && Maths.Compare(s.BitRateKhz, 500) == ValueIs.Equal);
            Assert.All(viewModel.BitTimingResults, s => Assert.Equal(0, s.Btr[1] & 0x80));

            // Switching to three samples must recompute the list so that every entry sets bit 7 of
            // the second byte; NotEmpty is needed because Assert.All also passes on an empty list.
            viewModel.NumberOfSamples = NumberOfSamples.Three;
            Assert.NotEmpty(viewModel.BitTimingResults);
            Assert.All(viewModel.BitTimingResults, s => Assert.Equal(0x80, s.Btr[1] & 0x80));
        }

        [Fact]
        public void TheStr73SearchKeepsWholeQuantumCountsWithPropNoLongerThanPhase()
        {
            // 500 kHz +-10% on 16 MHz: the four 16-quantum settings at 500 kHz and one of 11 quanta
            // at 485 kHz; the 15- and 17-quantum settings in the window are not the nearest count.
            var wide = CanBaudRateCalculator.GetBitTimingRegisterSetting(500, CanChipType.Str73, 16, 10, NumberOfSamples.One, 50)
                .Select(s => Tuple.Create(s.Btr[0], s.Btr[1])).ToArray();
            // The expected settings are listed in the order the calculator returns them, so a
            // change in search order fails here even if the same settings are found. The
            // 11-quantum entry fits prescaler 3: 16000 / 3 / 11 ≈ 484.8 kHz, inside the window of
            // 450 to 550.
            Assert.Equal(new[]
            {
                Tuple.Create((byte)0x67, (byte)0x01),
                Tuple.Create((byte)0x58, (byte)0x41),
                Tuple.Create((byte)0x49, (byte)0x81),
                Tuple.Create((byte)0x3A, (byte)0xC1),
                Tuple.Create((byte)0x17, (byte)0x02),
            }, wide);

            // 16000 / 24 kHz needs 12 quanta at prescaler 2: prop 3 with phase 1 is left out.
            var exact = CanBaudRateCalculator.GetBitTimingRegisterSetting(16000d / 24, CanChipType.Str73, 16, 0, NumberOfSamples.One, 50);
            // Tolerance 0 keeps only exact rates: 16000 / 2 / 12 = 666.67 kHz, which equals 16000
            // / 24.
            Assert.Equal(2, exact.Count);
            Assert.Equal(new byte[] { 0x27, 0x01 }, exact[0].Btr);
            Assert.Equal(new byte[] { 0x18, 0x41 }, exact[1].Btr);

            // A 500 kHz setting lies in the window of 510 kHz +-5%, below the required rate, and
            // 16000 / 28 kHz is met exactly by 14 quanta at prescaler 2.
            Assert.Contains(CanBaudRateCalculator.GetBitTimingRegisterSetting(510, CanChipType.Str73, 16, 5, NumberOfSamples.One, 50), s => s.Btr[0] == 0x67 && s.Btr[1] == 0x01);
            // 16000 / 2 / 14 = 571.43 kHz = 16000 / 28, and three splits of the 14 quanta remain.
            Assert.Equal(3, CanBaudRateCalculator.GetBitTimingRegisterSetting(16000d / 28, CanChipType.Str73, 16, 0, NumberOfSamples.One, 50).Count);
        }

        [Theory]
        [InlineData(CanChipType.Intel)]
        [InlineData(CanChipType.Str73)]
        public void ReadingASettingBackGivesItsRate(CanChipType chip)
        {
            // Every setting found for 250 kHz is decoded again with the same chip and clock, and
            // the rates must agree under Maths.Compare for both chip types.
            var results = CanBaudRateCalculator.GetBitTimingRegisterSetting(250, chip, 16, 5, NumberOfSamples.One, 50);

            Assert.NotEmpty(results);
            foreach (BitTimingSetting setting in results)
            {
                BitTimingSetting read = CanBaudRateCalculator.GetBaudRateKhz(chip, 16, setting.Btr[0], setting.Btr[1]);
                Assert.Equal(ValueIs.Equal, Maths.Compare(setting.BitRateKhz, read.BitRateKhz));
            }
        }

        [Fact]
        public void ThreeSamplesAreReadBackFromBitSevenOfBtr1()
        {
            NumberOfSamples samples;
            // This overload also reports the sample count. 0xB2 is 0x32 with bit 7 set, so the
            // rate stays at 500.
            BitTimingSetting read = CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16, 0x81, 0xB2, out samples);
            Assert.Equal(NumberOfSamples.Three, samples);
            Assert.Equal(ValueIs.Equal, Maths.Compare(500, read.BitRateKhz));
        }

        [Fact]
        public void TheCalculatorRefusesAnUndefinedChipAndARateBelowTheMinimum()
        {
            // Both entry points must refuse (CanChipType)7 with ArgumentException.
            Assert.Throws<ArgumentException>(() => CanBaudRateCalculator.GetBaudRateKhz((CanChipType)7, 16, 0x81, 0x32));
            Assert.Throws<ArgumentException>(() => CanBaudRateCalculator.GetBitTimingRegisterSetting(500, (CanChipType)7, 16, 0, NumberOfSamples.One, 50));
            // A rate of 40 must throw ArgumentOutOfRangeException rather than return an empty
            // list.
            Assert.Throws<ArgumentOutOfRangeException>(() => CanBaudRateCalculator.GetBitTimingRegisterSetting(40, CanChipType.Intel, 16, 0, NumberOfSamples.One, 50));
        }

        [Fact]
        public void CompareTreatsRoundingAsEqual()
        {
            // 0.1 + 0.2 and 1 / (2 µs) differ from 0.3 and 500000 only by rounding, yet a gap of
            // 0.1 at 500000 already counts as unequal.
            Assert.Equal(ValueIs.Equal, Maths.Compare(0.1 + 0.2, 0.3));
            Assert.Equal(ValueIs.Equal, Maths.Compare(1 / (2 / 16e6 * 16), 500000));
            Assert.Equal(ValueIs.Less, Maths.Compare(499999.9, 500000));
            Assert.Equal(ValueIs.Greater, Maths.Compare(500000.1, 500000));
        }
    }
}
