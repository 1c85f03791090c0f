/*
 * Opens the contact list window and the contact edit dialog, and reads and writes customers and
 * calls through the shared data layer. ShowPhoneBook creates the list view and its view model, and
 * IsLoaded, EnabledCallButton and Activate use them, so it must run before any of those.
 * EditContact records canEditPhone and hands the edit dialog a callback to Close. Close reads that
 * value together with the showButtons flag stored by ShowPhoneBook to decide whether the list
 * window also closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using RenbeTor.ViewModels;
using RenbeTor.Views;

namespace RenbeTor.Services
{
    public class ContactService
    {
        private ContactListView contactListView;
        private ContactListViewModel contactListViewModel;
        private IDataLayer dataLayer;
        public Action CloseAction;
        /// <summary>
        /// Null until EditContact runs. Close does nothing while it is null.
        /// </summary>
        private bool? canEditPhone;
        private bool showButtons;
        private Settings config;

        public ContactService(IDataLayer dataLayer, Settings config)
        {
            this.config = config;
            this.dataLayer = dataLayer;
        }

        /// <summary>
        /// Dereferences the list view, so it throws if ShowPhoneBook has not been called yet.
        /// </summary>
        public bool IsLoaded
        {
            get { return this.contactListView.IsLoaded; }
        }

        /// <summary>
        /// Closes the contact list only when it was opened without buttons, an edit dialog has been
        /// opened with a non-null canEditPhone, and the list view model exists.
        /// </summary>
        public void Close()
        {
            if (!this.showButtons && this.canEditPhone != null && this.contactListViewModel != null)
            {
                this.contactListViewModel.CloseWindowsAction();
            }
        }

        /// <summary>
        /// Each call builds a fresh view and view model and overwrites the stored references. The
        /// optional callbacks replace the view model's own values only when they are supplied.
        /// </summary>
        public void ShowPhoneBook(bool showButtons, IConnectionService portConnection = null, Action<string> newCall = null, Action<string> newPhoneCallView = null)
        {
            this.showButtons = showButtons;
            this.contactListView = new ContactListView(this.dataLayer);
            this.contactListViewModel = new ContactListViewModel(this.dataLayer, this.config, this);
            if (newCall != null)
            {
                this.contactListViewModel.NewCall = newCall;
            }

            if (newPhoneCallView != null)
            {
                this.contactListViewModel.NewPhoneCallView = newPhoneCallView;
            }

            this.contactListViewModel.PortConnection = portConnection;
            this.contactListViewModel.View = this.contactListView;
            this.contactListViewModel.ShowButtons = showButtons;
            this.contactListView.DataContext = this.contactListViewModel;
            // With buttons, the window sits at offset 0 and is shown through a synchronous
            // dispatcher Invoke on the UI thread. Without buttons, it is shifted 330 units
            // horizontally and shown on the calling thread.
            if (showButtons)
            {
                LocationService.SetWindowLocation(this.contactListView);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.contactListView.Show();
                }));
            }
            else
            {
                LocationService.SetWindowLocation(this.contactListView, 330);
                this.contactListView.Show();
            }
        }

        public void EnabledCallButton(bool callButtonState)
        {
            this.contactListViewModel.IsEnabledCallButton = callButtonState;
        }

        public void EditContact(CustomerModel customer, bool? canEditPhone)
        {
            // Stored before the dialog opens so that Close, called from the dialog's CloseAction,
            // can see it.
            this.canEditPhone = canEditPhone;
            EditContactView editContactView = new EditContactView();
            EditContactViewModel editContactViewModel;
            // A null customer selects the constructor without a customer. Both branches wire the
            // same close callback.
            if (customer == null)
            {
                editContactViewModel = new EditContactViewModel(this.dataLayer, canEditPhone);
                editContactViewModel.CloseAction = new Action(() => { this.Close(); });
            }
            else
            {                
                editContactViewModel = new EditContactViewModel(this.dataLayer, customer, canEditPhone);
                editContactViewModel.CloseAction = new Action(() => { this.Close(); });
            }

            editContactViewModel.View = editContactView;
            editContactView.DataContext = editContactViewModel;
            // ShowDialog blocks until the edit dialog closes.
            editContactView.ShowDialog();
        }

        /// <summary>
        /// Soft delete: only the first non-deleted customer whose ID matches is flagged, and the
        /// loop stops there. SaveChanges runs even when nothing matched. A null selectedItem
        /// throws.
        /// </summary>
        public void DeleteContact(PersonViewModel selectedItem)
        {
            foreach (CustomerModel customer in this.dataLayer.Customers.Where(x => x.IsDelete == false))
            {
                if (customer.ID == selectedItem.ID)
                {
                    customer.IsDelete = true;
                    customer.IsChange = true;
                    break;
                }
            }

            dataLayer.SaveChanges();
        }

        /// <summary>
        /// Skips deleted and nameless customers and sorts by Name. ToList runs the query at once,
        /// so the result is a snapshot.
        /// </summary>
        public IEnumerable<PersonViewModel> GetAllCustomers()
        {
            IEnumerable<PersonViewModel> customerList =
                        (from x in this.dataLayer.Customers
                         where x.IsDelete == false && !string.IsNullOrEmpty(x.Name)
                         select new PersonViewModel(this.dataLayer, x)).OrderBy(x => x.Name).ToList();

            return customerList;
        }

        /// <summary>
        /// The query is deferred, so every enumeration re-reads Calls and builds new
        /// PersonViewModel objects. Calls without a Person are dropped, and Reverse yields the last
        /// stored call first.
        /// </summary>
        public IEnumerable<CallViewModel> GetAllCalls()
        {
            IEnumerable<CallViewModel> callList = (from x in this.dataLayer.Calls
                                                   where x.Person != null
                                                   select new CallViewModel()
                                                   {
                                                       Person = new PersonViewModel(this.dataLayer, x.Person),
                                                       Phone = x.Phone,
                                                       AnswerCallTime = x.AnswerCallTime,
                                                       PrimaryCallState = x.PrimaryCallState,
                                                       CallState = x.CallState,
                                                       Duration = x.Duration,
                                                       IncommingCallTime = x.IncommingCallTime
                                                   }).Reverse();

            return callList;
        }

        /// <summary>
        /// Like IsLoaded, this needs ShowPhoneBook to have created the view first.
        /// </summary>
        public void Activate()
        {
            this.contactListView.Activate();
        }
    }
}
