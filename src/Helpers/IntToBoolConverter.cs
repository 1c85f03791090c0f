using System;
using System.Windows.Data;
using RenbeTor.ViewModels;

namespace RenbeTor.Helpers
{
    /// <summary>
    /// Конвертер для интами в бул
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Конвертит
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // -1 is read as "nothing selected". Every other value gives true, including other
            // negative values. The cast throws on a non-int.
            if ((int)value != -1)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// неиспользуемый метод
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
