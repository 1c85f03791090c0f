using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace RenbeTor.Resources.Helper
{
    /// <summary>
    /// This button exposes one image per state as dependency properties, so styles and templates
    /// can bind to them. All images default to null.
    /// </summary>
    public class MyButton : Button
    {

		public ImageSource DefaultImage
		{
			get { return (ImageSource)GetValue(DefaultImageProperty); }
			// Keep these wrappers to GetValue and SetValue only, because XAML and bindings call
			// SetValue directly and skip any extra logic here.
			set { SetValue(DefaultImageProperty, value); }
		}
		// Using a DependencyProperty as the backing store for DefaultImage.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DefaultImageProperty =
			DependencyProperty.Register("DefaultImage", typeof(ImageSource), typeof(MyButton), new PropertyMetadata(null));

		public ImageSource IsMouseOverImage
		{
			get { return (ImageSource)GetValue(IsMouseOverImageProperty); }
			set { SetValue(IsMouseOverImageProperty, value); }
		}
		// Using a DependencyProperty as the backing store for IsMouseOverImage.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsMouseOverImageProperty =
			DependencyProperty.Register("IsMouseOverImage", typeof(ImageSource), typeof(MyButton), new PropertyMetadata(null));

		public ImageSource IsMousePressedImage
		{
			get { return (ImageSource)GetValue(IsMousePressedImageProperty); }
			set { SetValue(IsMousePressedImageProperty, value); }
		}
		// Using a DependencyProperty as the backing store for IsMousePressedImage.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsMousePressedImageProperty =
			DependencyProperty.Register("IsMousePressedImage", typeof(ImageSource), typeof(MyButton), new PropertyMetadata(null));

        public ImageSource IsMouseDisabledImage
        {
            get { return (ImageSource)GetValue(IsMouseDisabledImageProperty); }
            set { SetValue(IsMouseDisabledImageProperty, value); }
        }
        // Using a DependencyProperty as the backing store for IsMouseDisabledImage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsMouseDisabledImageProperty =
            DependencyProperty.Register("IsMouseDisabledImage", typeof(ImageSource), typeof(MyButton), new PropertyMetadata(null));

		/// <summary>
		/// ImageSize defaults to 0. It is registered as int, so the getter's cast holds only while
		/// no other type is stored.
		/// </summary>
		public int ImageSize
		{
			get { return (int)GetValue(ImageSizeProperty); }
			set { SetValue(ImageSizeProperty, value); }
		}
		// Using a DependencyProperty as the backing store for ImageSize.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ImageSizeProperty =
			DependencyProperty.Register("ImageSize", typeof(int), typeof(MyButton), new PropertyMetadata(default(int)));

    }
}
