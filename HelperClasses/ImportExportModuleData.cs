using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using Melmevo.Comms.ModuleLowLevel;

namespace HelperClasses
{
    public static class ImportExportModuleData
    {
        /// <summary>
        /// Upload configuration to a module
        /// </summary>
        /// <param name="COMPort"></param>
        /// <param name="ProtocolType"></param>
        /// <param name="StartAddress"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static bool WriteConfigurationToModule(COMPort COMPort, COMPort.ProtocolTypes ProtocolType, int StartAddress, List<byte> Data)
        {
            // The reload is sent only for the Standard protocol, and only after a successful
            // upload. Other protocols return the upload result as it is.
            bool result = COMPort.UploadEEPROM(ProtocolType, StartAddress, Data);
            if (result == true)
            {
                if (ProtocolType == COMPort.ProtocolTypes.Standard)
                {
                    //Reload the EEPROM on the unit
                    result = COMPort.ReloadEEPROM_StandardProtocol();
                }
            }
            // Either failure shows a message that uses the English text as the resource key, and
            // false is still returned to the caller.
            if (result == false)
            {
                MessageBox.Show((string)Application.Current.Resources["An error occurred whilst uploading data to unit."] + System.Environment.NewLine + (string)Application.Current.Resources["Please power-cycle unit and try again."],
                (string)Application.Current.Resources["Information"],
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            }
            return result;
        }

        /// <summary>
        /// Export module configuration
        /// </summary>
        /// <param name="UnitInfo"></param>
        /// <param name="data"></param>
        public static void Export(UnitInformation UnitInfo, byte[] data)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = (string)Application.Current.Resources["Melmevo Module Setup File (*.RMSF)|*.RMSF"];
            dlg.AddExtension = true;
            dlg.DefaultExt = ".RMSF";
            // Cancelling the dialog writes nothing.
            if (dlg.ShowDialog().Value)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(ms, settings))
                    {
                        writer.WriteStartDocument();
                        // Element and attribute names must match the ones Import switches on. A
                        // name changed here is skipped by Import.
                        writer.WriteStartElement("MelmevoModuleSettings");
                        writer.WriteAttributeString("version", "01.00.0001");
                        writer.WriteStartElement("Module");
                        writer.WriteAttributeString("ModelNumber", UnitInfo.ModelNumber.Value.ToString());
                        // Written as three-part Major.Minor.Build, the same form Import builds
                        // from the target unit before comparing.
                        writer.WriteAttributeString("FirmwareVersion", new System.Version((int)UnitInfo.Major, (int)UnitInfo.Minor, (int)UnitInfo.Build).ToString());
                        writer.WriteAttributeString("SerialNumber", UnitInfo.SerialNumber.Value.ToString());
                        writer.WriteStartElement("Data");
                        // Length lets Import size its buffer before decoding. BinHex writes two
                        // hex characters per byte, so 3 bytes become 6.
                        writer.WriteAttributeString("Length", data.Length.ToString());
                        writer.WriteBinHex(data, 0, data.Length);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        // Flush pushes the buffered XML into the stream, and the rewind lets
                        // Encrypt read it from the start.
                        ms.Position = 0;
                        TripleDESEncryption fe = new TripleDESEncryption();
                        fe.Encrypt(ms, dlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Import Module Configuration
        /// </summary>
        /// <param name="UnitInfo"></param>
        /// <param name="data"></param>
        /// <returns>True if data has been imported</returns>
        public static bool Import(UnitInformation UnitInfo, ref byte[] data)
        {
            // Stays false on Cancel, on a model or firmware mismatch, without a Length attribute,
            // or when fewer bytes decode than Length.
            bool fileImported = false;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = (string)Application.Current.Resources["Melmevo Module Setup File (*.RMSF)|*.RMSF"];
            if (dlg.ShowDialog().Value)
            {
                TripleDESEncryption fe = new TripleDESEncryption();
                using (MemoryStream ms = new MemoryStream())
                {
                    //Decrypt the file
                    fe.Decrypt(dlg.FileName, ms);
                    //Move to the start of the memorystream
                    ms.Position = 0;

                    using (XmlReader reader = new XmlTextReader(ms))
                    {
                        System.Version XMLFileVersion = new System.Version();
                        System.Version FirmwareVersion = new System.Version();
                        byte XML_ModelNumber = 0;
                        int XML_SerialNumber = 0;

                        // Elements are handled in document order, so Data relies on values from an
                        // earlier Module element. Without one, model 0 and version 0.0 are
                        // compared.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "MelmevoModuleSettings":
                                        if (reader.MoveToAttribute("version"))
                                        {
                                            XMLFileVersion = new System.Version(reader.Value);
                                        }
                                        break;
                                    case "Module":
                                        if (reader.MoveToAttribute("ModelNumber"))
                                        {
                                            // byte.Parse, int.Parse and the Version constructor
                                            // throw on malformed or out-of-range text, and nothing
                                            // here catches it.
                                            XML_ModelNumber = byte.Parse(reader.Value);
                                        }
                                        if (reader.MoveToAttribute("FirmwareVersion"))
                                        {
                                            FirmwareVersion = new System.Version(reader.Value);
                                        }
                                        if (reader.MoveToAttribute("SerialNumber"))
                                        {
                                            XML_SerialNumber = int.Parse(reader.Value);
                                        }
                                        break;
                                    case "Data":
                                        System.Version currentFirmwareVersion = new System.Version((int)UnitInfo.Major, (int)UnitInfo.Minor, (int)UnitInfo.Build);
                                        // Accepts only a matching model with unit firmware equal
                                        // to or newer than the file's: a 1.2.0 unit takes a 1.1.5
                                        // file but not a 1.3.0 one.
                                        if (((byte)UnitInfo.ModelNumber == XML_ModelNumber) && currentFirmwareVersion.CompareTo(FirmwareVersion) != -1)
                                        {
                                            //All ok, so read in the eeprom data array
                                            if (reader.MoveToAttribute("Length"))
                                            {
                                                // The buffer is sized from Length. data is replaced
                                                // only when exactly that many bytes decode;
                                                // otherwise it keeps its previous value.
                                                byte[] eeprom = new byte[int.Parse(reader.Value)];
                                                // Moves the reader from the Length attribute back to
                                                // its owning element so the element content can be
                                                // read.
                                                reader.MoveToContent();
                                                if (reader.ReadElementContentAsBinHex(eeprom, 0, eeprom.Length) == eeprom.Length)
                                                {
                                                    data = eeprom;
                                                    fileImported = true;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return fileImported;
        }
    }
}
