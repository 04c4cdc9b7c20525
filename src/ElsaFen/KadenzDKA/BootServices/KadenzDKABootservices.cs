/*
 * Drives a module's serial bootloader through a send/receive delegate supplied by the caller.
 * BootSendCommand frames every command with a start byte, the command, the length and a checksum.
 * The query methods then accept the reply only if one expected byte at a fixed position matches.
 * BootLoadCode walks an IntelHexFileParser's byte buffer in 256-byte pages. For each page it fills
 * the module's program buffer, sends sixteen 16-byte blocks, then skips an all-0xFF page or
 * erases, programs and verifies it, raising BootProgressEvent for each page. AbortBootloading is
 * lock-guarded state that another thread can set to stop the loop.
 */
using System;
using System.Collections.Generic;

namespace ElsaFen.KadenzDKA.BootServices
{
    /// <summary>
    /// Boot services for KadenzDKA module
    /// </summary>
    public class KadenzDKABootServices
    {
        /// <summary>
        /// BOOT_HOST_START opens every outgoing packet. BOOT_SERIAL_OVERHEAD counts the four
        /// framing bytes: start, command, length and checksum. BOOT_MODULE_START must be the first
        /// byte of the version reply. BOOT_DUMP_CHAR is sent once for each reply byte that is read
        /// back.
        /// </summary>
        public readonly byte BOOT_MODULE_START = 0x01;
        public readonly byte BOOT_HOST_START = 0x02;
        public readonly byte BOOT_SERIAL_OVERHEAD = 0x04;
        public readonly byte BOOT_DUMP_CHAR = 0x0e;

        /// <summary>
        /// Command codes; BootSendCommand puts each one in packet byte 1, where it is also added
        /// into the checksum.
        /// </summary>
        public readonly byte POLL_BOOT = 0x01;
        public readonly byte RESTART_BOOT = 0x00;
        public readonly byte SET_BOOT_BAUD = 0x03;
        public readonly byte GET_VERSION = 0x05;
        public readonly byte CLEAR_PROGRAM_BUF = 0x06;
        public readonly byte FILL_PROGRAM_BUF = 0x08;
        public readonly byte LOAD_PROGRAM_BUF = 0x09;
        public readonly byte ERASE_VERIFY_PAGE = 0x0d;

        private bool _abortBootLoading;
        private Object _abortLoadingLocker = new Object();

        private BootSendRecvDelegate _bootSendRecv;
        /// <summary>
        /// Read and written under a lock because another thread can set it to cancel BootLoadCode,
        /// which checks it before each byte. BootLoadCode also sets it to true itself after a
        /// failed block or page, and resets it to false when it starts.
        /// </summary>
        public bool AbortBootloading
        {
            get
            {
                lock (_abortLoadingLocker)
                {
                    return _abortBootLoading;
                }
            }
            set
            {
                lock (_abortLoadingLocker)
                {
                    _abortBootLoading = value;
                }
            }
        }

        public KadenzDKABootServices(
            BootSendRecvDelegate bootSendRecv
            )
        {
            AbortBootloading = false;
            _bootSendRecv = bootSendRecv;
        }

