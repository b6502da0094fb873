/*
 * Chooses a configured 3D material for true, false or indeterminate input.
 */
using System.Windows.Media.Media3D;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToMaterialConverter : BooleanConverter<Material>
    {
    }
}
