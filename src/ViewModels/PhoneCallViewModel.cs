/*
 * View model of a dial pad window that either places a call or sends an SMS through
 * IConnectionService. Passing true as mode switches it to a message mode with a fixed number, a
 * locked number box and no arrow or animation. CallCommand goes through HandleCommand, which picks
 * the message path or the call path. Both paths need an open port and a connected client and
 * otherwise show a translated warning. PortConnection must be set before either command runs.
 * NewCall and NewMessage, when set, are told about each sent call or message.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers.Interfaces;

namespace RenbeTor.ViewModels
{
    public class PhoneCallViewModel : BaseViewModel
    {
        #region Fields

        private ICommand callCommand;
        private ICommand removeNumberCommand;
        private ICommand exitCommand;
        private MainViewModel mainViewModel;

        private string dialedNumber;
        private string message;

        private bool smsVisible;
        private bool forbidAnimation;
        private bool isEnabledCallButton = true;
        private bool arrowVisible = true;
        private bool isEnabledTextBox = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Example: PhoneCallViewModel(true, "555") opens in message mode with "555" filled in and
        /// the number box disabled.
        /// </summary>
        public PhoneCallViewModel(bool mode = false, string number = "")
        {
            if (mode)
            {
                arrowVisible = false;
                forbidAnimation = true;
                smsVisible = true;
                dialedNumber = number;
                isEnabledTextBox = false;
            }
        }

        #endregion

        #region Propertyes
        public bool IsEnabledCallButton
        {
            get
            {
                // Enabled only when a number has been typed and the flag is still set. Example: ""
                // gives false, and "5" with the flag unchanged gives true. Once HandleCallCommand
                // clears the flag, the button stays disabled for this instance.
                if (DialedNumber == null)
                {
                    return false;
                }
                else
                {
                    if (DialedNumber.Length < 1)
                    {
                        return false;
                    }
                }
                return isEnabledCallButton;
            }
            set
            {
                isEnabledCallButton = value;
                OnPropertyChanged("IsEnabledCallButton");
            }
        }

        public bool IsEnabledTextBox
        {
            get
            {
                return isEnabledTextBox;
            }
            // This setter and the ArrowVisible, SmsVisible and ForbidAnimation setters raise no
            // change notification, so a bound view only sees the values it read when binding.
            set
            {
                isEnabledTextBox = value;
            }
        }

        public bool ArrowVisible
        {
            get
            {
                return arrowVisible;
            }
            set
            {
                arrowVisible = value;
            }
        }

        public bool SmsVisible
        {
            // Read only inside this class, by HandleCommand.
            private get
            {
                return smsVisible;
            }
            set
            {
                if (smsVisible != value)
                {
                    smsVisible = value;
                }
            }
        }

        public string DialedNumber
        {
            get
            {
                return dialedNumber;
            }
            set
            {
                dialedNumber = value;
                OnPropertyChanged("DialedNumber");
                // The call button state depends on DialedNumber, so both notifications are raised.
                OnPropertyChanged("IsEnabledCallButton");
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public bool ForbidAnimation
        {
            get
            {
                return forbidAnimation;
            }
            set
            {
                forbidAnimation = value;
            }
        }

        /// <summary>
        /// May stay null; OnNewCall and OnNewMessage skip a null callback.
        /// </summary>
        public Action<string> NewCall { get; set; }

        public Action<string, string> NewMessage { get; set; }

        public IConnectionService PortConnection { get; set; }

        #endregion

        public ICommand CallCommand
        {
            get
            {
                if (callCommand == null)
                {
                    callCommand = new RelayCommand(HandleCommand);
                }
                return callCommand;
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                if (exitCommand == null)
                {
                    exitCommand = new RelayCommand(HandleExitCommand);
                }
                return exitCommand;
            }
        }

        private void OnNewCall(string number)
        {
            if (NewCall != null)
            {
                NewCall(number);
            }
        }

        private void OnNewMessage(string number, string message)
        {
            if (NewMessage != null)
            {
                NewMessage(number, message);
            }
        }

        private void HandleExitCommand(object obj)
        {
            CloseCurrentWindow();
        }

        private void CloseCurrentWindow()
        {
            CloseWindowsAction();
        }

        public ICommand RemoveNumberCommand
        {
            get
            {
                if (removeNumberCommand == null)
                {
                    removeNumberCommand = new RelayCommand(HandleRemoveNumberCommand);
                }
                return removeNumberCommand;
            }
        }

        private void HandleCommand(object obj)
        {
            // ForbidAnimation is set by the message-mode constructor, so in that mode the command
            // always sends a message.
            if (SmsVisible || ForbidAnimation)
            {
                HandleMessageCommand(obj);
            }
            else
            {
                HandleCallCommand(obj);
            }
        }

        /// <summary>
        /// Maneja el comando
        /// </summary>
        /// <param name="obj">objeto</param>
        private void HandleCallCommand(object obj)
        {
            if (PortConnection.IsOpen && PortConnection.IsClientConnected)
            {
                if (DialedNumber != null)
                {
                    // The order is: place the call, notify the owner, disable the button, then
                    // close the window.
                    PortConnection.Call(DialedNumber);
                    OnNewCall(DialedNumber);
                    IsEnabledCallButton = false;
                    CloseCurrentWindow();
                }
            }
            else
            {
                string infoMessage = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(infoMessage,Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void HandleMessageCommand(object obj)
        {
            if (PortConnection.IsOpen && PortConnection.IsClientConnected)
            {
                if (DialedNumber != null)
                {
                    PortConnection.SendSMS(DialedNumber, Message);
                    OnNewMessage(DialedNumber, Message);
                    // Clearing the text empties the message box for the next message. The window
                    // closes only in message mode.
                    Message = string.Empty;
                }
                if (ForbidAnimation)
                {
                    CloseCurrentWindow();
                }
            }
            else
            {
                // Nothing is sent when the port is closed or no client is connected.
                string infoMessage = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(infoMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void HandleRemoveNumberCommand(object obj)
        {
            if (DialedNumber != null && DialedNumber.Length > 0)
            {
                // Works as a backspace: "123" becomes "12", and an empty or null number is left as
                // is. The setter refreshes the call button state.
                DialedNumber = DialedNumber.Substring(0, DialedNumber.Length - 1);
            }
        }
    }
}
