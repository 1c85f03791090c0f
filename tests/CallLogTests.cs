/*
 * Checks that the program's own XML store keeps calls and messages with their contacts across a
 * reload, and that archiving moves old calls out of the live report file. Each test starts from
 * Storage.Clean and uses NewStore, which builds a DataLayer from fresh Settings and calls
 * LoadBase. Models are added to its lists and written with SaveChanges, and a second store then
 * reloads from disk, so the assertions test what was persisted and not the in-memory lists.
 * SaveCall follows the path an ended call takes to the store.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RenbeTor.DataLayers;
using RenbeTor.Helpers;
using RenbeTor.Models;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class CallLogTests
    {
        /// <summary>
        /// Builds the notification an ended call carries, with both times set to now and the
        /// duration taken from the given seconds.
        /// </summary>
        static DeviceNotificationEventArgs Ended(string number, ThreeGCallState state, PrimaryState direction, double seconds)
        {
            return new DeviceNotificationEventArgs
            {
                DeviceState = DeviceState.EndCall, PhoneNumber = number, CallState = state, PrimaryState = direction,
                Duration = TimeSpan.FromSeconds(seconds), TimeOfCall = DateTime.Now, TimeOfAnswer = DateTime.Now
            };
        }

        // As MainViewModel saves a call on EndCall: the caller, or a placeholder with ID 1.
        static void SaveCall(DataLayer store, string number, ThreeGCallState state, PrimaryState direction, double seconds, bool known)
        {
            // A known caller is the first contact not deleted, whatever its number. An unknown
            // caller gets a placeholder with ID 1 and the dialled number, which has to be added to
            // Customers before the call refers to it.
            CustomerModel caller = known ? store.Customers.First(c => !c.IsDelete) : new CustomerModel { Phone = number, ID = 1 };
            if (!known)
            {
                store.Customers.Add(caller);
            }
            store.Calls.Add(new CallModel(caller, Ended(number, state, direction, seconds)));
            store.SaveChanges(number);
        }

        static DataLayer NewStore()
        {
            var store = new DataLayer(new Settings());
            store.LoadBase();
            return store;
        }

        [Fact]
        public void CallsAndMessagesAreSavedAndReadBackWithTheirCaller()
        {
            Storage.Clean();
            var store = NewStore();
            // Ivan's number matches the later call 0888123456 only through ThirdPhone in
            // international form, so the reread at 338 shows that a call is linked to a contact by
            // any of its phones and in either form.
            store.Customers.Add(new CustomerModel { Name = "Ivan", Phone = "029876543", ThirdPhone = "+359888123456", IsChange = true });
            store.SaveChanges();

            SaveCall(store, "0888123456", ThreeGCallState.AcceptGsm, PrimaryState.Incomming, 42.5, true);
            SaveCall(store, "0700111222", ThreeGCallState.MissedGsm, PrimaryState.Incomming, 0, false);
            SaveCall(store, "0877555666", ThreeGCallState.RejectGsm, PrimaryState.Outgoing, 0, false);
            var sms = new DeviceNotificationEventArgs { DeviceState = DeviceState.NewOutgoingMessage, PhoneNumber = "0700111222", Text = "Hello", TimeOfCall = DateTime.Now, PrimaryState = PrimaryState.Outgoing };
            store.Messages.Add(new MessageModel(store.Customers.Single(c => c.Phone == "0700111222"), sms));
            store.SaveChanges("0700111222");
            // The call file's root holds one Call element per saved call, and no element for the
            // SMS, which goes to its own file.
            Assert.Equal(3, XElement.Load(store.StorageFileCallReports).Elements("Call").Count());
            Assert.Equal("Hello", XElement.Load(store.StorageFileMessageReports).Element("Message").Element("Text").Value);

            // The caller of the third call is added to the book after the call.
            var later = NewStore();
            // Maria is stored with a space in her number, and the call was saved with a
            // placeholder, yet on reload the test expects the outgoing call to be linked to her.
            later.Customers.Add(new CustomerModel { Name = "Maria", SecondPhone = "+359 877555666", IsChange = true });
            later.SaveChanges();

            // The next start runs under a culture with a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The current culture is cloned so that its number format can be changed. It is put
            // back straight after the load, before any assertion, so that later code and tests run
            // under the usual culture.
            CultureInfo.CurrentCulture = (CultureInfo)culture.Clone();
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator = " ";
            var reread = NewStore();
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(3, reread.Calls.Count);
            var answered = reread.Calls.Single(c => c.Phone == "0888123456");
            Assert.Equal(ThreeGCallState.AcceptGsm, answered.CallState);
            Assert.Equal(PrimaryState.Incomming, answered.PrimaryCallState);
            // 42.5 seconds comes back as 42 whole seconds, even when the file is read under the
            // decimal comma.
            Assert.Equal(TimeSpan.FromSeconds(42), answered.Duration);
            Assert.Equal("Ivan", answered.Person.Name);
            var missed = reread.Calls.Single(c => c.Phone == "0700111222");
            Assert.Equal(ThreeGCallState.MissedGsm, missed.CallState);
            // With no contact holding its number, the missed call keeps its placeholder with ID 1
            // and the dialled number.
            Assert.Equal(1, missed.Person.ID);
            Assert.Equal("0700111222", missed.Person.Phone);
            var outgoing = reread.Calls.Single(c => c.Phone == "0877555666");
            Assert.Equal(PrimaryState.Outgoing, outgoing.PrimaryCallState);
            Assert.Equal("Maria", outgoing.Person.Name);
            var message = reread.Messages.Single();
            Assert.Equal("0700111222", message.Phone);
            Assert.Equal(1, message.Person.ID);
        }

        [Fact]
        public void ArchivingMovesTheCallsOnceAndTheReportsStillShowThem()
        {
            Storage.Clean();
            var store = NewStore();
            store.Customers.Add(new CustomerModel { Name = "Ivan", Phone = "0888123456", IsChange = true });
            store.SaveChanges();
            SaveCall(store, "0888123456", ThreeGCallState.AcceptGsm, PrimaryState.Incomming, 10, true);
            SaveCall(store, "0888123456", ThreeGCallState.RejectGsm, PrimaryState.Incomming, 0, true);

            var config = new Settings();
            config.PeriodIndex = ArchivePeriod.Month;
            // One day past a month since the last archive, so with a monthly period the load at
            // 365 is expected to archive.
            config.LastArchivTime = DateTime.Today.AddMonths(-1).AddDays(-1);
            var archived = new DataLayer(config);
            archived.LoadBase();

            Assert.Equal(2, archived.Calls.Count);
            Assert.Equal(2, archived.Calls.Select(c => c.ID).Distinct().Count());
            string archive = ArchiveService.FindFileArchive(config.LastArchivTime, Path.Combine(Storage.Path, "Archive"));
            // The test treats an empty string as meaning that no archive file was found.
            Assert.NotEqual(string.Empty, archive);
            Assert.Equal(2, XElement.Load(archive).Elements("Call").Count());
            Assert.Empty(XElement.Load(archived.StorageFileCallReports).Elements("Call"));
            // After archiving, the next archive time is set ahead, so a reload under this config
            // is not expected to archive again.
            Assert.True(config.NextArchivTime > DateTime.Now);

            // A new call after archiving goes to the new file alone.
            SaveCall(archived, "0888123456", ThreeGCallState.AcceptGsm, PrimaryState.Outgoing, 5, true);
            // The live file holds only the new call, while a fresh store still loads all three,
            // two from the archive and one live, with none repeated.
            Assert.Single(XElement.Load(archived.StorageFileCallReports).Elements("Call"));
            Assert.Equal(3, NewStore().Calls.Count);
        }
    }
}
