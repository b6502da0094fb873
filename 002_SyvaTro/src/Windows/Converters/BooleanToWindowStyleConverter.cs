/*
 * Maps boolean input to a window style: ToolWindow when true, and None when false or, unless an
 * indeterminate value is set, null.
 */
using System.Windows;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(WindowStyle))]
    public class BooleanToWindowStyleConverter : BooleanConverter<WindowStyle>
    {
        public BooleanToWindowStyleConverter()
        {
            TrueValue = WindowStyle.ToolWindow;
            FalseValue = WindowStyle.None;
        }
    }
}
