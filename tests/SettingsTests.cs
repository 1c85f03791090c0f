/*
 * Checks that Settings persists each property as it is set, so a fresh instance sees the values,
 * and that the archive schedule advances by the chosen period. Storage is cleaned first so no
 * earlier config file leaks into the reads.
 */
using System;
using System.IO;
using System.Linq;
using RenbeTor.Helpers;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadByTheNextStartWithThePasswordEncrypted()
        {
            Storage.Clean();
            // The order SettingsViewModel.HandleSaveCommand writes them in; no modem comes first.
            var saved = new Settings();
            saved.COMUSBPort = null;
            saved.Language = saved.SupportedLanguages.Single(l => l.Culture == "ru-RU");
            saved.PeriodIndex = ArchivePeriod.Year;
            saved.Connection = ConnectionType.WiFi;
            saved.Server = "127.0.0.1,1433";
            saved.DatabaseName = "Warehouse";
            saved.DatabaseType = DatabaseType.MSSqlServer;
            saved.SynchronizedProgram = ProgramsForSinchronization.WarehousePro;
            saved.Username = "sa";
            saved.Password = "S3cret! pass";
            saved.SelectedLocaIP = "127.0.0.1";
            saved.SelectedPort = 32200;
            saved.HasRecord = true;

            // No save call is made: a second instance reads back everything the first one set.
            var read = new Settings();
            Assert.Equal("ru-RU", read.Language.Culture);
            Assert.Equal(ArchivePeriod.Year, read.PeriodIndex);
            Assert.Equal(ConnectionType.WiFi, read.Connection);
            Assert.Equal("127.0.0.1,1433", read.Server);
            Assert.Equal("Warehouse", read.DatabaseName);
            Assert.Equal(DatabaseType.MSSqlServer, read.DatabaseType);
            Assert.Equal(ProgramsForSinchronization.WarehousePro, read.SynchronizedProgram);
            Assert.Equal("sa", read.Username);
            Assert.Equal("S3cret! pass", read.Password);
            Assert.Equal("127.0.0.1", read.SelectedLocaIP);
            Assert.Equal(32200, read.SelectedPort);
            Assert.True(read.HasRecord);
            string file = File.ReadAllText(Path.Combine(Storage.Path, "CallMi.config"));
            // The stored password never appears in plain text, while the null port is stored as an
            // empty CommandPortName value.
            Assert.DoesNotContain("S3cret! pass", file);
            Assert.Contains("key=\"CommandPortName\" value=\"\"", file);
        }

        [Fact]
        public void NextArchiveTimeFollowsThePeriod()
        {
            Storage.Clean();
            var config = new Settings();
            // Starting from 31 January at 15:20, each result drops the time of day.
            config.LastArchivTime = new DateTime(2026, 1, 31, 15, 20, 0);
            config.PeriodIndex = ArchivePeriod.Week;
            Assert.Equal(new DateTime(2026, 2, 7), config.NextArchivTime);
            config.PeriodIndex = ArchivePeriod.Month;
            // February has no 31st, so a month on lands on its last day, the 28th; a year on keeps
            // the day, 31 January 2027.
            Assert.Equal(new DateTime(2026, 2, 28), config.NextArchivTime);
            config.PeriodIndex = ArchivePeriod.Year;
            Assert.Equal(new DateTime(2027, 1, 31), config.NextArchivTime);
        }
    }
}
