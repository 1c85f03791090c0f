/*
 * Extends a WPF repeat button with bindable images for the default, mouse-over, pressed and
 * disabled states, plus an integer image size. This class only stores these values in dependency
 * properties and never reads them itself, so a template or style must bind to them before they
 * show.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace RenbeTor.Resources.Helper
{
    public class MyRepeatButton : RepeatButton
    {
        /// <summary>
        /// The image properties have no metadata, so each one defaults to null.
        /// </summary>
        public static readonly DependencyProperty DefaultImageProperty = DependencyProperty.Register("DefaultImage", typeof(ImageSource), typeof(MyRepeatButton), null);
        public static readonly DependencyProperty IsMouseOverImageProperty = DependencyProperty.Register("IsMouseOverImage", typeof(ImageSource), typeof(MyRepeatButton), null);
        public static readonly DependencyProperty IsMousePressedImageProperty = DependencyProperty.Register("IsMousePressedImage", typeof(ImageSource), typeof(MyRepeatButton), null);
        public static readonly DependencyProperty IsMouseDisabledImageProperty = DependencyProperty.Register("IsMouseDisabledImage", typeof(ImageSource), typeof(MyRepeatButton), null);
        /// <summary>
        /// ImageSize defaults to 0 through its PropertyMetadata. The default must be an int to
        /// match the registered type, because a mismatched default such as 0.0 makes Register
        /// throw.
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(int), typeof(MyRepeatButton), new PropertyMetadata(0));

        public ImageSource DefaultImage
        {
            get { return (ImageSource)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }

        public ImageSource IsMouseOverImage
        {
            get { return (ImageSource)GetValue(IsMouseOverImageProperty); }
            set { SetValue(IsMouseOverImageProperty, value); }
        }

        public ImageSource IsMousePressedImage
        {
            get { return (ImageSource)GetValue(IsMousePressedImageProperty); }
            set { SetValue(IsMousePressedImageProperty, value); }
        }

        public ImageSource IsMouseDisabledImage
        {
            get { return (ImageSource)GetValue(IsMouseDisabledImageProperty); }
            set { SetValue(IsMouseDisabledImageProperty, value); }
        }

        /// <summary>
        /// The getter unboxes the stored value. Because the default is 0, it never reads a null.
        /// </summary>
        public int ImageSize
        {
            get { return (int)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }
    }
}
