/*
 * Keeps the partners table in step with the customer list inherited from BaseDataLayer.
 * GetAllCustomers rebuilds that list from every partner row and splits the stored phone string
 * into three phone fields. SaveChangesCustomers writes back each customer marked changed: it
 * inserts new ones, updates stored ones, and checks operations and payments before a delete. Both
 * go through the DB property, and text values are quote-escaped and formatted directly into the
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Models;
using RenbeTor.Services;
using MessageBox = System.Windows.Forms.MessageBox;

namespace RenbeTor.DataLayers
{
    public class DBDataLayer :BaseDataLayer 
    {
        
        private Database db;
        /// <summary>
        /// The constructor does not set this, so it must be assigned before loading or saving.
        /// </summary>
        public Database DB
        {
            get { return db; }
            set { db = value; }
        }

        public DBDataLayer(Settings config) : base(config) { }
        #region save list of customers in db
        /// <summary>
        /// An ID of 0 means the customer is not yet stored and gets an INSERT. An ID above 1 gets
        /// an UPDATE, with a reference check first when the customer is marked for deletion. Any
        /// other ID, including 1, is skipped.
        /// </summary>
        protected override void SaveChangesCustomers()
        {
            foreach (var customer in Customers.Where(c => c.IsChange))
            {
                customer.IsChange = false;
                // The three phones share one column as a ';'-joined string, which
                // GetSeparatedPhones splits again on load.
                string phone = SeparatePhones(customer.Phone, customer.SecondPhone, customer.ThirdPhone);
                if (customer.ID == 0)
                {
                    // The name also goes into Company2 and MOL2, and the city, address and phone
                    // into their second-copy columns. Deleted is written as 0 and the current time
                    // as UserRealTime.
                    DB.ExecuteNonQuery(string.Format(@"INSERT INTO Partners(Code, Company, MOL, City, Address, Phone, Fax, eMail, 
                                                                        TaxNo, Bulstat, BankName, BankCode, BankAcct, BankVATName, BankVATCode, BankVATAcct, 
                                                                        PriceGroup, Discount, [Type], IsVeryUsed, 
                                                                        UserID, GroupID, UserRealTime, Deleted, CardNumber, 
                                                                        Company2, MOL2, City2, Address2, Phone2, 
                                                                        Note1, Note2, PaymentDays) 
                                                        VALUES (' ', '{0}', ' ', '{1}', '{2}', '{3}', ' ', '{4}',
                                                           ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ',
                                                            1, 0, 2, -1, 1, -1, '{5}', 0, ' ', '{0}',
                                                            '{0}', '{1}', '{2}', '{3}', ' ', ' ', 0)",
                                                      EscapeSql(customer.Name),
                                                      EscapeSql(customer.City),
                                                      EscapeSql(customer.Address),
                                                      EscapeSql(phone),
                                                      EscapeSql(customer.Email),
                                                      ToInvariantDateTime(DateTime.Now)));
                    // The stored ID is assigned before ChangeCustomerIDInCalls is called, and
                    // later saves take the update path.
                    customer.ID = DB.Identity("Partners");
                    ChangeCustomerIDInCalls(customer);
                }
                else
                    if (customer.ID > 1)
                    {
                        if (customer.IsDelete)
                        {
                            // int.MinValue means no reference was found, and any parsed lookup
                            // overwrites it. A query that throws is ignored and leaves the value
                            // unchanged.
                            var referenceID = int.MinValue;
                            try
                            {
                                int.TryParse(DB.ExecuteScalar(string.Format("SELECT TOP 1 ID FROM operations WHERE PartnerID = {0}", customer.ID)).ToString(), out referenceID);
                            }
                            catch (Exception)
                            {
                            }
                            try
                            {
                                int.TryParse(DB.ExecuteScalar(string.Format("SELECT TOP 1 ID FROM payments WHERE PartnerID = {0}", customer.ID)).ToString(), out referenceID);
                            }
                            catch (Exception)
                            {
                            }

                            // A referencing row blocks the delete: the user is warned, the flag is
                            // reset and the method returns, so the rest of this save pass is
                            // skipped.
                            if (referenceID != int.MinValue)
                            {
                                MessageBox.Show(Translator.GetString("strMessageCannotDeletePartner"), Translator.GetString("strAttention"),
                                                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                customer.IsDelete = false;
                                return;
                            }
                        }
                        // Only these fields change; the second-copy columns filled on insert keep
                        // their values. Deleted becomes -1 or 0, so clearing IsDelete restores the
                        // row.
                        DB.ExecuteNonQuery(string.Format(@"UPDATE Partners SET  Company = '{0}',
                                                                        City = '{1}',
                                                                        Address = '{2}',
                                                                        Phone = '{3}',
                                                                        eMail = '{4}',
                                                                        Deleted = {6}
                                                         WHERE ID={5}",
                                                    EscapeSql(customer.Name),
                                                    EscapeSql(customer.City),
                                                    EscapeSql(customer.Address),
                                                    EscapeSql(phone),
                                                    EscapeSql(customer.Email),
                                                    customer.ID,
                                                    customer.IsDelete ? -1 : 0
                                                ));
                    }
            }
        }

        /// <summary>
        /// Empty phones are dropped, so "A", "", "C" gives "A;C". A null phone is not equal to
        /// string.Empty, so it is kept and joins as an empty entry: "A;;C".
        /// </summary>
        private string SeparatePhones(string p1, string p2, string p3)
        {
            List<string> phones = new List<string>();
            if (p1 != string.Empty) phones.Add(p1);
            if (p2 != string.Empty) phones.Add(p2);
            if (p3 != string.Empty) phones.Add(p3);

            return string.Join(";", phones);
        }

        /// <summary>
        /// Doubles single quotes so the value can be used inside a quoted SQL literal
        /// </summary>
        private string EscapeSql(string value)
        {
            // A null value stays null, and string.Format then inserts it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region get all customers from db
        /// <summary>
        /// Deleted rows are loaded too; a Deleted value of -1 sets IsDelete.
        /// </summary>
        protected override void GetAllCustomers()
        {
            this.customers = new List<CustomerModel>();

            var data = DB.ExecuteDataset(@"SELECT partners.ID, 
                                                                     partners.Company, 
                                                                     partners.City, 
                                                                     partners.Address,
                                                                     partners.Phone,
                                                                     partners.eMail,
                                                                     partners.Deleted
                                                      FROM partners",
                                                         "Partners");
            string[] phone;

            // ID and Deleted are cast directly to int, so they must arrive as Int32 values.
            foreach (System.Data.DataRow row in data.Tables[0].Rows)
            {
                phone = GetSeparatedPhones(row["Phone"].ToString());
                this.customers.Add(new CustomerModel
                {
                    ID = (int)row["ID"],
                    Name = row["Company"].ToString().Trim(),
                    City = row["City"].ToString().Trim(),
                    Address = row["Address"].ToString().Trim(),
                    Phone = phone[0].Trim(),
                    SecondPhone = phone[1].Trim(),
                    ThirdPhone = phone[2].Trim(),
                    Email = row["eMail"].ToString().Trim(),
                    IsDelete = (int)row["Deleted"] == -1,
                });
            }
        }

        /// <summary>
        /// Always returns three entries: extra pieces are dropped and missing ones stay empty.
        /// "A;C" gives "A", "C", "", so a third phone saved beside an empty second phone reloads as
        /// the second phone.
        /// </summary>
        private string[] GetSeparatedPhones(string p)
        {
            string[] separatedPhones = new string[]{"", "", ""};
            string[] phones =  p.Split(';');
            for (int i = 0; i < phones.Length && i < separatedPhones.Length; i++)
            {
                separatedPhones[i] = phones[i];
            }
            return separatedPhones;
        }
        #endregion

        /// <summary>
        /// Convert date to YYYY-MM-DD HH:mm:ss for insert into access data base
        /// </summary>
        private string ToInvariantDateTime(DateTime date)
        {
            // The invariant culture keeps the separators and the 24-hour hour fixed, whatever the
            // machine's regional settings are.
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
