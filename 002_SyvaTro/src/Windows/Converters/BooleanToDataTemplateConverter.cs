/*
 * Chooses a configured data template for true, false or indeterminate input.
 */
using System.Windows;

namespace SyvaTro.Windows.Converters
{
    public class BooleanToDataTemplateConverter : BooleanConverter<DataTemplate>
    {
    }
}
