/*
 * Groups constant names, relative paths and product values used across the application.
 * StorageFilePath is the only member with a side effect: it resolves the shared data folder and
 * creates it if needed. The other getters return fixed values.
 */
using System;
using System.IO;

namespace RenbeTor.Helpers.Common
{
    public class ProductIdentifiers
    {
        public const string ArchiveDirectory = "Archive";
        /// <summary>
        /// The leading backslash is needed because DataLayer appends this name directly to
        /// StorageFilePath without adding a separator. The same applies to the two report file
        /// names below.
        /// </summary>
        public const string StorageFileNameCustomers = "\\Customers.xml";
        public const string StorageFileNameCallReports = "\\IncommingCalls.xml";
        public const string StorageFileNameMessageReports = "\\IncommingMessages.xml";
        /// <summary>
        /// Relative to the common application data folder, which StorageFilePath combines it with.
        /// </summary>
        public const string StoragePath = @"Telbebex\CallMi";
        public const string LogsDirectory = "Logs";
        public const string SerializationDirectory = "Serializations";
        public const string IncommingCallMelody = @"Ringtones\ringToneIn.mp3";
        public const string RecoveredAudio = @"Ringtones/temp.wav";

        public const string HelpBulgarian = @"Help/Bulgarian.html";
        public const string HelpEnglish = @"Help/English.html";
        public const string HelpRussian = @"Help/Russian.html";
        public const string BulgarianSite = @"http://bg.vendor.example/";
        public const string RussianSite = @"http://ru.vendor.example/";
        public const string EnglishSite = @"http://en.vendor.example/";

        /// <summary>
        /// Gets the product ID.
        /// </summary>
        public static short ProductID
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public static string ProductVersion
        {
            get
            {
                return "1.00.012"; 
            }
        }

        /// <summary>
        /// Gets the fix number.
        /// </summary>
        public static int FixNumber
        {
            get
            {
                return 1; 
            }
        }

        /// <summary>
        /// Gets the release date.
        /// </summary>
        public static DateTime ReleaseDate
        {
            get
            {
                return new DateTime(2016, 12, 8); // YYYY, MM, DD
            }
        }

        /// <summary>
        /// Gets the storage file path.
        /// </summary>
        public static string StorageFilePath
        {
            get
            {
                // CommonApplicationData is the machine-wide folder shared by all users, for
                // example ProgramData on Windows.
                string initFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StoragePath);
                // Checked on every read, so callers can create files under the returned path
                // without checking the folder first.
                if (!Directory.Exists(initFolder))
                {
                    Directory.CreateDirectory(initFolder);
                }

                return initFolder;
            }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        public static string ProductName
        {
            get
            {
                return "Telbebex Caller ID ManagerPro";
            }
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public static int Port
        {
            get
            {
                return 32118; 
            }
        }
    }
}
