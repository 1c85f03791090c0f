/*
 * Checks the contact import from a tab-separated text file into the XML phone book. The file is
 * written by the test, read by a fresh DataLayer with SynchronizeCustomers, and checked through a
 * third store that reloads from disk.
 */
using System.IO;
using System.Linq;
using RenbeTor.DataLayers;
using RenbeTor.Models;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class ImportTests
    {
        [Fact]
        public void ATextFileAddsNewContactsAndUpdatesTheOneWithTheSamePhone()
        {
            string folder = Storage.Clean();
            var store = new DataLayer(new Settings());
            store.LoadBase();
            store.Customers.Add(new CustomerModel { Name = "Old name", City = "Varna", Phone = "0888123456", IsChange = true });
            store.SaveChanges();
            string file = Path.Combine(folder, "contacts.txt");
            // The assertions show the column order: city, address, phone, two fields left empty,
            // email, note and name. The second line stops after the phone.
            File.WriteAllLines(file, new[]
            {
                "Sofia\t1 Vitosha Blvd\t0888123456\t\t\tivan@example.com\tnote\tIvan Petrov",
                "Plovdiv\t5 Main St\t0877000111",
            });

            // As SettingsViewModel.HandleSinchronizeCommand calls it.
            var import = new DataLayer(new Settings());
            import.LoadBase();
            import.SynchronizeCustomers(file, '\t');

            var reread = new DataLayer(new Settings());
            reread.LoadBase();
            // Two contacts, not three: the line with 0888123456 updates the existing contact,
            // replacing its name and city.
            Assert.Equal(2, reread.Customers.Count);
            var ivan = reread.Customers.Single(c => c.Phone == "0888123456");
            Assert.Equal(new[] { "Ivan Petrov", "Sofia", "1 Vitosha Blvd", "ivan@example.com" }, new[] { ivan.Name, ivan.City, ivan.Address, ivan.Email });
            var added = reread.Customers.Single(c => c.Phone == "0877000111");
            Assert.Equal("Plovdiv", added.City);
            // A line with no name column gives an empty string, not null.
            Assert.Equal(string.Empty, added.Name);
            Assert.NotEqual(ivan.ID, added.ID);
        }

        [Fact]
        public void AMissingFileAndAnotherExtensionAreRefused()
        {
            string folder = Storage.Clean();
            var store = new DataLayer(new Settings());
            store.LoadBase();
            Assert.Throws<FileNotFoundException>(() => store.SynchronizeCustomers(Path.Combine(folder, "none.txt"), '\t'));
            string csv = Path.Combine(folder, "contacts.csv");
            File.WriteAllText(csv, "Sofia;;0888123456");
            // The content would parse, but the test expects the .csv file to be refused with
            // FileFormatException.
            Assert.Throws<FileFormatException>(() => store.SynchronizeCustomers(csv, '\t'));
        }
    }
}
