/*
 * Maps boolean input to a list selection mode: Multiple when true, and Single when false or,
 * unless an indeterminate value is set, null.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(SelectionMode))]
    public class BooleanToSelectionModeConverter : BooleanConverter<SelectionMode>
    {
        public BooleanToSelectionModeConverter()
        {
            TrueValue = SelectionMode.Multiple;
            FalseValue = SelectionMode.Single;
        }
    }
}
