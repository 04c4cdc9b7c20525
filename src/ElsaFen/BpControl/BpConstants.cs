using System;

namespace ElsaFen.BpControl
{
    /// <summary>
    /// Framing constants for packets to and from the BP module.
    /// </summary>
    public static class smiPacketConstants
    {
        //for packets sent from BP modules
        public static readonly int cBpPacketData0Index = 2; //third character is the command action byte
        public static readonly int cBpReceiveMaxPacketLength = 124; //max Length of received packet from BP (message body).  
        public static readonly byte cBpReceivePacketStartCharacter = 0x3E;//'>' // begin a message body from a BP.

        public static readonly int cBufferSizeBpReceive = 700;  //A buffer to store BP received messages, that's processed by the applicaiton logic

        /// <summary>
        /// Handling several packets in one pass shortens the delay before responses.
        /// </summary>
        public static readonly int cMaxNumberPacketsToProcessSequentially = 4; //Process a couple of messages back to back, to have more responses with shorter delays

        public static readonly int cMaxPacketSizeBpToWorld = 70;
        public static readonly int cMaxPacketSizeWorldToBp = 20;
        public static readonly byte cPacketStartCharacterBpToWorld = 0x3E;//'>';  // begin a message from a BP.
        public static readonly byte cPacketStartCharacterWorldToBp = 0x3A;//':'; // begin a packet to a BP.
        /// <summary>
        /// Characters to the module are sent at least this many milliseconds apart.
        /// </summary>
        public static readonly int cPeriodMinimumPacketDelay = 10; // number of ms delay between any two characters sent on the PC serial port

    }

    /// <summary>
    /// Raised by command sending. tmdErrorSendBadCommand narrows it.
    /// </summary>
    class tmdErrorSendCommmand : SystemException
    {
        public tmdErrorSendCommmand(string aText)
            : base(aText)
        {
        }
    }

    class tmdErrorSendBadCommand : tmdErrorSendCommmand
    {
        public tmdErrorSendBadCommand(string aText)
            : base(aText)
        {
        }
    }

}
