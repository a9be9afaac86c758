using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Enumeration.Localization
{
    /// <summary>
    /// Shows each value of an enum as the text that the application's resources hold under the
    /// value's name, or as the name where there is none.
    /// </summary>
    public class ResourceEnumConverter : EnumConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">The enum type to convert</param>
        public ResourceEnumConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((destinationType == typeof(string)) && (value != null) && (value.GetType() == EnumType))
            {
                string name = value.ToString();
                string text = Application.Current.Resources[name] as string;
                return text ?? name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
