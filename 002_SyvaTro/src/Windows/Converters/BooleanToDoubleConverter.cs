/*
 * Maps boolean input to a double, by default 1.0 for true and 0.0 otherwise.
 */
namespace SyvaTro.Windows.Converters
{
    public class BooleanToDoubleConverter : BooleanConverter<double>
    {
        public BooleanToDoubleConverter()
        {
            TrueValue = 1.0;
            FalseValue = 0.0;
        }
    }
}
