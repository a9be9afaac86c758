/*
 * Writes a small CAN database in the DBC text layout to a temporary file and reads it with
 * CanDataBase.ReadDBC. It then checks each parsed signal field by field. The file is deleted in
 * finally whether or not the asserts pass.
 */
using System.IO;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace ZalveRix.Tests
{
    public class CanDataBaseTests
    {
        [Fact]
        public void ADatabaseInTheExportedFormReadsBackAsItsSignals()
        {
            string file = Path.GetTempFileName();
            try
            {
                // As IncomingChannelListViewModel.ExportCANDatabase writes it: packed, extended identifiers.
                File.WriteAllText(file,
                    "VERSION \"\"\r\n\r\nNS_ : \r\n\tCM_\r\n\tSIG_VALTYPE_\r\n\r\nBS_:\r\n\r\nBU_:\r\n\r\n\r\n" +
                    "BO_ 2147484672 Group1: 8 Vector__XXX\r\n" +
                    " SG_ Speed : 7|32@0- (1,0) [0|0] \"km/h\" Vector__XXX\r\n" +
                    " SG_ Torque : 39|32@0- (1,0) [0|0] \"Nm\" Vector__XXX\r\n\r\n" +
                    "BO_ 1025 Group2: 8 Vector__XXX\r\n" +
                    " SG_ Gear : 0|4@1+ (0.5,-1.25) [0|0] \"\" Vector__XXX\r\n\r\n\r\n\r\n" +
                    "BA_DEF_  \"BusType\" STRING ;\r\nBA_DEF_DEF_  \"BusType\" \"CAN\";\r\n" +
                    "SIG_VALTYPE_ 2147484672 Speed : 1;\r\nSIG_VALTYPE_ 2147484672 Torque : 2;\r\n");

                // The signals come back as one flat list, in file order across both messages.
                var signals = CanDataBase.ReadDBC(file);

                Assert.Equal(3, signals.Count);
                CanFullSignal speed = signals[0];
                Assert.Equal("Speed", speed.Name);
                Assert.Equal("km/h", speed.Units);
                // The identifier 2147484672 is 0x80000400. Bit 31 marks an extended identifier and
                // is masked off, leaving 0x400.
                Assert.Equal(0x400, speed.Identifier);
                Assert.True(speed.IsExtended);
                // In "7|32@0-" the start bit is 7 and the length 32; "@0" is Motorola order and
                // "-" signed. The SIG_VALTYPE_ value 1 then makes Speed Float.
                Assert.Equal(7, speed.StartBit);
                Assert.Equal(32, speed.Length);
                Assert.Equal(ByteOrder.Motorola, speed.ByteOrder);
                Assert.Equal(DataFormat.Float, speed.DataFormat);
                Assert.Equal(1, speed.Scale);
                Assert.Equal(0, speed.Offset);
                Assert.Equal(39, signals[1].StartBit);
                // SIG_VALTYPE_ value 2 makes Torque Double.
                Assert.Equal(DataFormat.Double, signals[1].DataFormat);

                CanFullSignal gear = signals[2];
                // 1025 has bit 31 clear, so it is the standard identifier 0x401. "@1+" gives Intel
                // order and unsigned, and "(0.5,-1.25)" gives scale and offset.
                Assert.Equal(0x401, gear.Identifier);
                Assert.False(gear.IsExtended);
                Assert.Equal(ByteOrder.Intel, gear.ByteOrder);
                Assert.Equal(DataFormat.Unsigned, gear.DataFormat);
                Assert.Equal(0.5, gear.Scale);
                Assert.Equal(-1.25, gear.Offset);
                // Empty quotes must give string.Empty, not null.
                Assert.Equal(string.Empty, gear.Units);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
