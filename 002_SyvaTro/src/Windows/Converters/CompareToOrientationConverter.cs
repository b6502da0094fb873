/*
 * Compares a numeric binding value with the Value threshold and returns the Orientation set for
 * below, above or equal. With the defaults, inputs under the threshold lay out Horizontal and
 * inputs at or over it lay out Vertical.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(double), typeof(Orientation))]
public class CompareToOrientationConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public Orientation GreaterThanOrientation { get; set; }

    public Orientation EqualToOrientation { get; set; }

    public Orientation LessThanOrientation { get; set; }

    /// <summary>
    /// This is the threshold against which each input is compared, and it defaults to 0.
    /// </summary>
    public double Value { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public CompareToOrientationConverter()
    {
        GreaterThanOrientation = Orientation.Vertical;
        EqualToOrientation = Orientation.Vertical;
        LessThanOrientation = Orientation.Horizontal;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Null becomes 0 and strings are parsed with the current culture, because the culture
        // argument is not passed on.
        var doubleValue = System.Convert.ToDouble(value);
        // NaN is neither less nor greater and so gets EqualToOrientation. With Value 800, an input
        // of 1024 gives GreaterThanOrientation.
        return doubleValue < Value ? LessThanOrientation : doubleValue > Value ? GreaterThanOrientation : EqualToOrientation;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Markup use returns this very instance, so the properties written in the extension syntax
    /// take effect.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
