/*
 * Holds one CAN bit timing candidate: the BTR0/BTR1 register pair, its bit rate in kHz, its sample
 * point in percent and its SJW, and raises change notifications for binding. CanBaudRateCalculator
 * creates these, using a different constructor for Intel search results, Str73x search results and
 * decoded raw bytes.
 */
namespace CAN02
{
    using HelperClasses;

    /// <summary>
    /// Holds a BTR0 and BTR1 byte pair with its baud rate and sample point.
    /// </summary>
    public class BitTimingSetting : PropertyChangedBase
    {        
        /// <summary>
        /// Always two bytes, with BTR0 at index 0 and BTR1 at index 1. The constructors write into
        /// this array in place, so no Btr notification fires while an object is being built.
        /// </summary>
        private byte[] btr = new byte[2];
        public byte[] Btr
        {
            get { return btr; }
            set 
            { 
                btr = value;
                OnNotify("Btr");
            }
        }

        private int sjw;        
        public int Sjw
        {
            get { return sjw; }
            set 
            { 
                sjw = value;
                OnNotify("Sjw");
            }
        }

        private double bitRateKhz;
        public double BitRateKhz
        {
            get { return bitRateKhz; }
            set
            {
                bitRateKhz = value;
                OnNotify("BitRateKhz");
            }
        }

        /// <summary>
        /// Shown with three decimals. If double.TryParse rejects the text, the setter ignores it
        /// and the rate does not change.
        /// </summary>
        public string BitRateKhzAsString
        {
            get { return bitRateKhz.ToString("0.000"); }
            set
            {
                double result = 0;

                if (double.TryParse(value, out result))
                {
                    bitRateKhz = result;
                    OnNotify("BitRateKhzAsString");
                }
            }
        }

        private double samplePointPercent;
        public double SamplePointPercent
        {
            get { return samplePointPercent; }
            set
            {
                samplePointPercent = value;
                OnNotify("SamplePointPercent");
            }
        }

        public string SamplePointPercentAsString
        {
            get { return samplePointPercent.ToString("0.00"); }
            set
            {
                double result = 0;

                if (double.TryParse(value, out result))
                {
                    samplePointPercent = result;
                    OnNotify("SamplePointPercentAsString");
                }
            }
        }

        /// <summary>
        /// Intel packing. For example, sjw 1, brp 3, seg1 12 and seg2 1 with three samples gives
        /// BTR0 0x43 and BTR1 0x9C. Bits beyond each field's width are masked off.
        /// </summary>
        public BitTimingSetting(byte sjw, byte brp, byte seg1, byte seg2, double bitRateKhz, double samplePointPercent, NumberOfSamples numberOfSamples)
        {
            //SJW is in bit 7 and 6, BRP Prescaler is in bit 5 and 0.
            Btr[0] = (byte)(sjw & 0x3);
            Btr[0] <<= 6;
            Btr[0] |= (byte)(brp & 0x3F);

            Btr[1] = (byte)(seg2 & 0x7);
            Btr[1] <<= 4;
            Btr[1] |= (byte)(seg1 & 0xF);
            // Bit 7 of BTR1 turns on triple sampling.
            if (numberOfSamples == NumberOfSamples.Three) Btr[1] |= 0x80;

            Sjw = sjw;
            BitRateKhz = bitRateKhz;
            SamplePointPercent = samplePointPercent;
        }

        /// <summary>
        /// Str73x packing. For example, brp 2, seg1 1, seg2 4 and propTq 7 give BTR0 0x37, because
        /// (4-1)&lt;&lt;4 is combined with 1+7-1. They give BTR1 0x01, because (1-1)&lt;&lt;6 is
        /// combined with 2-1.
        /// </summary>
        public BitTimingSetting(byte brp, byte seg1, byte seg2, byte propTq, double bitRateKhz)
        {
            //Based on info in Str73x manual.
            Btr[0] = (byte)((seg2 - 1) << 4);
            Btr[0] |= (byte)(seg1 + propTq - 1);

            Btr[1] = (byte)((seg1 - 1) << 6);
            Btr[1] |= (byte)(brp - 1);

            Sjw = seg1; //Synchronisation Jump Width are is seg1 + 1 for Str73x. But we're using the same label here on the BTR0 byte.
            BitRateKhz = bitRateKhz;
            // The sample point is (1 + propTq + seg1) / (1 + propTq + seg1 + seg2) × 100. With the
            // example above, this is 9 / 13, or about 69.23.
            SamplePointPercent = 1 + propTq + seg1;
            SamplePointPercent /= (1 + propTq + seg1 + seg2);
            SamplePointPercent *= 100;
        }

        /// <summary>
        /// Stores only the raw bytes and the rate, so Sjw and SamplePointPercent stay 0.
        /// </summary>
        public BitTimingSetting(byte btr0, byte btr1, double bitRateKhz)
        {
            Btr[0] = btr0;
            Btr[1] = btr1;           
            BitRateKhz = bitRateKhz;
        }

        /// <summary>
        /// Chooses the unit from the kHz value: 0.5 gives "500.00 bps", 125 gives "125.00 kbps" and
        /// 1000 gives "1.00 Mbps".
        /// </summary>
        public override string ToString()
        {
            double bitrate = BitRateKhz;
            string str = string.Empty;
            if (bitrate < 1) str = string.Format("{0} bps", (bitrate * 1000).ToString("0.00"));
            else if (bitrate < 1000) str = string.Format("{0} kbps", bitrate.ToString("0.00"));
            else str = string.Format("{0} Mbps", (bitrate / 1000).ToString("0.00"));
            return str;
        }
    }
}
