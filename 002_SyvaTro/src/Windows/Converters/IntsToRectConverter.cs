/*
 * Builds a Rect from the int values of a multi-binding. One int is a square at the origin, two are
 * width and height at the origin, and four are x, y, width and height.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

#nullable enable

namespace SyvaTro.Windows.Converters;

public class IntsToRectConverter : MarkupExtension, IMultiValueConverter
{
    #region Public Methods

    public object? Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // OfType drops every non-int, such as UnsetValue or a double, before counting. So (10,
        // "x", 20) leaves two ints and gives Rect(0, 0, 10, 20).
        var arr = values.OfType<int>().ToArray();

        // Three ints, or more than four, throw ArgumentException, and Rect itself throws for a
        // negative width or height.
        return arr.Length switch
        {
            0 => Rect.Empty,
            1 => new Rect(0, 0, arr[0], arr[0]),
            2 => new Rect(0, 0, arr[0], arr[1]),
            4 => new Rect(arr[0], arr[1], arr[2], arr[3]),
            _ => throw new ArgumentException(nameof(values)),
        };
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Each markup use gets a fresh instance.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => new IntsToRectConverter();

    #endregion Public Methods
}
