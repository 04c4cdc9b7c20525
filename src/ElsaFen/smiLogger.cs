using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace ElsaFen
{
    /// <summary>
    /// This class provides a method for logging events or status
    /// </summary>
    public class smiLogger
    {
        /// <summary>
        /// Default name for the log file
        /// </summary>
        private const string cDefaultLogFilename = @"\Log.txt";

        /// <summary>
        /// Default format for showing the DateTime
        /// </summary>
        private const string sDateTimeToSeconds = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// This is a limit to prevent being aske to convert too much to a string
        /// </summary>
        private const int cMaxByteArrayToStringLength = 200;

        /// <summary>
        /// Contains the log filename
        /// </summary>
        private string FFilename;

        /// <summary>
        /// A list used to hold messages that come in faster than the file can support
        /// </summary>
        private List<string> gDelayedEntries = new List<string>();

        /// <summary>
        /// Constructor taking the name of the file to log to
        /// </summary>
        /// <param name="aFilename">The filename of the log file to use</param>
        public smiLogger(string aFilename)
        {
            // The path is not checked here, so a bad path only shows up when Log catches the
            // failure.
            FFilename = aFilename;
        }

        /// <summary>
        /// Constructor using the default file name for the log file
        /// </summary>
        public smiLogger()
            : this(cDefaultLogFilename)
        {
        }

        /// <summary>
        /// This method checks the log file size, and if it is greater than the maximum, then the
        /// file is deleted
        /// </summary>
        /// <param name="aForceDelete">If true, the file is always deleted</param>
        public void CheckDelete(bool aForceDelete)
        {
            // The file is only deleted once it exceeds 30000 bytes, which caps how large the log
            // can grow between checks.
            FileInfo lInfo = new FileInfo(FFilename);
            if (lInfo.Exists)
            {
                if (aForceDelete || lInfo.Length > 30000)
                {
                    try
                    {
                        // A failed delete is ignored, so the file can stay over the limit until a
                        // later check succeeds.
                        lInfo.Delete();
                    }
                    catch
                    {
                        //maybe file is already open by somebody else, then Log
                        //function will handle, ignore exception
                    }
                }
            }
        }

        /// <summary>
        /// Write the present log (before it is cleared at start-up) to flash
        /// </summary>
        public void SaveLogToFlash()
        {
            FileInfo lInfo = new FileInfo(FFilename);
            try
            {
                // The timestamp in the name includes hundredths of a second, for example
                // 2000-01-02T030405_06_Log.txt, so repeated archives seldom clash. If a name does
                // clash, the move fails silently and the log stays in place.
                lInfo.MoveTo(@"\FlashDisk\" + DateTime.Now.ToString(@"yyyy-MM-dd\THHmmss\_ff\_") + lInfo.Name);
            }
            catch
            {
                //We could try to handle exception, but no real need to
            }
        }

        /// <summary>
        /// This methods logs an event with its status level. Any event can be provided, and 
        /// the tick count is prepended automatically. This allows providing the time of the event.
        /// </summary>
        /// <param name="aStatusLevel">The status level of the message</param>
        /// <param name="aText">The text to log</param>
        public void Log(smiLoggerStatusLevel aStatusLevel, string aText)
        {
            // The tick count wraps after about 24.9 days and can become negative, so it only
            // orders entries within one run.
            string lMessage = String.Format("{0,10},{1,4},{2}", Environment.TickCount, aStatusLevel, aText);
            try
            {
                // A header row is written only when the file is new, so a deleted log starts again
                // with its column names.
                if (!File.Exists(FFilename))
                {
                    // Create a file to write to.
                    using (StreamWriter lWriter = File.CreateText(FFilename))
                    {
                        lWriter.WriteLine("{0,10},{1,4},{2}","Ticks", "Level", "Message");
                    }
                }
                using (StreamWriter lWriter = File.AppendText(FFilename))
                {
                    // Entries that failed earlier are flushed before the new one, so the file
                    // keeps them in their original order, wrapped in markers.
                    if (gDelayedEntries.Count > 0)
                    {
                        lWriter.WriteLine("Delayed entries -->");
                        while (gDelayedEntries.Count > 0)
                        {
                            lWriter.WriteLine(gDelayedEntries[0]);
                            // Each entry is removed only after it is written, so a failure partway
                            // through leaves the rest queued for the next call.
                            gDelayedEntries.RemoveAt(0);
                        }
                        lWriter.WriteLine("Delayed entries <--");
                    }
                    lWriter.WriteLine(lMessage);
                }
            }
            catch (Exception e)
            {
                // Nothing limits the queue, so while the file stays unwritable every call adds two
                // entries.
                gDelayedEntries.Add("Delay exception:" + e.Message);
                gDelayedEntries.Add(lMessage);
            }
        }

        /// <summary>
        /// This method records the current time in the log. This allows a user to
        /// follow the progress in real-time
        /// </summary>
        public void LogCurrentTime()
        {
            Log(smiLoggerStatusLevel.CurrentTime, DateTime.Now.ToString(sDateTimeToSeconds));
        }

        /// <summary>
        /// This method converts a byte array to a string for logging
        /// </summary>
        /// <param name="aCount">The number of bytes to convert</param>
        /// <param name="aBytes">The byte array to convert</param>
        /// <returns>The string representing the array</returns>
        public static string ByteArrayToString(Int32 aCount, ref Byte[] aBytes)
        {
            CultureInfo lCulture = CultureInfo.CurrentCulture;
            StringBuilder lBuilder = new StringBuilder();
            // check count, since it is passed by callers and cannot be guaranteed.
            if (aCount < 0)
            {
                // aCount is clamped to 0..200 and then to the array length. For example, a count
                // of 500 on a 50-byte array prints 50 bytes.
                aCount = 0;
            }
            if (aCount > cMaxByteArrayToStringLength)
            {
                aCount = cMaxByteArrayToStringLength;
            }
            // A null array with a positive count is not clamped, so the loop would touch a null
            // reference.
            if (aBytes != null && aCount > aBytes.Length)
            {
                aCount = aBytes.Length;
            }
            for (int lIndex = 0; lIndex < aCount; lIndex++)
            {
                // Each byte is shown as two hex digits in brackets, for example 10 gives [0A].
                lBuilder.AppendFormat(lCulture, "[{0:X2}]", aBytes[lIndex]);
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// This method converts a byte array to a string for logging
        /// </summary>
        /// <param name="aBytes">The byte array to convert</param>
        /// <returns>The string representing the array</returns>
        public static string ByteArrayToString(ref Byte[] aBytes)
        {
            // A null array throws here, because its Length is read before the clamping.
            return ByteArrayToString(aBytes.Length, ref aBytes);
        }


        /// <summary>
        /// This method converts the data of a received packet to a string for logging
        /// </summary>
        /// <param name="aEventArgs">The packet receive event data to convert</param>
        /// <returns>The string representing the data</returns>
        private Object PacketReceivedByteArrayToString(BpControl.smiPacketReceivedEventArgs aEventArgs)
        {
            CultureInfo lCulture = CultureInfo.CurrentCulture;
            StringBuilder lBuilder = new StringBuilder();
            // Unlike ByteArrayToString, this has no 200-byte limit, so the whole packet count is
            // printed.
            for (int lIndex = 0; lIndex < aEventArgs.Count; lIndex++)
            {
                lBuilder.AppendFormat(lCulture, "[{0:X2}]", aEventArgs.Buffer[lIndex]);
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// This method logs a message along with the data from the byte array
        /// </summary>
        /// <param name="aStatusLevel">The status level defining the message category</param>
        /// <param name="aText">The text of the message to log</param>
        /// <param name="aCount">The number of bytes to log</param>
        /// <param name="aBytes">The data to log</param>
        public void LogByteArray(smiLoggerStatusLevel aStatusLevel, string aText, Int32 aCount, ref Byte[] aBytes)
        {
            Log(aStatusLevel, string.Format("{0}{1}", aText, ByteArrayToString(aCount, ref aBytes)));
        }

        /// <summary>
        /// This method logs a message along with the data from the byte array
        /// </summary>
        /// <param name="aStatusLevel">The status level defining the message category</param>
        /// <param name="aText">The text of the message to log</param>
        /// <param name="aBytes">The data to log</param>
        public void LogByteArray(smiLoggerStatusLevel aStatusLevel, string aText, ref Byte[] aBytes)
        {
            Log(aStatusLevel, string.Format("{0}{1}", aText, ByteArrayToString(ref aBytes)));
        }

        /// <summary>
        /// This method logs a message along with the data received in an smiPacketReceivedEventArgs
        /// </summary>
        /// <param name="aStatusLevel">The status level defining the message category</param>
        /// <param name="aText">The text of the message to log</param>
        /// <param name="aEventArgs">The packet receive event data to log</param>
        public void LogBpPacketReceived(smiLoggerStatusLevel aStatusLevel, string aText, BpControl.smiPacketReceivedEventArgs aEventArgs)
        {
            Log(aStatusLevel, string.Format("{0}{1}", aText, PacketReceivedByteArrayToString(aEventArgs)));
        }
    }
}
