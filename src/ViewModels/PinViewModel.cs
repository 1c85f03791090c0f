/*
 * Backs a PIN entry dialog. The bound Pin text shows only asterisks while the real characters
 * build up in a separate buffer. SaveCommand sends that buffer to the serial port. It then either
 * closes with Result set to true, clears the entry and asks again, or switches to a PUK state that
 * disables both editing and saving. The watermark text tells the user which of these happened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Services;
using Telbebex.Framework.Core.Translation;

namespace RenbeTor.ViewModels
{
    public class PinViewModel : BaseViewModel
    {
        private Serial3GPort port;
        private string pin;
        private bool needPuk;
        private string waterMark;
        /// <summary>
        /// Holds the real typed characters, while pin holds only the mask shown in the box.
        /// </summary>
        private StringBuilder typedPin = new StringBuilder();

        private ICommand saveCommand;
        private ICommand cancelCommand;

        public PinViewModel(Serial3GPort port)
        {
            this.port = port;
        }

        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new RelayCommand(HandleCancelCommand);
                }
                return this.cancelCommand;
            }
        }

        public string WaterMark
        {
            get
            {
                // Any empty watermark falls back to the translated "enter PIN" prompt.
                if (string.IsNullOrEmpty(this.waterMark))
                {
                    this.waterMark = Translator.GetString("strEnterPin");
                }
                return this.waterMark;
            }
            set
            {
                if (this.waterMark != value)
                {
                    this.waterMark = value;
                    this.OnPropertyChanged("WaterMark");
                }
            }
        }

        public bool CanEditPin
        {
            get
            {
                return !this.needPuk;
            }
        }

        public bool CanExecuteSaveCommand
        {
            get
            {
                // Needs at least four real characters and no pending PUK request.
                return !this.needPuk && this.typedPin.Length >= 4;
            }
        }

        public string Pin
        {
            get
            {
                if (this.pin == null)
                {
                    this.pin = string.Empty;
                }
                return this.pin;
            }

            set
            {
                if (this.pin != value)
                {
                    // Growth takes only the last character of the new value and adds one mask,
                    // whatever the length difference. For example, pin "**" and value "**7" gives
                    // pin "***", and '7' is appended to typedPin.
                    if (this.pin.Length < value.Length)
                    {
                        char ch = value[value.Length - 1];
                        
                        this.pin += "*";
                        this.typedPin.Append(ch);
                    }
                    else
                    {
                        // Shrinking truncates typedPin to the new length. For example, "***" to
                        // "**" drops the last real character, and setting an empty string clears
                        // both.
                        this.pin = value;
                        this.typedPin.Remove(value.Length, this.typedPin.Length - value.Length);
                    }

                    this.OnPropertyChanged("Pin");
                    this.OnPropertyChanged("CanExecuteSaveCommand");
                    this.OnPropertyChanged("CanEditPin");
                }
            }
        }

        public bool Result
        {
            get; private set;
        }

        private void HandleCancelCommand(object obj)
        {
            this.CloseWindowsAction();
        }

        public ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new RelayCommand(HandleSaveCommand);
                }
                return this.saveCommand;
            }
        }

        private void HandleSaveCommand(object obj)
        {
            if (!this.CanExecuteSaveCommand)
            {
                return;
            }

            // PinOK closes the dialog, WrongPin resets the entry, and every other status is
            // treated as a request for the PUK.
            PinStatus status = this.port.SetPin(this.typedPin.ToString());
            switch (status)
            {
                case PinStatus.PinOK:
                    this.Result = true;
                    this.CloseWindowsAction();
                    break;
                case PinStatus.WrongPin:
                    this.Pin = string.Empty;
                    this.WaterMark = Translator.GetString("strWrongPin");
                    break;
                default:
                    this.Pin = string.Empty;
                    this.WaterMark = Translator.GetString("strEnterPuk");
                    // Nothing in this class clears needPuk, so from here on saving and editing
                    // stay disabled.
                    this.needPuk = true;
                    this.OnPropertyChanged("CanExecuteSaveCommand");
                    this.OnPropertyChanged("CanEditPin");
                    break;
            }
        }
    }
}
