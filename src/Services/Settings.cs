/*
 * Stores program settings as appSettings entries in a config file under the common application
 * data folder. The constructor opens that file, builds the fixed language list and reads the
 * expanded flag. The other properties load their value lazily on first get and cache it in a
 * field. Setters that change a value go through SetStringValue, which adds or updates the key and
 * saves the file at once. The database password is kept as Base64 Rijndael cipher text made with
 * the static key and IV. The next archive time is derived from the archive period and the last
 * archive time.
 */
namespace RenbeTor.Services
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    using RenbeTor.Helpers;
    using RenbeTor.Helpers.Common;
    using System.Windows;
    
    public class Settings
    {
        /// <summary>
        /// Constants
        /// </summary>
        private const string ConfigFileName = "CallMi.config";
        /// <summary>
        /// The trailing backslash is required because ConfigFile joins this subfolder to the file
        /// name with plain string concatenation before combining it with the common application
        /// data folder.
        /// </summary>
        private const string ConfigFilePath = "Telbebex\\CallMi\\";

        /// <summary>
        /// Key and IV used for both encrypting and decrypting the stored password. The 32-byte key
        /// and 16-byte IV fit a 256-bit key and the 128-bit block size. They must stay unchanged
        /// between writing and reading a password, or its stored cipher text can no longer be
        /// decrypted.
        /// </summary>
        private static byte[] key = new byte[32];
        private static byte[] iV = new byte[16];

        /// <summary>
        /// Cached setting values. A getter fills its field from the file only while the field still
        /// holds its default (zero, default enum, null or empty), so a setting stored as that
        /// default is read again on every get.
        /// </summary>
        private ConnectionType connection;
        private LanguageEnum language;
        private ArchivePeriod periodIndex;
        private DateTime lastArchivTime;

        /// <summary>
        /// Mapped configuration opened in the constructor; every read and write in this class goes
        /// through its appSettings section.
        /// </summary>
        private Configuration configManager;

        /// <summary>
        /// Filled once by SupportLanguages in the constructor; Language looks up its stored index
        /// in this list.
        /// </summary>
        private List<LanguageEnum> supportedLanguages = new List<LanguageEnum>();

        /// <summary>
        /// Fetched on the first read of AvailablePorts and kept for the lifetime of this instance,
        /// so devices added later appear only in a new Settings instance.
        /// </summary>
        private IEnumerable<USBDevice> availablePorts;
        private ProgramsForSinchronization synchronizedProgram;

        private DatabaseType databaseType;

        /// <summary>
        /// Variables for strore exsiting values
        /// </summary>
        private string configFile;

        private USBDevice comusbport;
        private string databasePath;
        private string server;
        private string database;
        private string username;
        private string password;
        private int actionIndex;
        private bool isExpanded;
        /// <summary>
        /// Null means not yet read from the file, which lets HasRecord tell a stored false apart
        /// from an unloaded value.
        /// </summary>
        private bool? hasRecord;
        private string synhronizedPath;
        private int selectedPort;
        private string selectedLocaIP;

        private USBDeviceGenerator portsGenerator;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public Settings()
        {
            // The local variable shadows the configFile field; reading the ConfigFile property
            // here is what fills that field with the full path.
            ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
            configFile.ExeConfigFilename = this.ConfigFile;
            // ConfigurationUserLevel.None opens the mapped file itself rather than a per-user
            // file.
            this.configManager = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);

            this.SupportLanguages();

            this.portsGenerator = new USBDeviceGenerator();

            // Only the exact text "True", which is what bool.ToString writes in the setter, turns
            // the flag on; "False", a missing key (null) or any other text leaves it off.
            switch (this.GetStringValue("IsExpanded"))
            {
                case "True":
                    this.isExpanded = true;
                    break;

                case "False":
                    this.isExpanded = false;
                    break;

                default:
                    this.isExpanded = false;
                    break;
            }
        }

        public IEnumerable<LanguageEnum> SupportedLanguages
        {
            get
            {
                return this.supportedLanguages;
            }
        }

        public IEnumerable<USBDevice> AvailablePorts
        {
            get
            {
                if (this.availablePorts == null)
                {
                     this.availablePorts = this.portsGenerator.GetUSBDevices();
                }

                return this.availablePorts;
            }
        }

        /// <summary>
        /// Gets or sets selected port.
        /// </summary>
        public int SelectedPort
        {
            get
            {
                // Zero doubles as "not loaded": a missing or zero stored port falls back to
                // ProductIdentifiers.Port, and that fallback is cached but not written to the
                // file.
                if (this.selectedPort == 0)
                {
                    int currentPort = this.GetIntValue("SelectedPort");

                    this.selectedPort = currentPort == 0 ? ProductIdentifiers.Port : currentPort;
                }
                
                return this.selectedPort;
            }
            
            set
            {
                // Writing only on change avoids saving the file on every assignment, since
                // SetStringValue saves immediately; the other setters follow the same pattern.
                if (this.selectedPort != value)
                {
                    this.selectedPort = value;
                    this.SetStringValue("SelectedPort", value.ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets current connection type.
        /// </summary>
        public ConnectionType Connection 
        {
            get
            {
                // Values at or below zero count as unset, so a stored 0 or a missing key (which
                // GetIntValue turns into 0) is read again on every get and the getter returns enum
                // value 0.
                if ((int)this.connection <= 0)
                {
                    this.connection = (ConnectionType)(this.GetIntValue("Connection"));
                }

                return this.connection; 
            }

            set
            {
                if (this.connection != value)
                {
                    this.connection = value;
                    this.SetStringValue("Connection", ((int)value).ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets language.
        /// </summary>
        public LanguageEnum Language
        {
            get
            {
                // default(LanguageEnum) marks an unloaded value. The stored integer is compared
                // with each entry's Index cast to int. If no entry matches, FirstOrDefault's
                // default is kept and the lookup repeats on the next get.
                if (this.language == default(LanguageEnum))
                {
                    this.language = this.SupportedLanguages.FirstOrDefault(l => (int)l.Index == this.GetIntValue("Language"));
                }

                return this.language; 
            }

            set
            {
                if (this.language != value)
                {
                    this.language = value;
                    // Only the index is stored, as its integer value; culture and display name
                    // come back from SupportedLanguages when read.
                    this.SetStringValue("Language", ((int)value.Index).ToString());
                }
            }
        }

        /// <summary>
        /// Gets time of next save to most recent database.
        /// </summary>
        public DateTime NextArchivTime
        {
            get
            {
                // Not cached: recomputed from PeriodIndex and LastArchivTime on every read, so a
                // change to either is reflected at once.
                return this.GetTimeOfNextArchiv();
            }
        }

        /// <summary>
        /// Gets or sets database type.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                // As with Connection, zero or below is treated as unset and read again from the
                // file.
                if ((int)this.databaseType <= 0)
                {
                    this.databaseType = (DatabaseType)this.GetIntValue("DatabaseType");
                }

                return this.databaseType;
            }

            set
            {
                if (this.databaseType != value)
                {
                    this.databaseType = value;
                    this.SetStringValue("DatabaseType", ((int)value).ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets period for keeping list of last calls.
        /// </summary>
        public ArchivePeriod PeriodIndex
        {
            get
            {
                // An unset period of 0 stays 0 and falls through to the weekly default in
                // GetTimeOfNextArchiv.
                if ((int)this.periodIndex <= 0)
                {
                    this.periodIndex = (ArchivePeriod)this.GetIntValue("PeriodIndex");
                }

                return this.periodIndex;
            }

            set
            {
                if (this.periodIndex != value)
                {
                    this.periodIndex = value;
                    this.SetStringValue("PeriodIndex", ((int)value).ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets program for sinchronization.
        /// </summary>
        public ProgramsForSinchronization SynchronizedProgram
        {
            get
            {
                if ((int)this.synchronizedProgram <= 0)
                {
                    this.synchronizedProgram = (ProgramsForSinchronization)this.GetIntValue("SynchronizedProgram");
                }
                
                return this.synchronizedProgram;
            }
            
            set
            {
                if (this.synchronizedProgram != value)
                {
                    this.synchronizedProgram = value;
                    this.SetStringValue("SynchronizedProgram", ((int)value).ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets last archiv time.
        /// </summary>
        public DateTime LastArchivTime
        {
            get
            {
                // When the key is missing, GetDateValue also stores today's date through this
                // setter, so this first read writes and saves the file.
                if (this.lastArchivTime == default(DateTime))
                {
                    this.lastArchivTime = this.GetDateValue("LastArchivTime");
                }

                return this.lastArchivTime;
            }

            set
            {
                if (this.lastArchivTime != value)
                {
                    this.lastArchivTime = value;
                    // DateTime.ToString() formats with the current culture and GetDateValue parses
                    // with CultureInfo.CurrentCulture. The stored text is read back correctly only
                    // under a culture whose date format matches the one it was written with.
                    this.SetStringValue("LastArchivTime", this.lastArchivTime.ToString());
                }
            }
        }

        /// <summary>
        /// Gets indicator is configuaration file empity.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // True when the appSettings section holds no keys at all, as for a new
                // configuration file.
                if (this.configManager.AppSettings.Settings.AllKeys.Length == 0)
                {
                    return true;
                }

                return false;
            }
        } 

        /// <summary>
        /// Gets or sets path of db.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                // An empty stored string counts as unset and is read again on each get; a missing
                // key gives null. The other string properties work the same way.
                if (string.IsNullOrEmpty(this.databasePath))
                {
                    this.databasePath = this.GetStringValue("DatabasePath");
                }

                return this.databasePath;
            }

            set
            {
                if (this.databasePath != value)
                {
                    this.databasePath = value;
                    this.SetStringValue("DatabasePath", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets host name or IP address in format: IP:Port.
        /// </summary>
        public string Server
        {
            get
            {
                if (string.IsNullOrEmpty(this.server))
                {
                    this.server = this.GetStringValue("Server");
                }

                return this.server;
            }

            set
            {
                if (this.server != value)
                {
                    this.server = value;
                    this.SetStringValue("Server", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets IsExpanded for setting menu.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Loaded once in the constructor rather than lazily, so no file read happens here.
                return this.isExpanded;
            }

            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.SetStringValue("IsExpanded", value.ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets name of the db.
        /// </summary>
        public string DatabaseName
        {
            get
            {
                if (string.IsNullOrEmpty(this.database))
                {
                    // Stored under the key "Database", not the property name; values already in
                    // the file are found only through that key.
                    this.database = this.GetStringValue("Database");
                }

                return this.database;
            }

            set
            {
                if (this.database != value)
                {
                    this.database = value;
                    this.SetStringValue("Database", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets username for logging on the db server.
        /// </summary>
        public string Username
        {
            get
            {
                if (string.IsNullOrEmpty(this.username))
                {
                    this.username = this.GetStringValue("Username");
                }

                return this.username;
            }

            set
            {
                if (this.username != value)
                {
                    this.username = value;
                    this.SetStringValue("Username", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets password for logging on the db server.
        /// </summary>
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(this.password))
                {
                    // Decrypt returns null when no Password key exists; Base64 or decryption
                    // errors in the stored text surface from this getter.
                    this.password = Decrypt();
                }

                return this.password;
            }

            set
            {
                if (this.password != value)
                {
                    // The field must be assigned before Encrypt runs, because Encrypt reads
                    // this.password instead of taking the value as an argument; only the Base64
                    // cipher text reaches the file.
                    this.password = value;
                    var encryptPass = this.Encrypt();
                    this.SetStringValue("Password", encryptPass);
                }
            }
        }

        /// <summary>
        /// Gets or sets selected IP address.
        /// </summary>
        public string SelectedLocaIP
        {
            get
            {
               if (string.IsNullOrEmpty(this.selectedLocaIP))
               {
                   this.selectedLocaIP = this.GetStringValue("SelectedLocaIP");
               }

               return this.selectedLocaIP;
            }

            set
            {
                if (this.selectedLocaIP != value)
                {
                    this.selectedLocaIP = value;
                    this.SetStringValue("SelectedLocaIP", value);
                }
            }
        }
      
        /// <summary>
        /// Gets or sets information if table Calls has records.
        /// </summary>
        public bool HasRecord
        {
            get
            {
                if (!this.hasRecord.HasValue)
                {
                    var value = this.GetIntValue("HasRecord");

                    // Only a stored 1 means true; 0, a missing key or any other number gives
                    // false.
                    this.hasRecord = value == 1;
                }

                return this.hasRecord.Value;
            }

            set
            {
                // When the value has not been loaded yet, the first assignment always writes and
                // saves, even if it equals what is already stored.
                if (!this.hasRecord.HasValue || this.hasRecord.Value != value)
                {
                    this.hasRecord = value;
                    // Convert.ToInt16 turns true into 1 and false into 0, matching what the getter
                    // expects.
                    this.SetStringValue("HasRecord", Convert.ToInt16(this.hasRecord.Value).ToString());
                }
            }
        } 

        /// <summary>
        /// Gets or sets information for state of the port.
        /// </summary>
        public int ActionIndex
        {
            get
            {
                // Zero or below is unset and read again, so a stored 0 is fetched from the file on
                // every get.
                if (this.actionIndex <= 0)
                {
                    this.actionIndex = this.GetIntValue("ActionIndex");
                }

                return this.actionIndex;
            }

            set
            {
                if (this.actionIndex != value)
                {
                    this.actionIndex = value;
                    this.SetStringValue("ActionIndex", this.actionIndex.ToString());
                }
            }
        }

        public USBDevice COMUSBPort
        {
            get
            {
                if (this.comusbport == null)
                {
                    // The stored COM name is compared with each device's Command.COM; a missing
                    // key gives null here.
                    var port = this.GetStringValue("CommandPortName");

                    this.comusbport = this.AvailablePorts.FirstOrDefault(p => p.Command.COM == port);

                    // With no stored match and exactly one device available, that device is
                    // chosen; this choice is cached but not saved to the file.
                    if (this.comusbport == null && this.AvailablePorts.Count() == 1)
                    {
                        this.comusbport = this.AvailablePorts.FirstOrDefault();
                    }
                }

                return this.comusbport;
            }

            set
            {
                // This setter has no change check, so every assignment rewrites the key and saves
                // the file.
                this.comusbport = value;
                // No modem (a Wi-Fi phone user) is stored as no port.
                this.SetStringValue("CommandPortName", value == null ? string.Empty : value.Command.COM);
            }
        }

        /// <summary>
        /// Gets or sets path for the document for the synhronized program. 
        /// </summary>
        public string SynhronizedPath
        {
            get
            {
                if (string.IsNullOrEmpty(this.synhronizedPath))
                {
                    // The key is "SynhronizePath", which differs from the property name; reads and
                    // writes must keep using it to find stored values.
                    this.synhronizedPath = this.GetStringValue("SynhronizePath");
                }

                return this.synhronizedPath;
            }

            set
            {
                if (this.synhronizedPath != value)
                {
                    this.synhronizedPath = value;
                    this.SetStringValue("SynhronizePath", value);
                }
            }
        }

        /// <summary>
        /// Gets path of the configuration file.
        /// </summary>
        private string ConfigFile
        {
            get
            {
                // Built once: the common application data folder combined with the fixed subfolder
                // and file name.
                if (string.IsNullOrEmpty(this.configFile))
                {
                    var commonAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                    this.configFile = System.IO.Path.Combine(commonAppPath, ConfigFilePath + ConfigFileName);
                }

                return this.configFile;
            }
        }

        /// <summary>
        /// Saves the configuration file.
        /// </summary>
        public void Save()
        {
            // ConfigurationSaveMode.Modified writes only settings changed since the last save.
            // RefreshSection then drops the cached appSettings section, so the next
            // ConfigurationManager.AppSettings read reloads it.
            this.configManager.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Encrypt a string
        /// </summary>
        /// <returns>Encrypted Value</returns>
        public string Encrypt()
        {
            using (Rijndael myRijndael = Rijndael.Create())
            {
                // Encrypt the string to an array of bytes.
                byte[] encrypted = EncryptStringToBytes(password, key, iV);

                // Example: a 5-character ASCII password is 5 UTF-8 bytes, padded to one 16-byte
                // block, which Base64 encodes as 24 characters.
                return Convert.ToBase64String(encrypted);
            }
        }

        private string Decrypt()
        {
            using (Rijndael myRijndael = Rijndael.Create())
            {
                // The cipher text is read straight from the file, not from the cached field.
                string cipherText = this.GetStringValue("Password");

                // An empty stored value passes this check, decodes to zero bytes and makes
                // DecryptStringFromBytes throw ArgumentNullException.
                if (cipherText != null)
                {
                    // Decrypt the bytes to a string.
                    byte[] fromEncrypted = Convert.FromBase64String(cipherText);
                    string roundtrip = DecryptStringFromBytes(fromEncrypted, key, iV);

                    return roundtrip;
                }

                return null;
            }
        }

        /// <summary>
        /// Encrypts with Rijndael in CBC mode with PKCS7 padding, the defaults of Rijndael.Create.
        /// The plain text is written as UTF-8, the default encoding of StreamWriter.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iV)
        {
            // Check arguments.
            if (key == null || key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            if (iV == null || iV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            byte[] encrypted;

            // Create an Rijndael object
            // with the specified key and IV.
            using (Rijndael rijAlg = Rijndael.Create())
            {
                // Assigning Key and IV checks their sizes: a key other than 16, 24 or 32 bytes, or
                // an IV other than 16 bytes, throws CryptographicException.
                rijAlg.Key = key;
                rijAlg.IV = iV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }

                        // Disposing the StreamWriter also closes the CryptoStream, which writes
                        // the final padded block. ToArray must come after that, or the last block
                        // would be missing, and it still works on the closed MemoryStream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Reverses EncryptStringToBytes and needs the same key, IV, mode and padding. A mismatch
        /// or altered cipher text typically fails with CryptographicException during the padding
        /// check.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }

            if (key == null || key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }

            if (iV == null || iV.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            
            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Rijndael object
            // with the specified key and IV.
            using (Rijndael rijAlg = Rijndael.Create())
            {
                rijAlg.Key = key;
                rijAlg.IV = iV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader detects UTF-8 by default, matching the encoding
                        // StreamWriter used when encrypting.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Adding order is the enumeration order of SupportedLanguages, and Language takes the
        /// first entry whose Index matches.
        /// </summary>
        private void SupportLanguages()
        {
            this.supportedLanguages.Add(new LanguageEnum()
            {
                Index = Helpers.Language.Bulgarian,
                Culture = "bg-BG",
                Name = "Български"
            });

            this.supportedLanguages.Add(new LanguageEnum()
            {
                Index = Helpers.Language.English,
                Culture = "en-US",
                Name = "English"
            });

            this.supportedLanguages.Add(new LanguageEnum()
            {
                Index = Helpers.Language.Russian,
                Culture = "ru-RU",
                Name = "Русский"
            });
        }

        /// <summary>
        /// Returns null for a missing key, which the string getters treat as unset and retry on the
        /// next get.
        /// </summary>
        private string GetStringValue(string key)
        {
            if (this.configManager.AppSettings.Settings.AllKeys.Contains(key))
            {
               return this.configManager.AppSettings.Settings[key].Value;
            }

            return null;
        }

        private DateTime GetDateValue(string key)
        {
            if (this.configManager.AppSettings.Settings.AllKeys.Contains(key))
            {
                // Parsed with the current culture; text that is not a date in that culture throws
                // FormatException.
                return Convert.ToDateTime(this.configManager.AppSettings.Settings[key].Value, CultureInfo.CurrentCulture);
            }
            else
            {
                // A missing key is treated as a first run: today's date is stored through the
                // LastArchivTime setter, which saves the file, and then returned.
                this.LastArchivTime = DateTime.Today;
                return DateTime.Today;
            }
        }

        private int GetIntValue(string key)
        {
            if (this.configManager.AppSettings.Settings.AllKeys.Contains(key))
            {
                // Convert.ToInt32 throws FormatException for non-numeric text and
                // OverflowException beyond Int32's range; a missing key gives 0, which callers
                // read as unset.
                return Convert.ToInt32(this.configManager.AppSettings.Settings[key].Value);
            }

            return 0;
        }

        private void SetStringValue(string key, string value)
        {
            // Updates an existing key or adds a new one, then saves at once, so each changed
            // property costs one write of the file.
            if (this.configManager.AppSettings.Settings.AllKeys.Contains(key))
            {
                this.configManager.AppSettings.Settings[key].Value = value;
            }
            else
            {
                this.configManager.AppSettings.Settings.Add(key, value);
            }

            this.Save();
        }

        /// <summary>
        /// Gets future time for saving most recent list.
        /// </summary>
        /// <returns>Future tima.</returns>
        private DateTime GetTimeOfNextArchiv()
        {
            // Example: with Month and a last archive on the 31st, AddMonths clamps to the last day
            // of a shorter next month. Date then drops the time of day, so the result is at
            // midnight.
            switch (this.PeriodIndex)
            {
                case ArchivePeriod.Month:
                    return this.LastArchivTime.AddMonths(1).Date;

                case ArchivePeriod.Year:
                    return this.LastArchivTime.AddYears(1).Date;

                // Any other period, including an unset 0, gives a weekly archive: last archive
                // plus 7 days.
                default:
                    return this.LastArchivTime.AddDays(7).Date;
            }
        }
    }
}
