/*
 * User control that, when its button is clicked, hides itself and removes itself from its parent
 * panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenbeTor.Views
{
    /// <summary>
    /// Interaction logic for MessageTextBox.xaml
    /// </summary>
    public partial class MessageTextBox : UserControl
    {
        public MessageTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parent must be a Panel, otherwise the cast yields null and Remove throws.
        /// </summary>
        private void MyRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            this.MessageUserControl.Visibility = Visibility.Hidden;
            (this.Parent as Panel).Children.Remove(this);
        }
    }
}
