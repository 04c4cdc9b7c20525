/*
 * Shared sentinel numbers and display texts that mark a reading as undefined or not available.
 */
using System;

namespace ElsaFen
{
    public class smiReading
    {
	    public static readonly int cValueNotAvailable = -2000;
	    public static readonly int cValueUndefined = -1000;
	    public static readonly string sTextValueUndefined = "---";
	    public static readonly string sTextValueNotAvailable = String.Empty;

    }
}
