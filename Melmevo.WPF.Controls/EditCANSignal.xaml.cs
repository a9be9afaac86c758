using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HelperClasses;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Dialog that edits a copy of a CAN signal, optionally filled from a signal of a database.
    /// </summary>
    public partial class EditCANSignal
    {
        /// <summary>
        /// The edited copy of the signal
        /// </summary>
        public readonly CanFullSignal Signal = new CanFullSignal();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="signal">The signal to edit; it is not changed</param>
        /// <param name="databaseSignals">Signals to pick from, or null for none</param>
        public EditCANSignal(CanFullSignal signal, IEnumerable<CanFullSignal> databaseSignals)
        {
            InitializeComponent();
            Signal.Copy(signal);
            byteOrderComboBox.ItemsSource = Enum.GetValues(typeof(ByteOrder));
            dataFormatComboBox.ItemsSource = Enum.GetValues(typeof(Melmevo.DataSource.DataFormat));
            if (databaseSignals != null)
            {
                databaseSignalsListBox.ItemsSource = databaseSignals;
                databaseSignalsGroupBox.Visibility = Visibility.Visible;
            }
            DataContext = Signal;
            ShowIdentifier();
        }

        private void ShowIdentifier()
        {
            identifierTextBox.Text = HexValue.IntToHex(Signal.Identifier, 1, false);
        }

        private void DatabaseSignalsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CanFullSignal picked = databaseSignalsListBox.SelectedItem as CanFullSignal;
            if (picked != null)
            {
                Signal.Copy(picked);
                ShowIdentifier();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Taking the focus makes the text box being typed in hand on its value.
            okButton.Focus();
            try
            {
                Signal.Identifier = (int)HexValue.HexToInt(identifierTextBox.Text.Trim());
            }
            catch (Exception exception) when (exception is FormatException || exception is OverflowException)
            {
                identifierTextBox.Focus();
                identifierTextBox.SelectAll();
                return;
            }
            DialogResult = true;
        }
    }
}
