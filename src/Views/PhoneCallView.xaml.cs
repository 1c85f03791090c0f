/*
 * Code-behind for a dialing pad. Digit buttons append their content to textBoxName and move the
 * caret to the end, and typed input is limited to digits, #, * and +. The plus and hash buttons
 * share one 500 ms Windows Forms timer that tells a short press from a long one. Releasing before
 * the tick appends 0 or #, while a tick with the plus button still pressed appends +. Backspace
 * removes the character before the caret position last recorded by SelectionChanged.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using RenbeTor.Services;

namespace RenbeTor.Views
{
    /// <summary>
    /// Логика взаимодействия для PhoneCallView.xaml
    /// </summary>
    public partial class PhoneCallView : BaseView
    {
        System.Windows.Forms.Timer timer;


        public PhoneCallView()
        {
            InitializeComponent();
            textBoxName.Focus();
            timer = new System.Windows.Forms.Timer();
            // Hold threshold in milliseconds: a press on plus or hash longer than this counts as a
            // long press.
            timer.Interval=500;
            timer.Tick += new EventHandler(timer_Tick);
     
        }
       

        private void ButtonPlus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timer.Start();
        }

  

        void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick fire once per press, and leaves Enabled false so the
            // release handlers add nothing afterwards.
            timer.Stop();
            if (ButtonPlus.IsPressed)
            {

                textBoxName.Text += "+";
                SetPasswordBoxSelection(textBoxName.Text.Length, 0);
            }
            else
            {
                // The timer also runs for the hash button, so a tick with plus not pressed, such
                // as a held hash, shows MessagePanel instead of appending.
                MessagePanel.GridVisibility = true;
            }

            textBoxName.Focus();
        }

        private void ButtonPlus_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Enabled is still true only if the button is released before the 500 ms tick. For
            // example, a release at 200 ms appends "0", while holding for 600 ms appends "+" at
            // the tick and nothing on release.
            if (timer.Enabled)
            {
                timer.Stop();
                textBoxName.Text += "0";
                SetPasswordBoxSelection(textBoxName.Text.Length, 0);
            }
            textBoxName.Focus();
        }

        private void ButtonDies_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (timer.Enabled)
            {
                timer.Stop();
                textBoxName.Text += "#";
                SetPasswordBoxSelection(textBoxName.Text.Length, 0);
            }
            textBoxName.Focus();
        }

        private void ButtonDies_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timer.Start();
        }



        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The character appended is the button's Content text, so each digit button's
                // label must be the character to dial.
                textBoxName.Text += button.Content.ToString();
                SetPasswordBoxSelection(textBoxName.Text.Length, 0);
            }
            textBoxName.Focus();
        }
        /// <summary>
        /// Sets the start position and length of selected text in the text box.
        /// </summary>
        /// <param name="start">Start position.</param>
        /// <param name="length">Length of selected text.</param>
        private void SetPasswordBoxSelection(int start, int length)
        {
            // Calls the public instance Select method on the text box's runtime type through
            // reflection; passing (Length, 0) puts the caret at the end with nothing selected.
            textBoxName.GetType().GetMethod("Select",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Invoke
            (
            //передаем инстанс объекта
            textBoxName,
            //массив параметров, передаваемый в метод
            new object[] { start, length }
            );
        }

        private void BackSpace_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder tempBuilder = new StringBuilder();
            tempBuilder.Append(this.textBoxName.Text);
            if (tempBuilder.Length > 0)
            {

                // At caret 0 there is no character before the caret to remove.
                if (caretPosition > 0)
                {
                    // Removes the character just before the recorded caret. For example, "123"
                    // with caret 2 becomes "13", and the caret then moves to the end.
                    this.textBoxName.Text = tempBuilder.Remove(caretPosition - 1, 1).ToString();
                    SetPasswordBoxSelection(textBoxName.Text.Length, 0);
                }
            }

        }
        int caretPosition;

        private void textBoxName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character other than 0-9, #, * and +; a match marks the
            // input handled, so it is not inserted.
            Regex regex = new Regex("[^0-9#*+]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void textBoxName_SelectionChanged(object sender, RoutedEventArgs e)
        {
            caretPosition = textBoxName.CaretIndex;
        }

        private void textBoxName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at key level as well as by the text filter.
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void RepeatButton_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            textBoxName.Focus();
        }
        
        private void MyRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the message panel and clears its text.
            MessagePanel.GridVisibility = false;
            this.MessageTextBox.Text = null;
        }



    }
}
