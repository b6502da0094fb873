/*
 * Configures the inherited BooleanConverter<bool> with TrueValue false and FalseValue true.
 */
using System.Windows.Data;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(bool), typeof(bool))]
public class NotBooleanConverter : BooleanConverter<bool>
{
    #region Public Constructors

    public NotBooleanConverter()
        : base()
    {
        TrueValue = false;
        FalseValue = true;
    }

    #endregion Public Constructors
}
