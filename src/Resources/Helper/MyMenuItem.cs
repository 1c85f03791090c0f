/*
 * Adds a bindable image Source property to a WPF menu item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace RenbeTor.Resources.Helper
{
    public class MyMenuItem : MenuItem
    {
        /// <summary>
        /// The property is registered as Source to match the wrapper, so XAML bindings and styles
        /// can target Source.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(MyMenuItem), null);
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