        /// <summary>
        /// True only if the reply to a POLL_BOOT command has more than three bytes and its fourth
        /// byte is 'I'.
        /// </summary>
        public bool InBootMode()
        {
            // ask the aSMIBootLoader to send a poll command
            List<byte> a = this.BootSendCommand(POLL_BOOT, null);

            // look for the response to indicate that we got into bootload mode
            if ((a.Count > 3) && (a[3] == Convert.ToByte('I')))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the version text, or an empty string if the first byte is not BOOT_MODULE_START
        /// or the checksum fails. After the GET_VERSION command, each reply byte is fetched by
        /// sending one BOOT_DUMP_CHAR: first the start byte, then the length, then length − 3
        /// version bytes, then the checksum.
        /// </summary>
        public string GetBootloaderVersion()
        {
            string version = "";

            this.BootSendCommand(GET_VERSION, null);

            const int timeOut = 1000;//value in ms
            //parse the version
            List<byte> response;
            response = _bootSendRecv(new Byte[] { BOOT_DUMP_CHAR }, timeOut);
            //start
            byte calculatedChecksum = response[0];
            if (calculatedChecksum != BOOT_MODULE_START) return version; //error
            //length
            response = _bootSendRecv(new Byte[] { BOOT_DUMP_CHAR }, timeOut);
            byte length = response[0];
            calculatedChecksum += length;
            //version
            byte[] sendByteAfterVersion = new byte[length - 0x03];
            for (int i = 0; i < (length - 0x03); i++) sendByteAfterVersion[i] = BOOT_DUMP_CHAR;
            List<byte> versionCharArray = _bootSendRecv(sendByteAfterVersion, timeOut);
            foreach (byte n in versionCharArray)
                calculatedChecksum += n;
            //checksum
            response = _bootSendRecv(new Byte[] { BOOT_DUMP_CHAR }, timeOut);
            // The trailing byte must equal the negated sum modulo 256, so the start, length,
            // version and checksum bytes together add up to zero.
            if ((byte)-calculatedChecksum != response[0]) return version;
            //valid response, so convert char array to string
            foreach (byte n in versionCharArray)
                version += Convert.ToChar(n);

            return version;
        }

        //Bootloader responds 'R' to indicate the restart command is suscessful,
        //otherwise it replies 'B' to incidate some thing is wrong, and the main program was kep in flash,
        //and continue to run after resets.
        public void BootRestart()
        {
            List<byte> resPacket = this.BootSendCommand(RESTART_BOOT, new Byte[] { 0x53, 0x54, 0x41, 0x52, 0x54 });

            if (resPacket.Count > 8 && resPacket[8] == Convert.ToByte('B'))
                return;
            if (resPacket.Count > 8 && resPacket[8] == Convert.ToByte('R'))
                return;
        }

        /// <summary>
        /// Returns newBaud if the module accepts the rate, and −1 if the rate is not in
        /// supportBauds or the fourth reply byte is not 'N'.
        /// </summary>
        public int SetBootBaudRate(int newBaud)
        {
            bool aSetParameter = false;

            foreach (int b in supportBauds)
            {
                if (b == newBaud)
                {
                    aSetParameter = true;
                    break;
                }
            }

            // Parameter Error, return with -1
            if (!aSetParameter)
                return -1;

            // Maps the rate to a code from 0 to 5. The membership check above means the default
            // case is never reached. For example, 19200 gives code 2, and the packet becomes 02 03
            // 05 02 F4.
            byte newBaudParam = 4;
            // Coded parameter per Python script
            switch (newBaud)
            {
                case 4800:
                    newBaudParam = 0;
                    break;

                case 9600:
                    newBaudParam = 1;
                    break;

                case 19200:
                    newBaudParam = 2;
                    break;

                case 28800:
                    newBaudParam = 3;
                    break;

                case 57600:
                    newBaudParam = 4;
                    break;

                case 125000:
                    newBaudParam = 5;
                    break;
                default:
                    newBaudParam = 4;
                    break;
            }

            List<byte> a = this.BootSendCommand(SET_BOOT_BAUD, new Byte[] { newBaudParam });

            if (a.Count > 3 && a[3] == Convert.ToByte('N'))
                return newBaud;
            else
                return -1;
        }

        /// <summary>
        /// Builds the packet start, command, length, payload and checksum, where length counts
        /// every byte including itself. Payload bytes fill indexes 3 to pLen − 2. The checksum is
        /// the two's complement of the sum of all other bytes. For example, POLL_BOOT with no data
        /// gives 02 01 04 F9, and 2 + 1 + 4 + 0xF9 = 0x100, which is 0 modulo 256. A payload longer
        /// than 251 bytes would not fit in the length byte.
        /// </summary>
        public List<byte> BootSendCommand(byte bootCmdByte, byte[] bootCmdData, int timeOutMilliSeconds)
        {
            int pLen = 0x00; // Length of Generated Packet
            if (bootCmdData != null && bootCmdData.Length > 0)
            {
                pLen = bootCmdData.Length + this.BOOT_SERIAL_OVERHEAD;
            }
            else
            {
                pLen = this.BOOT_SERIAL_OVERHEAD;
            }
            // Allocate memory the needed packet amount
            byte[] wPacket = new byte[pLen];

            // Start Character
            wPacket[0] = this.BOOT_HOST_START;

            // Command Byte
            wPacket[1] = bootCmdByte;

            // Length
            wPacket[2] = (byte)pLen;

            // Calulcate the checksum, start with header
            byte checksum = this.BOOT_HOST_START;
            checksum += bootCmdByte;
            checksum += (byte)pLen;

            if (bootCmdData != null && bootCmdData.Length > 0)
            {
                // Go from byte 3 to the length byte -1 (3)
                for (int i = 3; i < (pLen - 1); i++)
                {
                    // Take Data from the buffer provided by the function
                    wPacket[i] = bootCmdData[i - 3];

                    checksum += wPacket[i];
                }
            }

            // Load the checksum
            wPacket[pLen - 1] = (byte)(-checksum);

            // Pass the bytes to the serial port
            return _bootSendRecv(wPacket, timeOutMilliSeconds);
        }

        /// <summary>
        /// Uses a 1000 ms timeout; slower commands call the three-argument overload instead.
        /// </summary>
        public List<byte> BootSendCommand(byte bootCmdByte, byte[] bootCmdData)
        {
            const int defaultTimeout = 1000;
            return BootSendCommand(bootCmdByte, bootCmdData, defaultTimeout);
        }


        /// <summary>
        /// Prepares the module's program buffer at the start of each page. It succeeds only if the
        /// fourth reply byte is 'F'.
        /// </summary>
        private bool BootFillProgramBuffer()
        {
            List<byte> aSMIBootLoaderReply = this.BootSendCommand(FILL_PROGRAM_BUF, null);

            if ((aSMIBootLoaderReply.Count > 3) && (aSMIBootLoaderReply[3] == Convert.ToByte('F')))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Prefixes the payload with the block number (0 to 15 within the page). The accepted reply
        /// has 'F' just past the echoed payload: for 16 data bytes that is index 20.
        /// </summary>
        private bool BootLoadProgramBuffer(int block, List<byte> buf)
        {
            byte[] bufBytes = new byte[buf.Count + 1];
            bufBytes[0] = (byte)block;
            for (int i = 0; i < buf.Count; i++)
            {
                bufBytes[i + 1] = buf[i];
            }

            List<byte> aSMIBootLoaderReply = this.BootSendCommand(LOAD_PROGRAM_BUF, bufBytes);

            if ((aSMIBootLoaderReply.Count > (buf.Count + 4)) && (aSMIBootLoaderReply[buf.Count + 4] == Convert.ToByte('F')))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Used in place of programming when a page is all 0xFF. Success means the fourth reply
        /// byte is 'R'.
        /// </summary>
        private bool BootClearFlashBuffer()
        {
            List<byte> aSMIBootLoaderReply = this.BootSendCommand(CLEAR_PROGRAM_BUF, null);

            if ((aSMIBootLoaderReply.Count > 3) && (aSMIBootLoaderReply[3] == Convert.ToByte('R')))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Sends the page number low byte first, so page 300 (0x012C) goes as 0x2C, 0x01. The
        /// longer 3000 ms timeout allows for erase and verify. Success requires reply byte 12 to
        /// equal 0x01.
        /// </summary>
        private bool BootEraseProgramVerifyPage(int page)
        {
            // page could be bigger than 256, need two bytes sent to KDA (low byte first), followed by "PROGRAM"
            byte bootCmd = ERASE_VERIFY_PAGE;
            byte[] bootCmdData = new byte[] { 0x00, 0x00, 0x50, 0x52, 0x4f, 0x47, 0x52, 0x41, 0x4d }; // page bytes are filled in below, PROGRAM
            bootCmdData[0] = (byte)(page & 0xff);
            bootCmdData[1] = (byte)((page >> 8) & 0xff);

            const int timeOutMilliSeconds = 3000;
            List<byte> aSMIBootLoaderReply = this.BootSendCommand(bootCmd, bootCmdData, timeOutMilliSeconds);

            if ((aSMIBootLoaderReply.Count > 12) && (aSMIBootLoaderReply[12] == 0x01))// verify ok:0x01
                return true;
            else
                return false;
        }

        private void OnBootEventHandler(BootProgrammingEventArgs e)
        {
            if (BootProgressEvent != null)
                BootProgressEvent(this, e);
        }

        public event BootEventHandler BootProgressEvent;

        /// <summary>
        /// SetBootBaudRate rejects any rate that is not in this list before it maps the rate to its
        /// code.
        /// </summary>
        public readonly static int[] supportBauds = 
            {
                57600,
                4800,
                9600,
                19200,
                28800,
                125000
             };

        public IntelHexFileParser FSmiHexFileObj;

        public void BootLoadCode()
        {
            BootLoadCode(this.FSmiHexFileObj);
        }

        /// <summary>
        /// Returns true only after every byte index has been processed and Done has been reported.
        /// Any exception, including the null reference when the argument is not an
        /// IntelHexFileParser, is caught and reported as Error for the last page reached.
        /// </summary>
        public bool BootLoadCode(object smiHexFileObj)
        {
            bool bootSuccessFul = false;
            int pageUnderProcessing = 0;
            try
            {
                IntelHexFileParser fileParserObj = smiHexFileObj as IntelHexFileParser;

                // The loop runs HexFileEndAddr + 1 times and reads buffer index i for each
                // address. It relies on the parser having stored the bytes contiguously from
                // address 0.
                uint pageCount = fileParserObj.HexFileEndAddr + 1;

                this.AbortBootloading = false;

                bool bEmptyFlag = true;
                byte b = 0xff;

                List<byte> buf = new List<byte>();
                buf.Clear();


                // Process Page By Page
                for (int i = 0; i < pageCount; i++)
                {
                    // Page number is i divided by 256. For example, i = 4095 gives page 15 and
                    // block (4095 / 16) % 16 = 15.
                    pageUnderProcessing = i >> 8;

                    if (this.AbortBootloading)
                    {
                        int pageNum = i >> 8;
                        OnBootEventHandler(new BootProgrammingEventArgs(pageNum, ProgrammingResults.Cancelled));
                        fileParserObj.ClearDataBuf();
                        buf.Clear();
                        return false;
                    }

                    // For Every 256 byte PAGE Start, Fill the BootLoader Program Buffer
                    if ((i % 256) == 0)
                        if (this.BootFillProgramBuffer() == false)
                            return false;

                    // now take a byte and put it in the packet buffer destined for the aSMIBootLoader
                    b = fileParserObj.GetByteFromBuf(i);
                    if (b != 0xff)
                        bEmptyFlag = false;
                    buf.Add(b);

                    // For Every 16 Bytes, Send the Buffer
                    if ((i % 16) == 15)
                    {
                        if (BootLoadProgramBuffer((i / 16) % 16, buf) == false)
                        {
                            fileParserObj.ClearDataBuf();
                            buf.Clear();
                            this.AbortBootloading = true;

                            return false;
                        }

                        // Now clear the buffer for more bytes
                        buf.Clear();
                    }

                    // For Every 256th we need a new command after we sent the last 16 Bytes
                    if ((i % 256) == 255)
                    {
                        int pageNum = i >> 8;
                        // A page whose 256 bytes are all 0xFF is not programmed. The clear
                        // command's result is ignored and the page is reported as Skipped.
                        if (bEmptyFlag)
                        {
                            this.BootClearFlashBuffer();
                            OnBootEventHandler(new BootProgrammingEventArgs(pageNum, ProgrammingResults.Skipped));

                        }
                        else
                        {
                            // Erase/Program/Verify page i
                            if (BootEraseProgramVerifyPage(pageNum) == false)
                            {
                                fileParserObj.ClearDataBuf();
                                buf.Clear();
                                this.AbortBootloading = true;

                                return false;
                            }
                            OnBootEventHandler(new BootProgrammingEventArgs(pageNum, ProgrammingResults.Loaded));
                        }

                        // Resets the flag so the next page starts out assumed empty.
                        bEmptyFlag = true;
                    }
                }

                // Show 100%
                OnBootEventHandler(new BootProgrammingEventArgs(pageUnderProcessing, ProgrammingResults.Done));
                bootSuccessFul = true;
            }
            catch (Exception ex)
            {
              OnBootEventHandler(new BootProgrammingEventArgs(pageUnderProcessing, ProgrammingResults.Error, ex));
            }

            return bootSuccessFul;
        }
    }
}
