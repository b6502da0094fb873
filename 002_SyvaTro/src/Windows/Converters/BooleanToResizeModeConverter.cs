/*
 * Maps boolean input to a window resize mode: CanResize when true, and NoResize when false or,
 * unless an indeterminate value is set, null.
 */
using System.Windows;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(ResizeMode))]
    public class BooleanToResizeModeConverter : BooleanConverter<ResizeMode>
    {
        public BooleanToResizeModeConverter()
        {
            TrueValue = ResizeMode.CanResize;
            FalseValue = ResizeMode.NoResize;
        }
    }
}
