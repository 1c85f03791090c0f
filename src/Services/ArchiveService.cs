/*
 * Moves the live call report file into a timestamped archive file once the configured next archive
 * time has passed, and reads the archive back into the data layer's in-memory lists. Archivate
 * names the file from the current time and stores that same time as LastArchivTime.
 * FindFileArchive later looks the file up by that timestamp, so the two must keep the same format.
 * Both archive properties load lazily from the file found this way and cache the result. The two
 * Get methods append the archived elements to the data layer's Calls and Messages lists.
 */
namespace RenbeTor.Services
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using RenbeTor.Helpers;
    using RenbeTor.Helpers.Common;

    /// <summary>
    /// Archive service
    /// </summary>
    public class ArchiveService
    {
        /// <summary>
        /// DataLayer instance
        /// </summary>
        private IDataLayer dataLayer;

        /// <summary>
        /// Calls archive xml data
        /// </summary>
        private XElement xmlCallsArchive;

        /// <summary>
        /// Messages archive xml data
        /// </summary>
        private XElement  xmlMessagesArchive;

        /// <summary>
        /// Initializes a new instance of the ArchiveService class
        /// </summary>
        /// <param name="dataLayer">DataLayer instance</param>
        public ArchiveService(IDataLayer dataLayer)
        {
            this.dataLayer = dataLayer;
        }

        /// <summary>
        /// Gets archive path
        /// </summary>
        public string ArchivePath
        {
            get
            {
                // Reading this property creates the Archive folder under the storage path if it is
                // absent, so the folder exists before GetFiles or Move use it.
                string path = Path.Combine(ProductIdentifiers.StorageFilePath, "Archive");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// Gets calls archive xml data
        /// </summary>
        public XElement XmlCallsArchive
        {
            get
            {
                // A loaded element is cached. If no matching file is found, the field stays null
                // and the search runs again on the next read.
                if (xmlCallsArchive == null)
                {
                    string fileName = FindFileArchive(dataLayer.Config.LastArchivTime, ArchivePath);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        xmlCallsArchive = XElement.Load(fileName);
                    }
                }

                return xmlCallsArchive;
            }
        }

        /// <summary>
        /// Gets messages archive xml data
        /// </summary>
        public XElement XmlMessagesArchive
        {
            get
            {
                if (xmlMessagesArchive == null)
                {
                    // This uses the same timestamp lookup as the calls archive, so it resolves to
                    // the same file.
                    string fileName = FindFileArchive(dataLayer.Config.LastArchivTime, ArchivePath);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        xmlMessagesArchive = XElement.Load(fileName);
                    }
                }

                return xmlMessagesArchive;
            }
        }

        /// <summary>
        /// Archivate call report
        /// </summary>
        public void Archivate()
        {
            if (DateTime.Now >= dataLayer.Config.NextArchivTime)
            {
                DateTime dt = DateTime.Now;
                // The suffix is an underscore followed by the four-digit year and the zero-padded
                // two-digit month, day, hour, minute and second, which gives fourteen digits.
                string archive = $"_{dt.Year:d4}{dt.Month:d2}{dt.Day:d2}{dt.Hour:d2}{dt.Minute:d2}{dt.Second:d2}";
                string fileName = Path.Combine(ArchivePath, $"CallArchive{archive}.xml");

                // When the calls element has no child elements, the report file is deleted instead
                // of archived, and LastArchivTime is left unchanged.
                if (!dataLayer.XmlCalls.HasElements)
                {
                    File.Delete(dataLayer.StorageFileCallReports);

                    return;
                }

                // The file is moved rather than copied, so the live report file no longer exists
                // afterwards. LastArchivTime is set to the same instant used in the name, which
                // lets FindFileArchive locate this file later.
                File.Move(dataLayer.StorageFileCallReports, fileName);
                dataLayer.Config.LastArchivTime = dt;
            }
        }

        /// <summary>
        /// Finds file archive.
        /// </summary>
        /// <param name="dt">DateTime</param>
        /// <param name="archivePath">Archive file path</param>
        /// <returns>Path to file archive</returns>
        public static string FindFileArchive(DateTime dt, string archivePath)
        {
            // This builds the same suffix as Archivate and returns the first file whose full path
            // contains it. It returns an empty string when the folder is empty or no file matches.
            string archive = $"_{dt.Year:d4}{dt.Month:d2}{dt.Day:d2}{dt.Hour:d2}{dt.Minute:d2}{dt.Second:d2}";
            string[] files = Directory.GetFiles(archivePath);

            if (files.Length > 0)
            {
                foreach (string fileName in files)
                {
                    if (fileName.Contains(archive))
                    {
                        return fileName;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets all call report from archive
        /// </summary>
        public void GetAllCallsArchive()
        {
            if (XmlCallsArchive != null)
            {
                // Only direct children named Call are read. Each one is turned into a model by the
                // data layer and appended, so a second call adds the same entries again.
                var calls = XmlCallsArchive.Elements("Call");

                foreach (XElement item in calls)
                {
                    dataLayer.Calls.Add(dataLayer.CreateCall(item));
                }
            }
        }

        /// <summary>
        /// Gets all messages from archive
        /// </summary>
        public void GetAllMessagesArchive()
        {
            if (XmlMessagesArchive != null)
            {
                // Only direct children named Message are read, and each model is appended to the
                // existing Messages list without clearing it first.
                var messages = XmlMessagesArchive.Elements("Message");

                foreach (XElement item in messages)
                {
                    dataLayer.Messages.Add(dataLayer.CreateMessage(item));
                }
            }
        }
    }
}
