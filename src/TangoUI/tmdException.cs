/*
 * Three exception types built on smiException: tmdException and two subclasses for non-fatal
 * errors and Bp readings, each passing only a message to its base.
 */
namespace TangoUI
	{
	// EXCEPTIONS
	// ----------
	public class tmdException : ElsaFen.smiException
		{
		public tmdException(string aText) : base(aText) {}
		}

	public class tmdNonFatalException : tmdException
		{
		public tmdNonFatalException(string aText) : base(aText) {}
		}

	public class tmdExceptionBpReading : tmdException
		{
		public tmdExceptionBpReading(string aText) : base(aText) {}
		}
	}
