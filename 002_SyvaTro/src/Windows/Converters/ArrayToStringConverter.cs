/*
 * Joins a string array into one separator-delimited string for a WPF binding and splits it back,
 * and as a markup extension it can be written inline in XAML. Null and empty entries are dropped
 * in both directions: with the default comma, {"a", "", "b"} shows as "a,b", and "a,,b" converts
 * back to {"a", "b"}.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(Array), typeof(String))]
    public class ArrayToStringConverter : MarkupExtension, IValueConverter
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public ArrayToStringConverter()
        {
            Separator = ",";
        }

        public string Separator { get; set; } 

        #region IValueConverter Members.

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or unset source shows as an empty string rather than raising the exception
            // below.
            if (value == null || value == DependencyProperty.UnsetValue)
                return String.Empty;

            // Only deal with string arrays
            var list = value as string[];
            // Any other type, including arrays of other element types, is rejected here.
            if (list == null)
            {
                throw new ArgumentException("ArrayToStringConverter must take an Array.", nameof(value));
            }

            list = list.Where(s => !String.IsNullOrEmpty(s)).ToArray();            

            if (list.Length == 0)
                return String.Empty;
            return String.Join(Separator, list);
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null target value converts back to an empty array, not null.
            return value==null ? new string[] {} : ((string)value).Split(new [] {Separator}, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion

        #region MarkupExtension Members.

        /// <summary>
        /// Returns a new converter with the same separator.
        /// </summary>
        /// <param name="serviceProvider">service provider</param>
        /// <returns></returns>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return new ArrayToStringConverter { Separator= Separator};
        }

        #endregion
    }
}
