/*
 * Compares a numeric binding value with the Value threshold and picks one of three configurable
 * Dock values for below, above or equal. By default an input below the threshold docks Left and
 * all others dock Bottom.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(double), typeof(Dock))]
public class CompareToDockConverter : MarkupExtension, IValueConverter
{
    #region Public Properties

    public Dock GreaterThanDock { get; set; }

    public Dock EqualToDock { get; set; }

    public Dock LessThanDock { get; set; }

    /// <summary>
    /// This is the threshold that every input is compared against, and it is 0 unless set in
    /// markup.
    /// </summary>
    public double Value { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public CompareToDockConverter()
    {
        GreaterThanDock = Dock.Bottom;
        EqualToDock = Dock.Bottom;
        LessThanDock = Dock.Left;
    }

    #endregion Public Constructors

    #region Public Methods

    public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        var doubleValue = System.Convert.ToDouble(value);
        // A NaN input fails both tests and gets EqualToDock. With Value 600, an input of 400 gives
        // LessThanDock, which is Left by default.
        return doubleValue < Value ? LessThanDock : doubleValue > Value ? GreaterThanDock : EqualToDock;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returning this instance lets properties set in markup-extension syntax configure the
    /// converter that the binding actually uses.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }

    #endregion Public Methods
}
