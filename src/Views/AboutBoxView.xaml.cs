/*
 * An About window that closes when the left mouse button is released anywhere on it or when Escape
 * is pressed. Hyperlink targets are started as a new process instead of being navigated to inside
 * WPF.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace RenbeTor.Views
{
    /// <summary>
    /// Interaction logic for AboutBoxView.xaml
    /// </summary>
    public partial class AboutBoxView : Window
    {
        public AboutBoxView()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(KeyDownHendler);
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri!=null && !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                string navigateUri = e.Uri.AbsoluteUri;
                Process.Start(new ProcessStartInfo(navigateUri));
                // Marking the event handled stops WPF from also trying to navigate to the link.
                e.Handled = true;
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

         private void KeyDownHendler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
