/*
 * Edits a CAN02 module's configuration, held as an EEPROM image, for a WPF view. The constructor
 * downloads the image from the unit into a CAN02_Model, and Initialize decodes its slot tables
 * into the bindable VehicleCAN signal list and the OutgoingIDs list. Simple settings such as
 * packing, identifier width, mode, timer, group poll ID and bit timing read and write model.eeprom
 * directly, so the model is the shared state and the collections are a decoded copy.
 * UpdateOutgoingChannels pairs signals with IDs whenever the signals, packing or identifier width
 * change. GetNewSettings encodes everything back and serializes it, and that image feeds the
 * module upload and export; import reloads the model from bytes and reruns Initialize.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.WPF.Controls;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Melmevo.Comms.ModuleLowLevel;
using HelperClasses;
using Melmevo.FileRoutines;
using Microsoft.Win32;
using System.Windows;

namespace CAN02
{
    internal class IncomingChannelListViewModel : PropertyChangedBase, IMelmevoViewModel
    {
        /// <summary>
        /// The EEPROM window starts here: it is read at construction and written back on upload.
        /// With endAddress it spans 0x400 - 0x80 = 0x380 bytes.
        /// </summary>
        private static readonly Int32 startAddress = 0x80;
        private static readonly Int32 endAddress = 0x0400;

        /// <summary>
        /// The last DBC file that was loaded. Only its folder is used, as the starting directory
        /// for the next database import.
        /// </summary>
        FileInfo LoadedDataBase = null;

        /// <summary>
        /// Holds the decoded EEPROM image. The settings properties read and write its eeprom fields
        /// directly, and an import replaces the whole object.
        /// </summary>
        CAN02_Model model;

        UnitInformation UnitInfo;

        private COMPort applicationCOMPort;
        private COMPort.ProtocolTypes ProtocolType;

        internal IncomingChannelListViewModel(UnitInformation UnitInfo, COMPort comPort, COMPort.ProtocolTypes ProtocolType, EventHandler<ProgressUpdatedEventArgs> OnProgressUpdated, EventHandler OnProgressComplete)
        {
            this.UnitInfo = UnitInfo;
            this.applicationCOMPort = comPort;
            this.ProtocolType = ProtocolType;
            // The download length is the distance between the two addresses. The model is
            // therefore built from exactly the range that WriteConfigurationtoModule later writes
            // back at startAddress.
            this.model = new CAN02_Model(applicationCOMPort.DownloadEEPROM(ProtocolType, startAddress, endAddress - startAddress).ToArray());
            // The host's progress handlers are attached here. GetNewSettings, database loads and
            // uploads raise these events later.
            this.ProgressUpdated += OnProgressUpdated;
            this.ProgressComplete += OnProgressComplete;
            Initialize();
        }

        /// <summary>
        /// Rebuilds all bindable collections from the current model, after construction and again
        /// after an import swaps the model. Each call creates new collection instances, so every
        /// dependent property is notified at the end.
        /// </summary>
        private void Initialize()
        {
            VehicleCAN = new ObservableCollection<CanFullSignal>();
            OutgoingChannels = new ObservableCollection<OutgoingChannel>();
            OutgoingIDs = new ObservableCollection<OutgoingID>();

            // The baud field is forced to 500 on every load, whatever the image held. The bit rate
            // shown to the user comes from the timing bytes in moduleData instead.
            model.eeprom.CANSettings.baud = 500;

            // Slots are visited in order, but only active ones become signals, so VehicleCAN is
            // compacted. An active slot that follows an inactive one lands at a lower list index
            // than its slot number.
            for (int slot = 0; slot < CAN02_Model.NUM_CHANNELS; slot++)
            {
                // A slot counts as active only when its identifier is nonzero and bit 0x80 of its
                // status is set. GetNewSettings clears both for unused slots.
                if ((model.eeprom.VehicleSlotConfiguration[slot].id != 0) && ((model.eeprom.ChannelInfo[slot].status & 0x0080) == 0x0080))
                {
                    CanFullSignal signal = new CanFullSignal();

                    // Bit 31 of the stored identifier is the extended-frame flag, read into
                    // IsExtended below, so it is masked off here. For example, 0x80000123 gives
                    // identifier 0x123 with IsExtended true.
                    signal.Identifier = (int)((model.eeprom.VehicleSlotConfiguration[slot].id) & 0x7FFFFFFF); //Ident is signed int - mask as usual
                    // The direction byte is a set of flags: 0x80 selects Intel order, 0x01 marks
                    // encryption, and bits 0x40, 0x08, 0x10 and 0x20 choose the data format.
                    signal.ByteOrder = (model.eeprom.VehicleSlotConfiguration[slot].direction & 0x80) == 0x80 ? ByteOrder.Intel : ByteOrder.Motorola;
                    signal.DataFormat = Melmevo.DataSource.DataFormat.Unsigned;
                    // The format checks run in sequence, and each later match overwrites an
                    // earlier one. If several format bits are set, ASCII wins over Double, Double
                    // over Float, and Float over Signed.
                    if ((model.eeprom.VehicleSlotConfiguration[slot].direction & 0x040) == 0x0040) signal.DataFormat = Melmevo.DataSource.DataFormat.Signed;
                    if ((model.eeprom.VehicleSlotConfiguration[slot].direction & 0x0008) == 0x0008) signal.DataFormat = Melmevo.DataSource.DataFormat.Float;
                    if ((model.eeprom.VehicleSlotConfiguration[slot].direction & 0x0010) == 0x0010) signal.DataFormat = Melmevo.DataSource.DataFormat.Double;
                    if ((model.eeprom.VehicleSlotConfiguration[slot].direction & 0x0020) == 0x0020) signal.DataFormat = Melmevo.DataSource.DataFormat.ASCII;
                    signal.IsEncrypted = ((model.eeprom.VehicleSlotConfiguration[slot].direction & 1) == 1);
                    byte bit = model.eeprom.VehicleSlotConfiguration[slot].start;
                    // A Motorola start bit moves to the mirrored byte (byte n becomes byte 7 - n)
                    // and keeps its position inside the byte. Stored 7 gives 56 - 0 + 7 = 63,
                    // stored 15 gives 56 - 16 + 15 = 55, and stored 63 gives 56 - 112 + 63 = 7;
                    // GetNewSettings applies the inverse.
                    if (signal.ByteOrder == Melmevo.DataSource.ByteOrder.Motorola)
                    {
                        int i = bit;
                        i = 56 - (i / 8) * 16;
                        i = i + bit;
                        bit = (byte)i;
                    }
                    signal.StartBit = bit;
                    signal.Length = model.eeprom.VehicleSlotConfiguration[slot].length;
                    signal.Scale = model.eeprom.VehicleSlotConfiguration[slot].scale;
                    signal.Offset = model.eeprom.VehicleSlotConfiguration[slot].offset;
                    signal.IsExtended = (model.eeprom.VehicleSlotConfiguration[slot].id & 0x80000000) == 0x80000000;
                    signal.Name = model.eeprom.ChannelInfo[slot].Name;
                    signal.Units = model.eeprom.ChannelInfo[slot].Units;
                    VehicleCAN.Add(signal);
                }

                // One ID pair is added for every slot, active or not, so after Initialize
                // OutgoingIDs holds NUM_CHANNELS entries. UpdateOutgoingChannels and
                // GetNewSettings read OutgoingIDs[k] for VehicleCAN position k, so ID pairs follow
                // list position, not the original slot number.
                OutgoingIDs.Add(new OutgoingID(model.eeprom.CANSlotConfiguration[slot].requestID, model.eeprom.CANSlotConfiguration[slot].responseID, model));
            }

            // moduleData[2] is kept at zero in polled-user and timed modes, the same rule the
            // OutputMode setter applies when the mode changes.
            if (model.eeprom.CANSettings.mode == (byte)CANModes.POLLED_USER || model.eeprom.CANSettings.mode == (byte)CANModes.TIMED)
                model.eeprom.moduleData[2] = 0;

            // Channels are built before the notifications below, so bindings to OutgoingChannels
            // see the paired list.
            UpdateOutgoingChannels();
            OnNotify("VehicleCAN");
            OnNotify("OutgoingChannels");
            OnNotify("IsPacked");
            OnNotify("IsExtended");
            OnNotify("OutgoingIDs");
            OnNotify("DataBaseSignals");
            OnNotify("OutputMode");
            OnNotify("IsTimedMode");
            OnNotify("IsPolledMelmevo");
            OnNotify("IsNotPolledMelmevo");
            OnNotify("TimedModeTimer");
            OnNotify("IsTimedMode");
            OnNotify("GroupPollID");
            OnNotify("IsUserPolledMode");
            OnNotify("BitTimingSetting");
            OnNotify("BaudRate");
        }

        /// <summary>
        /// Signals from the last imported DBC file, offered in the Add dialog. This instance is
        /// refilled on each import rather than replaced.
        /// </summary>
        private ObservableCollection<CanFullSignal> databaseSignals = new ObservableCollection<CanFullSignal>();

        CanFullSignal _selectedChannel;
        /// <summary>
        /// Holds a lazy OfType view over whatever collection the view passed in. It reflects that
        /// collection's current contents rather than a snapshot.
        /// </summary>
        IEnumerable<CanFullSignal> _selectedChannels;

        /// <summary>
        /// Changing the single selection also notifies SelectedChannels and the CanAdd, CanRemove
        /// and CanEdit flags, so command states refresh.
        /// </summary>
        public CanFullSignal SelectedChannel
        {
            get { return _selectedChannel; }
            set
            {
                if (_selectedChannel != value)
                {
                    _selectedChannel = value;
                    OnNotify("SelectedChannel");
                    OnNotify("SelectedChannels");
                    OnNotify("CanAdd");
                    OnNotify("CanRemove");
                    OnNotify("CanEdit");
                }
            }
        }

        /// <summary>
        /// Typed as IEnumerable so a multi-selection list can bind to it, and only CanFullSignal
        /// items are kept. Remove, Edit, CanRemove and CanEdit all read this set.
        /// </summary>
        public IEnumerable SelectedChannels
        {
            get { return _selectedChannels; }
            set
            {
                if (_selectedChannels != value)
                {
                    _selectedChannels = value.OfType<CanFullSignal>();
                    OnNotify("SelectedChannels");
                    OnNotify("SelectedChannel");
                    OnNotify("CanAdd");
                    OnNotify("CanRemove");
                    OnNotify("CanEdit");
                }
            }
        }

        OutgoingChannel selectedOutgoingChannel;
        public OutgoingChannel SelectedOutgoingChannel
        {
            get { return selectedOutgoingChannel; }
            set { if (selectedOutgoingChannel != value) { selectedOutgoingChannel = value; OnNotify("SelectedOutgoingChannel"); } }
        }

        ObservableCollection<CanFullSignal> vehicleCAN;
        public ObservableCollection<CanFullSignal> VehicleCAN
        {
            get { return vehicleCAN; }
            set { if (vehicleCAN != value) { vehicleCAN = value; OnNotify("VehicleCAN"); } }
        }

        ObservableCollection<OutgoingChannel> outgoingChannels;
        public ObservableCollection<OutgoingChannel> OutgoingChannels
        {
            get { return outgoingChannels; }
            set { if (outgoingChannels != value) { outgoingChannels = value; OnNotify("OutgoingChannels"); } }
        }

        /// <summary>
        /// Any nonzero packed byte reads as true, and true is written as 0xFF. The outgoing
        /// channels are rebuilt because packing puts two signals in each frame.
        /// </summary>
        public bool IsPacked
        {
            get
            {
                return (model.eeprom.CANSettings.packed != 0);
            }
            set
            {
                model.eeprom.CANSettings.packed = value ? (byte)0xFF : (byte)0;
                OnNotify("IsPacked");
                UpdateOutgoingChannels();
            }
        }

        /// <summary>
        /// Uses the same 0xFF/0 encoding as IsPacked. Rebuilding the channels re-clamps every
        /// request and response ID to the range the new setting allows.
        /// </summary>
        public bool IsExtended
        {
            get
            {
                return (model.eeprom.CANSettings.extendedIdents != 0);
            }
            set
            {
                model.eeprom.CANSettings.extendedIdents = value ? (byte)0xFF : (byte)0;
                OnNotify("IsExtended");
                UpdateOutgoingChannels();
            }
        }

        ObservableCollection<OutgoingID> outgoingIDs;
        public ObservableCollection<OutgoingID> OutgoingIDs
        {
            get { return outgoingIDs; }
            set { if (outgoingIDs != value) { outgoingIDs = value; OnNotify("OutgoingIDs"); } }
        }

        public ObservableCollection<CanFullSignal> DataBaseSignals
        {
            get { return databaseSignals; }
            set { if (databaseSignals != value) { databaseSignals = value; OnNotify("DataBaseSignals"); } }
        }

        /// <summary>
        /// Read and written as the raw mode byte. The setter updates existing channels in place, so
        /// the user-polled column shows only in POLLED_USER mode without rebuilding the list. It
        /// also zeroes moduleData[2] for polled-user and timed modes, as Initialize does.
        /// </summary>
        public CANModes OutputMode
        {
            get
            {
                return (CANModes)model.eeprom.CANSettings.mode;
            }
            set
            {
                model.eeprom.CANSettings.mode = (byte)value;
                foreach (OutgoingChannel chan in OutgoingChannels)
                {
                    chan.IsUserPolled = (OutputMode == CANModes.POLLED_USER) ? Visibility.Visible : Visibility.Collapsed;
                }

                if (value == CANModes.POLLED_USER || value == CANModes.TIMED)
                    model.eeprom.moduleData[2] = 0;

                OnNotify("OutputMode");
                OnNotify("IsTimedMode");
                OnNotify("IsPolledMelmevo");
                OnNotify("IsNotPolledMelmevo");
                OnNotify("IsUserPolledMode");

                // Switching to Melmevo-polled mode resets the group poll ID to hex text "400". It
                // goes through GroupPollIDHex, so the same hex parsing applies.
                if (value == CANModes.POLLED_MELMEVO)
                {
                    GroupPollIDHex = "400";
                    OnNotify("GroupPollIDHex");
                }
            }
        }

        /// <summary>
        /// Stored as entered. GetNewSettings raises values below 10 to 10 before the image is
        /// serialized.
        /// </summary>
        public ushort TimedModeTimer
        {
            get
            {
                return model.eeprom.CANSettings.timer;
            }
            set
            {
                model.eeprom.CANSettings.timer = value;
                OnNotify("TimedModeTimer");
            }
        }

        public Visibility IsTimedMode
        {
            get
            {
                return OutputMode == CANModes.TIMED ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsUserPolledMode
        {
            get
            {
                return OutputMode == CANModes.POLLED_USER ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A text view of the group poll ID, converted through HexValue in both directions.
        /// </summary>
        public string GroupPollIDHex
        {
            get
            {
                return HexValue.IntToHex(model.eeprom.groupPollID, 1, false);
            }
            set
            {
                model.eeprom.groupPollID = HexValue.HexToInt(value);
            }
        }

        /// <summary>
        /// Derived on every read from the timing bytes moduleData[0] and moduleData[1], passed with
        /// CanChipType.Intel and the constant 16 to the calculator. Nothing is cached, so writing
        /// the bytes changes the value at once. The setter also notifies BaudRate, which is
        /// computed from this property.
        /// </summary>
        public BitTimingSetting BitTimingSetting
        {
            get
            {
                return CanBaudRateCalculator.GetBaudRateKhz(CanChipType.Intel, 16d, model.eeprom.moduleData[0], model.eeprom.moduleData[1]);
            }

            set
            {
                model.eeprom.moduleData[0] = value.Btr[0];
                model.eeprom.moduleData[1] = value.Btr[1];
                OnNotify("BitTimingSetting");
                OnNotify("BaudRate");
            }
        }

        public Visibility IsPolledMelmevo
        {
            get
            {
                return OutputMode == CANModes.POLLED_MELMEVO ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The complement of IsPolledMelmevo, so the view can show exactly one of two panels.
        /// </summary>
        public Visibility IsNotPolledMelmevo
        {
            get
            {
                return OutputMode != CANModes.POLLED_MELMEVO ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #region Set Configuration

        /// <summary>
        /// Updates Outgoing Channels
        /// Called on Change of Packed Status or Extended Status
        /// </summary>
        void UpdateOutgoingChannels()
        {
            // There is nothing to pair until Initialize has created both collections.
            if (VehicleCAN != null && OutgoingChannels != null)
            {
                List<OutgoingChannel> channels = new List<OutgoingChannel>();
                OutgoingChannel outgoing;

                // Identifiers are clamped to 0x1FFFFFFF (29-bit) when extended identifiers are on,
                // and to 0x7FF (11-bit) otherwise.
                UInt32 MaxRange = (uint)(model.eeprom.CANSettings.extendedIdents != 0 ? 0x1FFFFFFF : 0x7FF);

                // Unpacked, each signal gets its own channel. Packed, even positions open a
                // channel and odd positions fill that channel's Data4_7; for example, five signals
                // give three channels, and the third has a null Data4_7. The ID comes from the
                // even position, so no channel uses the odd position's ID pair.
                for (Int32 slot = 0; slot < VehicleCAN.Count; slot++)
                {
                    if (!IsPacked || slot % 2 == 0)
                    {
                        outgoing = new OutgoingChannel();
                        outgoing.ID = (OutgoingIDs[slot]);
                        outgoing.Data0_3 = VehicleCAN[slot];
                        outgoing.IsUserPolled = (OutputMode == CANModes.POLLED_USER) ? Visibility.Visible : Visibility.Collapsed;
                        channels.Add(outgoing);
                    }
                    else
                        channels[channels.Count - 1].Data4_7 = vehicleCAN[slot];
                }

                // The new collection replaces the old one, and its setter raises OutgoingChannels.
                OutgoingChannels = new ObservableCollection<OutgoingChannel>(channels);

                // These OutgoingID objects are the same ones held in OutgoingIDs. Clamping here
                // therefore changes the stored IDs that GetNewSettings later writes.
                foreach (OutgoingChannel outgoingChannel in OutgoingChannels)
                {
                    if (outgoingChannel.ID.Request > MaxRange)
                        outgoingChannel.ID.Request = MaxRange;
                    if (outgoingChannel.ID.Response > MaxRange)
                        outgoingChannel.ID.Response = MaxRange;
                }
            }
        }

        /// <summary>
        /// Encodes VehicleCAN and OutgoingIDs back into model.eeprom and returns the serialized
        /// image. Each call overwrites every slot's table entries. It raises ProgressUpdated at 0%
        /// first and ProgressComplete at the end.
        /// </summary>
        byte[] GetNewSettings()
        {
            // Moving focus away from any edit control lets WPF bindings that update on lost focus
            // push pending text into the model before it is read.
            Application.Current.MainWindow.Focus();
            // send notification that the progress is 0%
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, new ProgressUpdatedEventArgs((string)Application.Current.Resources["Preparing data"], 0));
            }

            Helper.WaitForPriority();

            // EEPROM stuff now gets assigned back
            if (model.eeprom.CANSettings.timer < 10) model.eeprom.CANSettings.timer = 10;
            else if (model.eeprom.CANSettings.timer > 0xFFFF) model.eeprom.CANSettings.timer = 0xFFFF;

            // The transmit count equals the number of signals, because signals are written to
            // slots 0 to Count - 1 in list order.
            model.eeprom.CANSettings.txCount = (byte)VehicleCAN.Count;

            Int32 slot;

            for (slot = 0; slot < VehicleCAN.Count; slot++)
            {
                model.eeprom.ChannelInfo[slot].status |= 0x80;
                model.eeprom.VehicleSlotConfiguration[slot].id = (uint)(VehicleCAN[slot].Identifier) | (VehicleCAN[slot].IsExtended ? 0x80000000 : 0);
                byte bit = VehicleCAN[slot].StartBit;
                // This is the inverse of the Motorola conversion in Initialize. Bit 63 gives 0 *
                // 16 - 56 + 63 = 7, and bit 55 gives 1 * 16 - 56 + 55 = 15.
                if (VehicleCAN[slot].ByteOrder == Melmevo.DataSource.ByteOrder.Motorola)
                {
                    int i = bit;
                    i = (63 - i) / 8;
                    i = i * 16;
                    i -= 56;
                    i = i + bit;
                    bit = (byte)i;
                }
                model.eeprom.VehicleSlotConfiguration[slot].start = bit;
                model.eeprom.VehicleSlotConfiguration[slot].length = VehicleCAN[slot].Length;
                model.eeprom.VehicleSlotConfiguration[slot].scale = (float)VehicleCAN[slot].Scale;
                model.eeprom.VehicleSlotConfiguration[slot].offset = (float)vehicleCAN[slot].Offset;
                // The direction byte is rebuilt from zero, so other flags from the loaded image do
                // not survive. Only byte order, at most one format bit, and encryption are set.
                model.eeprom.VehicleSlotConfiguration[slot].direction = VehicleCAN[slot].ByteOrder == Melmevo.DataSource.ByteOrder.Intel ? (byte)0x80 : (byte)0;
                switch (VehicleCAN[slot].DataFormat)
                {
                    case Melmevo.DataSource.DataFormat.Signed:
                        model.eeprom.VehicleSlotConfiguration[slot].direction |= 0x40;
                        break;
                    case Melmevo.DataSource.DataFormat.Float:
                        model.eeprom.VehicleSlotConfiguration[slot].direction |= 0x08;
                        break;
                    case Melmevo.DataSource.DataFormat.Double:
                        model.eeprom.VehicleSlotConfiguration[slot].direction |= 0x10;
                        break;
                    case Melmevo.DataSource.DataFormat.ASCII:
                        model.eeprom.VehicleSlotConfiguration[slot].direction |= 0x20;
                        break;
                    case Melmevo.DataSource.DataFormat.Unsigned:
                        break;

                }

                if (vehicleCAN[slot].IsEncrypted)
                    model.eeprom.VehicleSlotConfiguration[slot].direction |= 0x01;

                //Name & Units
                model.eeprom.ChannelInfo[slot].Name = VehicleCAN[slot].Name;
                model.eeprom.ChannelInfo[slot].Units = VehicleCAN[slot].Units;
                model.eeprom.CANSlotConfiguration[slot].requestID = (OutgoingIDs[slot].Request);
                model.eeprom.CANSlotConfiguration[slot].responseID = (OutgoingIDs[slot].Response);
            }

            // Slots past the last signal get a zero identifier and status bit 0x80 cleared, so
            // Initialize skips them on the next load. Scale is reset to 1, not 0. Their ID pairs
            // are still written from OutgoingIDs.
            for (; slot < CAN02_Model.NUM_CHANNELS; slot++)
            {
                model.eeprom.ChannelInfo[slot].status &= ~0x80;
                model.eeprom.VehicleSlotConfiguration[slot].id = 0;
                model.eeprom.VehicleSlotConfiguration[slot].start = 0;
                model.eeprom.VehicleSlotConfiguration[slot].length = 0;
                model.eeprom.VehicleSlotConfiguration[slot].scale = 1f;
                model.eeprom.VehicleSlotConfiguration[slot].offset = 0;
                model.eeprom.CANSlotConfiguration[slot].requestID = (OutgoingIDs[slot].Request);
                model.eeprom.CANSlotConfiguration[slot].responseID = (OutgoingIDs[slot].Response);
            }

            //Convert EEPROM back into Bytes
            byte[] array = StructureFunctions.StructureToByteArray(model.eeprom);

            // ProgressComplete fires here, before the caller uses the array.
            // WriteConfigurationtoModule then raises its own upload progress and completion.
            if (ProgressComplete != null) ProgressComplete(this, new EventArgs());

            return array;
        }
        #endregion


        #region Baud Rate
        public Boolean CanSetBaudRate { get { return true; } }
        /// <summary>
        /// Opens the baud rate dialog seeded with the current bit rate in kHz. The result is
        /// applied only when the dialog leaves a non-null BaudRateSetting; otherwise the timing
        /// bytes stay as they were.
        /// </summary>
        public void SetBaudRate()
        {
            var setBaudRateWindow = new SetCanBaudRate();
            ((SetCanBaudRateViewModel)setBaudRateWindow.mainPanel.DataContext).RequiredBaudRateHz = BitTimingSetting.BitRateKhz;
            setBaudRateWindow.ShowDialog();
            if (((SetCanBaudRateViewModel)setBaudRateWindow.mainPanel.DataContext).BaudRateSetting != null)
                this.BitTimingSetting = ((SetCanBaudRateViewModel)setBaudRateWindow.mainPanel.DataContext).BaudRateSetting;
        }
        #endregion

        #region Add
        /// <summary>
        /// New signals are allowed only while the list is below NUM_CHANNELS. This keeps every list
        /// position inside the slot tables and OutgoingIDs.
        /// </summary>
        public Boolean CanAdd { get { return VehicleCAN.Count < CAN02_Model.NUM_CHANNELS; } }
        /// <summary>
        /// Edits a fresh one-bit signal in the dialog, with the imported database signals offered.
        /// Only on a true result does it copy the edits, add and select the signal, and rebuild the
        /// channels.
        /// </summary>
        public void Add()
        {
            CanFullSignal signal = new CanFullSignal();
            signal.Length = 1;

            EditCANSignal dialog = new EditCANSignal(signal, this.DataBaseSignals);
            if (dialog.ShowDialog().Value)
            {
                signal.Copy(dialog.Signal);
                VehicleCAN.Add(signal);
                SelectedChannel = signal;

                UpdateOutgoingChannels();
            }
        }
        #endregion

        #region Remove
        public Boolean CanRemove { get { return _selectedChannels != null && (_selectedChannels.Any()); } }
        public void Remove()
        {
            // The item after the highest selected index becomes the new selection. With A, B, C, D
            // and B and C selected, maxIndex is 2 and D is chosen. If D is selected it is the last
            // item, so nextValue is null and the last remaining item is selected instead.
            int maxIndex = _selectedChannels.Select(c => vehicleCAN.IndexOf(c)).Max();
            CanFullSignal nextValue = maxIndex < 0 || maxIndex == vehicleCAN.Count - 1 ? null : vehicleCAN[maxIndex + 1];

            // ToArray snapshots the selection first, because _selectedChannels is a lazy view that
            // can change as items leave VehicleCAN.
            foreach (CanFullSignal canChannel in _selectedChannels.ToArray())
                VehicleCAN.Remove(canChannel);

            SelectedChannel = nextValue ?? vehicleCAN.LastOrDefault();

            UpdateOutgoingChannels();
        }

        #endregion

        #region Edit
        /// <summary>
        /// Editing is offered only when exactly one signal is selected, and never for an encrypted
        /// one.
        /// </summary>
        public Boolean CanEdit { get { return _selectedChannels != null && _selectedChannels.Count() == 1 && !_selectedChannels.First().IsEncrypted; } }

        public void Edit()
        {
            // Unlike Add, no database list is passed here, and on success the edits are copied
            // into the selected signal in place.
            EditCANSignal dialog = new EditCANSignal(_selectedChannels.First(), null);

            if (dialog.ShowDialog().Value)
            {
                _selectedChannels.First().Copy(dialog.Signal);
                UpdateOutgoingChannels();
            }
        }
        #endregion

        #region Import
        public Boolean CanImportConfiguration { get { return true; } }
        public void ImportConfiguration()
        {
            ImportModuleConfiguration();
        }

        public Boolean CanImportCANDatabase { get { return true; } }
        public void ImportCANDatabase()
        {
            // Before any database load the starting path is empty; afterwards it is the folder of
            // the last loaded file.
            string Path = LoadedDataBase == null ? string.Empty : LoadedDataBase.DirectoryName;

            // LoadComplete is raised before Load returns, so the handler is held for this load only.
            CanDataBase.LoadComplete += new EventHandler<CanDataBase.LoadCompleteEventArgs>(CanDataBase_LoadComplete);
            CanDataBase.Load(CanDataBase.FileType.DBC, Path);
            CanDataBase.LoadComplete -= new EventHandler<CanDataBase.LoadCompleteEventArgs>(CanDataBase_LoadComplete);
        }

        /// <summary>
        /// Refills DataBaseSignals in place, keeping the bound instance, and remembers the file. A
        /// null signal list leaves both unchanged, but ProgressComplete is raised either way.
        /// </summary>
        private void CanDataBase_LoadComplete(object sender, CanDataBase.LoadCompleteEventArgs e)
        {
            if (e.CanSignals != null)
            {
                LoadedDataBase = new FileInfo(e.TheFile.FullName);

                this.DataBaseSignals.Clear();

                foreach (CanFullSignal signal in e.CanSignals)
                    this.DataBaseSignals.Add(signal);
            }

            if (ProgressComplete != null) ProgressComplete(this, new EventArgs());
        }
        #endregion

        #region Send EEPROM
        public Boolean CanWriteConfigurationtoModule { get { return true; } }
        /// <summary>
        /// GetNewSettings runs first and raises its own progress events. The upload then reports 0%
        /// and writes the image at startAddress, the address it was downloaded from.
        /// </summary>
        public void WriteConfigurationtoModule()
        {
            // Create the array first as we will need to know the length
            List<byte> eepromArray = GetNewSettings().ToList();

            // send notification that the progress is 0%
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, new ProgressUpdatedEventArgs((string)Application.Current.Resources["Uploading data to unit"], 0));
            }

            ImportExportModuleData.WriteConfigurationToModule(applicationCOMPort, ProtocolType, startAddress, eepromArray);

            // send notification that the progress is complete
            if (ProgressComplete != null)
            {
                ProgressComplete(this, new EventArgs());
            }
        }
        #endregion

        #region Export
        public Boolean CanExportConfiguration { get { return true; } }
        public void ExportConfiguration()
        {
            ExportModuleConfiguration();
        }

        public Boolean CanExportCANDatabase { get { return true; } }
        /// <summary>
        /// Saves only when the dialog returns true, and the dialog asks before overwriting an
        /// existing file.
        /// </summary>
        public void ExportCANDatabase()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.OverwritePrompt = true;
            dialog.Filter = (string)Application.Current.Resources["CAN Database File (*.DBC)|*.DBC"];
            dialog.DefaultExt = ".DBC";
            dialog.AddExtension = true;
            if (dialog.ShowDialog().Value)
            {
                SaveDBC(dialog.FileName);
            }
        }

        /// <summary>
        /// Writes one line per outgoing channel with the name of its Data0_3 signal. Square
        /// brackets become parentheses and spaces become underscores, so "Oil [hot] temp" becomes
        /// "Oil_(hot)_temp".
        /// </summary>
        private void SaveVCI(string filename)
        {
            char[,] badChars = new char[,] { { ('['), ('(') }, { (']'), (')') }, { (' '), ('_') } };

            using (TextWriter tw = new StreamWriter(filename))
            {
                foreach (OutgoingChannel chan in OutgoingChannels)
                {
                    string name1 = chan.Data0_3.Name;
                    string unit1 = chan.Data0_3.Units;
                    for (int i = 0; i < badChars.GetLength(0); i++)
                    {
                        name1 = name1.Replace(badChars[i, 0], badChars[i, 1]);
                        unit1 = unit1.Replace(badChars[i, 0], badChars[i, 1]);
                    }

                    tw.WriteLine(name1);
                }
            }
        }

        /// <summary>
        /// Writes the outgoing channels as DBC text. The output is a fixed header, then one BO_
        /// message per channel with one or two SG_ signals, then BusType attribute lines and
        /// SIG_VALTYPE_ lines.
        /// </summary>
        private void SaveDBC(string filename)
        {
            using (TextWriter fw = new StreamWriter(filename))
            {
                fw.WriteLine(string.Format("VERSION {0}{0}", '"'));
                fw.Write("\r\n\r\nNS_ : \r\n\tNS_DESC_\r\n\tCM_\r\n\tBA_DEF_\r\n\tBA_\r\n\tVAL_\r\n\tCAT_DEF_\r\n\tCAT_\r\n\tFILTER\r\n\tBA_DEF_DEF_\r\n\tEV_DATA_\r\n\tENVVAR_DATA_\r\n\tSGTYPE_\r\n\tSGTYPE_VAL_\r\n\tBA_DEF_SGTYPE_\r\n\tBA_SGTYPE_\r\n\tSIG_TYPE_REF_\r\n\tVAL_TABLE_\r\n\tSIG_GROUP_\r\n\tSIG_VALTYPE_\r\n\tSIGTYPE_VALTYPE_\r\n\tBO_TX_BU_\r\n\tBA_DEF_REL_\r\n\tBA_REL_\r\n\tBA_DEF_DEF_REL_\r\n\tBU_SG_REL_\r\n\tBU_EV_REL_\r\n\tBU_BO_REL_\r\n\r\nBS_:\r\n\r\nBU_:\r\n\r\n\r\n");
                int PackedNumber = 0;
                byte dLC = 8;
                // In Melmevo-polled mode the frame length is always 8. Otherwise it is 8 bytes
                // when two signals are packed per frame and 4 when there is one.
                if (model.eeprom.CANSettings.mode != (Byte)CANModes.POLLED_MELMEVO)
                {
                    dLC = (byte)(IsPacked ? 8 : 4);
                }

                foreach (OutgoingChannel chan in OutgoingChannels)
                {
                    // Each message uses the channel's response ID, with bit 31 set when extended
                    // identifiers are on, the DBC marking for extended frames. Messages are named
                    // Group1, Group2 and so on in channel order.
                    fw.WriteLine(string.Format("BO_ {0} Group{1}: {2} Vector__XXX", IsExtended ? chan.ID.Response | 0x80000000 : chan.ID.Response, ++PackedNumber, dLC));

                    // Each signal is declared as 32 signed big-endian (@0) bits with scale 1 and
                    // offset 0. It starts at bit 7 for the first four data bytes and at bit 39 for
                    // the second four.
                    fw.WriteLine(string.Format(" SG_ {0} : 7|32@0- (1,0) [0|0] {2}{1}{2} Vector__XXX", chan.Data0_3.Name, chan.Data0_3.Units, '"'));
                    if (IsPacked && chan.Data4_7 != null)
                    {
                        fw.WriteLine(string.Format(" SG_ {0} : 39|32@0- (1,0) [0|0] {2}{1}{2} Vector__XXX", chan.Data4_7.Name, chan.Data4_7.Units, '"'));
                    }

                    fw.WriteLine();
                }

                fw.WriteLine();
                fw.WriteLine();

                fw.WriteLine(string.Format("BA_DEF_  {0}BusType{0} STRING ;", '"'));

                fw.WriteLine(string.Format("BA_DEF_DEF_  {0}BusType{0} {0}CAN{0};", '"'));

                foreach (OutgoingChannel chan in OutgoingChannels)
                {
                    // SIG_VALTYPE_ with value 1 marks each signal as a 32-bit IEEE float. Readers
                    // then decode the raw bits as a float instead of the signed integer declared
                    // in SG_.
                    fw.WriteLine(string.Format("SIG_VALTYPE_ {0} {1} : 1;", IsExtended ? chan.ID.Response | 0x80000000 : chan.ID.Response, chan.Data0_3.Name));
                    if (IsPacked && chan.Data4_7 != null)
                    {
                        fw.WriteLine(string.Format("SIG_VALTYPE_ {0} {1} : 1;", IsExtended ? chan.ID.Response | 0x80000000 : chan.ID.Response, chan.Data4_7.Name));
                    }
                }
            }
        }

        #endregion
        #region BaudRate Enums
        /// <summary>
        /// Names the current timing only when the enum value equals BitRateKhz and both timing
        /// bytes match exactly; anything else reports Custom. Btr 0x83, 0x32 at 250 kHz gives
        /// TwoHundredFiftyKHz, while 250 kHz reached with other bytes stays Custom.
        /// </summary>
        public DefaultBaudRate BaudRate
        {
            get
            {
                DefaultBaudRate baudRate = DefaultBaudRate.Custom;
                foreach (object obj in Enum.GetValues(typeof(DefaultBaudRate)))
                {
                    //Only check when valid...
                    if (Maths.Compare(this.BitTimingSetting.BitRateKhz, (int)obj) == 0)
                    {
                        switch ((DefaultBaudRate)obj)
                        {
                            case DefaultBaudRate.OneMHz:
                                // Here continue moves on to the next enum value, not out of the
                                // switch, so a mismatch leaves baudRate unchanged.
                                if (this.BitTimingSetting.Btr[0] != 0x80 || this.BitTimingSetting.Btr[1] != 0x32)
                                    continue;
                                baudRate = (DefaultBaudRate)obj;
                                break;
                            //500
                            case DefaultBaudRate.FiveHundredKHz:
                                if (this.BitTimingSetting.Btr[0] != 0x81 || this.BitTimingSetting.Btr[1] != 0x32)
                                    continue;
                                baudRate = (DefaultBaudRate)obj;
                                break;
                            //250
                            case DefaultBaudRate.TwoHundredFiftyKHz:
                                if (this.BitTimingSetting.Btr[0] != 0x83 || this.BitTimingSetting.Btr[1] != 0x32)
                                    continue;
                                baudRate = (DefaultBaudRate)obj;
                                break;
                            //125
                            case DefaultBaudRate.OneHundredTwentyFiveKHz:
                                if (this.BitTimingSetting.Btr[0] != 0x87 || this.BitTimingSetting.Btr[1] != 0x32)
                                    continue;
                                baudRate = (DefaultBaudRate)obj;
                                break;
                        }
                    }
                }
                return baudRate;
            }
            // Named rates write BTR0 from the table below with BTR1 fixed at 0x32, the same pairs
            // the getter recognises. Choosing Custom changes nothing.
            set
            {
                Byte btr0 = 0x81;   //500
                if (value != DefaultBaudRate.Custom)
                {
                    switch (value)
                    {
                        case DefaultBaudRate.OneMHz:
                            btr0 = 0x80;
                            break;
                        case DefaultBaudRate.FiveHundredKHz:
                            btr0 = 0x81;
                            break;
                        case DefaultBaudRate.TwoHundredFiftyKHz:
                            btr0 = 0x83;
                            break;
                        case DefaultBaudRate.OneHundredTwentyFiveKHz:
                            btr0 = 0x87;
                            break;
                    }
                    this.BitTimingSetting = new BitTimingSetting(btr0, 0x32, (int)value);
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised with a message and a percentage while data is prepared or uploaded. The
        /// constructor attaches the host's handlers.
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        public event EventHandler ProgressComplete;
        #endregion

        #region Module Configuration
        /// <summary>
        /// Exports the same image an upload would send, including the slot compaction and ID
        /// clamping.
        /// </summary>
        public void ExportModuleConfiguration()
        {
            ImportExportModuleData.Export(UnitInfo, GetNewSettings());
        }

        /// <summary>
        /// On a successful import the bytes replace the model, and Initialize rebuilds every
        /// collection from them. If the import reports failure, the current configuration is kept.
        /// </summary>
        public void ImportModuleConfiguration()
        {
            byte[] importedData = null;

            if (ImportExportModuleData.Import(UnitInfo, ref importedData))
            {
                this.model = new CAN02_Model(importedData);
                Initialize();
            }
        }
        #endregion
    }
}
