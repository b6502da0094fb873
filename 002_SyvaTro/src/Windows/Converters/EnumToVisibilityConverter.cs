/*
 * Shows or hides an element depending on whether a bound enum value equals the member named by the
 * converter parameter. The two Visibility outcomes are configurable and default to Visible and
 * Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

#nullable enable

public class EnumToVisibilityConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public Visibility EqualVisibility { get; set; }
    public Visibility NotEqualVisibility { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public EnumToVisibilityConverter()
    {
        EqualVisibility = Visibility.Visible;
        NotEqualVisibility = Visibility.Collapsed;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (parameter is not string parameterString) return DependencyProperty.UnsetValue;
        // Null, or a value outside the enum's named members such as an undefined cast integer,
        // gives UnsetValue. The binding then uses its FallbackValue or the property default.
        if (value is null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

        // Enum.Parse matches names case-sensitively against the value's own enum type.
        var parameterValue = Enum.Parse(value.GetType(), parameterString);
        // With value Mode.Edit, a parameter of "Edit" gives EqualVisibility and a parameter of
        // "View" gives NotEqualVisibility.
        return parameterValue.Equals(value) ? EqualVisibility : NotEqualVisibility;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();

    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    #endregion Public Methods
}
