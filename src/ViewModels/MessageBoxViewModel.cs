/*
 * View model for a message box view. Show puts the text into Messages for binding, sets the view's
 * title, displays the view and returns DialogResult.Yes. Ok and Cancel expose relay commands that
 * are created on demand.
 */
using RenbeTor.Behavior;
using RenbeTor.Views;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using System.Windows;
using System.Windows.Forms;

namespace RenbeTor.ViewModels
{
    public class MessageBoxViewModel : BaseViewModel
    {
        private ICommand ok;
        private ICommand cancel;

        public string Messages { get; set; }

        public ICommand Ok
        {
            get
            {
                // Created on first access and cached, so every later get returns the same command
                // instance.
                if (ok == null)
                {
                    ok = new RelayCommand(new ExecuteCommandDelegate(HandleOkCommand));
                }

                return ok;
            }
        }

        public ICommand Cancel
        {
            get
            {
                if (cancel == null)
                {
                    cancel = new RelayCommand(new ExecuteCommandDelegate(HandleCancelCommand));
                }

                return cancel;
            }
        }

        public DialogResult Show(MessageBoxView messageBox,string message, string titleMessage, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            // Set before the view is shown so its bindings read the new text when it loads; this
            // auto-property raises no change notification.
            Messages = message;
            messageBox.Title = titleMessage;
            // Window.Show returns at once without waiting for the view to close.
            messageBox.Show();
            return DialogResult.Yes;
        }

        private void HandleOkCommand(object obj)
        {

        }

        private void HandleCancelCommand(object obj)
        {
           
        }

        public System.Windows.Forms.DialogResult ResultCommand()
        {
           
            // Returns the same value as Show.
            return DialogResult.Yes;
        }
    }
}
