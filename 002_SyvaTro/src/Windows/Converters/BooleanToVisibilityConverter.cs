/*
 * Shows an element when the bound value is true, and collapses it when false or, unless an
 * indeterminate value is set, null.
 */
using System.Windows;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }
    }
}
