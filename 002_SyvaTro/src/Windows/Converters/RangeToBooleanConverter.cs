/*
 * Tests whether a bound value falls within an inclusive range whose ends are each optional.
 * DoubleRangeToBooleanConverter closes the generic over double, giving XAML a non-generic type to
 * create.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

#nullable enable

namespace SyvaTro.Windows.Converters;

public abstract class RangeToBooleanConverter<T>: MarkupExtension, IValueConverter where T : struct, IComparable<T>
{
    #region Public Properties

    public T? FromValue { get; set; }
    public T? ToValue { get; set; }

    #endregion Public Properties

    #region Public Methods

    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only an exact boxed T passes this test, so an int bound to the double version gives
        // null.
        if (value is not T number) return null;

        // An unset bound leaves that side open. With FromValue 0 and ToValue 1, 1.0 gives true and
        // 1.5 gives false. double.CompareTo ranks NaN below every number, so NaN fails any lower
        // bound but passes an upper bound alone.
        return (!FromValue.HasValue || number.CompareTo(FromValue.Value) >= 0) && (!ToValue.HasValue || number.CompareTo(ToValue.Value) <= 0);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}

public class DoubleRangeToBooleanConverter : RangeToBooleanConverter<double> 
{ }
