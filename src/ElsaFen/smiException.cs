/*
 * Exception base that the TangoUI exceptions derive from, with an optional inner exception.
 */
namespace ElsaFen
	{
	public class smiException : System.SystemException
		{
		public smiException(string aMessage) : base(aMessage) { }
		public smiException(string aMessage, System.Exception aInnerException) : base(aMessage, aInnerException){ }
		}
	}
