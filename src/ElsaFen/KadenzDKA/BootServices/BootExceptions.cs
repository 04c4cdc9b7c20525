/*
 * Exception types for the boot and hex-file loading stages. BootException derives from Exception,
 * and all nine other classes derive from BootException, so one catch of BootException handles any
 * of them. Each class has the three usual constructors, each forwarding to the matching base
 * constructor, and adds no other members.
 */
using System;

namespace ElsaFen.KadenzDKA.BootServices
{
    //exception thrown at Programming stage
    public class BootException : Exception
    {
        /// <summary>
        /// Leaves the message to the default text supplied by Exception.
        /// </summary>
        public BootException()
        {
        }

        /// <summary>
        /// Stores the text as Message; a null message falls back to the default text of the
        /// Exception base.
        /// </summary>
        public BootException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so handlers can still reach the original
        /// cause and its stack trace.
        /// </summary>
        public BootException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    //exception thrown at IntelHexFile loading stage
    public class HexFileRecordMarkNotFoundException : BootException
    {
        /// <summary>
        /// Adds no members, so its only role is a distinct type that a catch clause can select
        /// ahead of the general BootException.
        /// </summary>
        public HexFileRecordMarkNotFoundException()
        {
        }

        public HexFileRecordMarkNotFoundException(string message)
            : base(message)
        {
        }

        public HexFileRecordMarkNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Adds no state; the type alone tells a handler which failure occurred, while it still matches
    /// a catch of BootException.
    /// </summary>
    public class HexFileInvalidRecordLengthException : BootException
    {
        public HexFileInvalidRecordLengthException()
        {
        }

        public HexFileInvalidRecordLengthException(string message)
            : base(message)
        {
        }

        public HexFileInvalidRecordLengthException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Adds no fields, so a handler that needs the expected and received checksum values must read
    /// them from the message text.
    /// </summary>
    public class BootInvalidChecksumException : BootException
    {
        public BootInvalidChecksumException()
        {
        }

        public BootInvalidChecksumException(string message)
            : base(message)
        {
        }

        public BootInvalidChecksumException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Like its siblings, this is only a distinct catch target under BootException.
    /// </summary>
    public class BootInvalidStartCharException : BootException
    {
        public BootInvalidStartCharException()
        {
        }

        public BootInvalidStartCharException(string message)
            : base(message)
        {
        }

        public BootInvalidStartCharException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A handler can tell this type apart from the others only by its exception type.
    /// </summary>
    public class BootProgramMemoryBusyException : BootException 
    {
        public BootProgramMemoryBusyException()
        {
        }

        public BootProgramMemoryBusyException(string message)
            : base(message)
        {
        }

        public BootProgramMemoryBusyException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }


    /// <summary>
    /// Adds no members beyond the forwarding constructors.
    /// </summary>
    public class BootCannotRestartException : BootException
    {
        public BootCannotRestartException()
        {
        }

        public BootCannotRestartException(string message)
            : base(message)
        {
        }

        public BootCannotRestartException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Adds no members; a catch of BootException also handles it.
    /// </summary>
    public class BootInvalidBaudRateException : BootException
    {
        public BootInvalidBaudRateException()
        {
        }

        public BootInvalidBaudRateException(string message)
            : base(message)
        {
        }

        public BootInvalidBaudRateException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Adds no members; it is caught by the same handlers as the other BootException types.
    /// </summary>
    public class BootCannotSetBaudRateException : BootException
    {
        public BootCannotSetBaudRateException()
        {
        }

        public BootCannotSetBaudRateException(string message)
            : base(message)
        {
        }

        public BootCannotSetBaudRateException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Adds no members; it is only a distinct catch target under BootException.
    /// </summary>
    public class BootProgrammingException : BootException
    {
        public BootProgrammingException()
        {
        }

        public BootProgrammingException(string message)
            : base(message)
        {
        }

        public BootProgrammingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
