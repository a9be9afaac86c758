/*
 * Shows the custom baud rate controls only when the selection is DefaultBaudRate.Custom or when
 * nothing is selected.
 */
namespace CAN02
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(DefaultBaudRate), typeof(Visibility))]
    public class DefaultBaudRateToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Visibility.Visible;

            DefaultBaudRate val = (DefaultBaudRate)value;
            // Hidden still reserves layout space. A value that is not a DefaultBaudRate throws on
            // the cast.
            return (val == DefaultBaudRate.Custom) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility val = (Visibility)value;
            if (val == Visibility.Visible)
            {
                return DefaultBaudRate.Custom;
            }
            // DoNothing leaves the bound source unchanged for any value other than Visible.
            return Binding.DoNothing;
        }
    }
}
