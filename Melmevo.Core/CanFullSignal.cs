using HelperClasses;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The byte order of a signal
    /// </summary>
    public enum ByteOrder
    {
        Intel,
        Motorola
    }

    /// <summary>
    /// The format of a signal's data
    /// </summary>
    public enum DataFormat
    {
        Unsigned,
        Signed,
        Float,
        Double,
        ASCII
    }

    /// <summary>
    /// A signal carried in a CAN frame, with all that is needed to read it.
    /// </summary>
    public class CanFullSignal : PropertyChangedBase
    {
        private int identifier;

        /// <summary>
        /// The identifier of the CAN frame that carries the signal
        /// </summary>
        public int Identifier
        {
            get { return identifier; }
            set
            {
                identifier = value;
                OnNotify("Identifier");
            }
        }

        private bool isExtended;

        /// <summary>
        /// True if the identifier is an extended (29 bit) one
        /// </summary>
        public bool IsExtended
        {
            get { return isExtended; }
            set
            {
                isExtended = value;
                OnNotify("IsExtended");
            }
        }

        private ByteOrder byteOrder;

        /// <summary>
        /// The byte order of the signal
        /// </summary>
        public ByteOrder ByteOrder
        {
            get { return byteOrder; }
            set
            {
                byteOrder = value;
                OnNotify("ByteOrder");
            }
        }

        private DataFormat dataFormat;

        /// <summary>
        /// The format of the signal's data
        /// </summary>
        public DataFormat DataFormat
        {
            get { return dataFormat; }
            set
            {
                dataFormat = value;
                OnNotify("DataFormat");
            }
        }

        private bool isEncrypted;

        /// <summary>
        /// True if the signal is encrypted
        /// </summary>
        public bool IsEncrypted
        {
            get { return isEncrypted; }
            set
            {
                isEncrypted = value;
                OnNotify("IsEncrypted");
            }
        }

        private byte startBit;

        /// <summary>
        /// The first bit of the signal in the frame
        /// </summary>
        public byte StartBit
        {
            get { return startBit; }
            set
            {
                startBit = value;
                OnNotify("StartBit");
            }
        }

        private byte length;

        /// <summary>
        /// The number of bits in the signal
        /// </summary>
        public byte Length
        {
            get { return length; }
            set
            {
                length = value;
                OnNotify("Length");
            }
        }

        private double scale = 1;

        /// <summary>
        /// The factor that the raw value is multiplied by
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                OnNotify("Scale");
            }
        }

        private double offset;

        /// <summary>
        /// The value added to the scaled value
        /// </summary>
        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                OnNotify("Offset");
            }
        }

        private string name;

        /// <summary>
        /// The name of the signal
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnNotify("Name");
            }
        }

        private string units;

        /// <summary>
        /// The units of the signal
        /// </summary>
        public string Units
        {
            get { return units; }
            set
            {
                units = value;
                OnNotify("Units");
            }
        }

        /// <summary>
        /// Take every value of another signal
        /// </summary>
        /// <param name="other">The signal to copy</param>
        public void Copy(CanFullSignal other)
        {
            Identifier = other.Identifier;
            IsExtended = other.IsExtended;
            ByteOrder = other.ByteOrder;
            DataFormat = other.DataFormat;
            IsEncrypted = other.IsEncrypted;
            StartBit = other.StartBit;
            Length = other.Length;
            Scale = other.Scale;
            Offset = other.Offset;
            Name = other.Name;
            Units = other.Units;
        }
    }
}
