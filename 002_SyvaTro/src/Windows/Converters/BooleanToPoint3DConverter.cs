/*
 * Chooses a configured 3D point for true, false or indeterminate input.
 */
using System.Windows.Media.Media3D;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToPoint3DConverter : BooleanConverter<Point3D>
    {
    }
}
