using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

#nullable enable

/// <summary>
/// Converts a null value to NullValue and any other value to NonNullValue. Back, NullValue gives
/// null and anything else leaves the source as it is.
/// </summary>
public abstract class NullConverter<T> : MarkupExtension, IValueConverter
{
    #region Public Properties

    public T NullValue { get; set; } = default!;

    public T NonNullValue { get; set; } = default!;

    #endregion Public Properties

    #region Public Methods

    public virtual object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return (value is null ? NullValue : NonNullValue)!;
    }

    public virtual object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        return Equals(value, NullValue) ? null : Binding.DoNothing;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
