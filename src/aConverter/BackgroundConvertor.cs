/*
 * Gives a ListView alternating row backgrounds. The converter receives a row container, finds its
 * position in the owning ListView, and returns light gray for even rows and white for odd rows.
 * ConvertBack always throws, so the binding can only run one way.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace aConverter
{
    public sealed class BackgroundConvertor : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be the ListViewItem itself, not its data item; any other type
            // fails this cast.
            ListViewItem lvitem = (ListViewItem)value;
            ListView lv = ItemsControl.ItemsControlFromItemContainer(lvitem) as ListView;
            // Takes the position from the container generator, so the colour follows the row's
            // current index. For example, index 0 gives LightGray, 1 gives White and 2 gives
            // LightGray.
            int nIndex = lv.ItemContainerGenerator.IndexFromContainer(lvitem);

            if (nIndex % 2 == 0)
            {
                return Brushes.LightGray;
            }
            else
            {
                return Brushes.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
