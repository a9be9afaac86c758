using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Melmevo.DataSource;
using Microsoft.Win32;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Loads the signals of a CAN database file.
    /// </summary>
    public static class CanDataBase
    {
        /// <summary>
        /// The kinds of CAN database file that can be loaded
        /// </summary>
        public enum FileType
        {
            DBC
        }

        /// <summary>
        /// Raised when a load has completed, with no signals if it was cancelled
        /// </summary>
        public static event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>
        /// A message line: BO_ identifier name: length sender
        /// </summary>
        private static readonly Regex MessageLine = new Regex(@"^BO_\s+(\d+)\s");

        /// <summary>
        /// A signal line: SG_ name [multiplexer] : start|length@order sign (scale,offset) [min|max] "unit" receivers
        /// </summary>
        private static readonly Regex SignalLine = new Regex(@"^SG_\s+([^\s:]+)\s*(?:[^\s:]+\s*)?:\s*(\d+)\|(\d+)@([01])([+-])\s*\(([^,]*),([^)]*)\)\s*\[[^\]]*\]\s*""([^""]*)""");

        /// <summary>
        /// A value type line: SIG_VALTYPE_ identifier name : type;
        /// </summary>
        private static readonly Regex ValueTypeLine = new Regex(@"^SIG_VALTYPE_\s+(\d+)\s+([^\s:]+)\s*:\s*(\d+)");

        /// <summary>
        /// Ask for a CAN database file and load its signals
        /// </summary>
        /// <param name="fileType">The kind of file to load</param>
        /// <param name="folder">The folder that the dialog starts in</param>
        public static void Load(FileType fileType, string folder)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = (string)System.Windows.Application.Current.Resources["CAN Database File (*.DBC)|*.DBC"];
            dialog.InitialDirectory = folder;

            List<CanFullSignal> signals = null;
            FileInfo file = null;
            if (dialog.ShowDialog() == true)
            {
                file = new FileInfo(dialog.FileName);
                signals = ReadDBC(dialog.FileName);
            }

            if (LoadComplete != null)
            {
                LoadComplete(null, new LoadCompleteEventArgs(signals, file));
            }
        }

        /// <summary>
        /// Read the signals of a DBC file
        /// </summary>
        /// <param name="fileName">The file to read</param>
        /// <returns>The signals of the file</returns>
        public static List<CanFullSignal> ReadDBC(string fileName)
        {
            List<CanFullSignal> signals = new List<CanFullSignal>();
            uint messageID = 0;

            foreach (string line in File.ReadAllLines(fileName))
            {
                string text = line.Trim();
                Match match = MessageLine.Match(text);
                if (match.Success)
                {
                    messageID = uint.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    continue;
                }

                match = SignalLine.Match(text);
                if (match.Success)
                {
                    CanFullSignal signal = new CanFullSignal();
                    // Bit 31 of a message identifier marks an extended identifier.
                    signal.Identifier = (int)(messageID & 0x7FFFFFFF);
                    signal.IsExtended = (messageID & 0x80000000) == 0x80000000;
                    signal.Name = match.Groups[1].Value;
                    signal.StartBit = byte.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    signal.Length = byte.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                    signal.ByteOrder = match.Groups[4].Value == "1" ? ByteOrder.Intel : ByteOrder.Motorola;
                    signal.DataFormat = match.Groups[5].Value == "+" ? DataFormat.Unsigned : DataFormat.Signed;
                    signal.Scale = double.Parse(match.Groups[6].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    signal.Offset = double.Parse(match.Groups[7].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    signal.Units = match.Groups[8].Value;
                    signals.Add(signal);
                    continue;
                }

                match = ValueTypeLine.Match(text);
                if (match.Success)
                {
                    uint id = uint.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    foreach (CanFullSignal signal in signals)
                    {
                        if ((signal.Identifier == (int)(id & 0x7FFFFFFF)) && (signal.IsExtended == ((id & 0x80000000) == 0x80000000)) && (signal.Name == match.Groups[2].Value))
                        {
                            // 1 marks a 32 bit IEEE float and 2 a 64 bit IEEE double.
                            if (match.Groups[3].Value == "1")
                            {
                                signal.DataFormat = DataFormat.Float;
                            }
                            else if (match.Groups[3].Value == "2")
                            {
                                signal.DataFormat = DataFormat.Double;
                            }
                        }
                    }
                }
            }
            return signals;
        }

        /// <summary>
        /// The result of a load
        /// </summary>
        public class LoadCompleteEventArgs : EventArgs
        {
            /// <summary>
            /// The signals loaded, or null if the load was cancelled
            /// </summary>
            public readonly List<CanFullSignal> CanSignals;

            /// <summary>
            /// The file loaded, or null if the load was cancelled
            /// </summary>
            public readonly FileInfo TheFile;

            public LoadCompleteEventArgs(List<CanFullSignal> CanSignals, FileInfo TheFile)
            {
                this.CanSignals = CanSignals;
                this.TheFile = TheFile;
            }
        }
    }
}
