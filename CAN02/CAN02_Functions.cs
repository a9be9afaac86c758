using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using HelperClasses;

namespace CAN02
{
    /// <summary>
    /// ViewModel of SetCanBaudRateDialog.
    /// </summary>
    public class SetCanBaudRateViewModel : PropertyChangedBase
    {
        #region Private Member Declaration

        private double requiredBaudRateHz;
        private ReadOnlyCollection<BitTimingSetting> bitTimingResults;
        private NumberOfSamples numberOfSamples = NumberOfSamples.One;
        private double tolerance;

        #endregion

        #region Properties

        public double RequiredBaudRateHz
        {
            get
            {
                return requiredBaudRateHz;
            }
            set
            {
                // Exact equality on a double means that only a value that actually differs
                // triggers a notification and a recalculation.
                if (requiredBaudRateHz != value)
                {
                    requiredBaudRateHz = value;
                    OnNotify("RequiredBaudRateHz");
                    // Each change to an input recalculates the candidate list, so BitTimingResults
                    // always reflects the latest baud rate, tolerance and sample count.
                    GetBitTimingSettings();
                }
            }
        }

        public ReadOnlyCollection<BitTimingSetting> BitTimingResults
        {
            get
            {
                return bitTimingResults;
            }
            set
            {
                // This is a reference comparison, so assigning a new collection with the same
                // contents still raises the notification.
                if(bitTimingResults!=value)
                {
                    bitTimingResults = value;
                    OnNotify("BitTimingResults");
                }
            }
        }

        public NumberOfSamples NumberOfSamples
        {
            get
            {
                return numberOfSamples;
            }
            set
            {
                if (numberOfSamples != value)
                {
                    numberOfSamples = value;
                    OnNotify("NumberOfSamples");
                    GetBitTimingSettings();
                }
            }
        }

        public double Tolerance
        {
            get
            {
                return tolerance;
            }
            set
            {
                if (tolerance != value)
                {
                    tolerance = value;
                    OnNotify("Tolerance");
                    GetBitTimingSettings();
                }
            }
        }

        private BitTimingSetting baudRateSetting;
        /// <summary>
        /// The setter raises no change notification, unlike the other properties, so bindings are
        /// not updated when the chosen setting changes.
        /// </summary>
        public BitTimingSetting BaudRateSetting
        {
            get { return baudRateSetting; }
            set { baudRateSetting = value; }
        }

        #endregion

        #region Functions

        private void GetBitTimingSettings()
        {
            // The chip type, 16 and 50 are fixed for this dialog; only the baud rate, tolerance
            // and sample count come from the user, and the result list is replaced entirely on
            // each call.
            BitTimingResults = CanBaudRateCalculator.GetBitTimingRegisterSetting(
                RequiredBaudRateHz,
                CanChipType.Intel,
                16,
                Tolerance,
                NumberOfSamples,
                50);
        }

        /// <summary>
        /// Holds the setting the user chose; nothing here checks that it is one of
        /// BitTimingResults.
        /// </summary>
        internal void SetBaudRate(BitTimingSetting bts)
        {
            BaudRateSetting = bts;
        }

        #endregion
    }

    /// <summary>
    /// Stores formatted data about CAN02.
    /// </summary>
    internal class CAN02_Model
    {
        #region Structures and Constants

        /// <summary>
        /// Define a channel for a CAN Dongle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEF_ChannelInfo
        {
            /// <summary>
            /// The channel name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            private byte[] name;

            public string Name
            {
                get
                {
                    return StructureFunctions.ByteArrayToString(name);
                }
                set
                {
                    // Setting the name always replaces the array with an 11-byte array, which the
                    // ByValArray size requires when the structure is marshalled.
                    name = StructureFunctions.StringToByteArray(value, 11);
                }
            }

            /// <summary>
            /// The units of the channel.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] units;

            public string Units
            {
                get
                {
                    return StructureFunctions.ByteArrayToString(units);
                }
                set
                {
                    // Units are written as a 10-byte array to match SizeConst, which keeps the
                    // structure size fixed.
                    units = StructureFunctions.StringToByteArray(value, 10);
                }
            }

            /// <summary>
            /// Defines the type of data that this channel holds.
            /// </summary>
            public byte dataType;

            /// <summary>
            /// With Pack = 1 this field follows dataType directly, with no alignment gap.
            /// </summary>
            public Int16 status;
        }

