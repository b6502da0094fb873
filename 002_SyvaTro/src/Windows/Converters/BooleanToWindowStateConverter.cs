/*
 * Maps boolean input to a window state: Maximized when true, and Normal when false or, unless an
 * indeterminate value is set, null.
 */
using System.Windows;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(WindowState))]
    public class BooleanToWindowStateConverter : BooleanConverter<WindowState>
    {
        public BooleanToWindowStateConverter()
        {
            TrueValue = WindowState.Maximized;
            FalseValue = WindowState.Normal;
        }
    }
}
