using RenbeTor.Services;
using System.Windows;
using System.Windows.Controls;

namespace RenbeTor.Views
{
    /// <summary>
    /// Логика взаимодействия для SettingsView.xaml
    /// </summary>
    public partial class SettingsView : BaseView
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SettingsView"/> class.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the BaseView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BaseView_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window through LocationService with position index 0 once it is loaded.
            LocationService.SetWindowLocation(this, 0);
        }

        private void MyButton_Click(object sender, RoutedEventArgs e)
        {
            // Either click disables both buttons, so neither can be pressed again in this window.
            btnSave.IsEnabled = false;
            btnClose.IsEnabled = false;
        }

        private void MyButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Same effect as the other handler: both buttons are disabled.
            btnSave.IsEnabled = false;
            btnClose.IsEnabled = false;
        }




    }
}
