namespace RenbeTor.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window
    {
        /// <summary>
        /// Window with no content and no behaviour of its own.
        /// </summary>
        public SplashScreenView()
        {
            this.InitializeComponent();
        }
    }
}
