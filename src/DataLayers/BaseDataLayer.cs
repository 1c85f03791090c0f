/*
 * Keeps calls, messages and customers in memory and stores call and message records in two XML
 * files under the product storage path, creating either file with an empty root when it is
 * missing. LoadBase clears the call and message lists, has the subclass load customers, runs the
 * archive service, then rebuilds calls and messages from XML, resolving each record's customer by
 * stored ID or by phone number. SaveChanges has the subclass save customers, appends each changed
 * call and message to its XML file under a fresh ID, and raises BaseChange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Services;
using RenbeTor.Models;
namespace RenbeTor.DataLayers
{
	/// <summary>
	/// Subclasses complete the cycle by filling Customers in GetAllCustomers and writing them out
	/// in SaveChangesCustomers; the archive service receives this instance when it is constructed.
	/// </summary>
	public abstract class BaseDataLayer : IDataLayer
	{
		protected	ArchiveService archiveService;
		protected	List<CallModel> calls;
		protected	List<MessageModel> messages;
		protected	List<CustomerModel> customers;
		/// <summary>
		/// Cached XML roots behind XmlCalls and XmlMessages; setting one to null makes the next
		/// property read load the file from disk again.
		/// </summary>
		protected	XElement xmlCalls, xmlMessages;
		private	Settings config;
		protected abstract void GetAllCustomers();
		protected abstract void SaveChangesCustomers();
		public event EventHandler BaseChange;
		public BaseDataLayer(Settings config)
		{
			this.config = config;
			archiveService = new ArchiveService(this);
		}
		public XElement XmlCalls
		{
			get
			{
				// Loaded once and then reused, so edits made to the element stay in memory until
				// Save is called on it.
				if (xmlCalls == null)
					xmlCalls = XElement.Load(StorageFileCallReports);
				return xmlCalls;
			}
		}
		public XElement XmlMessages
		{
			get
			{
				if (xmlMessages == null)
					xmlMessages = XElement.Load(StorageFileMessageReports);
				return xmlMessages;
			}
		}
		public Settings Config {
			get {
				return config;
			}
			set {
				config = value;
			}
		}

		/// <summary>
		/// Created on first read so callers never get null; LoadBase sets the field back to null to
		/// empty the list.
		/// </summary>
		public List<CallModel> Calls
		{
			get
			{
				if (calls == null)
					calls = new List<CallModel>();
				return calls;
			}
		}

		public List<MessageModel> Messages
		{
			get
			{
				if (messages == null)
					messages = new List<MessageModel>();
				return messages;
			}
		}

		public List<CustomerModel> Customers
		{
			get
			{
				if (customers == null)
					customers = new List<CustomerModel>();
				return customers;
			}
		}

		public string StorageFileCallReports
		{
			get
			{
				// Path.Combine gets one already joined string, so the separator comes from the
				// literal; reading this property creates the file with an empty Calls root when it
				// is missing.
				var root = Path.Combine(ProductIdentifiers.StorageFilePath + "\\IncommingCalls.xml");
				if (!File.Exists(root)) 
					CreateFile("Calls", root);
				return root;
			}
		}
		public string StorageFileMessageReports
		{
			get
			{
				var root = Path.Combine(ProductIdentifiers.StorageFilePath + "\\IncommingMessages.xml");
				if (!File.Exists(root)) CreateFile("Messages", root);
				return root;
			}
		}
		public CallModel CreateCall(XElement call)
		{

			// CustomerID 1 marks a record with no linked customer, matched by phone instead; a
			// value below 1 matches nothing, so a placeholder customer is made.
			int customerId = Convert.ToInt32(call.Element("CustomerID").Value);
			CustomerModel person = null;
			string phone = call.Element("Number").Value;
			if (customerId == 1)
			{
                var persons = Customers.Where(customer => (CheckPhone(customer.Phone, phone) || CheckPhone(customer.SecondPhone, phone) || CheckPhone(customer.ThirdPhone, phone)));
				// Among matches, a customer without IsDelete wins; otherwise the first deleted
				// match is used, and null when nothing matched.
				person = persons.FirstOrDefault(x => !x.IsDelete) ?? (persons.Count() != 0 ? persons.First() : null);
			}
			else if (customerId > 1)
			{
                var persons = Customers.Where(customer => customer.ID == customerId);
				person = persons.FirstOrDefault(x => !x.IsDelete) ?? (persons.Count() != 0 ? persons.First() : null);
			}
			// Unknown number: a placeholder customer with ID 1 is added, and every current and
			// archived call record with exactly this number gets its CustomerID rewritten and
			// saved, even while loading.
			if (person == null)
			{
				person = new CustomerModel
				{
					Phone = call.Element("Number").Value,
					ID = 1,
				};
				Customers.Add(person);
				ChangeCustomerIDInCalls(person);
			}

			return new CallModel()
			{
				ID = int.Parse(call.Element("CallID").Value),
				IncommingCallTime = DateTime.Parse(call.Element("CallTime").Value),
				AnswerCallTime = call.Element("AnswerCallTime").Value != string.Empty ? DateTime.Parse(call.Element("AnswerCallTime").Value) : default(DateTime),
				Duration = new TimeSpan(0, 0, (int)double.Parse(call.Element("Duration").Value, CultureInfo.InvariantCulture)),
				PrimaryCallState = (PrimaryState)Enum.Parse(typeof(PrimaryState), call.Element("PrimaryState").Value, true),
				CallState = (ThreeGCallState)Enum.Parse(typeof(ThreeGCallState), call.Element("State").Value, true),
				Phone = phone,
				Person = person,
			};
		}
		/// <summary>
		/// Matches on the last seven characters after trimming, so "+359888123456" and "0888123456"
		/// both end in "8123456" and match; a null database phone or a number shorter than seven
		/// characters returns false.
		/// </summary>
		private	bool CheckPhone(string dbPhone, string callNumber)
		{
			if (dbPhone != null && dbPhone.Trim().Length >= 7 && callNumber.Trim().Length >= 7 && dbPhone.Trim().Substring(dbPhone.Trim().Length - 7, 7) == callNumber.Trim().Substring(callNumber.Trim().Length - 7, 7))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Appends without clearing; LoadBase empties the list first.
		/// </summary>
		protected void GetAllCalls()
		{
			var calls = XmlCalls.Elements("Call");
			foreach (var c in calls)
			{
				Calls.Add(CreateCall(c));
			}
		}

		public MessageModel CreateMessage(XElement message)
		{
			int customerId = Convert.ToInt32(message.Element("CustomerID").Value);

			CustomerModel person = null;
			string phone = message.Element("Number").Value;
			if (customerId == 1)
			{
                var persons = Customers.Where(customer =>
                    (CheckPhone(customer.Phone, phone) || CheckPhone(customer.SecondPhone, phone) || CheckPhone(customer.ThirdPhone, phone)));
				person = persons.FirstOrDefault(x => !x.IsDelete) ?? (persons.Count() != 0 ? persons.First() : null);
			}
			else if (customerId > 1)
			{
                var persons = Customers.Where(customer => customer.ID == customerId );
                person = persons.FirstOrDefault(x => !x.IsDelete) ?? (persons.Count() != 0 ? persons.First() : null);
			}
			if (person == null)
			{
				person = new CustomerModel
				{
					Phone = message.Element("Number").Value,
					ID = 1,
				};
				Customers.Add(person);
				ChangeCustomerIDInMessages(person);
			}

			// Only ID, time, number and customer are read back; text and states in the XML are not
			// loaded here.
			return new MessageModel()
			{
				ID = int.Parse(message.Element("MessageID").Value),
				IncommingMessageTime = DateTime.Parse(message.Element("MessageTime").Value),
				Phone = phone,
				Person = person,
			};
		}
		protected void GetAllMessages()
		{
			var messages = XmlMessages.Elements("Message");
			foreach (var c in messages)
			{
				Messages.Add(CreateMessage(c));
			}
		}

		/// <summary>
		/// The given number is written as the Number element of every changed call and message in
		/// this save, not each model's own Phone.
		/// </summary>
		public void SaveChanges(string number = null)
		{
			SaveChangesCustomers();
			SaveChangesCalls(number);
			SaveChangesMessages(number);
			if (BaseChange != null)
			{
				BaseChange(this, EventArgs.Empty);
			}
		}
		private	void SaveChangesCalls(string number)
		{
			foreach (var c in Calls.Where(c => c.IsChange))
			{
				// Each changed call gets max ID plus one, replacing any ID it had; the list
				// includes the call itself, so its old ID counts toward the maximum. The file is
				// saved once per call.
				c.ID = GetNextCallID();
				AddCall(c, xmlCalls, number);
				c.IsChange = false;
				XmlCalls.Save(StorageFileCallReports);
			}
		}
		private	void SaveChangesMessages(string number)
		{
			foreach (var c in Messages.Where(c => c.IsChange))
			{
				c.ID = GetNextMessageID();
				AddMessage(c, xmlMessages, number);
				c.IsChange = false;
				xmlMessages.Save(StorageFileMessageReports);
			}
		}
		protected void ChangeCustomerIDInCalls(CustomerModel customer)
		{
			// Archive records are included only when the archive service holds a loaded archive
			// element; matching is exact string equality on Number, not the seven-digit rule of
			// CheckPhone.
			var calls = archiveService.XmlCallsArchive != null 
                ? XmlCalls.Elements("Call").Select(call => call)
                    .Concat(archiveService.XmlCallsArchive.Elements("Call").Select(archive => archive))
                    .Where(x => Convert.ToString(x.Element("Number").Value) == customer.Phone)
                : XmlCalls.Elements("Call").Select(call => call)
                        .Where(x => Convert.ToString(x.Element("Number").Value) == customer.Phone);
			foreach (var c in calls)
			{
				c.Element("CustomerID").Value = customer.ID.ToString();
			}
			XmlCalls.Save(StorageFileCallReports);
			// The archive is written back to the file FindFileArchive returns for the last archive
			// time; nothing is written when that path is null or empty.
			var pathArchiv = ArchiveService.FindFileArchive(config.LastArchivTime, archiveService.ArchivePath);
			if (!string.IsNullOrEmpty(pathArchiv))
			{
				archiveService.XmlCallsArchive.Save(ArchiveService.FindFileArchive(config.LastArchivTime, archiveService.ArchivePath));
			}
		}
		protected void ChangeCustomerIDInMessages(CustomerModel customer)
		{
			var messages = archiveService.XmlMessagesArchive != null 
                ? XmlMessages.Elements("Message").Select(message => message)
                    .Concat(archiveService.XmlMessagesArchive.Elements("Message").Select(archive => archive))
                    .Where(x => Convert.ToString(x.Element("Number").Value) == customer.Phone)
                : XmlMessages.Elements("Message").Select(message => message)
                            .Where(x => Convert.ToString(x.Element("Number").Value) == customer.Phone);
			foreach (var message in messages)
			{
				message.Element("CustomerID").Value = customer.ID.ToString();
			}
			XmlMessages.Save(StorageFileMessageReports);
			var pathArchiv = ArchiveService.FindFileArchive(config.LastArchivTime, archiveService.ArchivePath);
			if (!string.IsNullOrEmpty(pathArchiv))
			{
				archiveService.XmlMessagesArchive.Save(ArchiveService.FindFileArchive(config.LastArchivTime, archiveService.ArchivePath));
			}
		}

		/// <summary>
		/// A NullReferenceException while building the element, such as a null Person, is logged
		/// and the call is left out of the XML; the caller still clears IsChange and saves.
		/// </summary>
		private	void AddCall(CallModel call, XElement xmlCalls, string number)
		{
			try
			{
				xmlCalls.Add(
				new XElement("Call",
						new XElement("CallID", call.ID),
						new XElement("CallTime", call.IncommingCallTime),
						new XElement("AnswerCallTime", call.AnswerCallTime),
						new XElement("Duration", call.Duration.TotalSeconds),
						new XElement("State", call.CallState),
						new XElement("PrimaryState", call.PrimaryCallState),
						new XElement("CustomerBaseProgram", call.Program),
						new XElement("Number", number),
						new XElement("FileRecordPath", call.FileRecordPath),
					 	new XElement("CustomerID", call.Person.ID)
				));
			}
			catch (NullReferenceException)
			{
				ErrorLogService.ErrorLog("Person is null", GetType().ToString());
			}
		}

		/// <summary>
		/// Same pattern as AddCall for messages, with the number from SaveChanges written as
		/// Number.
		/// </summary>
		private	void AddMessage(MessageModel message, XElement xmlMessages, string number)
		{
			try
			{
				xmlMessages.Add(
				new XElement("Message",
                                  	new XElement("MessageID", message.ID),
					new XElement("PrimaryMessageState", message.PrimaryMessageState),
                                  	new XElement("Number", number),
                                  	new XElement("Text", message.Text),
                                  	new XElement("MessageTime", message.IncommingMessageTime),
				  	new XElement("CustomerBaseProgram", message.Program),
                                  	new XElement("CustomerID", message.Person.ID)
				));
			}
			catch (NullReferenceException)
			{
				ErrorLogService.ErrorLog("Messages is null", GetType().ToString());
			}
		}

		/// <summary>
		/// Returns 1 for an empty list, otherwise max plus one; IDs 3 and 7 give 8.
		/// </summary>
		protected int GetNextCallID()
		{
			if (Calls.Count == 0) return 1;
			return Calls.Max(e => e.ID) + 1;
		}
		protected int GetNextMessageID()
		{
			if (Messages.Count == 0) return 1;
			return Messages.Max(e => e.ID) + 1;
		}
		/// <summary>
		/// Builds test data: each iteration adds a customer named Client plus the index with a
		/// random "+359888" phone not already used by a call's person, adds one call at a random
		/// time after a fixed start date, and saves it with that phone as the number.
		/// </summary>
		protected	void BaseGenerator(int number)
		{
			string namePrefix = "Client"; 
			Random rand = new Random();
			for (int i = 0; i < number; i++)
			{
				string id ="";
				do{
	                id  = string.Format("+359888" + rand.Next(100000, 999999));
				}while(Calls.Where(x => x.Person.Phone.Equals(id)).Count() != 0);
				var person = new CustomerModel
				{
					Name = string.Format(namePrefix + string.Empty + i),
					IsChange = true,
					Phone = id,
				};
				Customers.Add(person);

				DateTime? answerTime = null;
				var callTime = RandomDay(new DateTime(2014, 7, 1));
				var callState = RandomEnumValue<ThreeGCallState>();
				var duration = new TimeSpan();
				// Only Accept calls get an answer time and duration; new TimeSpan(ticks) with
				// fewer than 999999999 ticks is under 100 seconds.
				if (callState == ThreeGCallState.Accept)
				{
					answerTime = RandomDay(callTime);
					duration += new TimeSpan(rand.Next(999999999));
				}
				var call = new CallModel
				{
					Person = person,
					CallState = callState,
					IsChange = true,
					IncommingCallTime = callTime,
					AnswerCallTime = answerTime,
					Duration = duration
				};
				Calls.Add(call);
                SaveChanges(id);
			}
		}
		/// <summary>
		/// Orders the enum values by random keys and takes the first; an enum with no values yields
		/// default(T).
		/// </summary>
		private	T RandomEnumValue<T>()
		{
			var ran = new Random();
			return Enum.GetValues(typeof(T)).Cast<T>().OrderBy(x => ran.Next()).FirstOrDefault();
		}
		/// <summary>
		/// Adds a random number of days, hours, minutes and seconds, each below the matching part
		/// of the time elapsed from dt to now; with 10 days 5 hours elapsed, up to 9 days and 4
		/// hours are added. Random.Next(0) returns 0, so a zero part adds nothing.
		/// </summary>
		private	DateTime RandomDay(DateTime dt)
		{
			DateTime result = dt;
			Random rand = new Random();
			TimeSpan elapsed = DateTime.Now.Subtract(result);
			int daysToAdd = Convert.ToInt32(elapsed.Days);
			result = result.AddDays(rand.Next(daysToAdd));

			int hoursToAdd = Convert.ToInt32(elapsed.Hours);
			result = result.AddHours(rand.Next(hoursToAdd));

			int minutesToAdd = Convert.ToInt32(elapsed.Minutes);
			result = result.AddMinutes(rand.Next(minutesToAdd));

			int secondsToAdd = Convert.ToInt32(elapsed.Seconds);
			result = result.AddSeconds(rand.Next(secondsToAdd));

			return result;
		}
		/// <summary>
		/// Writes a UTF-8 declaration and an empty root named by element, replacing any existing
		/// file.
		/// </summary>
		public void CreateFile(string element, String fileName)
		{
			XDocument xdoc =
				new XDocument(
					new XDeclaration("1.0", "utf-8", "yes"),
					new XElement(element));
			xdoc.Save(fileName);
		}
		/// <summary>
		/// Customers must load before calls and messages because CreateCall and CreateMessage match
		/// against Customers; archiving runs before the call file is read, and the archive lists
		/// are loaded last before BaseChange fires.
		/// </summary>
		public	void LoadBase()
		{
			calls = null;
			messages = null;
			GetAllCustomers();
			archiveService.Archivate();
			// Archivate read XmlCalls before it moved the file away: drop that copy.
			xmlCalls = null;
			GetAllCalls();
			GetAllMessages();
            archiveService.GetAllCallsArchive();
            archiveService.GetAllMessagesArchive();
			if (BaseChange != null) BaseChange(this, EventArgs.Empty);
		}
	}
}
