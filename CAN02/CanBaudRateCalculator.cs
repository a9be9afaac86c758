namespace CAN02
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Melmevo.Core;

    /// <summary>
    /// Calculates bit timing register settings and samples points from given information.
    /// </summary>
    public static class CanBaudRateCalculator
    {
        /// <summary>
        /// Calculates baud rate information for a given BTR0 and BTR1 given a crystal speed and chip type.
        /// </summary>
        /// <param name="canChipType">The type of CAN chip used. Either Intel or Str73x.</param>
        /// <param name="clockRateMhz">The crystal clock rate in MHz.</param>
        /// <param name="btr0">A known byte BTR0.</param>
        /// <param name="btr1">A known byte BTR1.</param>
        /// <returns>Returns a class of BitTimingConstants containing baud rate and other information.</returns>
        public static BitTimingSetting GetBaudRateKhz(CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1)
        {
            NumberOfSamples numberOfSamples;
            // The sample count is worked out and then discarded here.
            return GetBaudRateKhz(canChipType, clockRateMhz, btr0, btr1, out numberOfSamples);
        }

        /// <summary>
        /// Calculates baud rate information for a given BTR0 and BTR1 given a crystal speed and chip type.
        /// </summary>
        /// <param name="canChipType">The type of CAN chip used. Either Intel or Str73x.</param>
        /// <param name="clockRateMhz">The crystal clock rate in MHz.</param>
        /// <param name="btr0">A known byte BTR0.</param>
        /// <param name="btr1">A known byte BTR1.</param>
        /// <param name="numberOfSamples">The number of samples the bus is read at.</param>
        /// <returns>Returns a class of BitTimingConstants containing baud rate and other information.</returns>
        public static BitTimingSetting GetBaudRateKhz(CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, out NumberOfSamples numberOfSamples)
        {
            if (System.Enum.IsDefined(typeof(CanChipType), canChipType) == false)
                throw new ArgumentException(string.Format("Invalid CAN chip type in CanBaudRateCalculator.GetBaudRateKhz - {0}",
                                                           canChipType));

            // Assigned before the switch because the out value must be set on every path; only the
            // Intel branch overwrites it.
            numberOfSamples = NumberOfSamples.One;

            switch (canChipType)
            {
                case CanChipType.Intel:
                    return GetIntelBaudRateKhz(clockRateMhz * 1E6, btr0, btr1, out numberOfSamples);

                // Every defined chip type other than Intel is read with the Str73 layout.
                default:
                    return GetStr73BaudRateKhz(clockRateMhz * 1E6, btr0, btr1);
            }
        }

        /// <summary>
        /// Calculates bit timing register settings from given baud rate and crystal.
        /// </summary>
        /// <param name="requiredBaudRateKhz">The required baud rate in KHz.</param>
        /// <param name="canChipType">The type of CAN chip used. Either Intel or Str73x.</param>
        /// <param name="clockRateMhz">The crystal clock rate in MHz.</param>
        /// <param name="tolerance">The tolerance in percent to look for bit timing register settings.</param>
        /// <param name="numberOfSamples">The number of samples the data is read at.</param>
        /// <param name="minimumAllowableBaudRateKhz">The minimum baud rate that can be produced.</param>        
        /// <returns>Returns a list of all bit timing register setting that satisfy the search criteria.</returns>
        public static ReadOnlyCollection<BitTimingSetting> GetBitTimingRegisterSetting(double requiredBaudRateKhz, 
                                                                                   CanChipType canChipType, 
                                                                                   double clockRateMhz,                                                                                   
                                                                                   double tolerance,
                                                                                   NumberOfSamples numberOfSamples,
                                                                                   double minimumAllowableBaudRateKhz)
        {
            if (System.Enum.IsDefined(typeof(CanChipType), canChipType) == false)
                throw new ArgumentException(string.Format("Invalid CAN chip type in CanBaudRateCalculator.GetBitTimingRegisterSetting - {0}",
                                                           canChipType));

            if (System.Enum.IsDefined(typeof(NumberOfSamples), numberOfSamples) == false)
                throw new ArgumentException(string.Format("Invalid number of samples in CanBaudRateCalculator.GetBitTimingRegisterSetting - {0}",
                                                           numberOfSamples));

            // Stops a search whose required rate is already below the floor, since the lower limit
            // is raised to that floor.
            if (Maths.Compare(requiredBaudRateKhz, minimumAllowableBaudRateKhz) == ValueIs.Less)
                throw new ArgumentOutOfRangeException("requiredBaudRateKhz", "requiredBaudRateKhz must be greater or equal to minimumAllowableBaudRateKhz");

            switch (canChipType)
            {
                case CanChipType.Intel:
                    // Units are changed here: kHz to Hz and MHz to Hz, and the results come back
                    // in kHz.
                    return CalculateIntelResults(requiredBaudRateKhz * 1E3, 
                                                 canChipType,
                                                 clockRateMhz * 1E6,                                                                                                 
                                                 tolerance,
                                                 numberOfSamples,
                                                 minimumAllowableBaudRateKhz * 1E3);                                              

                default:
                    return CalculateStr73Results(requiredBaudRateKhz * 1E3,
                                                 canChipType,
                                                 clockRateMhz * 1E6,                                                                                                 
                                                 tolerance,
                                                 numberOfSamples,
                                                 minimumAllowableBaudRateKhz * 1E3);                                       
            }
        }

        /// <summary>
        /// Calculates baud rate information for a given BTR0 and BTR1 for an Intel style CAN chip.
        /// </summary>
        /// <param name="xtal">The crystal frequency in Hz.</param>
        /// <param name="btr0">A known byte BTR0.</param>
        /// <param name="btr1">A known byte BTR1.</param>
        /// <param name="numberOfSamples">The number of samples.</param>        
        /// <returns>Returns a class of BitTimingConstants containing baud rate and other information.</returns>
        private static BitTimingSetting GetIntelBaudRateKhz(double xtal, byte btr0, byte btr1, out NumberOfSamples numberOfSamples)
        {            
            // Intel layout: BTR0 holds the prescaler in its low 6 bits; BTR1 holds SEG1 in bits
            // 0-3, SEG2 in bits 4-6 and the triple-sample flag in bit 7.
            int brp = btr0 & 0x3F;//Keep lowest 6 bits for BRP.
            int seg1 = btr1 & 0xF;//Keep lowest 4 bits for SEG1.
            int seg2 = btr1 >> 4;//Remove 4 lowest bits for SEG2.
            seg2 &= 7;//Keep lowest 3 bits for SEG2.

            // Bit rate = xtal / (2 x (brp+1) x (3+seg1+seg2)). Example: 16 MHz, brp 1, seg1 12,
            // seg2 1 gives 16e6 / (2 x 2 x 16) = 250000 Hz.
            double bitRateHz = xtal / (2 * (brp + 1) * (3 + seg1 + seg2));

            numberOfSamples = (NumberOfSamples)(((btr1 & 0x80) == 0x80) ? 3 : 1);

            return new BitTimingSetting(btr0, btr1, bitRateHz / 1E3);
        }

        /// <summary>
        /// Calculates baud rate information for a given BTR0 and BTR1 for a Str73 style CAN chip.
        /// </summary>
        /// <param name="xtal">The crystal frequency in Hz.</param>
        /// <param name="btr0">A known byte BTR0.</param>
        /// <param name="btr1">A known byte BTR1.</param>        
        /// <returns>Returns a class of BitTimingConstants containing baud rate and other information.</returns>
        private static BitTimingSetting GetStr73BaudRateKhz(double xtal, byte btr0, byte btr1)
        {
            // Str73 layout: BTR1 holds the prescaler in bits 0-5 and SJW in bits 6-7; BTR0 holds
            // seg in bits 4-7 and the low nibble in bits 0-3; each is stored one less than its
            // value.
            int brp = btr1 & 0x3F;//Keep lowest 6 bits for BRP.
            brp++;

            int sjw = btr1 >> 6;//Keep lowest 2 bits for SJW.
            sjw++;

            int prop = btr0 & 0xF;//Keep lowest 4 bits for bitRateByte0.
            // The low nibble of BTR0 holds prop plus SJW, so the SJW part is taken off here.
            prop = prop - sjw + 1;

            int seg = btr0 >> 4;
            seg++;

            double sclk = brp / xtal;
            // Bit time = (brp / xtal) x (prop + sjw + seg + 1 sync quantum); its inverse is the
            // rate in Hz.
            double deltaTime = sclk * (prop + sjw + seg + 1);
            deltaTime = 1 / deltaTime;

            return new BitTimingSetting(btr0, btr1, deltaTime / 1E3);
        }

        /// <summary>
        /// Calculates BTR0, BTR1, bit sample point and actual bit rate setting for an Intel style CAN chip.
        /// </summary>
        /// <param name="requiredBaudRateHz">The required baud rate in Hz.</param>
        /// <param name="canChipType">The type of the CAN chip.</param>
        /// <param name="xtal">The crystal frequency.</param>
        /// <param name="tolerance">The accepted tolerance to calculate BTR0 and BTR1 in percent.</param>
        /// <param name="numberOfSamples">The number of samples.</param>
        /// <param name="minimumAllowableBaudRateHz">The minimum allowable baud rate in Hz.</param>
        /// <returns>Returns a collection of bit timing constants that fit the criteria.</returns>
        private static ReadOnlyCollection<BitTimingSetting> CalculateIntelResults(double requiredBaudRateHz, 
                                                                           CanChipType canChipType, 
                                                                           double xtal,                                                                         
                                                                           double tolerance,
                                                                           NumberOfSamples numberOfSamples,
                                                                           double minimumAllowableBaudRateHz)
        {
            // Period of xtal/2, the clock the controller uses for its time quanta.
            double sclk = 1 / (xtal / 2);

            // Tolerance turns from a percentage into Hz. Example: 500000 Hz at 2 percent gives a
            // window of plus or minus 10000 Hz.
            tolerance = (requiredBaudRateHz / 100) * tolerance;

            double bitRateHz;
            double maxBaudRateHz = requiredBaudRateHz + tolerance;
            double minBaudRateHz = requiredBaudRateHz - tolerance;
            if (minBaudRateHz < minimumAllowableBaudRateHz)
                minBaudRateHz = minimumAllowableBaudRateHz;

            double quantumLength = 0;

            //The value oscillator frequency / 2 (sclk) is used by the CAN controller to generate the CANbus bit timings. These bit
            //timings are based upon a number of programmable timing parameters, brp, sjw, tseg1 and tseg2 which are held in bit
            //timing register A (BTR0) and bit timing register B ( BTR1 ). The bit period therefore is:
            //bit period = sclk x deltaTime.
            //DeltaTime in the above is calculated by:
            //deltaTime = (brp + 1)/(3 + tseg1 + tseg2).
            //The sample point, the %, is calculated as: (tseg1 + 2) / (tseg1 + tseg2 + 2)

            List<CanSettings> possibleSettings = new List<CanSettings>();
            byte brp, seg1, seg2, sjw;
            // Tries every register value: brp 0-63, seg1 2-15 and seg2 1-7, each stored one less
            // than its quantum count.
            for (brp = 0; brp < 64; brp++)//1b to 64b.
            {
                for (seg1 = 2; seg1 < 16; seg1++)//3tq to 16tq.  
                {
                    for (seg2 = 1; seg2 < 8; seg2++)//2tq to 8tq.
                    {
                        bitRateHz = xtal / (2 * (brp + 1) * (3 + seg1 + seg2));
                                               
                        // Both window limits are inclusive, and seg1 plus seg2 must be at least 5
                        // register units.
                        if (Maths.Compare(bitRateHz, minBaudRateHz) != ValueIs.Less
                                    && Maths.Compare(bitRateHz, maxBaudRateHz) != ValueIs.Greater
                                    && (seg1 + seg2) >= 5)
                        {
                            // One time quantum lasts (brp+1) x sclk seconds.
                            quantumLength = sclk * (brp + 1);
                            double tseg1Length = (seg1 + 1) * quantumLength;
                            // With three samples TSEG1 gets two more quanta, and the range checks
                            // below use that longer segment.
                            if (numberOfSamples == NumberOfSamples.Three) tseg1Length += (2 * quantumLength);
                            double tseg2Length = (seg2 + 1) * quantumLength;
                            // TSEG2 needs at least 2 quanta and TSEG1 at least 3.
                            if (tseg2Length >= 2 * quantumLength && tseg1Length >= 3 * quantumLength)
                            {
                                for (sjw = 0; sjw < 4; sjw++)
                                {
                                    double sjwLength = (sjw + 1) * quantumLength;
                                    // SJW may be no longer than either phase segment.
                                    if (tseg2Length >= sjwLength && tseg1Length >= sjwLength)
                                    {
                                        //If we are checking three samples we must ensure there are two more tqs left in TSeg1.
                                        if (numberOfSamples == NumberOfSamples.One || tseg1Length >= sjwLength + (2 * quantumLength)) 
                                        {
                                            //Works out the quanta in a single bit time: one sync quantum, TSEG1 and TSEG2.
                                            double tqCount = 3 + seg1 + seg2;
                                            // Only settings of 8 to 25 quanta per bit are kept.
                                            if (tqCount >= 8 && tqCount <= 25)
                                            {                                       
                                                // Every SJW that passes adds a separate entry, so
                                                // one brp/seg pair can appear up to four times.
                                                possibleSettings.Add(new CanSettings(brp, seg1, seg2, sjw, tseg1Length, tseg2Length, (bitRateHz / 1E3)));
                                            }
                                        }
                                    }
                                }
                             }
                          }
                      }
                 }                
            }

            double samplePoint;            
            List<BitTimingSetting> results = new List<BitTimingSetting>(possibleSettings.Count);

            foreach (CanSettings settings in possibleSettings)
            {
                double tq = sclk * (settings.Brp + 1);
                // The sample point is the share of the bit before TSEG2. With three samples the
                // two extra quanta are taken off first.
                if (numberOfSamples == NumberOfSamples.One)
                    samplePoint = (((tq + settings.Tseg1)/(tq + settings.Tseg1 + settings.Tseg2))*100);
                else
                    samplePoint = (((tq + settings.Tseg1 - (2 * tq))/(tq + settings.Tseg1 - (2 * tq) + settings.Tseg2))*100);


                // Results keep the order of the search: brp, then seg1, seg2 and sjw rising.
                results.Add(new BitTimingSetting(settings.Sjw, settings.Brp, settings.Seg1, settings.Seg2, settings.BitRate, samplePoint, numberOfSamples));
                 }
            
             // The list is empty when nothing fits the window.
             return new ReadOnlyCollection<BitTimingSetting>(results);
            } 
               
        /// <summary>
        /// Calculates BTR0, BTR1, bit sample point and actual bit rate setting for an Str73 style CAN chip.
        /// </summary>
        /// <param name="requiredBaudRateHz">The required baud rate in Hz.</param>
        /// <param name="canChipType">The type of the CAN chip.</param>
        /// <param name="xtal">The crystal frequency.</param>
        /// <param name="tolerance">The accepted tolerance to calculate BTR0 and BTR1 in percent.</param>
        /// <param name="numberOfSamples">The number of samples.</param>
        /// <param name="minimumAllowableBaudRateHz">The minimum allowable baud rate in Hz.</param>
        /// <returns>Returns a collection of bit timing constants that fit the criteria.</returns>
        private static ReadOnlyCollection<BitTimingSetting> CalculateStr73Results(double requiredBaudRateHz,
                                                                            CanChipType canChipType, 
                                                                            double xtal,                                                                           
                                                                            double tolerance,
                                                                            NumberOfSamples numberOfSamples,
                                                                            double minimumAllowableBaudRateHz)
        {
            List<CanSettings> possibleSettings = new List<CanSettings>();
            tolerance = (requiredBaudRateHz / 100) * tolerance;
            double maxBaudRateHz = requiredBaudRateHz + tolerance;
            double minBaudRateHz = requiredBaudRateHz - tolerance;
            if (minBaudRateHz < minimumAllowableBaudRateHz)
                minBaudRateHz = minimumAllowableBaudRateHz;
            
            //Taken from Str73x manual. X = 16MHz.
            //The CAN baud rate requires the quanta to be fixed at: 8(sync seg), prop + seg1 + seg2 of (6-25).
            //The programmable sync-seg occupies one quantum, 
            //tseg1 which consists of the time segment prop seg plus time segment phase seg1 occupy 1-4 quantas.
            //tseg2 which consists of the time segment phase seg2 occupies 1-8 quantas.
            byte sync = 7; //Only bottom 6 bits are used for sync TQ.
            byte minSync = 1;
            byte total = 0;
            double deltaTime = 0;
            // Prescaler values 1 to 32; deltaTime is the length of one quantum.
            for (byte b = 1; b < 33; b++) //Baud rate prescaler byte. 
            {
                deltaTime = (b / xtal);

                for (byte prop = 1; prop < 5; prop++) //seg1 consists of prop and phase seg1. 
                {
                    for (byte phase = 1; phase < 9; phase++) //phase seg2.
                    {
                        // Quanta per bit = one sync quantum + 7 + prop + phase, which gives 10 to
                        // 20.
                        total = (byte)(minSync + sync + prop + phase);

                        double time = deltaTime * total;
                        time = 1 / time;
                        if (Maths.Compare(time, minBaudRateHz) != ValueIs.Less
                            && Maths.Compare(time, maxBaudRateHz) != ValueIs.Greater)
                        {
                            double bitTime = 1 / requiredBaudRateHz; //Time for entire bit.
                            // The quanta per bit the required rate needs, rounded to the nearest
                            // whole number. Kept only when it equals the candidate total, so a
                            // setting is kept only if it lands on the nearest quantum count.
                            byte sum = (byte)Math.Round(bitTime / deltaTime); //Sum total of sync, prop, phase1 and 2.

                            // The added prop <= phase rule drops settings with a long first
                            // segment.
                            if (sum == total && prop <= phase)
                            possibleSettings.Add(new CanSettings(b, prop, phase, sync, (time / 1E3)));
                        }
                    }
                }
            }
            
            List<BitTimingSetting> results = new List<BitTimingSetting>(possibleSettings.Count);
            foreach (CanSettings settings in possibleSettings)
            {
                // Passes seg1 = prop, seg2 = phase and propTq = 7 to the Str73 constructor.
                results.Add(new BitTimingSetting(settings.Brp, settings.Seg1, settings.Seg2, settings.PropTq, settings.BitRate));
             }

            return new ReadOnlyCollection<BitTimingSetting>(results);
        } 
    }
}
