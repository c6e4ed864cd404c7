using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FenviZo.Plugin.Controls
{
    /// <summary>
    /// Joins the bound collections into one list, e.g. a canvas's images and ROIs.
    /// </summary>
    public class JoinCollectionsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.OfType<IEnumerable>().SelectMany(c => c.Cast<object>()).ToList();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
