using System;
using System.Collections.Generic;
using System.IO;

namespace ElsaFen.KadenzDKA.BootServices
{
    public class IntelHexFileEventArgs : EventArgs
    {
        private int _lineNum;
        public int LineNum
        {
            get { return _lineNum; }
        }

        private IntelHexFileResults _result;
        public IntelHexFileResults Result
        {
            get { return _result; }
        }

        private Exception _error;
        public Exception Error
        {
            get { return _error; }
        }

        public IntelHexFileEventArgs(int l, IntelHexFileResults r)
        {
            _lineNum = l;
            _result = r;
            _error = null;
        }

        public IntelHexFileEventArgs(int l, IntelHexFileResults r, Exception e)
        {
            _lineNum = l;
            _result = r;
            _error = e;
        }
    }


    /// <summary>
    /// Version fields default to 0xFFFFFFFF until set by the constructor.
    /// </summary>
    internal class ExtendedIntelHexFileVersion : EventArgs
    {
        private bool FCancelLoading;
        private uint FVersionMajor = 0xffffffff;
        private uint FVersionMinor = 0xffffffff;
        private string FProduct = String.Empty;

        public ExtendedIntelHexFileVersion(string aProduct, uint aVersionMajor, uint aVersionMinor)
        {
            FProduct = aProduct;
            FVersionMajor = aVersionMajor;
            FVersionMinor = aVersionMinor;
            FCancelLoading = false;
        }

        public bool CancelLoading
        {
            get { return FCancelLoading; }
            set { FCancelLoading = value; }
        }


        public uint VersionMajor
        {
            get { return FVersionMajor; }
        }

        public uint VersionMinor
        {
            get { return FVersionMinor; }
        }

        public string Product
        {
            get { return FProduct; }
        }
    }


    /// <summary>
    /// IntelHexFileParser reads, decodes and stores an Intel Hexfile.
    /// This implementation assumes that the Intel Hex File is sequential and complete from address low to high 
    /// Events are provided so higher level software can track reading of the hex files
    /// </summary>
    public class IntelHexFileParser
    {
        public bool IsValid
        {
            get 
            {
                return true;
            }
        }

        // Buffer to keep Hex Image
        private List<byte> _hexFileDataBuf;

        private uint _upperSegBaseAddr;

        // Addresses stored in Hex file
        private uint _hexFileStartAddr;

        /// <summary>
        /// Lowest data address seen so far. It starts at 0xFFFFFFFF so the first data byte replaces
        /// it.
        /// </summary>
        public uint HexFileStartAddr
        {
            get { return _hexFileStartAddr; }
            set { _hexFileStartAddr = value; }
        }

        private uint _hexFileEndAddr;

        /// <summary>
        /// Highest data address seen. BootLoadCode reads buffer indices 0 through this value.
        /// </summary>
        public uint HexFileEndAddr
        {
            get { return _hexFileEndAddr; }
            set { _hexFileEndAddr = value; }
        }

        // Flag checked after each line to cancel reading the Hex file.
        private volatile bool FCancel;

        // Public Constructor
        public IntelHexFileParser()
        {
            // Clear Flags and set important values
            this.HexFileStartAddr = 0xffffffff; // By Default, Init this to all Ones.
            this.HexFileEndAddr = 0x00000000; // By Default, Init this to all Zeros.

            // initialize buffer
            _hexFileDataBuf = new List<byte>();

            return;
        }


        public void ClearDataBuf()
        {
            _hexFileDataBuf.Clear();
            _hexFileDataBuf.TrimExcess();
        }


        public byte GetByteFromBuf(int index)
        {
            return _hexFileDataBuf[index];
        }


        private void OnIntelHexFileEventHandler(IntelHexFileEventArgs aIntelHexFileEventArgs)
        {
            if (this.ProgressEvent != null)
            {
                ProgressEvent(this, aIntelHexFileEventArgs);
            }
        }

        public IntelHexFileEventHandler ProgressEvent;


        // LoadHexFile - Open up and read Intel Hex File
        // fileName - The "Intel Hex" File will have to be opened and read into 
        //            memory
        //
        // Returns false on a decode error or when cancelled
        //
        public bool LoadHexFile(string fileName)
        {
            //ProgressEvent reports the progress every time a line is read
            this.FCancel = false;
            using (StreamReader sReader = new StreamReader(fileName))
            {
                String line;
                int lineNum = 1;
                while ((line = sReader.ReadLine()) != null)
                {
                    if (!ReadHexFileLine(line, lineNum))
                    {
                        return false; // decode error
                    }

                    if (this.FCancel)
                    {
                        return false; // Processing Line aborted
                    }

                    //Progress Event Notification
                    this.OnIntelHexFileEventHandler(new IntelHexFileEventArgs(lineNum, IntelHexFileResults.Loaded));

                    lineNum++;

                }
            }
            return true;
        }


        private bool ReadHexFileLine(string line, int lineNum)
        {
            // The ':' is not counted, so ":LLAAAATT..CC" of length 2n + 1 gives n bytes. An empty
            // line throws on line[0].
            int lineLength = line.Length/2;
            byte[] lineBytes = new byte[lineLength];

            if (line[0] != ':')
                return false;

            for (int i = 0; i < lineLength; i++)
            {
                // Convert.ToByte throws FormatException on a non-hex pair.
                lineBytes[i] = Convert.ToByte(line.Substring(2*i+1, 2), 16);
            }
            
            byte recDataLen = lineBytes[0];
            // The record address is big-endian, high byte first.
            uint recStartAddress = lineBytes[1]*256u + lineBytes[2];
            byte recType = lineBytes[3];

            // Length Error
            if ((recDataLen + 4) > (lineLength))
                return false;

            // Check Sum Error
            byte calcCheckSum = 0x00;
            // The checksum byte is included, so a valid record adds up to zero modulo 256.
            foreach (byte byteInLine in lineBytes)
                calcCheckSum += byteInLine;
            if (calcCheckSum != 0)
                return false;

            // EOF Record
            if (recType == 0x01)
            {
                _upperSegBaseAddr = 0;
                return true;
            }

            // Extended Segment Address
            if (recType == 0x02)
            {
                // The segment value is shifted left by 4 bits: 0x1000 gives a base of 0x10000 for
                // the records that follow.
                _upperSegBaseAddr = (uint)((lineBytes[4] * 256 + lineBytes[5]) * 16);
                return true;
            }

            // Extended Linear Address
            if (recType == 0x04)
            {
                _upperSegBaseAddr = (uint)((lineBytes[4] * 256 + lineBytes[5]) << 16);
                return true;
            }

            // Start address and other non-data records carry no image bytes
            if (recType != 0x00)
                return true;

            // Combine Segment and Address
            recStartAddress += _upperSegBaseAddr;

                        // Data Records
            for (int i = 0; i < recDataLen; i++)
            {
                _hexFileDataBuf.Add(lineBytes[i + 4]);
                if (recStartAddress < this.HexFileStartAddr)
                    this.HexFileStartAddr = recStartAddress;
                if (recStartAddress > this.HexFileEndAddr)
                    this.HexFileEndAddr = recStartAddress;
                recStartAddress++;
            }

            return true;
        }

    }
}
