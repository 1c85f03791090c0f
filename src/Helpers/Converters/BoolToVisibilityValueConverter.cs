using System;
using System.Windows.Data;
using System.Windows;

namespace RenbeTor.Helpers.Converters
{
    /// <summary>
    /// Конвертер для преобразования булевского значения
    /// в видимость элемента.
    /// </summary>
    public class BoolToVisibilityValueConverter : IValueConverter
    {
        /// <summary>
        /// Преобразует стоймость в форме, подходящей для отображения в привязке к целевому свойству.
        /// </summary>
        /// <param name="value">Значение, созданные источником привязки.</param>
        /// <param name="targetType">Тип целевое свойство привязки</param>
        /// <param name="parameter">Параметр преобразователя для конвертера.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Преобразованные значения.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the value is not a bool, including null. False maps to Collapsed
            // rather than Hidden, so the element takes no layout space.
            if ((bool)value == true)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Обратное преобразование с целевого свойства.
        /// </summary>
        /// <param name="value">Значение, созданные целью привязки.</param>
        /// <param name="targetType">Тип в источнике объекта привязки.</param>
        /// <param name="parameter">Параметр преобразователя для конвертера.</param>
        /// <param name="culture">Культура для использования в преобразовательной.</param>
        /// <returns>
        /// Преобразованные значения.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}
