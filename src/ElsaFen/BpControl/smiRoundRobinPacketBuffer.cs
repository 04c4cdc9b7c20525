/*
 * Stores variable-length packets in a fixed byte ring, with a writer appending bytes and a reader
 * taking whole packets. Each packet takes one length byte followed by its data bytes. The writer
 * calls WriterStartNewPacket, then WriterNextPacketByte for each further byte, then
 * WriterPacketComplete, which writes the length byte, publishes the packet and counts it as
 * unprocessed. The reader polls ReaderCheckIsPacketToProcess, gets start and length from
 * ReaderIsPacketToProcess, reads the bytes through ReaderGetBufferIndex, and calls
 * ReaderPacketProcessed to move on. Reader and next-available positions have separate locks, taken
 * reader-first wherever they are nested.
 */
#region Using directives

using System;
using System.Runtime.CompilerServices;
using System.Threading;
using TangoUI;

#endregion

namespace ElsaFen.BpControl
{
    public class smiRoundRobinPacketBuffer
    {
        /// <summary>
        /// Appended to the exception message when no error handler is attached.
        /// </summary>
        private string bufferName;
        /// <summary>
        /// Ring length; every index wraps into 0 to bufferSize - 1.
        /// </summary>
        private int bufferSize;
        /// <summary>
        /// Set by ClearBuffer. While it is true, the writer drops bytes and WriterPacketComplete
        /// publishes nothing, until WriterStartNewPacket clears it; volatile so each read sees the
        /// latest write.
        /// </summary>
        private volatile bool isBufferJustClearedWriter = false;
        private object lockNextAvailablePacketStartIndex = new object();
        private object lockReaderStartIndex = new object();
        /// <summary>
        /// Length-byte index of the oldest completed packet the reader has not yet adopted, or -1
        /// when none is waiting.
        /// </summary>
        private int nextAvailablePacketStartIndex = -1;
        /// <summary>
        /// Data byte count of the packet at readerStartIndex, read from its length byte.
        /// </summary>
        private int readerPacketCount = 0;
        /// <summary>
        /// Length-byte index of the packet the reader holds, or -1; writes landing inside that
        /// packet are reported as overflow.
        /// </summary>
        private int readerStartIndex = -1;
        /// <summary>
        /// Completed packets not yet processed; changed with Interlocked from both the reader and
        /// writer methods.
        /// </summary>
        private int unprocessedPacketCount = 0;
        /// <summary>
        /// Data bytes written so far for the packet under way.
        /// </summary>
        private int writerCurrentPacketCount = 0;
        /// <summary>
        /// Index of the length byte of the packet being written; its data starts one slot later.
        /// </summary>
        private int writerCurrentPacketStartIndex = -1;
        /// <summary>
        /// Public so the reader can read packet bytes directly at indices from
        /// ReaderGetBufferIndex.
        /// </summary>
        public byte[] buffer;

        public event smiMessageEventHandler OnPacketError;

        public smiRoundRobinPacketBuffer(string aBufferName, int aBufferSize)
        {
            bufferName = aBufferName;
            bufferSize = aBufferSize;
            buffer = new byte[bufferSize];
        }

        /// <summary>
        /// Raises OnPacketError when subscribed, otherwise throws with the buffer name appended;
        /// with a handler attached the caller carries on and the write still happens.
        /// </summary>
        private void DoPacketError(string aMessage)
        {
            if (null != OnPacketError)
            {
                OnPacketError(this, new smiMessageEventArgs(aMessage));
            }
            else
            {
                throw new ApplicationException(aMessage + ": " + bufferName);
            }
        }

        /// <summary>
        /// Steps one slot and wraps; with bufferSize 10, index 9 gives 0.
        /// </summary>
        private int GetNextIndex(int aIndex) // does not check whether the result is valid
        {
            aIndex++;
            if (aIndex >= bufferSize)
            {
                return 0;
            }
            return
                aIndex;
        }

        /// <summary>
        /// Wraps by repeated subtraction, so offsets of several ring lengths also work; with
        /// bufferSize 10, start 8 and offset 5 give 13, then 3.
        /// </summary>
        private int GetOffsetIndex(int aStart, int aOffset) // does not check whether the result is valid
        {
            int result = aStart + aOffset;
            while (result >= bufferSize)
            {
                result -= bufferSize;
            }
            return
                result;
        }

