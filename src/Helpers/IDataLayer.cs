namespace RenbeTor.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using RenbeTor.Models;
    using RenbeTor.Services;

    /// <summary>
    /// IDataLayer interface
    /// </summary>
    public interface IDataLayer
    {
        #region Public Properties

        /// <summary>
        /// Gets path to file with all calls
        /// </summary>
        string StorageFileCallReports { get; }

        /// <summary>
        /// Gets path to file with all messages
        /// </summary>
        string StorageFileMessageReports { get; }

        /// <summary>
        /// Gets xml file with calls
        /// </summary>
        XElement XmlCalls { get; }

        /// <summary>
        /// Gets xml file with messages
        /// </summary>
        XElement XmlMessages { get; }

        /// <summary>
        /// Gets or sets settings
        /// </summary>
        Settings Config { get; set; }

        /// <summary>
        /// Gets all calls
        /// </summary>
        List<CallModel> Calls { get; }

        /// <summary>
        /// Gets all messages
        /// </summary>
        List<MessageModel> Messages { get; }

        /// <summary>
        /// Gets all customers
        /// </summary>
        List<CustomerModel> Customers { get; }

        #endregion

        #region Public Events

        /// <summary>
        /// DataBase Change Event
        /// </summary>
        event EventHandler BaseChange;

        #endregion

        #region Public Methods

        /// <summary>
        /// Save all changes
        /// </summary>
        /// <param name="number">Phone number</param>
        void SaveChanges(string number = null);

        /// <summary>
        /// Create file if not exists
        /// </summary>
        /// <param name="element">Root element in xml file</param>
        /// <param name="fileName">File path</param>
        void CreateFile(string element, string fileName);

        /// <summary>
        /// Create call model
        /// </summary>
        /// <param name="call">Xml element Call</param>
        /// <returns>CallModel</returns>
        CallModel CreateCall(XElement call);

        /// <summary>
        /// Create message model
        /// </summary>
        /// <param name="message">Xml element Message</param>
        /// <returns>MessageModel</returns>
        MessageModel CreateMessage(XElement message);

        /// <summary>
        /// Loads all calls
        /// </summary>
        void LoadBase();

        #endregion
    }
}
