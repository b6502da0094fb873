/*
 * Chooses one of two configurable Visibility values by whether the bound value equals the
 * converter parameter. By default the element is Visible when they are equal and Collapsed
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

public class EqualityToVisibilityConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public Visibility EqualValue { get; set; }

    public Visibility NonEqualValue { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public EqualityToVisibilityConverter()
    {
        EqualValue = Visibility.Visible;
        NonEqualValue = Visibility.Collapsed;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Static object.Equals treats two nulls as equal and otherwise defers to value.Equals. So
        // a boxed int 5 does not match the string "5" that a XAML ConverterParameter usually
        // supplies.
        return Equals(value, parameter) ? EqualValue : NonEqualValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
