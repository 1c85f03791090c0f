/*
 * Code-behind for the contact editor window. It positions the window through
 * LocationEditContactViewService, puts the caret at the end of the name box on load, and makes
 * three text boxes reject typed text that contains anything other than digits, #, * and +.
 */
namespace RenbeTor.Views
{
    using System.Windows;
    using System.Windows.Input;
    using System.Text.RegularExpressions;
    using Services;
    using ViewModels;

    /// <summary>
    /// Interaction logic for EditContactView.xaml
    /// </summary>
    public partial class EditContactView : BaseView
    {
        //User can not type difrent digits
        private Regex regex = new Regex("[^0-9#*+]+");

        //Constructor
        public EditContactView()
        {
            this.InitializeComponent();
            LocationEditContactViewService.SetWindowLocation(this);
        }

        private void BaseView_Loaded(object sender, RoutedEventArgs e)
        {
            // Placing the caret after the existing name means typing appends to it.
            this.NameTextBox.CaretIndex = this.NameTextBox.Text.Length;
        }

        private void textBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text. For example, 5 or + passes, while a
            // letter matches the pattern and is discarded.
            e.Handled = this.regex.IsMatch(e.Text);
        }

        private void textBox2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = this.regex.IsMatch(e.Text);
        }

        private void textBox3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = this.regex.IsMatch(e.Text);
        }
    }
}
