/*
 * Stores customers in an XML file and imports contacts from delimited text files or Excel sheets
 * into the inherited Customers list. XmlCustomers loads the XML root once and caches it. The other
 * methods edit that cached tree and write it back to the path from StorageFileCustomers.
 * SynchronizeCustomers calls Load, which builds one object per row through ObjectConverter and the
 * CSVPosition attributes, merges the rows into Customers by phone number, then calls SaveChanges.
 * SaveChangesCustomers turns changed customers into new or edited elements. GetAllCustomers
 * rebuilds the customer list from the XML and writes missing child elements back with default
 * values as it reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using RenbeTor.DataLayers;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using RenbeTor.Services;
using RenbeTor.ViewModels;

namespace RenbeTor.DataLayers
{
    public sealed class DataLayer : BaseDataLayer
    {
        #region Fields

        /// <summary>
        /// Cached root of the customers XML, null until XmlCustomers is first read.
        /// SaveChangesCustomers, AddCustomer and GetCustomerInternalElement use this field
        /// directly, so they rely on the getter having run earlier in the same call path, as it
        /// does in SaveChangesCustomers and GetAllCustomers.
        /// </summary>
        private XElement xmlCustomers;

        #endregion

        #region Constructors

        /// <summary>
        /// Nothing is read here; the XML is loaded on the first access to XmlCustomers.
        /// </summary>
        public DataLayer(Settings config)
            : base(config)
        {
        }

        #endregion

        /// <summary>
        /// Gets the xml of all customers.
        /// </summary>
        public XElement XmlCustomers
        {
            get
            {
                if (xmlCustomers == null)
                {
                    // Loaded only once, so later reads return the same tree and edits from the
                    // other methods collect in it until one of the Save calls writes it out.
                    // StorageFileCustomers creates the file first if it is missing.
                    xmlCustomers = XElement.Load(StorageFileCustomers);
                }

                return xmlCustomers;
            }
        }

        #region Path

        /// <summary>
        /// Gets storage file path of customers.
        /// </summary>
        internal string StorageFileCustomers
        {
            get
            {
                // The single argument is already the full path, because the file name constant
                // begins with a backslash and is joined to the folder by plain concatenation.
                // StorageFilePath also creates the folder if it does not exist.
                string path = Path.Combine(ProductIdentifiers.StorageFilePath + ProductIdentifiers.StorageFileNameCustomers);
                if (!File.Exists(path))
                {
                    // Every read of this property checks for the file, so a deleted file is
                    // recreated through the inherited CreateFile before the next load or save.
                    CreateFile("Customers", path);
                }

                return path;
            }
        }
        #endregion

        /// <summary>
        /// For each row, every non-deleted customer with the same Phone gets the row's Name,
        /// Address, City and Email and is marked as changed. SecondPhone, ThirdPhone and Note are
        /// not copied. Example: two active customers share phone "555" and a row with "555"
        /// arrives, so both are updated. A row whose phone matches no active customer is appended
        /// instead.
        /// </summary>
        public void SynchronizeCustomers(string filename, char separator)
        {
            // Per-row flag that records whether any existing customer matched; it is reset after
            // each row.
            bool isChange = false;
            // Taken before the loop and cleared by the first added contact, so later rows are
            // matched against earlier ones.
            bool isContactListEmpty = Customers.Count <= 0;
            // Load throws for a missing file or an unsupported extension, so nothing is merged or
            // saved in that case.
            List<CustomerModel> Contacts = Load<CustomerModel>(filename, separator);
            foreach (var c in Contacts)
            {
                if (isContactListEmpty == false)
                {
                    // Deleted customers are skipped, so a row that matches only a deleted
                    // customer's phone is appended as a new customer.
                    foreach (var custom in Customers.Where(x => !x.IsDelete))
                    {
                        if (custom.Phone == c.Phone)
                        {
                            custom.Address = c.Address;
                            custom.City = c.City;
                            custom.Email = c.Email;
                            custom.IsChange = true;
                            custom.Name = c.Name;
                            custom.IsDelete = false;
                            isChange = true;
                        }
                    }
                    if (!isChange)
                    {
                        c.IsChange = true;
                        // ID 0 marks the contact as new; SaveChangesCustomers treats any ID of 1
                        // or less as new and gives it the next free ID.
                        c.ID = 0;
                        Customers.Add(c);
                    }
                    isChange = false;
                }
                else
                {
                    c.IsChange = true;
                    c.ID = 0;
                    Customers.Add(c);
                    isContactListEmpty = false;
                }
            }

            // Only customers with IsChange set are written by the save.
            SaveChanges();
        }


        /// <summary>
        /// Convert line to an object
        /// </summary>
        /// <param name="line">an array of strings with a single solution</param>
        /// <param name="separator">the separator used to split a line</param></param>
        /// <returns>An array of objects that are part of each solution</reeturns>
        private object[] LineConverter(string line, char separator)
        {
            // Split returns a string array, which is usable as object[], so every field is a
            // string. Example: "Ann;555" with ';' gives ["Ann", "555"]. An empty line gives a
            // single empty field.
            return line.Split(separator);
        }

        /// <summary>
        /// Convert DataRow to List<string>
        /// </summary>
        /// <param name="dr">DataRow to be converted</param>
        /// <returns>List<string> of DataRow</returns>
        private List<string> RowConverter(DataRow dr)
        {
            List<string> strArray = new List<string>();
            foreach (DataColumn column in dr.Table.Columns)
            {
                strArray.Add(column.ToString());
            }
            return strArray;
        }

        /// <summary>
        /// Extract all records from a specified file
        /// </summary>
        /// <param name="filename">path to the file to read records</param>
        /// <param name="separator">the separator used to split a line</param>
        /// <returns>List<P> an array of strings with all records in the specified file</returns>
        /// <exception cref="System.IO.FileFormatException">file must be .txt, .xls or .xlsx</exception>
        private List<P> Load<P>(string filename, char separator)
        {
            // A missing file fails before any parsing starts.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException();
            }
            List<P> solutions = new List<P>();
            DataSet ds = new DataSet();
            // The format is chosen by a case-sensitive check of the name's ending. "a.xls" and
            // "a.xlsx" go through OLE DB, "a.txt" is read line by line, and a name such as "a.XLS"
            // reaches the FileFormatException.
            if (filename.EndsWith("xls") || filename.EndsWith("xlsx"))
            {
                bool HDR = false;
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                builder.DataSource = filename;
                // HDR=No makes the first sheet row count as data, so a header row would become a
                // customer. IMEX=1 makes columns with mixed types read as text.
                builder["Extended Properties"] = "Excel 8.0;HDR=" + (HDR ? "Yes" : "No") + ";IMEX=1";
                string connectionString = builder.ConnectionString;
                // Only the sheet named Sheet1 is read.
                string selectCommand =  "SELECT * FROM [Sheet1$]";

                using (OleDbConnection conn = new OleDbConnection(connectionString))
                {
                    OleDbDataAdapter sda = new OleDbDataAdapter(selectCommand, conn); // extract rows from the excel file
                    // Fill opens and closes the connection itself; the using block then disposes
                    // it.
                    sda.Fill(ds);
                }
                
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Excel cells keep their OLE DB types, for example double for numbers.
                    // Convert.ChangeType in ObjectConverter later turns them into the property
                    // types.
                    object[] items = dr.ItemArray;
                    P solution = ObjectConverter<P>(items);
                    solutions.Add(solution);
                }
            }
            else if (filename.EndsWith("txt"))
            {
                // Encoding.Default is the system ANSI code page on .NET Framework. Every line,
                // blank ones included, becomes one object.
                using (StreamReader sr = new StreamReader(filename, Encoding.Default))
                {
                    string line = null;
                    while ((line = sr.ReadLine()) != null)
                    {
                        object[] fields = LineConverter(line, separator);
                        P solution = ObjectConverter<P>(fields);
                        solutions.Add(solution);
                    }
                }
            }
            else
            {
                throw new FileFormatException();
            }
           

            return solutions;
        }

        /// <summary>
        /// Create an instance of type T having the attributes of the array
        /// </summary>
        private T ObjectConverter<T>(object[] fields)
        {
            // T needs a public parameterless constructor. Only writable properties that carry a
            // CSVPositionAttribute are set; all other properties keep their defaults.
            T item = (T)Activator.CreateInstance(typeof(T));
            Type type = item.GetType();
            PropertyInfo[] properties = type.GetProperties();

            foreach (var property in properties)
            {
                if (property.CanWrite)
                {
                    object[] customAttributes = property.GetCustomAttributes(typeof(CSVPositionAttribute), true);
                    if (customAttributes.Length > 0)
                    {
                        // If a property has more than one such attribute, only the first one is
                        // used.
                        CSVPositionAttribute attr = (CSVPositionAttribute)customAttributes[0];
                        int position = attr.Position;
                        object value;
                        // A position past the end of the row becomes an empty string. Example: a
                        // row with 3 fields and Position 5 gives "". No transform runs on that
                        // padded value.
                        if (position < fields.Length)
                        {
                            value = fields[position];
                            if (attr.DataTransform != string.Empty)
                            {
                                // DataTransform names a public method on T. It is called on the
                                // new item with the raw field and true, and its return value
                                // replaces the field.
                                MethodInfo mi = type.GetMethod(attr.DataTransform);
                                value = mi.Invoke(item, new object[] { value, true });
                            }
                        }
                        else
                        {
                            value = string.Empty;
                        }

                        // ChangeType converts the value to the property's type, so "42" becomes 42
                        // for an int property. An empty string cannot convert to a numeric type,
                        // so a numeric property mapped to a missing column throws a
                        // FormatException.
                        property.SetValue(item, Convert.ChangeType(value, property.PropertyType), null);
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Save changes to all customers that have changed their status
        /// </summary>
        protected override void SaveChangesCustomers()
        {
            // Elements is evaluated lazily, so each lookup below also sees Customer elements added
            // by AddCustomer earlier in this loop.
            IEnumerable<XElement> elements = XmlCustomers.Elements("Customer");

            foreach (var customer in Customers.Where(c => c.IsChange == true))
            {
                customer.IsChange = false;
                // IDs 0 and 1 both mean "not stored yet". GetNextCustomerID never returns less
                // than 2 when IDs are non-negative. Example: customers with IDs {0, 5} give the
                // new one ID 6.
                if (customer.ID <= 1)
                {
                    customer.ID = GetNextCustomerID();
                    AddCustomer(customer);
                }
                else
                {
                    // Each CustomerID text is parsed to compare it. First throws if no element has
                    // this ID.
                    var element = elements.Where(e => Convert.ToInt32(e.Element("CustomerID").Value) == customer.ID)
                              .First();
                    EditCustomer(customer, element);
                }

                // The whole file is written after each changed customer, so a failure partway
                // through leaves earlier customers saved. If nothing changed, the file is not
                // written.
                xmlCustomers.Save(StorageFileCustomers, SaveOptions.None);
            }
        }

        /// <summary>
        /// Gets all customers.
        /// </summary>
        protected override void GetAllCustomers()
        {
            IEnumerable<XElement> elements = XmlCustomers.Elements("Customer");
            // Checks whether any Customer has a Note child. If none has one, an empty Note is
            // added to every customer and the file is saved. If only some are missing it,
            // GetCustomerInternalElement adds it per customer.
            XElement xElementNote = XmlCustomers.Elements("Customer").Elements("Note").FirstOrDefault();

            if (xElementNote == null)
            {
                foreach (var xElement in elements)
                {
                    xElement.Add(new XElement("Note"));
                }

                xmlCustomers.Save(StorageFileCustomers, SaveOptions.None);
            }

            // Replaces the inherited list, which drops in-memory changes that were never saved.
            customers = new List<CustomerModel>();
            foreach (var element in elements)
            {
                customers.Add(ConvertCustomer(element));
            }
        }

        /// <summary>
        /// Convert XElement in new CustomerModel.
        /// </summary>
        /// <param name="customerElement">The xml element.</param>
        private CustomerModel ConvertCustomer(XElement customerElement)
        {
            // Each missing child element is written back with its default: empty text for strings,
            // "true" for IsDelete, and the next free ID for CustomerID. So a customer with no
            // IsDelete element loads as deleted. The default ID is computed for every element,
            // even when CustomerID exists. bool.Parse ignores case, so both "True" from
            // EditCustomer and "true" from AddCustomer parse.
            return new CustomerModel
            {
                Name = GetCustomerInternalElement(customerElement, "Name", string.Empty),
                City = GetCustomerInternalElement(customerElement, "City", string.Empty),
                Address = GetCustomerInternalElement(customerElement, "Address", string.Empty),
                Phone = GetCustomerInternalElement(customerElement, "Phone", string.Empty),
                SecondPhone = GetCustomerInternalElement(customerElement, "SecondPhone", string.Empty),
                ThirdPhone = GetCustomerInternalElement(customerElement, "ThirdPhone", string.Empty),
                Email = GetCustomerInternalElement(customerElement, "Email", string.Empty),
                Note = GetCustomerInternalElement(customerElement, "Note", string.Empty),
                ID = int.Parse(GetCustomerInternalElement(customerElement, "CustomerID", GetNextCustomerID().ToString())),
                IsDelete = bool.Parse(GetCustomerInternalElement(customerElement, "IsDelete", "true")),
            };
        }

        /// <summary>
        /// Gets the customer internal element.
        /// </summary>
        /// <param name="customerElement">The customer element.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        private string GetCustomerInternalElement(XElement customerElement, string name, string defaultValue)
        {
            // An existing child's text is returned as is. Otherwise the default is added as a new
            // child and the whole file is saved right away, so there is one save for each missing
            // element.
            if (customerElement.Element(name) != null)
            {
                return customerElement.Element(name).Value;
            }

            XElement newElement = new XElement(name, defaultValue);
            customerElement.Add(newElement);
            xmlCustomers.Save(StorageFileCustomers, SaveOptions.None);

            return customerElement.Element(name).Value;
        }

        /// <summary>
        /// Add a customer to database.
        /// </summary>
        /// <param name="customer">The customer.</param>
        private void AddCustomer(CustomerModel customer)
        {
            // Appends a Customer with all ten children to the cached root, so EditCustomer can
            // later find each child. Saving is left to the caller. A null string property becomes
            // an empty element.
            xmlCustomers.Add(
               new XElement("Customer",
                 new XElement("City", customer.City),
                 new XElement("Address", customer.Address),
                 new XElement("Phone", customer.Phone),
                 new XElement("SecondPhone", customer.SecondPhone),
                 new XElement("ThirdPhone", customer.ThirdPhone),
                 new XElement("Email", customer.Email),
                 new XElement("IsDelete", customer.IsDelete),
                 new XElement("CustomerID", customer.ID),
                 new XElement("Name", customer.Name),
                 new XElement("Note", customer.Note)));
        }

        /// <summary>
        /// Edit a customer in database.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <param name="element">The XML element.</param>
        private void EditCustomer(CustomerModel customer, XElement element)
        {
            // Overwrites the children in place; CustomerID is never rewritten. Every child must
            // already exist, which GetAllCustomers ensures for the elements it loads. IsDelete is
            // written as "True" or "False", which bool.Parse reads back.
            element.Element("IsDelete").Value = customer.IsDelete.ToString();
            element.Element("City").Value = ValidateFieldValue(customer.City);
            element.Element("Address").Value = ValidateFieldValue(customer.Address);
            element.Element("Phone").Value = ValidateFieldValue(customer.Phone);
            element.Element("SecondPhone").Value = ValidateFieldValue(customer.SecondPhone);
            element.Element("ThirdPhone").Value = ValidateFieldValue(customer.ThirdPhone);
            element.Element("Email").Value = ValidateFieldValue(customer.Email);
            element.Element("Name").Value = ValidateFieldValue(customer.Name);
            element.Element("Note").Value = ValidateFieldValue(customer.Note);
        }

        private string ValidateFieldValue(string value)
        {
            // Setting XElement.Value to null throws ArgumentNullException, so null fields are
            // stored as empty text.
            return value ?? string.Empty;
        }

        private int GetNextCustomerID()
        {
            // Examples: no customers gives 2, all IDs 0 gives 2, and a highest ID of 7 gives 8.
            // Starting at 2 keeps stored IDs above the values 0 and 1, which mean "new".
            return ((Customers.Count == 0) || (Customers.Max(e => e.ID) == 0)) ? 2 : Customers.Max(e => e.ID) + 1;
        }
    }
}
