/*
 * Chooses a configured horizontal alignment for true, false or indeterminate input.
 */
using System.Windows;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToHorizontalAlignmentConverter : BooleanConverter<HorizontalAlignment>
    {
    }
}
