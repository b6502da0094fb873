/*
 * Base for WPF converters that map one boolean-like binding value, or several combined with And or
 * Or, onto a configured true, false or indeterminate output. A value reads as true only when it is
 * the boolean true or a string that parses as true, while null is the indeterminate case. A
 * converter parameter, when supplied, replaces TrueValue as the true output. ProvideValue hands
 * back this same instance, so properties set in XAML stay on the converter in use.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Linq;

namespace SyvaTro.Windows.Converters
{
    public abstract class BooleanConverter<T> : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private T _indeterminateValue;
        private bool _hasIndeterminateValue;

        public T TrueValue { get; set; }
        public T FalseValue { get; set; }

        public T IndeterminateValue
        {
            // Until a non-null indeterminate value is assigned, the indeterminate case falls back
            // to FalseValue.
            get { return _hasIndeterminateValue ? _indeterminateValue : FalseValue; }
            set
            {
                _hasIndeterminateValue = !Equals(value, null);
                _indeterminateValue = value;
            }
        }

        private static bool? Convert(object value)
        {
            if (value == null)
                return null;
            // Any other non-null object, such as the int 1 or the string "yes", counts as false
            // rather than indeterminate.
            return value is true || (value is string text && bool.TryParse(text, out var result) && result);
        }

        public BooleanOperator Operator { get; set; }
        
        #region MarkupExtension Members

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? b = Convert(value);
            if (!b.HasValue)
            {
                return IndeterminateValue;
            }
            return !b.Value ? FalseValue : parameter ?? TrueValue;
        }

        #endregion
        
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If any value is null then don't do the conversion.
            if (values == null || values.Any(v => v == null))
            {
                return IndeterminateValue;
            }

            // Nulls were handled above, so each entry here is true or false, with non-boolean
            // values counting as false.
            var results = values.Select(v => Convert(v).GetValueOrDefault());
            // And folds from true and Or from false: for {true, "False"}, And gives FalseValue and
            // Or gives the true output; an empty array gives the true output under And and
            // FalseValue under Or.
            return !(Operator == BooleanOperator.And ? results.Aggregate(true, (b, b1) => b & b1) : results.Aggregate(false, (b, b1) => b | b1))
                       ? FalseValue
                       : parameter ?? TrueValue;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reports whether the target value equals the true output, so every other value,
            // including FalseValue and IndeterminateValue, converts back to false.
            return Equals(value, parameter ?? TrueValue);
        }
        
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[0];
        }

        #endregion
    }
}
