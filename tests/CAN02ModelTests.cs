/*
 * Checks that CAN02_Model maps the 896 bytes held from address 0x80 onto its fields at the
 * expected offsets and writes them back byte for byte. A varied fill pattern is overwritten with
 * known values at chosen offsets, so a field read from the wrong place would show a different
 * value.
 */
using System;
using System.Linq;
using System.Text;
using CAN02;
using HelperClasses;
using Melmevo.Comms.ModuleLowLevel;
using Xunit;

namespace ZalveRix.Tests
{
    public class CAN02ModelTests
    {
        [Fact]
        public void TheModuleMemoryIsReadIntoItsFieldsAndWrittenBackUnchanged()
        {
            // The 896 bytes from 0x80 that IncomingChannelListViewModel reads, as the module holds them.
            COMPort port = new COMPort();
            // Byte i is i * 7 cut to a byte; byte 134 is 938 mod 256 = 170, which extendedIdents
            // must read back.
            byte[] memory = Enumerable.Range(0, 896).Select(i => (byte)(i * 7)).ToArray();
            // Slot records are 8 bytes with responseID 4 bytes in, so slot 1's responseID starts
            // at 12.
            BitConverter.GetBytes(0x123u).CopyTo(memory, 8 + 4);              // CANSlotConfiguration[1].responseID
            memory[128] = 2;                                                  // CANSettings.mode
            BitConverter.GetBytes((ushort)500).CopyTo(memory, 132);           // CANSettings.timer
            // Vehicle slots start at 144 and are 15 bytes each, with id at 0, start at 4, scale at
            // 7 and offset at 11 within a slot.
            BitConverter.GetBytes(0x80000456u).CopyTo(memory, 144 + 15);      // VehicleSlotConfiguration[1].id
            BitConverter.GetBytes(0.5f).CopyTo(memory, 144 + 15 + 7);         // VehicleSlotConfiguration[1].scale
            BitConverter.GetBytes(-40f).CopyTo(memory, 144 + 15 + 11);        // VehicleSlotConfiguration[1].offset
            BitConverter.GetBytes(0x400u).CopyTo(memory, 385);                // groupPollID
            memory[389] = 0x81;                                               // moduleData[0]
            // Channel records start at 512 and are 24 bytes: an 11-byte name, a 10-byte unit at 11
            // and a 16-bit status at 22.
            StructureFunctions.StringToByteArray("Speed", 11).CopyTo(memory, 512 + 24 * 15);  // ChannelInfo[15].Name
            StructureFunctions.StringToByteArray("km/h", 10).CopyTo(memory, 512 + 24 * 15 + 11);
            // Writing 896 bytes at 0x80 fills the port's 0x400-byte memory exactly to its end.
            port.UploadEEPROM(COMPort.ProtocolTypes.Standard, 0x80, memory.ToList());

            CAN02_Model model = new CAN02_Model(port.DownloadEEPROM(COMPort.ProtocolTypes.Standard, 0x80, 0x400 - 0x80).ToArray());

            Assert.Equal(0x123u, model.eeprom.CANSlotConfiguration[1].responseID);
            Assert.Equal((byte)CANModes.TIMED, model.eeprom.CANSettings.mode);
            Assert.Equal(500, model.eeprom.CANSettings.timer);
            Assert.Equal(memory[134], model.eeprom.CANSettings.extendedIdents);
            Assert.Equal(0x80000456u, model.eeprom.VehicleSlotConfiguration[1].id);
            Assert.Equal(memory[144 + 15 + 4], model.eeprom.VehicleSlotConfiguration[1].start);
            Assert.Equal(0.5f, model.eeprom.VehicleSlotConfiguration[1].scale);
            Assert.Equal(-40f, model.eeprom.VehicleSlotConfiguration[1].offset);
            Assert.Equal(memory[384], model.eeprom.useNewProtocol);
            Assert.Equal(0x400u, model.eeprom.groupPollID);
            Assert.Equal(0x81, model.eeprom.moduleData[0]);
            Assert.Equal("Speed", model.eeprom.ChannelInfo[15].Name);
            Assert.Equal("km/h", model.eeprom.ChannelInfo[15].Units);
            Assert.Equal(BitConverter.ToInt16(memory, 512 + 22), model.eeprom.ChannelInfo[0].status);

            // Whole-array equality shows the structure spans all 896 bytes and keeps every
            // untouched pattern byte in place.
            Assert.Equal(memory, StructureFunctions.StructureToByteArray(model.eeprom));
        }
    }
}
