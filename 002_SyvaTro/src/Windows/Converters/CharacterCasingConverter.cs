/*
 * Converts any bound value to text and can lower- or upper-case it with the binding's culture, so
 * in a Turkish culture "i" upper-cases to "İ"; ConvertBack returns the value unchanged.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

#nullable enable

namespace SyvaTro.Windows.Converters;

public class CharacterCasingConverter: IValueConverter
{
    public CharacterCasing Casing { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Convert.ToString returns an empty string for null, so the casing calls below never get
        // null.
        var str = System.Convert.ToString(value);
        // Casing defaults to Normal, which falls through to the unchanged string.
        return Casing switch
        {
            CharacterCasing.Lower => str.ToLower(culture),
            CharacterCasing.Upper => str.ToUpper(culture),
            _ => str,
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return value;
    }
}
