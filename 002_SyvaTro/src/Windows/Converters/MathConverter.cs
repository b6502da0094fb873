/*
 * Does basic arithmetic on bound numbers. The single-value form combines the value with an
 * operator and operand packed into the parameter string. The multi-value form combines the first
 * two bound values using an operator given alone as the parameter. Both forms treat % as division,
 * not remainder.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters
{
    /// <summary>
    /// Tries to parse a first input value to given type and do basic arithmetic with parameter. Possible parameter operators:
    /// + = plus, - = minus, * = times, / and % = divide.
    /// Operator and operand must be in front of value e.g. Converter= {converters:MathConverter}, ConverterParameter=+3.5} 
    /// which adds 3.5 to input value and parses result to target type.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class MathConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        #region Public Properties

        /// <summary>
        /// This value stands in for a null input, but only when the parameter holds a complete
        /// operation.
        /// </summary>
        public double NullValueFallback { get; set; }

        #endregion Public Properties

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var d = value == null ? NullValueFallback : System.Convert.ToDouble(value);
            var param = parameter as string;
            // With no parameter, or with a lone operator such as "+", the original value is
            // returned rather than d. A null value then stays null.
            if (string.IsNullOrEmpty(param))
                return value;

            var strValue = param[1..];
            if (string.IsNullOrEmpty(strValue))
                return value;

            // The operand is parsed with the invariant culture, so it needs a dot, as in "*0.5",
            // while the input value itself uses the current culture.
            var operand = double.Parse(strValue, CultureInfo.InvariantCulture);
            // A value of 10 with "-2.5" gives 7.5. The result is always a boxed double whatever
            // targetType is, and dividing by 0 gives infinity or NaN instead of throwing.
            return param[0] switch
            {
                '+' => d + operand,
                '-' => d - operand,
                '*' => d * operand,
                '/' or '%' => d / operand,
                _ => throw new ArgumentException("Syntax must be <+|-|*|%|/><double>", nameof(value)),
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // At least two values are required. An UnsetValue counts as 0, and other values are
            // converted with the invariant culture.
            var v1 = values[0] == DependencyProperty.UnsetValue ? 0 : System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
            var v2 = values[1] == DependencyProperty.UnsetValue ? 0 : System.Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
            // The result stays 0.0 for a null or unrecognised parameter and for any division by
            // zero.
            object result = 0.0;

            switch (parameter as string)
            {
                case "+":
                    result = v1 + v2;
                    break;
                case "-":
                    result = v1 - v2;
                    break;
                case "*":
                    result = v1 * v2;
                    break;
                case "/":
                case "%":
                    if (v2 != 0)
                        result = v1 / v2;
                    break;
            }

            // ToInt32 rounds halves to even: 7 / 2 = 3.5 becomes 4, but 5 / 2 = 2.5 becomes 2. Any
            // target type other than int or string receives the double.
            if (targetType == typeof(int))
            {
                result = System.Convert.ToInt32(result);
            }
            else if (targetType == typeof(string))
            {
                result = ((double)result).ToString(CultureInfo.InvariantCulture);
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
