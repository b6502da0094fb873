/*
 * A WPF value converter that shows any bound value as its ToString text, with null shown as an
 * empty string; it can be used directly from XAML, and converting back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(object), typeof(object))]
    public class ToStringConverter: MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML use the converter inline, without declaring
            // it as a resource.
            return this;
        }
    }
}
