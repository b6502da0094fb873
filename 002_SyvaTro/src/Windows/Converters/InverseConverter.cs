/*
 * Returns the reciprocal of a numeric binding value as a double, so 4 becomes 0.25 and 0.5 becomes
 * 2.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

#nullable enable

namespace SyvaTro.Windows.Converters;

public class InverseConverter : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return new InverseConverter();
    }

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        var d = System.Convert.ToDouble(value);
        return 1.0 / d;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
