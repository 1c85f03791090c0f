/*
 * Holds one customer's name, address and contact fields, each placed in a fixed CSV column by its
 * CSVPosition attribute.
 */
namespace RenbeTor.Models
{
    using Helpers;

    public class CustomerModel : BaseModel
    {
        public CustomerModel()
        {
            
        }

        /// <summary>
        /// Copies the ID, name, address, three phones and email from another customer, and throws
        /// NullReferenceException if customer is null.
        /// </summary>
        public CustomerModel(CustomerModel customer):this()
        {
            ID = customer.ID;
            Name = customer.Name;
            City = customer.City;
            Address = customer.Address;
            Phone = customer.Phone;
            SecondPhone = customer.SecondPhone;
            ThirdPhone = customer.ThirdPhone;
            Email = customer.Email;
        }
        
        /// <summary>
        /// Column numbers run from 0 to 7 in declaration order, so City is the first column and
        /// Name the last.
        /// </summary>
        [CSVPosition(0)]
        public string City { get; set; }

        [CSVPosition(1)]
        public string Address { get; set; }

        [CSVPosition(2)]
        public string Phone { get; set; }

        [CSVPosition(3)]
        public string SecondPhone { get; set; }

        [CSVPosition(4)]
        public string ThirdPhone { get; set; }

        [CSVPosition(5)]
        public string Email { get; set; }

        [CSVPosition(6)]
        public string Note { get; set; }

        [CSVPosition(7)]
        public string Name { get; set; }
    }
}
