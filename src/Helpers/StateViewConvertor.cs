/*
 * Two one-way WPF binding converters: one turns any bound value into its ToString text, the other
 * maps a call state to an image resource found in the application's resources. ConvertBack throws
 * in both, so neither can be used in a two-way binding.
 */
using System;
using System.Windows.Data;
using System.Windows;
using RenbeTor.Resources.Helper;
using System.Windows.Media;



namespace RenbeTor.Helpers
{
    /// <summary>
    /// Конвертер значения в строку
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           // The bound value must not be null, since calling ToString on null throws.
           return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Конвертер состояния звонка в изображение
    /// </summary>
    public class CallStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing cast: the value must be a boxed ThreeGCallState, and any other type throws
            // InvalidCastException. Each state and its Gsm counterpart use separate resource keys,
            // and FindResource throws if a key is not defined.
            switch ((ThreeGCallState)value)
            {
                case ThreeGCallState.Missed:
                    return (ImageSource)Application.Current.FindResource("MyImageBuzy");
                case ThreeGCallState.Reject:
                    return (ImageSource)Application.Current.FindResource("MyImageReject");
                case ThreeGCallState.Accept:
                    return (ImageSource)Application.Current.FindResource("MyImageAccept");
                case ThreeGCallState.MissedGsm:
                    return (ImageSource)Application.Current.FindResource("MyImageBuzyGsm");
                case ThreeGCallState.RejectGsm:
                    return (ImageSource)Application.Current.FindResource("MyImageRejectGsm");
                case ThreeGCallState.AcceptGsm:
                    return (ImageSource)Application.Current.FindResource("MyImageAcceptGsm");
                // Any state not listed yields null, so the bound image shows nothing.
                default: return null;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