        /// <summary>
        /// Wraps the position, then reports overflow if it falls between readerStartIndex and
        /// readerStartIndex + readerPacketCount; the error handler runs while lockReaderStartIndex
        /// is held.
        /// </summary>
        private int GetWriterPacketIndex(int aStart, int aOffset) // does not check whether the result is valid
        {
            int result = GetOffsetIndex(aStart, aOffset);
            lock (lockReaderStartIndex)
            {
                if (
                    (readerStartIndex >= 0)
                    &&
                    (result >= readerStartIndex)
                    &&
                    (result < (readerStartIndex + readerPacketCount))
                )
                {
                    DoPacketError(tmdExceptionMessagesGeneral.CommunicationBufferOverflow);
                }
            }
            return
                result;
        }

        /// <summary>
        /// The offset counts from the first data byte, so offset 0 is the slot just after the
        /// length byte.
        /// </summary>
        private int WriterGetCurrentPacketOffsetIndex(int aOffset) // does not check whether the result is valid
        {
            return
                GetWriterPacketIndex(writerCurrentPacketStartIndex + 1, aOffset);
        }

        /// <summary>
        /// Returns every position to its empty state and restarts the writer at slot 0; buffer
        /// contents stay in place, and the result is always true.
        /// </summary>
        public bool ClearBuffer()
        {
            Interlocked.Exchange(ref unprocessedPacketCount, 0);
            writerCurrentPacketStartIndex = -1;
            lock (lockReaderStartIndex) // lock position 1 in 3 (while ClearBuffer())
            {
                readerStartIndex = -1;
                readerPacketCount = 0;
            }
            lock (lockNextAvailablePacketStartIndex)
            {
                nextAvailablePacketStartIndex = -1;
            }
            writerCurrentPacketStartIndex = 0;
            writerCurrentPacketCount = 0;
            // Makes the writer ignore the bytes of any packet already under way until the next
            // WriterStartNewPacket.
            isBufferJustClearedWriter = true;
            Interlocked.Exchange(ref unprocessedPacketCount, 0);
            return
                true;
        }

        // Reader
        public bool ReaderCheckIsPacketToProcess()
        {
            // Read without a lock, so true only signals that ReaderIsPacketToProcess should be
            // called.
            return
                (unprocessedPacketCount > 0);
        }

        /// <summary>
        /// Wraps start plus offset into the ring; both ref parameters are only read.
        /// </summary>
        public int ReaderGetBufferIndex(ref int aStartIndex, ref int aOffset)
        {
            return
                GetOffsetIndex(aStartIndex, aOffset);
        }

        public int ReaderGetNextIndex(int aIndex)
        {
            return
                GetNextIndex(aIndex);
        }

        /// <summary>
        /// Returns true with the held packet's start and data count. When nothing is held, it
        /// adopts the waiting packet but still returns false on that call, so the packet comes back
        /// on the next call; if nothing waits, the unprocessed count is reset to 0.
        /// </summary>
        public bool ReaderIsPacketToProcess(out int aPacketStartIndex, out int aPacketCount)
        {
            aPacketStartIndex = -1;
            aPacketCount = 0;
            lock (lockReaderStartIndex) // lock position 2 in 3 (while BpCoreFrmThread.ProcessReceiveBufferForCompletePackets())
            {
                if (readerStartIndex < 0)
                {
                    lock (lockNextAvailablePacketStartIndex)
                    {
                        if (nextAvailablePacketStartIndex >= 0)
                        {
                            readerStartIndex = nextAvailablePacketStartIndex;
                            readerPacketCount = (int)(buffer[readerStartIndex]);
                            nextAvailablePacketStartIndex = -1;
                        }
                        else
                        {
                            Interlocked.Exchange(ref unprocessedPacketCount, 0);
                        }
                    }
                }
                else
                {
                    aPacketStartIndex = readerStartIndex;
                    aPacketCount = readerPacketCount;
                }
            }
            return
                (aPacketStartIndex >= 0);
        }

