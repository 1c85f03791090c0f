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
				// default(DateTime) is treated as "not answered" and stored as null; a null input
				// likewise stays null.
				if(value == new DateTime())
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
