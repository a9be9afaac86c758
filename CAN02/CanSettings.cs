/*
 * Holds one candidate from the baud rate searches until it is turned into a BitTimingSetting.
 * BitRate is in kHz, and Tseg1 and Tseg2 are segment lengths in seconds.
 */
namespace CAN02
{
    /// <summary>
    /// Class to store CAN Settings.
    /// </summary>
    internal class CanSettings
    {
        internal readonly byte Brp;
        internal readonly byte Seg1;
        internal readonly byte Seg2;
        internal readonly byte Sjw;
        internal readonly byte PropTq;

        internal readonly double Tseg1;
        internal readonly double Tseg2;
        internal readonly double BitRate;

        /// <summary>
        /// Used by the Intel search. PropTq stays 0.
        /// </summary>
        internal CanSettings(byte brp, byte seg1, byte seg2, byte sjw, double tseg1, double tseg2, double bitRate)
        {
            Brp = brp;
            Seg1 = seg1;
            Seg2 = seg2;
            Sjw = sjw;
            Tseg1 = tseg1;
            Tseg2 = tseg2;
            BitRate = bitRate;
        }

        /// <summary>
        /// Used by the Str73x search. Sjw, Tseg1 and Tseg2 stay 0.
        /// </summary>
        internal CanSettings(byte brp, byte seg1, byte seg2, byte propTq, double bitRate)
        {
            Brp = brp;
            Seg1 = seg1;
            Seg2 = seg2;
            PropTq = propTq;
            BitRate = bitRate;
        }
    }
}
