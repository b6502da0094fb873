/*
 * Shows or hides an element by comparing a numeric binding value with the Value threshold, with a
 * configurable Visibility for below, above and equal. The defaults collapse the element below the
 * threshold and show it at or above.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(double), typeof(Visibility))]
public class CompareToVisibilityConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public Visibility GreaterThanVisibility { get; set; }

    public Visibility EqualToVisibility { get; set; }

    public Visibility LessThanVisibility { get; set; }

    /// <summary>
    /// This is the comparison threshold, and it defaults to 0.
    /// </summary>
    public double Value { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public CompareToVisibilityConverter()
    {
        GreaterThanVisibility = Visibility.Visible;
        EqualToVisibility = Visibility.Visible;
        LessThanVisibility = Visibility.Collapsed;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        var doubleValue = System.Convert.ToDouble(value);
        // With Value 1, a count of 0 gives LessThanVisibility, Collapsed by default, while 1 gives
        // EqualToVisibility. NaN also lands on EqualToVisibility.
        return doubleValue < Value ? LessThanVisibility : doubleValue > Value ? GreaterThanVisibility : EqualToVisibility;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns itself, so markup-set properties configure the converter in use.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
