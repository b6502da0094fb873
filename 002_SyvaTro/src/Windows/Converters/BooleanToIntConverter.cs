/*
 * Maps boolean input to an int, by default 1 for true, 0 otherwise.
 */
namespace SyvaTro.Windows.Converters
{
    public class BooleanToIntConverter : BooleanConverter<int>
    {
        public BooleanToIntConverter()
        {
            TrueValue = 1;
            FalseValue = 0;
        }
    }
}
