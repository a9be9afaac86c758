/*
 * Holds a CAN request/response identifier pair and clamps each one to the identifier range from
 * the model's EEPROM settings. The range is 2047 for standard identifiers and 536870911 for
 * extended ones.
 */
namespace CAN02
{
    using HelperClasses;
    using System.Windows.Threading;

    /// <summary>
    /// Outgoing ID property.
    /// </summary>
    public class OutgoingID : PropertyChangedBase
    {
        private uint response;

        public uint Response
        {
            get 
            {
                return response;
            }
            set 
            {
                response = value; 
                OnNotify("Response");
                // The setter stores the value first, then queues this check on the calling
                // thread's dispatcher, so the check runs after the setter returns. For example,
                // 0x900 (2304) with standard identifiers is later reset to 2047 (0x7FF). That
                // reset calls the setter again and queues one more check, which passes.
                CheckValueValid update = () =>
                {
                    uint maxID = (_model.eeprom.CANSettings.extendedIdents == 0) ? 2047U : 536870911U;
                    if (Response > maxID) // Set to max.
                    {
                        Response = maxID;
                        OnNotify("ResponseIdHex");
                    }
                };
                Dispatcher.CurrentDispatcher.BeginInvoke(update);
            }
        }

        public string ResponseIdHex 
        {
            // The hex text properties raise their own notification only when a clamp occurs.
            get { return HexValue.IntToHex(Response, 1, false); }
            set { Response = HexValue.HexToInt(value); } 
        }

        private uint request;

        public uint Request
        {
            get 
            {
                return request;
            }
            set 
            {
                request = value; 
                OnNotify("Request");
                CheckValueValid update = () =>
                {
                    uint maxID = (_model.eeprom.CANSettings.extendedIdents == 0) ? 2047U : 536870911U;
                    if (Request > maxID) // Set to max.
                    {
                        Request = maxID;
                        OnNotify("RequestIdHex");
                    }
                };
                Dispatcher.CurrentDispatcher.BeginInvoke(update);
            }
        }

        public string RequestIdHex
        {
            get { return HexValue.IntToHex(Request, 1, false); }
            set { Request = HexValue.HexToInt(value); }  
        }

        private CAN02_Model _model;

        // Delegate  
        private delegate void CheckValueValid();

        /// <summary>
        /// Assigns the fields directly, so the starting values trigger no notification and no range
        /// check.
        /// </summary>
        internal OutgoingID(uint request, uint response, CAN02_Model model)
        {
            this.request = request;
            this.response = response;
            _model = model;
        }
    }
}
