using System;
using System.Text;
using ElsaFen.BpControl;

namespace TangoUI
{
  /// <summary>
  /// Protocol handler for the stress-test link. Commands are six bytes (five letters and '\n'),
  /// each followed by '\r', and replies are ASCII blocks ending in "ENDP", 0x04 and "\n\r".
  /// </summary>
  class tmdProtocolSolberel : tmdProtocolBase
  {
    /// <summary>
    /// Counts the trailing '\n', so a command is complete only when exactly this many bytes came
    /// before the '\r'.
    /// </summary>
    private  const int cCommandLength               = 6;

    // Fixed incomming serial commands
    //
    byte[]  FTxtSolberelExerciseMode                 = new byte[]  {(byte)'E', (byte)'X', (byte)'E', (byte)'R', (byte)'S', (byte)'\n' };
    byte[]  FTxtSolberelInit                         = new byte[]  {(byte)'I', (byte)'N', (byte)'I', (byte)'T', (byte)'C', (byte)'\n' };
    byte[]  FTxtSolberelStartBP                      = new byte[]  {(byte)'M', (byte)'E', (byte)'A', (byte)'S', (byte)'S', (byte)'\n' };
    byte[]  FTxtSolberelPostMode                     = new byte[]  {(byte)'P', (byte)'O', (byte)'S', (byte)'T', (byte)'S', (byte)'\n' };
    byte[]  FTxtSolberelRestMode                     = new byte[]  {(byte)'R', (byte)'E', (byte)'S', (byte)'T', (byte)'S', (byte)'\n' };
    byte[]  FTxtSolberelGetSpO2                      = new byte[]  {(byte)'S', (byte)'P', (byte)'O', (byte)'2', (byte)'S', (byte)'\n' };
    byte[]  FTxtSolberelStopBP                       = new byte[]  {(byte)'T', (byte)'E', (byte)'S', (byte)'T', (byte)'S', (byte)'\n' };

    private int FNextCommandCharacterIndex          = 0;
    /// <summary>
    /// Room beyond the command length lets longer lines be stored without overrunning, and the
    /// index wraps to 0 when the buffer is full.
    /// </summary>
    byte[]  FCommandBuffer                          = new byte[cCommandLength + 4];

    private byte []    FCurrentBp                   = null; // bytes from current bp to send
    /// <summary>
    /// Sent as the first reply byte of every reading, so a reading always carries the last phase
    /// the stress system selected. It starts in rest mode.
    /// </summary>
    private byte    FCurrentMode                    = (byte)'R';  // current mode being used

    // created once, and sent as is
    private readonly byte[] FInitString             = null; // pre bp reading

    // Spo2 information
    //
    private byte[]  FSpO2String                     = null;
    private int     FSpO2Value                      = 0;


    // When in BP Mode we only accept lines of this length...
    //
    private readonly int cMaxAllowableCharactersToProcess = 20;

    public tmdProtocolSolberel()
    {
      string lInitString;

      // Sent unchanged every time; the three zero lines hold the places the reading fields use.
      lInitString = "INITS\n\r" +
        "00000\n\r" +
        "00000\n\r" +
        "00000\n\r" +
        "ENDP" + (char)4 + "\n\r";
      FInitString = Encoding.ASCII.GetBytes(lInitString);

      // Starts as "S:0000%\n\r" and is rebuilt only when the reported value changes.
      lInitString = string.Format("S:{0:d4}%\n\r", FSpO2Value);
      FSpO2String = Encoding.ASCII.GetBytes(lInitString);

    }

    public override void ResetInputBuffer()
    {
      // Drops any partly received command along with the base buffer, so the next byte starts a
      // fresh command.
      base.ResetInputBuffer();
      FNextCommandCharacterIndex = 0;
    }

    /// <summary>
    /// Compares only the first cCommandLength bytes; both arrays must hold at least that many.
    /// </summary>
    private bool IsSolberelCommandMatch(byte[] aCommand, byte[] aCommandBuffer)
    {
      int lIdx;

      for (lIdx = 0; lIdx < cCommandLength; lIdx++)
        if (aCommand[lIdx] != aCommandBuffer[lIdx])
          return false;

      return true;
    }

