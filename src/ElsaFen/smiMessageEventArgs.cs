using System;

namespace ElsaFen
{
	/// <summary>
	/// Event arguments that carry a text message.
	/// </summary>
	public class smiMessageEventArgs : EventArgs
	{
		private string FMessage;

		public smiMessageEventArgs(string aMessage)
		{
			// The message is stored as given, and null is not rejected.
			FMessage = aMessage;
		}

		public string Message
		{
			get
			{
				return FMessage;
			}
			set
			{
				FMessage = value;
			}
		}
	}
}
