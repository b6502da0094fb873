/*
 * Turns a double, or a string that parses as one, into text. An optional case-insensitive
 * parameter chooses ceiling, floor or only the fractional digits. Any other input, including an
 * int, gives null, and every non-null result is a string whatever targetType asks for.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters
{
    public class DoubleConverter : MarkupExtension, IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double x;
            if (value is double d)
            {
                x = d;
            }
            else if (!(value is string s && double.TryParse(s, out x)))
            {
                return null;
            }

            if (parameter is string strParam)
            {
                var param = strParam.ToUpper();
                if (param == "CEILING")
                {
                    return Math.Ceiling(x).ToString();
                }
                if (param == "FLOOR")
                {
                    return Math.Floor(x).ToString();
                }
                if (param.StartsWith("DECIMAL:") || param.StartsWith("DECIMALWITHDOT:"))
                {
                    var decimals = param.Split(':')[1];
                    // A missing or non-numeric count after the colon, as in "DECIMAL:", falls back
                    // to one digit.
                    if (!int.TryParse(decimals, out var nofDecimals))
                    {
                        nofDecimals = 1;
                    }

                    var magnitude = Math.Pow(10, nofDecimals);
                    // The small nudge of 0.01/magnitude pushes binary rounding error past the
                    // floor. For example, 2.3 - 2 is 0.29999999999999982, and with "DECIMAL:1" the
                    // sum (0.2999…+0.001)*10 = 3.0099… floors to "3" instead of "2".
                    // DECIMALWITHDOT puts the current culture's decimal separator in front, giving
                    // ".3" where that separator is a dot.
                    return (param.StartsWith("DECIMALWITHDOT:") ? System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : "") + Math.Floor((x - (int)x + 0.01 / magnitude) * magnitude).ToString();
                }
            }

            return x.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion Public Methods
    }
}
