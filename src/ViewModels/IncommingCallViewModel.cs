/*
 * Backs the incoming-call window. It looks up the caller by matching the last seven digits of the
 * number against each customer's three phone fields, then exposes that customer's details for
 * binding. It accepts or rejects the call through the connection service, and a one-second
 * DispatcherTimer counts the talk time once the call is picked up. Reloading on data-layer changes
 * keeps the shown contact current. Commands are created lazily, and the new/edit buttons are
 * enabled according to whether the caller has a stored name.
 */
using System;
using RenbeTor.Behavior;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenbeTor.Models;
using RenbeTor.Services;
using System.Collections.Generic;
using System.Linq;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Helpers;
using System.Text;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Helpers.Common;

namespace RenbeTor.ViewModels
{
	public class IncommingCallViewModel : BaseViewModel
	{
		#region Fields
		private IntegrationService integrationService;
		private string name;
		private ICommand newCommand;
		private ICommand editCommand;
		private ICommand acceptCommand;
		private ICommand rejectCommand;
		private ICommand sendMessageCommand;
		private PersonViewModel customer;
		private IConnectionService portConnection;
		private IDataLayer dataLayer;
		private DispatcherTimer dispatchTimer;
		private TimeSpan duration;
		private ContactService contactService;
		private bool isCallAnswered;
		private ICommand sendCommand;
		private ICommand editContactCommand;
		private IntegrationObject selectedItemCombo;
		private Settings config;
		private bool isCallRejected;
		private bool isCallMissed;
		private bool isCallPickedUp;
		#endregion

		#region Constructors
		/// <summary>
		/// Order matters here: the customer must be loaded before its name is copied and before
		/// IntegrationService is built from it. IntegrationService must exist before
		/// SelectedItemCombo is read. Accepting is allowed only when isEnabled is true and the
		/// connection reports HasVoice.
		/// </summary>
		public IncommingCallViewModel(string phone, IConnectionService portConnection, IDataLayer dataLayer, Settings config, bool isEnabled)
		{
			this.config = config;
			this.dataLayer = dataLayer;
			this.LoadIncommingCallCustomer(phone);
			this.contactService = new ContactService(this.dataLayer, this.config);
			this.name = this.customer.Name;

			this.portConnection = portConnection;
			// The connection calls this when the call ends from its side, so the window closes and
			// the talk-time timer stops counting.
			this.portConnection.CloseAction = () =>
			{
				View.Close();
				dispatchTimer.Stop();
			};

			Flag = true;
			dispatchTimer = new DispatcherTimer();
			dispatchTimer.Tick += this.DispatchTimer;
			dispatchTimer.Interval = new TimeSpan(0, 0, 1);
			integrationService = new IntegrationService(dataLayer.Config, customer);
			this.integrationService.SelectedItem = SelectedItemCombo;
			CanAccept = isEnabled;
			this.dataLayer.BaseChange += this.ContactChange;
			
			if (CanAccept)
			{
				CanAccept = this.portConnection.HasVoice;
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Plain auto-property with no change notification, so HandleAcceptCommand raises
		/// PropertyChanged for it by hand.
		/// </summary>
		public bool CanAccept { get; set; }

		public bool HasOuterProgram
		{
			get
			{
				return this.config.SynchronizedProgram != ProgramsForSinchronization.Others;
			}
		}

		public IntegrationObject SelectedItemCombo
		{
			get
			{
				if (selectedItemCombo == null)
				{
					// The first read picks the entry whose Parameter equals the configured
					// ActionIndex, falls back to the first entry, and gives null when the list is
					// empty. The result is cached until the setter replaces it.
					selectedItemCombo = integrationService.Combo.Find(x => x.Parameter == dataLayer.Config.ActionIndex) ?? integrationService.Combo.FirstOrDefault();
				}

				return selectedItemCombo;
			}
			
			set
			{
				this.selectedItemCombo = value;
				// Kept in step with IntegrationService so that its send handler acts on the same
				// choice the user sees.
				this.integrationService.SelectedItem = value;
				OnPropertyChanged("SelectedItemCombo");
			}
		}

		public static bool Flag { get; set; }
		
		public List<IntegrationObject> ComboBox { get { return integrationService.Combo; } }
		
		public bool IsCallAnswered
		{
			get { return isCallAnswered; }
			set
			{
				isCallAnswered = value;
				OnPropertyChanged(nameof(IsCallAnswered));
			}
		}

		public bool IsCallPickedUp
		{
			get { return isCallPickedUp; }
			set { isCallPickedUp = value;
				OnPropertyChanged(nameof(IsCallPickedUp));
			}
		}

		public bool IsCallRejected
		{
			get { return isCallRejected; }
			set
			{
				isCallRejected = value;
				OnPropertyChanged(nameof(IsCallRejected));
			}
		}

		public bool IsCallMissed
		{
			get { return isCallMissed; }
			set
			{
				isCallMissed = value;
				OnPropertyChanged(nameof(IsCallMissed));
			}
		}

		public string Phone
		{
			get { return customer.Phone; }
			set
			{
				customer.Phone = value;
				OnPropertyChanged(nameof(Phone));
			}
		}

		public string Name
		{
			// Returned trimmed, while the stored value is kept as it was set.
			get { return name.Trim(); }
			set
			{
				name = value;
				OnPropertyChanged(nameof(Name));
			}
		}
		
		public string City
		{
			get { return customer.City; }
			set
			{
				customer.City = value;
				OnPropertyChanged(nameof(City));
			}
		}
		
		public string Address
		{
			get { return customer.Address; }
			set
			{
				customer.Address = value;
				OnPropertyChanged(nameof(Address));
			}
		}
		
		public string Email
		{
			get { return customer.Email; }
			set
			{
				customer.Email = value;
				OnPropertyChanged(nameof(Email));
			}
		}
		
		public string Note
		{
			get { return customer.Note; }
			set
			{
				customer.Note = value;
				OnPropertyChanged(nameof(Note));
			}
		}
		
		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				duration = value;
				OnPropertyChanged(nameof(Duration));
			}
		}

