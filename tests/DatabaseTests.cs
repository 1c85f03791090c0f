/*
 * Checks how CheckConnectionService.SetBase chooses between the program's own store and a
 * warehouse database, and how Database rewrites SQL Server statements and escapes search text. No
 * database server is needed: incomplete settings are expected to be refused before any connection,
 * and the one real attempt goes to a port with nothing behind it.
 */
using System.IO;
using RenbeTor.DataLayers;
using RenbeTor.Helpers;
using RenbeTor.Models;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class DatabaseTests
    {
        static BaseConfiguration SqlServer(string server, string user, string password, string name)
        {
            return new BaseConfiguration
            {
                SynchronizedProgram = ProgramsForSinchronization.WarehousePro, DatabaseType = DatabaseType.MSSqlServer,
                Server = server, Username = user, Password = password, DatabaseName = name
            };
        }

        [Fact]
        public void TheOwnStoreIsChosenAndAWarehouseDatabaseIsChecked()
        {
            Storage.Clean();
            var check = new CheckConnectionService(new Settings());
            Assert.True(check.SetBase(new BaseConfiguration { SynchronizedProgram = ProgramsForSinchronization.Others }));
            Assert.IsType<DataLayer>(check.DataLayer);

            // Each call lacks one field, in turn an empty server, a null user, an empty password
            // and a null database name. WarehouseLight is then paired with MSAccess.
            Assert.False(check.SetBase(SqlServer("", "sa", "pass", "Warehouse")));
            Assert.False(check.SetBase(SqlServer("127.0.0.1", null, "pass", "Warehouse")));
            Assert.False(check.SetBase(SqlServer("127.0.0.1", "sa", "", "Warehouse")));
            Assert.False(check.SetBase(SqlServer("127.0.0.1", "sa", "pass", null)));
            Assert.False(check.SetBase(new BaseConfiguration { SynchronizedProgram = ProgramsForSinchronization.WarehouseLight, DatabaseType = DatabaseType.MSAccess }));
            // No log file means these refusals are expected without any connection attempt being
            // logged.
            Assert.False(File.Exists(ErrorLogService.LogFile));

            // Nothing listens on this port: the refusal is logged.
            Assert.False(check.SetBase(SqlServer("127.0.0.1,9", "sa", "pass", "Warehouse")));
            // Even though the connection fails, the service is expected to have switched to the
            // database-backed layer.
            Assert.IsType<DBDataLayer>(check.DataLayer);
            Assert.Contains("Database.TestConnection", File.ReadAllText(ErrorLogService.LogFile));
        }

        [Fact]
        public void SqlServerStatementsKeepTheirFunctions()
        {
            var db = new Database("127.0.0.1", "sa", "pass", "Warehouse", DatabaseType.MSSqlServer);
            Assert.Equal("SELECT LOWER(Name) FROM Partners", db.GetSQLString("SELECT LOWER(Name) FROM Partners"));
            // An equality test on a parameter becomes an absolute difference under 0.0000001, and
            // a multi-digit parameter such as @Parameter12 keeps its full name.
            Assert.Equal("SELECT * FROM Goods WHERE ABS(Qtty-@Parameter1)<0.0000001", db.GetSQLString("SELECT * FROM Goods WHERE Qtty = @Parameter1"));
            Assert.Equal("SELECT * FROM Goods WHERE ABS(Price-@Parameter12)<0.0000001", db.GetSQLString("SELECT * FROM Goods WHERE Price = @Parameter12"));
            // A dd.MM.yyyy literal is rewritten as yyyy-MM-dd: '15.03.2024' becomes '2024-03-15'.
            Assert.Equal("UPDATE Operations SET Date = '2024-03-15'", db.GetSQLString("UPDATE Operations SET Date = '15.03.2024'"));
        }

        [Fact]
        public void SearchTextIsMaskedAndQuotesDoubled()
        {
            // Mono has no OleDb, so only the SQL Server rules run here.
            var server = new Database("127.0.0.1", "sa", "pass", "Warehouse", DatabaseType.MSSqlServer);
            // % and _ are bracketed so that LIKE reads them literally, the single quote is doubled
            // and # is left as it is.
            Assert.Equal("50[%][_]it''s#", server.ParseInputParameter("50%_it's#"));
            Assert.Equal("%abc", server.ParseInputParameter("*abc"));
            // With the second argument true, the LIKE masking is skipped but quotes are still
            // doubled.
            Assert.Equal("50%_it''s", server.ParseInputParameter("50%_it's", true));
            Assert.Equal("", server.ParseInputParameter(""));
        }
    }
}