    public override void ProcessCharacters(uint aCount, byte[] aNewCharacters)
    {
      // The base class sees every block, even one rejected below.
      base.ProcessCharacters(aCount, aNewCharacters);
      uint lIdx;

      // A block over 20 bytes in one call is dropped whole, along with any command already partly
      // received.
      if ((uint)cMaxAllowableCharactersToProcess < aCount)
      {
        // Most likely gibberish, so discard it...
        FNextCommandCharacterIndex = 0;
        return;
      }

      if (false == IsBpScreen())
      {
        // Not on the correct screen to accept commands, so just return...
        //
        FNextCommandCharacterIndex = 0;
        return;
      }

      for (lIdx = 0; lIdx < aCount; lIdx++)
      {
        // Clears bit 7 so a parity bit set by the line does not stop a command from matching.
        byte lByte = (byte)(((uint) aNewCharacters[lIdx]) & 0x7F);

        if ('\r' == lByte)
        {// Commands are terminated with an \r\n
          // The '\r' must come right after the sixth byte, which must be '\n', so "MEASS\n\r" is
          // accepted and "MEASS\r" is not.
          if (cCommandLength == FNextCommandCharacterIndex && (byte)'\n' == FCommandBuffer[cCommandLength - 1])
          {// A command we're interested in.
            // While the tester is in stat mode, only TESTS gets through, so the stress system can
            // still abort.
            if (IsStatMode() == false || IsSolberelCommandMatch(FTxtSolberelStopBP, FCommandBuffer)) // Ignore commands unless tester is off.
            {
              // The first letter only picks the case; each case still checks the full command, so
              // an unknown word with a known first letter does nothing.
              switch (FCommandBuffer[0])
              {
                case (byte)'N':// not supported
                  break;

                case (byte)'O':// not supported
                  break;

                case (byte)'Q':// not supported
                  break;

                case (byte)'E': // EXERS
                  if (IsSolberelCommandMatch(FTxtSolberelExerciseMode, FCommandBuffer))
                    FCurrentMode = (byte)'E';
                  break;

                case (byte)'M':// MEASS - StartBP
                  if (IsSolberelCommandMatch(FTxtSolberelStartBP, FCommandBuffer))
                  {
                    Program.FMainForm.StressSystemStartBp();
                  }
                  break;

                case (byte)'I':// INITC - INIT
                  if (IsSolberelCommandMatch(FTxtSolberelInit, FCommandBuffer))
                  {
                    Program.FMainForm.StressSystemSetWantInit(false);
                  }
                  break;

                case (byte)'P':// POSTS - post mode
                  if (IsSolberelCommandMatch(FTxtSolberelPostMode, FCommandBuffer))
                    FCurrentMode = (byte)'P';

                  break;

                case (byte)'R':// RESTS - rest mode
                  if (IsSolberelCommandMatch(FTxtSolberelRestMode, FCommandBuffer))
                    FCurrentMode = (byte)'R';
                  break;

                case (byte)'S':// SPO2S - SpO2 readings from the SpO2 Manager
                  if (IsSolberelCommandMatch(FTxtSolberelGetSpO2, FCommandBuffer))
                  {
                    // The command is asking for the SpO2 value to be sent back.
                    //
                    int lSpO2Value = Program.FMainForm.GetSpO2Value();
                    // Builds the reply only when the value changes. For example, 97 gives
                    // "S:0097%\n\r".
                    if (FSpO2Value != lSpO2Value)
                    {
                      FSpO2Value = lSpO2Value;
                      string lInitString = string.Format("S:{0:d4}%\n\r", FSpO2Value);
                      FSpO2String = Encoding.ASCII.GetBytes(lInitString);
                    }
                    SendToWorld(0, (uint)FSpO2String.Length, FSpO2String);                   
                  }
                  break;

                case (byte)'T': // 'TESTS' - StopBP (AbortBP)
                  if (IsSolberelCommandMatch(FTxtSolberelStopBP, FCommandBuffer))
                  {
                    Program.FMainForm.StressSystemAbortBp();
                    // Asks for the init string again after an abort, the reverse of what INITC
                    // does.
                    Program.FMainForm.StressSystemSetWantInit(true);
                  }
                  break;
              }

            }
          }
          // Any '\r' ends the line, so a mismatched or ignored command never carries over into the
          // next one.
          FNextCommandCharacterIndex = 0;
          continue;
        }

        // save the characters in the circular buffer
        //
        if (FCommandBuffer.Length == FNextCommandCharacterIndex)
          FNextCommandCharacterIndex = 0;

        FCommandBuffer[FNextCommandCharacterIndex] = lByte;
        FNextCommandCharacterIndex++;

      }
    }


    private int GetSolberelBpQuality(smiBpReading aBp)
    {
      return 0;
    }

    private int StoreBpReading(smiBpReading aBp)
    {
      int lQual = GetSolberelBpQuality(aBp);
      string lMessage;

      if (true == IsGoodBp(aBp))
      {
        // For example, mode 'E' with 120/80/72 gives "0000E\n\r00120\n\r00080\n\r00072\n\rENDP"
        // followed by 0x04 and "\n\r".
        lMessage = string.Format("0000{0}\n\r0{1:d4}\n\r0{2:d4}\n\r0{3:d4}\n\rENDP" + (char)4 + "\n\r",
                                  System.Convert.ToChar(FCurrentMode), aBp.SystolicReading.RawValue, aBp.DiastolicReading.RawValue, aBp.HeartRateReading.RawValue);
      }
      else
      {
        // A reading that is not good keeps the same layout and mode, but all three values are sent
        // as 0.
        lMessage = string.Format("0000{0}\n\r0{1:d4}\n\r0{2:d4}\n\r0{3:d4}\n\rENDP" + (char)4 + "\n\r",
                                  System.Convert.ToChar(FCurrentMode), 0, 0, 0);
      }

      // Replaces the stored reply, so whatever is sent next reflects this reading.
      FCurrentBp = Encoding.ASCII.GetBytes(lMessage);

      return FCurrentBp.Length;
    }

    // Store (pad/wipe out) data in the comm buffer with an invalid reading
    // so next time we send data to the comm buffer it does not send back
    // the previous reading
    //
    public override int ClearCurrentBpReading()
    {
      smiBpReading lBp = new smiBpReading();
      return StoreBpReading(lBp);
    }

    public override void SetNewBp(smiBpReading aBp, bool aIsFromAbort)
    {
      // Must run first, because it sets FCurrentBp, which is sent on the next line.
      StoreBpReading(aBp);
      SendToWorld(0, (uint)FCurrentBp.Length, FCurrentBp);
    }

    public override void SendInitString()
    {
      // The base handling runs before the Solberel init block is written.
      base.SendInitString();
      SendToWorld(0, (uint)FInitString.Length, FInitString);
    }

  }

}
