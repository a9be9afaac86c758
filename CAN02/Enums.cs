namespace CAN02
{
    using System.ComponentModel;
    using Globalized_Enum;

    /// <summary>
    /// Different mode of CAN protocols
    /// </summary>
    [TypeConverter(typeof(GlobalizedStringConverter))]
    public enum CANModes
    {
        /// <summary>
        ///  Polled and data is sent by the module
        /// </summary>
        POLLED_MELMEVO,   

        /// <summary>
        /// Polled and data is sent by user
        /// </summary>
        POLLED_USER,

        /// <summary>
        /// Data is sent by module at a specific freq
        /// </summary>
        TIMED
    }

    /// <summary>
    /// MCP number of samples choices
    /// </summary>
    public enum NumberOfSamples
    {
        /// <summary>
        /// Values equal the sample counts, so casting to int gives the count directly.
        /// </summary>
        One = 1,

        Three = 3
    }

    /// <summary>
    /// Default Baud Rate choices
    /// </summary>
    [TypeConverter(typeof(GlobalizedStringConverter))]
    public enum DefaultBaudRate
    {
        /// <summary>
        /// Values are in kHz, e.g. 1000 kHz for 1 MHz.
        /// </summary>
        OneMHz = 1000,

        FiveHundredKHz = 500,

        TwoHundredFiftyKHz = 250,

        OneHundredTwentyFiveKHz = 125,

        /// <summary>
        /// Zero is the enum default, so an unset value reads as Custom rather than a standard rate.
        /// </summary>
        Custom = 0,
    }

    /// <summary>
    /// Chip type of the can module
    /// </summary>
    public enum CanChipType
    {
        /// <summary>
        /// Intel
        /// </summary>
        Intel,

        /// <summary>
        /// ST
        /// </summary>
        Str73
    }
}
