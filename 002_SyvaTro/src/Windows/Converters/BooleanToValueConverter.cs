/*
 * Chooses any configured object for true, false or indeterminate input.
 */
using System.Windows.Data;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(bool), typeof(object))]
    public class BooleanToValueConverter : BooleanConverter<object>
    {
    }
}
