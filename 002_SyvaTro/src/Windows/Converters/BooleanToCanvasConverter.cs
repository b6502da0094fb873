/*
 * Chooses a configured Canvas for true, false or indeterminate input.
 */
using System.Windows.Controls;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToCanvasConverter : BooleanConverter<Canvas>
    {
    }
}
