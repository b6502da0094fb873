/*
 * Gives true when a bound int equals the number written in the converter parameter. It maps true
 * back to that number and leaves the source alone on false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

#nullable enable

namespace SyvaTro.Windows.Converters;

public class IntegerToBooleanConverter : MarkupExtension, IValueConverter
{
    public object? Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (parameter is not string parameterString) return DependencyProperty.UnsetValue;

        // int.Parse uses the current culture and throws FormatException for a non-numeric
        // parameter.
        var parameterValue = int.Parse(parameterString);
        // int.Equals(object) is true only for a boxed int with the same value, so a long, double
        // or string gives false.
        return parameterValue.Equals(value);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (parameter is not string parameterString) return DependencyProperty.UnsetValue;
        if (false.Equals(value)) return Binding.DoNothing;

        return int.Parse(parameterString);
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
