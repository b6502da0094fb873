/*
 * Chooses a configured thickness for true, false or indeterminate input.
 */
using System.Windows;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToThicknessConverter : BooleanConverter<Thickness>
    {
    }
}
