// Stand-in for the maker's serial library Melmevo.Comms and for the module it talks to: the
// module is a device that cannot be had here, so this class holds the module's memory itself.
using System.Collections.Generic;

namespace Melmevo.Comms.ModuleLowLevel
{
    /// <summary>
    /// The serial port to a module, with a stand-in CAN02 module behind it.
    /// </summary>
    public class COMPort
    {
        /// <summary>
        /// The protocols a module can be spoken to with.
        /// </summary>
        public enum ProtocolTypes
        {
            Standard
        }

        /// <summary>
        /// The size of the stand-in module's memory.
        /// </summary>
        private const int MemorySize = 0x400;

        /// <summary>
        /// The stand-in module's memory, all zero at first.
        /// </summary>
        private readonly byte[] memory = new byte[MemorySize];

        /// <summary>
        /// Reads the module's identity.
        /// </summary>
        /// <param name="ProtocolType">The protocol to use</param>
        /// <returns>The identity of the stand-in CAN02 module</returns>
        public UnitInformation GetUnitInformation(ProtocolTypes ProtocolType)
        {
            UnitInformation unitInfo = new UnitInformation();
            unitInfo.ModelNumber = 0x02;
            unitInfo.SerialNumber = 1234;
            unitInfo.Major = 1;
            unitInfo.Minor = 0;
            unitInfo.Build = 0;
            unitInfo.FirmwareString = "CAN02 stand-in module";
            return unitInfo;
        }

        /// <summary>
        /// Reads bytes of the module's memory.
        /// </summary>
        /// <param name="ProtocolType">The protocol to use</param>
        /// <param name="startAddress">The first address to read</param>
        /// <param name="length">The number of bytes to read</param>
        /// <returns>The bytes read</returns>
        public List<byte> DownloadEEPROM(ProtocolTypes ProtocolType, int startAddress, int length)
        {
            List<byte> data = new List<byte>(length);
            for (int address = startAddress; address < startAddress + length; address++)
            {
                data.Add(memory[address]);
            }
            return data;
        }

        /// <summary>
        /// Writes bytes to the module's memory.
        /// </summary>
        /// <param name="ProtocolType">The protocol to use</param>
        /// <param name="startAddress">The first address to write</param>
        /// <param name="data">The bytes to write</param>
        /// <returns>True when the bytes are written</returns>
        public bool UploadEEPROM(ProtocolTypes ProtocolType, int startAddress, List<byte> data)
        {
            data.CopyTo(memory, startAddress);
            return true;
        }

        /// <summary>
        /// Has the module take up the memory that was written.
        /// </summary>
        /// <returns>True when the module has reloaded</returns>
        public bool ReloadEEPROM_StandardProtocol()
        {
            return true;
        }
    }
}
