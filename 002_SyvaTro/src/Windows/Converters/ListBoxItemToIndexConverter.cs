/*
 * Converts a ListBoxItem container into its position within the ListBox that generated it, offset
 * by StartIndex. For example, StartIndex 1 turns the third item into 3.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyvaTro.Windows.Converters
{
    [ValueConversion(typeof(ListBoxItem), typeof(int))]
    public class ListBoxItemToIndexConverter : MarkupExtension, IValueConverter
    {
        #region Public Properties

        public int StartIndex { get; set; }

        #endregion Public Properties

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The owner lookup succeeds only for a container inside a ListBox, not inside another
            // ItemsControl.
            if (value is ListBoxItem item && ItemsControl.ItemsControlFromItemContainer(item) is ListBox listBox)
            {
                // IndexFromContainer returns -1 for a container its generator does not know, so
                // the result is then StartIndex - 1.
                var index = listBox.ItemContainerGenerator.IndexFromContainer(item);
                return index + StartIndex;
            }

            // Any other input gives 0, without StartIndex added.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Copies StartIndex onto a new instance for each markup use.
            return new ListBoxItemToIndexConverter { StartIndex = StartIndex };
        }

        #endregion Public Methods
    }
}