        public void ReaderPacketProcessed()
        {
            // Decremented first so the remaining count already excludes the packet just finished.
            int remainingPacketCount = Interlocked.Decrement(ref unprocessedPacketCount);
            lock (lockReaderStartIndex) // lock position 3 in 3
            {
                if (remainingPacketCount > 0)
                {
                    if (readerStartIndex >= 0)
                    {
                        // Skips the data bytes and the length byte to reach the next length byte;
                        // start 4 with 3 data bytes moves to 8.
                        readerStartIndex = GetOffsetIndex(readerStartIndex, readerPacketCount + 1);
                    }
                    // No packet is held, or the reader has reached the slot the writer is filling,
                    // so no complete packet is left.
                    if ((readerStartIndex < 0) || (readerStartIndex == writerCurrentPacketStartIndex))
                    {
                        readerStartIndex = -1;
                        readerPacketCount = 0;
                    }
                    else
                    {
                        readerPacketCount = (int)(buffer[readerStartIndex]);
                        lock (lockNextAvailablePacketStartIndex)
                        {
                            // The reader reached this packet by stepping through the ring, so its
                            // published start is dropped to keep it from being adopted a second
                            // time.
                            if (readerStartIndex == nextAvailablePacketStartIndex)
                            {
                                nextAvailablePacketStartIndex = -1;
                            }
                        }
                    }
                    // Read again after the steps above, since other methods change the count
                    // outside this lock.
                    if (unprocessedPacketCount <= 0)
                    {
                        readerStartIndex = -1;
                        readerPacketCount = 0;
                    }
                }
                else
                {
                    readerStartIndex = -1;
                    readerPacketCount = 0;
                }
            }
        }
        // Writer
        public bool WriterNextPacketByte(byte aByte)
        {
            // False tells the caller the byte was dropped because the buffer was cleared after the
            // packet began.
            if (isBufferJustClearedWriter)
            {
                return false;
            }
            // Next free data slot, checked against the packet the reader holds.
            int index = WriterGetCurrentPacketOffsetIndex(writerCurrentPacketCount);
            buffer[index] = aByte;
            writerCurrentPacketCount++;
            return
                true;
        }

        /// <summary>
        /// Writes the packet length at its start slot, publishes the start if no packet is already
        /// waiting, moves the writer start past the data and counts the packet; start 0 with data
        /// in slots 1 to 3 stores buffer[0] = 3 and a new start of 4. Right after ClearBuffer the
        /// partial packet is discarded and the writer restarts at slot 0.
        /// </summary>
        public void WriterPacketComplete()
        {
            if (isBufferJustClearedWriter)
            {
                writerCurrentPacketStartIndex = 0;
                writerCurrentPacketCount = 0;
            }
            else
            {
                buffer[writerCurrentPacketStartIndex] = (byte)writerCurrentPacketCount;
                lock (lockNextAvailablePacketStartIndex)
                {
                    if (nextAvailablePacketStartIndex < 0)
                    {
                        nextAvailablePacketStartIndex = writerCurrentPacketStartIndex;
                    }
                }

                // An offset equal to the count lands on the slot just after the last data byte.
                writerCurrentPacketStartIndex = WriterGetCurrentPacketOffsetIndex(writerCurrentPacketCount);

                writerCurrentPacketCount = 0;
                // A negative count is set to 1; otherwise it is incremented until it reaches at
                // least 1.
                if (unprocessedPacketCount < 0)
                {
                    Interlocked.Exchange(ref unprocessedPacketCount, 1);
                }
                else
                {
                    while (Interlocked.Increment(ref unprocessedPacketCount) < 1)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Clears the cleared flag and puts the first data byte one slot after the start, leaving
        /// the start slot for the length; a start of -1 is treated as 0, and this write is not
        /// checked against the reader's packet.
        /// </summary>
        public void WriterStartNewPacket(byte aNewByte)
        {
            isBufferJustClearedWriter = false;
            if (writerCurrentPacketStartIndex < 0)
            {
                writerCurrentPacketStartIndex = 0;
            }
            int index = GetOffsetIndex(writerCurrentPacketStartIndex, 1);
            buffer[index] = aNewByte;
            writerCurrentPacketCount = 1;
        }


    }
}