		public ICommand SendCommand
		{
			get
			{
				if (this.sendCommand == null)
				{
					this.sendCommand = new RelayCommand(this.HandleSendCommand);
				}

				return this.sendCommand;
			}
		}

		private void HandleSendCommand(object obj)
		{
			if (this.integrationService.HandleSendCommand(obj))
			{
				View.Topmost = true;
			}
		}

		public ICommand NewCommand
        {
            get { 				
				if(newCommand == null)
				{
					newCommand = new RelayCommand(this.HandleNewCommand, this.NewButtonState);
				}

				return newCommand;
			}
        }

        public ICommand RejectCommand
        {
            get
            {
				if (rejectCommand == null)
				{
					rejectCommand = new RelayCommand(this.HandleRejectCommand);
                }

                return rejectCommand;
            }
        }

		public ICommand AcceptCommand
		{
			get
			{
				if (acceptCommand == null)
				{
					acceptCommand = new RelayCommand(this.HandleAcceptCommand);
				}

				return acceptCommand;
			}
		}

		public ICommand EditCommand
		{
			get
			{
				if (editCommand == null)
				{
					editCommand = new RelayCommand(this.HandleEditCommand, this.EditButtonState);
				}

				return editCommand;
			}
		}

		public ICommand EditContactCommand
		{
			get
			{
				if (editContactCommand == null)
				{
					editContactCommand = new RelayCommand(this.HandleEditContactCommand, this.EditButtonState);
				}

				return editContactCommand;
			}
		}

		public ICommand SendMessageCommand
		{
			get
			{
				if(sendMessageCommand == null)
				{
					sendMessageCommand = new RelayCommand(this.HandleSendMessageCommand);
				}

				return sendMessageCommand;
			}
		}
		#endregion

		private void HandleEditContactCommand(object obj)
		{
			this.contactService.EditContact(this.customer.Customer,false);
		}

		public Action<string> NewPhoneCallView { get; set; }

        private void HandleNewCommand(object obj)
        {
			this.contactService.EditContact(this.customer.Customer,false);
		}

        private void HandleEditCommand(object obj)
        {
			this.contactService.ShowPhoneBook(false);
		}

