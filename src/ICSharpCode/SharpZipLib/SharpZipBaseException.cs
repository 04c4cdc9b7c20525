/*
 * Exception types for the library: SharpZipBaseException derives from ApplicationException, and
 * GZipException derives from it, so catching the base type also catches GZip errors. Each
 * constructor only forwards the message and the inner exception to its base.
 */
using System;

namespace ICSharpCode.SharpZipLib
{
    public class SharpZipBaseException : ApplicationException
    {
        public SharpZipBaseException()
        {
        }

        public SharpZipBaseException(string message) :
            base(message)
        {
        }

        public SharpZipBaseException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}

namespace ICSharpCode.SharpZipLib.GZip
{
    public class GZipException : SharpZipBaseException
    {
        public GZipException()
        {
        }

        public GZipException(string message) :
            base(message)
        {
        }

        public GZipException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
