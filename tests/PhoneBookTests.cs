/*
 * Checks that a contact is written to the XML phone book and read back by a new DataLayer with
 * every field, and that a soft-deleted contact is still loaded with IsDelete set.
 */
using System.Linq;
using RenbeTor.DataLayers;
using RenbeTor.Models;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class PhoneBookTests
    {
        [Fact]
        public void SavedContactIsReadBackWithAllFieldsAndSoftDeleteKept()
        {
            Storage.Clean();
            var store = new DataLayer(new Settings());
            store.LoadBase();
            store.Customers.Add(new CustomerModel
            {
                Name = "Ivan Petrov", City = "Sofia", Address = "1 Vitosha Blvd", Phone = "0888123456",
                SecondPhone = "029876543", ThirdPhone = "+359877111222", Email = "ivan@example.com",
                Note = "pays cash", IsChange = true
            });
            store.Customers.Add(new CustomerModel { Name = "Gone", Phone = "0899000111", IsDelete = true, IsChange = true });
            store.SaveChanges();

            var reread = new DataLayer(new Settings());
            reread.LoadBase();

            // The deleted contact still counts, so deletion only sets a flag in the file.
            Assert.Equal(2, reread.Customers.Count);
            var ivan = reread.Customers.Single(c => c.Name == "Ivan Petrov");
            Assert.Equal(new[] { "Sofia", "1 Vitosha Blvd", "0888123456", "029876543", "+359877111222", "ivan@example.com", "pays cash" },
                new[] { ivan.City, ivan.Address, ivan.Phone, ivan.SecondPhone, ivan.ThirdPhone, ivan.Email, ivan.Note });
            Assert.False(ivan.IsDelete);
            // Saved contacts are expected to get IDs above 1, which CallLogTests gives to an
            // unknown caller's placeholder.
            Assert.True(ivan.ID > 1);
            var gone = reread.Customers.Single(c => c.Name == "Gone");
            Assert.True(gone.IsDelete);
            Assert.NotEqual(ivan.ID, gone.ID);
        }
    }
}
