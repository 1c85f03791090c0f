/*
 * Edits one CustomerModel through bindable string properties that copy its fields in, raise change
 * notifications and set IsChange. ApplyChanges writes the fields back and saves them through
 * IDataLayer. The constructor picks one of three starting states from the customer's IsDelete flag
 * and its ID. Email errors are reported to bindings through IDataErrorInfo.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using RenbeTor.Helpers;
using RenbeTor.Models;
using Telbebex.Framework.Core.Translation;

namespace RenbeTor.ViewModels
{
   public class PersonViewModel : BaseViewModel, IDataErrorInfo
   {

      #region Private Fields
      private string name;
      private string phone;
      private string secondPhone;
      private string thirdPhone;
      private string city;
      private string address;
      private string email;
      private string note;
      private IDataLayer dataLayer;
      private CustomerModel customer;
      /// <summary>
      /// Checked only when Email is not empty.
      /// </summary>
      private Regex emailRegex = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
        + @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$");
      private Regex nameRegex = new Regex(@"^[a-zA-Z'.]{0}$");
      #endregion

      #region Ctor

      public PersonViewModel(IDataLayer dataLayer) :
         this(dataLayer, new CustomerModel())
      {
      }

      public PersonViewModel(IDataLayer dataLayer, CustomerModel customer)
      {
         this.dataLayer = dataLayer;
         this.customer = customer;

         // With a null customer every field stays null, and the getters still return empty
         // strings.
         if (customer!= null)
         {
            if (this.customer.IsDelete)
            {
               // A deleted customer keeps only its phone, and its name is cleared.
               this.phone = this.customer.Phone;
               this.name = string.Empty;
            }
         else if (customer.ID > 0)
         {
            // A stored customer loads every field. SecondPhone, ThirdPhone and Note go through
            // setters that set IsChange, so the reset to false below must come last.
            name = NameOrEmpty(customer.Name);
            address = customer.Address;
            email = customer.Email;
            city = customer.City;

            phone = customer.Phone;
            SecondPhone = customer.SecondPhone;
            ThirdPhone = customer.ThirdPhone;
            Note = customer.Note;

            IsChange = false;
         }
         else
         {
            // A new customer loads its name and phones and starts as changed, so ApplyChanges will
            // save it. The phone field is filled before the Phone setter runs, so that setter sees
            // no change and raises no notification.
            this.name = NameOrEmpty(customer.Name);

            this.phone = customer.Phone;
            IsChange = true;

            Phone = customer.Phone;
            SecondPhone = customer.SecondPhone;
            ThirdPhone = customer.ThirdPhone;
         }
         }
      }

      #endregion

      #region Public Properties
      public CustomerModel Customer
      {
         get
         {
            return this.customer;
         }
      }

      public bool ResultFromDuplicateQuestion
      {
         get;
         set;
      }

      public int ID
      {
         get { return customer.ID; }
      }
      public string Name
      {
         get { return name ?? string.Empty; }
         set
         {
            // Name and the three phone setters compare values first, so assigning the same value
            // leaves IsChange alone.
            if (value != name)
            {
               name = value;
               OnPropertyChanged("Name");
               IsChange = true;
            }
         }
      }
      public string Phone
      {
         get { return phone ?? string.Empty; }
         set
         {
            if (value != phone)
            {
               phone = value;

               OnPropertyChanged("Phone");
               IsChange = true;
            }
         }
      }

      public string SecondPhone
      {
         get { return secondPhone ?? string.Empty; }
         set
         {
            if (value != secondPhone)
            {
               secondPhone = value;
               OnPropertyChanged("SecondPhone");
               IsChange = true;
            }
         }
      }

      public string ThirdPhone
      {
         get { return thirdPhone ?? string.Empty; }
         set
         {
            if (value != thirdPhone)
            {
               thirdPhone = value;
               OnPropertyChanged("ThirdPhone");
               IsChange = true;
            }
         }
      }

      public string Address
      {
         get { return address ?? string.Empty; }
         set
         {
            // Address, City, Email and Note set IsChange on every assignment, even when the value
            // is the same.
            address = value;
            OnPropertyChanged("Address");
            IsChange = true;
         }
      }
      public string City
      {
         get { return city ?? string.Empty; }
         set
         {
            city = value;
            OnPropertyChanged("City");
            IsChange = true;
         }
      }
      public string Email
      {
         get { return email ?? string.Empty; }
         set
         {
            email = value;
            OnPropertyChanged("Email");
            IsChange = true;
         }
      }

      public string Note
      {
         get { return note ?? string.Empty; }
         set
         {
            note = value;
            OnPropertyChanged("Note");
            IsChange = true;
         }
      }

      public bool IsChange
      {
         get;
         set;
      }
      public bool IsValidName
      {
         get { return this.nameRegex.IsMatch(this.name); }
      }
      public bool IsValidEmailAddress
      {
         get
         {
            // An empty email is treated as valid.
            if (string.IsNullOrEmpty(this.Email))
               return true;
            else
               return this.emailRegex.IsMatch(this.Email);
         }
      }

      #endregion

      #region IDataErrorInfo Members

      public string Error
      {
         get { return null; }
      }

      public string this[string columnName]
      {
         get
         {
            // Only Email can report a message; an empty string means valid, and any other column
            // returns null.
            switch (columnName)
             {
               case "Email": return this.ValidateEmail();
               default: return null;
            }
         }
      }

      #endregion 
      public void Refresh()
      {
        // Reloads through the setters, so IsChange ends up true even when nothing differs, because
        // the Address, City, Email and Note setters always set it.
        Name = NameOrEmpty(customer.Name);
        Address = customer.Address;
        Email = customer.Email;
        City = customer.City;
        Phone = customer.Phone;
        SecondPhone = customer.SecondPhone;
        ThirdPhone = customer.ThirdPhone;
        Note = customer.Note;
      }

      public void ApplyChanges()
      {
         // Nothing is written or saved unless something set IsChange.
         if (IsChange)
         {
            bool isNew = false;

            customer.IsChange = IsChange;
            customer.Name = Name;
            customer.Address = Address;
            customer.Email = Email;
            customer.City = City;
            customer.Phone = Phone;
            customer.SecondPhone = SecondPhone;
            customer.ThirdPhone = ThirdPhone;
            customer.Note = Note;
            customer.IsDelete = false;
            
            // A customer is added only when it has no ID and is not already in the collection, so
            // calling this twice does not add it twice.
            if (customer.ID == 0 && !dataLayer.Customers.Contains(customer))
            {
               dataLayer.Customers.Add(customer);
               isNew = true;
            }
            
            dataLayer.SaveChanges(null);

            if (isNew)
            {
               // LoadBase runs only after an insert.
               dataLayer.LoadBase();
            }
         }
      }

      #region Private Validators

      private string ValidateEmail()
      {
         return this.IsValidEmailAddress ? string.Empty : Translator.GetString("strValidEmailMsg");
      }       
      
      private string ValidateName()
      {
         return this.IsValidName ? string.Empty : Translator.GetString("strValidNameMsg");
      }

      private bool Validate()
      {
         // Email is checked before the name, and only the first failing message is shown.
         string emailMessage = ValidateEmail();
         string nameMessage = ValidateName();

         if (!string.IsNullOrEmpty(emailMessage))
         {
            MessageBox.Show(emailMessage);
            return false;
         }

         if (!string.IsNullOrEmpty(nameMessage))
         {
            MessageBox.Show(nameMessage);
            return false;
         }

         return true;
      }

      private string NameOrEmpty(string name)
      {
         if (name == null)
            name = string.Empty;

         return name;
      }
      #endregion
   }
}
