/*
 * Sets the inherited NullValue to false and NonNullValue to true, and stores each base Convert
 * result in Default. ConvertBack returns that stored result or null depending on the bool it
 * receives.
 */
using System;
using System.Windows.Data;

#nullable enable

namespace SyvaTro.Windows.Converters;

[ValueConversion(typeof(object), typeof(bool))]
public class NullBooleanConverter : NullConverter<bool>
{
    #region Public Properties

    public object Default { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public NullBooleanConverter()
    {
        NullValue = false;
        NonNullValue = true;
        Default = false;
    }

    #endregion Public Constructors

    #region Public Methods

    public override object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        var result = base.Convert(value, targetType, parameter, culture);
        // Default belongs to this instance and is overwritten by every Convert call.
        Default = result;
        return result;
    }

    public override object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // value must be a boxed bool. With the default settings, true returns Default and false
        // returns null; this first check only matters when NullValue has been set to true.
        if (NullValue && (bool)value!)
        {
            return null;
        }

        if (NonNullValue && !(bool)value!)
        {
            return null;
        }

        return Default;
    }

    #endregion Public Methods
}
