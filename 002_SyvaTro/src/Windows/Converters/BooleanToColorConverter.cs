/*
 * Chooses a configured color for true, false or indeterminate input.
 */
using System.Windows.Media;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToColorConverter : BooleanConverter<Color>
    {
    }
}
