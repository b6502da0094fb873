/*
 * Chooses a configured grid length for true, false or indeterminate input.
 */
using System.Windows;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToGridLengthConverter : BooleanConverter<GridLength>
    {
    }
}
