/*
 * Returns one of two configurable bools depending on whether the bound value is a null or empty
 * string. By default text gives true and a null or empty value gives false.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

#nullable enable

namespace SyvaTro.Windows.Converters;

public class StringNullOrEmptyToBooleanConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public bool NonNullOrEmptyValue { get; set; }

    public bool NullOrEmptyValue { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public StringNullOrEmptyToBooleanConverter()
    {
        NonNullOrEmptyValue = true;
        NullOrEmptyValue = false;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // The as-cast turns a non-string such as an int into null, so it counts as empty.
        // Whitespace-only text counts as non-empty.
        var strValue = value as string;
        return string.IsNullOrEmpty(strValue) ? NullOrEmptyValue : NonNullOrEmptyValue;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return null;
    }

    /// <summary>
    /// Returning this lets the properties set in markup apply to the converter the binding uses.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
