/*
 * Covers helper classes. TripleDESEncryption must round-trip bytes through a file, and HexValue
 * formats and parses hex text. StructureFunctions converts strings to and from zero-terminated
 * byte fields of fixed size. ReflectiveCommand binds a view-model method and a bool property found
 * by reflection, and raises CanExecuteChanged only when that property is notified.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HelperClasses;
using Xunit;

namespace ZalveRix.Tests
{
    public class HelperClassesTests
    {
        [Fact]
        public async Task RMSFEncryptionGivesTheSameBytesBack()
        {
            // Because 31 is odd, (byte)(i * 31) passes through all 256 byte values in each run of
            // 256.
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 31)).ToArray();
            string file = Path.GetTempFileName();
            try
            {
                TripleDESEncryption encryption = new TripleDESEncryption();
                encryption.Encrypt(new MemoryStream(data), file);
                // Only the first data.Length bytes are compared, since the encrypted file may be
                // longer than the input.
                Assert.NotEqual(data, File.ReadAllBytes(file).Take(data.Length).ToArray());

                using (MemoryStream decrypted = new MemoryStream())
                {
                    encryption.Decrypt(file, decrypted);
                    Assert.Equal(data, decrypted.ToArray());
                }

                // A stream just written is left at its end; all of it is still encrypted.
                MemoryStream written = new MemoryStream();
                written.Write(data, 0, data.Length);
                Task encrypt = Task.Run(() => encryption.Encrypt(written, file));
                // Racing against a 10 s delay makes a hang fail the test instead of stalling it.
                Assert.Same(encrypt, await Task.WhenAny(encrypt, Task.Delay(10000)));
                using (MemoryStream decrypted = new MemoryStream())
                {
                    encryption.Decrypt(file, decrypted);
                    Assert.Equal(data, decrypted.ToArray());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void HexValueConvertsBothWays()
        {
            // Width 4 pads 255 to 00FF, and true adds the 0x prefix. Width 1 is only a minimum, so
            // 0x7FF keeps three digits.
            Assert.Equal("0x00FF", HexValue.IntToHex(255, 4, true));
            Assert.Equal("7FF", HexValue.IntToHex(0x7FF, 1, false));
            // -1 must round-trip to 0xFFFFFFFF, keeping all 32 bits.
            Assert.Equal(0xFFFFFFFFu, HexValue.HexToInt(HexValue.IntToHex(-1, 1, true)));
            Assert.Equal(0x1A0u, HexValue.HexToInt("0x1A0"));
            Assert.Equal(0x1A0u, HexValue.HexToInt("1a0"));
            // Empty text and a bare prefix both parse to 0 rather than throwing.
            Assert.Equal(0u, HexValue.HexToInt(string.Empty));
            Assert.Equal(0u, HexValue.HexToInt("0x"));
        }

        [Fact]
        public void StringsAreCutToTheFieldAndZeroTerminated()
        {
            // Sixteen characters in 11 bytes keep 10, with the terminator in the last byte;
            // ByteArrayToString stops at that zero.
            byte[] cut = StructureFunctions.StringToByteArray("ABCDEFGHIJKLMNOP", 11);
            Assert.Equal(11, cut.Length);
            Assert.Equal(0, cut[10]);
            Assert.Equal("ABCDEFGHIJ", StructureFunctions.ByteArrayToString(cut));

            // A shorter string is padded with zeros to the full field length.
            byte[] padded = StructureFunctions.StringToByteArray("km/h", 10);
            Assert.Equal(new byte[] { (byte)'k', (byte)'m', (byte)'/', (byte)'h', 0, 0, 0, 0, 0, 0 }, padded);
            Assert.Equal("km/h", StructureFunctions.ByteArrayToString(padded));
        }

        [Fact]
        public void ReflectiveCommandFollowsItsViewModel()
        {
            CommandedViewModel viewModel = new CommandedViewModel();
            // Add is the action and CanAdd the guard; the command follows the view model's change
            // notifications.
            ReflectiveCommand command = new ReflectiveCommand(viewModel, typeof(CommandedViewModel).GetMethod("Add"), typeof(CommandedViewModel).GetProperty("CanAdd"));
            int changes = 0;
            command.CanExecuteChanged += (sender, e) => changes++;

            Assert.False(command.CanExecute(null));
            viewModel.CanAdd = true;
            Assert.Equal(1, changes);
            Assert.True(command.CanExecute(null));
            // A notification for any other property name must not raise CanExecuteChanged, so
            // changes stays at 1.
            viewModel.Notify("Other");
            Assert.Equal(1, changes);

            command.Execute(null);
            Assert.Equal(1, viewModel.Added);

            // A null guard property is accepted, and CanExecute then returns true.
            ReflectiveCommand always = new ReflectiveCommand(viewModel, typeof(CommandedViewModel).GetMethod("Add"), null);
            Assert.True(always.CanExecute(null));
        }

        /// <summary>
        /// A view model with a command method and its Can property.
        /// </summary>
        public class CommandedViewModel : PropertyChangedBase
        {
            private bool canAdd;

            /// <summary>
            /// Counts calls of Add so the test can see that Execute ran.
            /// </summary>
            public int Added;

            public bool CanAdd
            {
                get { return canAdd; }
                // Every assignment notifies, even one that does not change the value, and that
                // notification raises CanExecuteChanged in the test.
                set
                {
                    canAdd = value;
                    OnNotify("CanAdd");
                }
            }

            public void Add()
            {
                Added++;
            }

            /// <summary>
            /// Lets the test raise a notification for any property name.
            /// </summary>
            public void Notify(string name)
            {
                OnNotify(name);
            }
        }
    }
}
