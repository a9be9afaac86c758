// Stand-in for the maker's serial library Melmevo.Comms and for the module it talks to: the identity
// that the stand-in module reports.
namespace Melmevo.Comms.ModuleLowLevel
{
    /// <summary>
    /// The identity of a module.
    /// </summary>
    public class UnitInformation
    {
        /// <summary>
        /// The module's model number.
        /// </summary>
        public byte? ModelNumber { get; set; }

        /// <summary>
        /// The module's serial number.
        /// </summary>
        public int? SerialNumber { get; set; }

        /// <summary>
        /// The firmware's major version.
        /// </summary>
        public byte Major { get; set; }

        /// <summary>
        /// The firmware's minor version.
        /// </summary>
        public byte Minor { get; set; }

        /// <summary>
        /// The firmware's build number.
        /// </summary>
        public byte Build { get; set; }

        /// <summary>
        /// The firmware's description.
        /// </summary>
        public string FirmwareString { get; set; }
    }
}
