/*
 * Chooses a configured brush for true, false or indeterminate input.
 */
using System.Windows.Media;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToBrushConverter : BooleanConverter<Brush>
    {
    }
}
