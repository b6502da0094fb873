/*
 * Closes the inherited NullConverter over int, adding no members of its own.
 */
using System.Windows.Data;

#nullable enable

namespace SyvaTro.Windows.Converters;

[ValueConversion(typeof(object), typeof(int))]
public class NullToIntegerConverter : NullConverter<int>
{
}
