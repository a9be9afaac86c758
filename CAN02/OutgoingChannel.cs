/*
 * One row of the outgoing channel list view: an ID pair, up to two four-byte data signals and a
 * polling visibility flag. Each setter raises a change notification only when the new value
 * differs by !=, so assigning the same reference again is silent.
 */
namespace CAN02
{
    using Melmevo.DataSource;
    using HelperClasses;
    using System.Windows;

    /// <summary>
    /// Class for list view data
    /// </summary>
    public class OutgoingChannel : PropertyChangedBase
    {
        private OutgoingID id;

        public OutgoingID ID
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnNotify("ID");
                }
            }
        }

        private CanFullSignal data0_3;

        public CanFullSignal Data0_3
        {
            get
            {
                return data0_3;
            }
            set
            {
                if (data0_3 != value)
                {
                    data0_3 = value;
                    OnNotify("Data0_3");
                }
            }
        }

        private CanFullSignal data4_7;

        public CanFullSignal Data4_7
        {
            get
            {
                return data4_7;
            }
            set
            {
                if (data4_7 != value)
                {
                    data4_7 = value;
                    OnNotify("Data4_7");
                }
            }
        }

        private bool isMultipleData;

        /// <summary>
        /// Computed on every read from whether Data4_7 is set. No notification is raised for this
        /// property when Data4_7 changes.
        /// </summary>
        public bool IsMultipleData
        {
            get
            {
                return Data4_7 != null;
            }
        }

        /// <summary>
        /// Stored as a Visibility so that it can bind directly to an element's visibility.
        /// </summary>
        private Visibility isUserPolled;

        public Visibility IsUserPolled
        {
            get { return isUserPolled; }
            set
            {
                if (isUserPolled != value)
                {
                    isUserPolled = value;
                    OnNotify("IsUserPolled");
                }
            }
        }
    }
}
