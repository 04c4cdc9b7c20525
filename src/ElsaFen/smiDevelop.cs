/*
 * Provides an assertion helper that throws AssertException, a separate exception type, when a
 * condition is false.
 */
#region Using directives

using System;
using System.Net.Sockets;

#endregion

namespace ElsaFen
{
    public class AssertException : System.Exception
    {
        public AssertException(string aText)
            : base(aText)
        {
        }
    }

    public class smiDevelop
    {
        /// <summary>
        /// Runs in every build, since no conditional compilation applies.
        /// </summary>
        public static void Assert(bool aTest, string aText)
        {
            if (!aTest)
            {
                throw new AssertException(aText);
            }
        }
    }
}
