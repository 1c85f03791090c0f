/*
 * View model of a dialog that adds or edits a customer, wrapping a PersonViewModel built over the
 * data layer. The constructors set the caption and, when editing, show the second and third phone
 * rows if those numbers are filled. Saving moves phone numbers up into empty slots, applies them
 * through PersonViewModel, then calls CloseAction and CloseWindowsAction. The row commands show or
 * hide a phone row and clear its number when the row is hidden.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Models;

namespace RenbeTor.ViewModels
{
    public class EditContactViewModel : BaseViewModel
    {
        #region Fields

        private bool canEditPhone;
        private bool isSecondRowAdd;
        private bool isThirdRowAdd;

        private ICommand saveCommand;
        private ICommand cancelCommand;
        private ICommand secondRowAddRemove;
        private ICommand thirdRowAddRemove;

        private PersonViewModel personViewModel;
        private IDataLayer dataLayer;

        /// <summary>
        /// Must be set by whoever opens the dialog before Save runs, because HandleSaveCommand
        /// calls it without a null check.
        /// </summary>
        public Action CloseAction;

        #endregion

        #region Constructors

        public EditContactViewModel(IDataLayer dataLayer) 
        {
            this.dataLayer = dataLayer;
        }

        public EditContactViewModel(IDataLayer dataLayer, bool? canEditPhone)
            : this(dataLayer)
        {
            CanEditPhone = true;

            Caption = Translator.GetString("strAddCaption");
        }

        public EditContactViewModel(IDataLayer dataLayer, CustomerModel customerToEdit, bool? canEditPhone)
            : this(dataLayer)
        {
            CanEditPhone = true;

            Caption = Translator.GetString("strEdit");
            personViewModel = new PersonViewModel(this.dataLayer, customerToEdit);
            // The third row is considered only when the second phone is filled. Example:
            // SecondPhone "" and ThirdPhone "777" shows neither row.
            if (personViewModel.SecondPhone != string.Empty)
            {
                IsSecondRowAdd = true;
                if (personViewModel.ThirdPhone != string.Empty)
                {
                    IsThirdRowAdd = true;
                }
            }
        }

        #endregion

        #region Properties

        public PersonViewModel PersonViewModel
        {
            get
            {
                // In add mode, the first read creates a blank PersonViewModel. The handlers use
                // the field directly, so they rely on this getter or the edit constructor having
                // created it first.
                if (personViewModel == null)
                {
                    personViewModel = new PersonViewModel(dataLayer);
                }
                return personViewModel;
            }
            set
            {
                personViewModel = value;
                OnPropertyChanged("PersonViewModel");
            }
        }

        public bool CanEditPhone
        {
            get
            {
                return canEditPhone;
            }
            set
            {
                canEditPhone = value;
                OnPropertyChanged("IsEnable");
            }
        }

        public bool IsSecondRowAdd
        {
            get
            {
                return isSecondRowAdd;
            }
            set
            {
                isSecondRowAdd = value;
                OnPropertyChanged("IsSecondRowAdd");
            }
        }

        public bool IsThirdRowAdd
        {
            get
            {
                return isThirdRowAdd;
            }
            set
            {
                isThirdRowAdd = value;
                OnPropertyChanged("IsThirdRowAdd");
            }
        }

        #endregion

        #region Commands

        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new RelayCommand(HandleSaveCommand);
                }
                return saveCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(HandleCancelCommand);
                }
                return cancelCommand;
            }
        }

        public ICommand SecondRowAddRemoveCommand
        {
            get
            {
                if (secondRowAddRemove == null)
                {
                    secondRowAddRemove = new RelayCommand(HandleSecondRowAddRemoveCommand);
                }
                return secondRowAddRemove;
            }
        }

        public ICommand ThirdRowAddRemoveCommand
        {
            get
            {
                if (thirdRowAddRemove == null)
                {
                    thirdRowAddRemove = new RelayCommand(HandleThirdRowAddRemoveCommand);
                }
                return thirdRowAddRemove;
            }
        }

        #endregion

        #region Methods

        private void HandleSaveCommand(object obj)
        {
            // Both 1 and 0 count as "new" in DataLayer.SaveChangesCustomers, which then gives the
            // customer a fresh ID.
            if (personViewModel.ID == 1)
            {
                personViewModel.Customer.ID = 0;
            }

            // Runs before ApplyChanges so that the numbers stored are already compacted.
            MovePhoneNumbersUp();
            personViewModel.ApplyChanges();
            CloseAction();
            CloseWindowsAction();
        }

        /// <summary>
        /// Moves filled numbers into empty higher slots; only the emptiness checks use Trim, and
        /// moved values are copied unchanged. Examples as (Phone, Second, Third): ("", "A", "B")
        /// becomes ("A", "B", ""); ("P", "", "C") becomes ("P", "C", ""); ("", "", "C") becomes
        /// ("C", "", "").
        /// </summary>
        private void MovePhoneNumbersUp()
        {
            if (personViewModel.SecondPhone.Trim() != string.Empty && personViewModel.Phone.Trim() == string.Empty)
            {
                personViewModel.Phone = personViewModel.SecondPhone;
                personViewModel.SecondPhone = string.Empty;
                if (personViewModel.ThirdPhone.Trim() != string.Empty && personViewModel.SecondPhone.Trim() == string.Empty)
                {
                    personViewModel.SecondPhone = personViewModel.ThirdPhone;
                    personViewModel.ThirdPhone = string.Empty;
                }
            }
            else if (personViewModel.ThirdPhone.Trim() != string.Empty && personViewModel.SecondPhone.Trim() == string.Empty)
            {
                personViewModel.SecondPhone = personViewModel.ThirdPhone;
                personViewModel.ThirdPhone = string.Empty;
                if (personViewModel.SecondPhone.Trim() != string.Empty && personViewModel.Phone.Trim() == string.Empty)
                {
                    personViewModel.Phone = personViewModel.SecondPhone;
                    personViewModel.SecondPhone = string.Empty;
                }
            }
        }

        private void HandleCancelCommand(object obj)
        {
            // Closes without calling ApplyChanges.
            CloseWindowsAction();
        }

        private void HandleSecondRowAddRemoveCommand(object obj)
        {
            if (isSecondRowAdd)
            {
                IsSecondRowAdd = false;
                // Hiding the row also clears its number, so a hidden number is not saved. A filled
                // third phone stays and moves up on save.
                personViewModel.SecondPhone = string.Empty;
            }
            else
            {
                IsSecondRowAdd = true;
            }
        }

        private void HandleThirdRowAddRemoveCommand(object obj)
        {
            if (isThirdRowAdd)
            {
                IsThirdRowAdd = false;
                // Hiding the third row clears its number so it is not saved.
                personViewModel.ThirdPhone = string.Empty;
            }
            else
            {
                IsThirdRowAdd = true;
            }
        }

        #endregion
    }
}
