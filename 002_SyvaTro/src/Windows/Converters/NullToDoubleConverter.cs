/*
 * Closes the inherited NullConverter over double and adds no members of its own.
 */
using System.Windows.Data;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(object), typeof(double))]
public class NullToDoubleConverter : NullConverter<double>
{

}
