/*
 * Sets the inherited NullValue to Hidden and NonNullValue to Visible. Hidden still reserves the
 * element's layout space, unlike Collapsed.
 */
using System.Windows;
using System.Windows.Data;

namespace SyvaTro.Windows.Converters;

#nullable enable

[ValueConversion(typeof(object), typeof(Visibility))]
public class NullToVisibilityConverter : NullConverter<Visibility>
{
    #region Public Constructors

    public NullToVisibilityConverter()
    {
        NullValue = Visibility.Hidden;
        NonNullValue = Visibility.Visible;
    }

    #endregion Public Constructors
}
