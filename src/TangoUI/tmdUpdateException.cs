namespace TangoUI
{
	/// <summary>
	/// Exception for the TMD update.
	/// </summary>
	public class tmdUpdateException : tmdException
	{
		/// <summary>
		/// Construct the exception.
		/// </summary>
		/// <param name="aMessage">The message for exception.e</param>
		public tmdUpdateException(string aMessage) : base(aMessage)
		{ }
	}
}
