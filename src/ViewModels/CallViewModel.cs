using System;
using RenbeTor.Helpers;

namespace RenbeTor.ViewModels
{
	/// <summary>
	/// One logged call: who called, when, its state and how long it lasted.
	/// </summary>
	public class CallViewModel
	{
		#region Fields
		private DateTime? answerCallTime;
		#endregion

		#region Properties
		public PersonViewModel Person { get; set; }

 		public string Phone { get; set; }

		public TimeSpan Duration { get; set; }

        public DateTime IncommingCallTime { get; set; }

		public ThreeGCallState CallState { get; set; }

		public PrimaryState PrimaryCallState { get; set; }

		public DateTime? AnswerCallTime 
		{
			get { return answerCallTime; }
			set 
			{
				// A value whose text contains the time-of-day string of default(DateTime) is
				// treated as "not answered" and stored as null; a null input likewise stays null.
				if(value.ToString().Contains(new DateTime().ToLongTimeString()))
				{
					answerCallTime = null;
				}
				else
				{
					answerCallTime = value;
				}
			}
		}
		#endregion
	}
}
