/*
 * WPF binding converter between DateTime values and short date text; both directions use the
 * current thread culture, since the culture argument is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RenbeTor.Helpers
{
    public class DateToStringConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Any non-null value must be a DateTime or the cast throws.
            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string str = value.ToString();
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }

                DateTime result;

                // Unparseable text is handed back as is, while empty text clears the binding to
                // null.
                if (!DateTime.TryParse(str, out result))
                {
                    return value;
                }
                return result;
            }
            return value;
        }
        #endregion
    }
}
