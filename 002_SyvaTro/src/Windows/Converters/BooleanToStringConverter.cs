/*
 * Maps boolean input to text, by default "True" or "False" as given by bool.ToString.
 */
namespace SyvaTro.Windows.Converters
{
    public class BooleanToStringConverter : BooleanConverter<string>
    {
        public BooleanToStringConverter()
        {
            TrueValue = true.ToString();
            FalseValue = false.ToString();
        }
    }
}
