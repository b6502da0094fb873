/*
 * Chooses a configured 3D vector for true, false or indeterminate input.
 */
using System.Windows.Media.Media3D;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToVector3DConverter : BooleanConverter<Vector3D>
    {
    }
}
