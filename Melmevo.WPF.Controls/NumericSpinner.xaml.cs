using System.Windows;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A number entry: a text box with up and down buttons that step the number by one.
    /// </summary>
    public partial class NumericSpinner
    {
        /// <summary>
        /// The number, bound two-way by default.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(NumericSpinner),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Constructor
        /// </summary>
        public NumericSpinner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The number
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Value++;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value--;
        }
    }
}