        /// <summary>
        /// Defines the settings for a CAN Controller Channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEF_CANSettings
        {
            public byte mode;

            /// <summary>
            /// With Pack = 1 this 16-bit field sits at offset 1, immediately after mode, as the
            /// stored layout requires.
            /// </summary>
            public UInt16 baud;

            public byte txCount;

            public UInt16 timer;

            public byte extendedIdents;

            public byte packed;
        }

        /// <summary>
        /// Defines the settings for a Can Slot
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEF_CANSlotConfiguration
        {
            /// <summary>
            /// There is one entry per channel, indexed the same way as VehicleSlotConfiguration and
            /// ChannelInfo in DEF_EEPROM.
            /// </summary>
            public UInt32 requestID;
            public UInt32 responseID;
        }

        /// <summary>
        /// Define the Slot Configuration settings for a Vehicle Channel.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEF_VehicleSlotConfiguration
        {
            public uint id;

            public byte start;

            public byte length;

            public byte direction;

            /// <summary>
            /// The scale and offset are stored as 4-byte floats, so any precision beyond single
            /// precision is lost in the stored settings.
            /// </summary>
            public float scale;

            public float offset;
        }

        /// <summary>
        /// Defines the module's structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DEF_EEPROM
        {
            /// <summary>
            /// Defines the details of the Can Slot configuration.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_CHANNELS)]
            public DEF_CANSlotConfiguration[] CANSlotConfiguration;

            /// <summary>
            /// Defines details of the settings for a CAN Controller Channel.
            /// </summary>
            public DEF_CANSettings CANSettings;

            /// <summary>
            /// The spare bytes hold later fields at their fixed offsets, so removing or resizing
            /// them moves every field after them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] spare1;

            /// <summary>
            /// Define data that is to be held in each slot.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_CHANNELS)]
            public DEF_VehicleSlotConfiguration[] VehicleSlotConfiguration;

            public byte useNewProtocol;

            public uint groupPollID;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] moduleData;

            /// <summary>
            /// Changing this size moves ChannelInfo and changes the total structure size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 115)]
            public byte[] spare2;


            /// <summary>
            /// Defines details of the channels of the CAN Dongle
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NUM_CHANNELS)]
            public DEF_ChannelInfo[] ChannelInfo;
        }

        /// <summary>
        /// Defines the number of channels on the device.
        /// </summary>
        internal const byte NUM_CHANNELS = 16;
        #endregion

        /// <summary>
        /// Holds the details.
        /// </summary>
        internal DEF_EEPROM eeprom;

        /// <summary>
        /// Initializes the data.
        /// </summary>
        internal CAN02_Model()
        {
            // An empty byte array goes through the same conversion as device data, so a default
            // model gets its layout from DEF_EEPROM rather than from separate initialization code.
            eeprom = (DEF_EEPROM)StructureFunctions.Create(new byte[0], typeof(DEF_EEPROM));
        }

        /// <summary>
        /// Takes incoming data from device. Transforms received bytes into structure.
        /// </summary>
        /// <param name="data"> Array of bytes received from device </param>
        internal CAN02_Model(byte[] data)
        {
            // The byte order of data must match the field order of DEF_EEPROM exactly, because the
            // sequential layout with Pack = 1 leaves no padding between fields.
            eeprom = (DEF_EEPROM)StructureFunctions.Create(data, typeof(DEF_EEPROM));
        }
    }
}

namespace Globalized_Enum
{
    /// <summary>
    /// Passing the enum type to the base lets enum values be shown as localized strings from
    /// resources.
    /// </summary>
    public class GlobalizedStringConverter : Enumeration.Localization.ResourceEnumConverter
    {
        public GlobalizedStringConverter(System.Type type)
            : base(type)
        {
        }
    }
}