		private void HandleRejectCommand(object obj)
		{
			// A running timer means the call was picked up, so the elapsed time is kept. Otherwise
			// the backing field is zeroed without raising a change notification.
			if (this.dispatchTimer.IsEnabled)
			{
				this.StopTimer();
			}
			else
			{
				duration = new TimeSpan(0, 0, 0);
			}

			try
			{
               this.portConnection.RejectCall();
			}
			catch (InvalidOperationException)
			{
				// If the connection refuses to reject, the window is closed anyway so it does not
				// stay open.
				this.View.Close();
			}
		}

		private void HandleAcceptCommand(object obj)
		{						
			this.portConnection.AcceptCall();

			// Only a responding device moves the view into the picked-up state and starts timing.
			// Otherwise a message box is shown on the default desktop and the call stays
			// acceptable.
			if (this.portConnection.IsDeviceResponding)
			{
				this.IsCallPickedUp = true;
				this.dispatchTimer.Start();
				this.CanAccept = false;
				base.OnPropertyChanged(nameof(this.CanAccept));
			}
			else
			{
				string unsupportedMessage = "Устройството не се подържа от софтуера";
				string strAttention = Translator.GetString("strAttention");
				MessageBox.Show(unsupportedMessage, strAttention, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Edit is enabled only for a known caller with a non-blank name. NewButtonState below is
        /// its exact opposite, so exactly one of the two buttons is enabled.
        /// </summary>
        private bool EditButtonState(object obj)
        {
			return !string.IsNullOrWhiteSpace(this.customer.Name);
        }

        private bool NewButtonState(object obj)
        {
			return string.IsNullOrWhiteSpace(this.customer.Name);
        }

		public void StartTimer()
		{						
			dispatchTimer.Start();
		}

        public void StopTimer()
		{
			dispatchTimer.Stop();
		}

        /// <summary>
        /// Each tick adds the one-second interval, so after three ticks Duration is 00:00:03. The
        /// first tick also flags the call as answered.
        /// </summary>
        private void DispatchTimer(object sender, EventArgs e)
		{
			this.IsCallAnswered = true;
			Duration = Duration + dispatchTimer.Interval;
		}
		       
        private void LoadIncommingCallCustomer(string phone)
        {
			// Takes the first non-deleted customer whose first, second or third phone matches the
			// caller's number.
			var customerEntity = this.dataLayer.Customers.FirstOrDefault(c => !c.IsDelete &&
				(CheckPhone(c.Phone, phone) || CheckPhone(c.SecondPhone, phone) || CheckPhone(c.ThirdPhone, phone)));
			
			this.customer = new PersonViewModel(this.dataLayer, customerEntity);

			if(this.customer != null)
			{
				Phone = phone;
                Name = this.customer.Name;
                City = this.customer.City;
				Address = this.customer.Address;
				Email = this.customer.Email;
				Note = this.customer.Note;

				// The commands are recreated after every reload so their can-execute checks run
				// against the newly loaded name.
				newCommand = new RelayCommand(this.HandleNewCommand, this.NewButtonState);
				OnPropertyChanged("NewCommand");
				editCommand = new RelayCommand(this.HandleEditCommand, this.EditButtonState);
				OnPropertyChanged("EditCommand");
			}            
        }

		/// <summary>
		/// Both numbers are trimmed and compared on their last seven characters only, and each must
		/// have at least seven. For example, "+359888123456" and "0888123456" both end in "8123456"
		/// and so match, while a six-character stored phone never matches.
		/// </summary>
		private bool CheckPhone(string dbPhone, string callNumber)
		{
			if (dbPhone != null && dbPhone.Trim().Length >= 7 && callNumber.Trim().Length >= 7 && callNumber.Trim().Substring(callNumber.Trim().Length - 7, 7) == dbPhone.Trim().Substring(dbPhone.Trim().Length - 7, 7))
			{
				return true;
			}

			return false;

		}

        /// <summary>
        /// Fired by the data layer's BaseChange event, so edits made from this window or elsewhere
        /// refresh the caller's details using the current number.
        /// </summary>
        private void ContactChange(object sender, EventArgs e)
        {
            this.LoadIncommingCallCustomer(Phone);
        }
        
		private void HandleSendMessageCommand(object obj)
		{						
				// NewPhoneCallView must be assigned by the creator of this view model before this
				// command runs. It receives the caller's number.
				NewPhoneCallView(this.Phone);			
		}
	}
}
