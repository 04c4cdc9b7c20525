using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.WindowsCE.Forms;

using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;

namespace TangoUI
{
  public partial class MainForm : TangoMdBase
  {

    #region Private fields and methods

    /// <summary>
    /// Allow for special condition when the inflation pressure was too low.
    /// </summary>
    /// <param name="aBpReading"></param>
    /// <returns></returns>
    private int GetInflationTooLowErrorStatus(smiBpReading aBpReading)
    {
      // Maps a Dual Cuff reading with error code 7 to 7, 9, 3 or 0. Zero means the reading is no
      // longer treated as an error.
      Boolean lIsBeatAboveNoise = false;
      Boolean lIsTimeOut = false;
      int lErrorCode = 0;

      // check codes that are more important than an inflation out of range:
      // pulse not found or irregular, MC leakage
      if ((aBpReading.FTestCodes[0] & 0x04) != 0
        || (aBpReading.FTestCodes[1] & 0x18) != 0
        || (aBpReading.FTestCodes[2] & 0x0A) != 0)
      {
        lIsBeatAboveNoise = true;
      }
      // check codes that are more important than an inflation out of range:
      // DUMP valve leakage, adult valve leakage
      if ((aBpReading.FTestCodes[0] & 0x80) != 0
        || (aBpReading.FTestCodes[1] & 0x01) != 0)
      {
        lIsTimeOut = true;
      }

      // Error 7 is kept only when no higher-priority condition is flagged, the inflation flag is
      // set, and the study already holds at least one reading. On the first reading of a study, an
      // inflation-too-low flag alone never produces 7.
      if (!lIsBeatAboveNoise
        && !lIsTimeOut
        && (aBpReading.FTestCodes[1] & 0x20) != 0
        && FStudyInfo.BpReadings.Count > 0
        && (aBpReading.FTestCodes[2] & 0xE0) == 0
        && (aBpReading.FTestCodes[4] & 0x6C) == 0)
      {
        lErrorCode = 7;  // inflation too low
      }

      // The fallback checks run only when 7 was not chosen. Hardware failure (9) outranks out of
      // range (3).
      if (lErrorCode == 0)
      {
        // is DUMP valve leakage or Device hardware failure
        if ((aBpReading.FTestCodes[1] & 0x06) != 0)
        {
          lErrorCode = 9;
        }
        else if (aBpReading.SystolicReading.IsOutOfRange
          || aBpReading.HeartRateReading.IsOutOfRange
          || (!aBpReading.IsSysOnly && aBpReading.DiastolicReading.IsOutOfRange))
        {
          lErrorCode = 3;  // bp is out of range and confidence level is below required level
        }
      }

      return lErrorCode;
    }

    /// <summary>
    ///  Convert the testbyte flags from a reading to a PBHA Error.
    /// </summary>
    /// <param name="aBpReading"></param>
    /// <returns></returns>
    private int GetPreBlockedHoseAusErrorCodeFromTestCodes(smiBpReading aBpReading)
    {
      // Zero means no test flag matched. The caller passes that back into IsReadingError, where a
      // zero code leads to the no-error branch.
      int lErrorCode = 0;

      if (aBpReading.SystolicReading.IsOutOfRange
        || aBpReading.HeartRateReading.IsOutOfRange
        || (!aBpReading.IsSysOnly && aBpReading.DiastolicReading.IsOutOfRange))
      {
        lErrorCode = 3;  // bp is out of range and confidence level is below required level
      }
      // is DUMP valve leakage or Device hardware failure
      if ((aBpReading.FTestCodes[1] & 0x06) != 0)
      {
        lErrorCode = 9;
      }
      // is NO pulsations
      if ((aBpReading.FTestCodes[0] & 0x08) != 0
        || ((aBpReading.FTestCodes[1] & 0x20) != 0 && !aBpReading.IsSysOnly))
      {
        lErrorCode = 7;
      }
      // is contaminated cuff
      if ((aBpReading.FTestCodes[2] & 0x80) != 0)
      {
        lErrorCode = 4;
      }
      // is ADULT valve leakage
      if ((aBpReading.FTestCodes[4] & 0x08) != 0)
      {
        lErrorCode = 5;
      }
      // is infinite expansible cuff
      if ((aBpReading.FTestCodes[4] & 0x20) != 0)
      {
        lErrorCode = 6;
      }
      // is irregular pulse
      if ((aBpReading.FTestCodes[2] & 0x02) != 0)
      {
        lErrorCode = 2;
      }
      // This only applies when irregular pulse was the final result. A reading with flags for both
      // irregular pulse and insufficient pulse or MC leakage ends up as 6, not 2.
      if (lErrorCode == 2)
      {
        // insufficient pulse or MC leakage
        if ((aBpReading.FTestCodes[4] & 0x40) != 0 || ((aBpReading.FTestCodes[0] & 0x01) != 0 && !aBpReading.IsSysOnly))
        {
          lErrorCode = 6;  // insufficient pulse or MC leakage 
        }
      }
      // low frequency (<5 beats)
      if ((aBpReading.FTestCodes[1] & 0x08) != 0)
      {
        lErrorCode = 1;
      }
      // low frequency (<5 beats) and insufficient pulse
      if ((aBpReading.FTestCodes[1] & 0x08) != 0
        && (aBpReading.FTestCodes[4] & 0x40) != 0)
      {
        // This must stay after the plain low frequency check so that it can upgrade 1 to 8 when
        // the insufficient pulse flag is also set.
        lErrorCode = 8;
      }

      return lErrorCode;
    }

    /// <summary>
    ///  This routine takes a result reading, it returns true if this is an invalid
    ///  or unusable reading.
    /// </summary>
    /// <param name="aBpReading"></param>
    /// <returns></returns>
    private bool IsReadingError(smiBpReading aBpReading)
    {
      // A reading with zero systolic and zero diastolic is always reported as an error. Codes 0
      // and 3 are moved into the 1000 range so that the message lookup does not treat them as a
      // valid or merely unconfident reading.
      if (aBpReading.Systolic == 0 && aBpReading.Diastolic == 0)
      {
        if (aBpReading.ErrorCode == 0)
        {
          aBpReading.ErrorCode = 1000; // can't happen
        }
        else if (3 == aBpReading.ErrorCode)
        {
          aBpReading.ErrorCode = 1003; // can't happen
        }
        return true;  // if there is no data, it is an error.
      }

      // Dual Cuff section.  Since so many more error conditions are possible, there is a span of
      // error conditions that all map to a software generic "out of range" situation.  If we are
      // in Dual Cuff mode and it is listed as out of range, we look deeper into the test codes to
      // see what actually happened and map that back out to one of the recognized Dual Cuff errors.
      if (aBpReading.IsDka && 85 == aBpReading.ErrorCode)
      {
        // With fewer than 5 beats the code stays at 85 and the reading is treated as unusable
        // without remapping.
        if (aBpReading.FTestCodes[smiBpReading.cTestCodeByteIndexBeatCount] < 5)
        {
          return true;  // Insufficient Pulse & MC Leakage section - fake an unusable reading
        }
        aBpReading.ErrorCode = GetPreBlockedHoseAusErrorCodeFromTestCodes(aBpReading);
        // After remapping, a result of 85 cannot come out of
        // GetPreBlockedHoseAusErrorCodeFromTestCodes, because that method only returns 0 to 9.
        // This check therefore only guards against future changes to the mapping.
        if (85 == aBpReading.ErrorCode)
        {
          return true;  // not enough info to map back to a new error code
        }
        // recursive just to stay in sync with subsequent code.  It either sends back an error
        // code no matter what mode it is in, or an empty no-ossie code
        return IsReadingError(aBpReading);
      }
      // GetInflationTooLowErrorStatus may set the code to 0. In that case the code falls through
      // to the final return, which reports the reading as usable.
      if (aBpReading.IsDka && 7 == aBpReading.ErrorCode)
      {
        aBpReading.ErrorCode = GetInflationTooLowErrorStatus(aBpReading);
      }
      else if (aBpReading.IsDka && 2 == aBpReading.ErrorCode)
      {
        // force out an unusable reading status when the reading is not usable, makes SUTL cease
        // while allowing SAT to repeat in DualCuff mode
        if (BpReadingEvaluation.CheckIsReadingUsable(aBpReading))
        {
          // A usable code 2 reading is accepted but marked unsure. DisplayReceivedBpReading
          // flashes the mode text when Unsure is nonzero.
          aBpReading.Unsure = 2;
          aBpReading.ErrorCode = 0;
          return false;
        }
        return true;
      }
      else if (aBpReading.ErrorCode == 0)
      {
        // Code 2 Section
        // Occasionally, we get a "no-ossie" result.  It has no error code, but still came back with
        // no systolic/diastolic/heart rate.  The message box is supposed to give instructive
        // information based on the exact error we received.  For the no error with zero result, we
        // just treat it as an error code 2 - "BP unusable".  In either project mode.
        if (aBpReading.IsDka && (aBpReading.FTestCodes[2] & 0x20) != 0)
        {
          aBpReading.ErrorCode = 86;
          return true;  // if contaminated, then it's an error.
        }
        // Single cuff and Dual Cuff modes test different flag bytes for the same condition. Both
        // map to error 86.
        if (!aBpReading.IsDka && (aBpReading.FTestCodes[1] & 0x08) != 0)
        {
          aBpReading.ErrorCode = 86;
          return true;  // if contaminated, then it's an error.
        }
        return false;
      }
      // This is the old way to map codes to a driver reading.  It is left for SUTLs and normal
      // dual cuff mode.
      else if (3 == aBpReading.ErrorCode)
      {
        return false;  // unconfident but valid bp
      }
      // Any code not handled above, including a code of 9 or 7 left by the remapping, makes the
      // reading unusable.
      return (0 == aBpReading.ErrorCode) ? false : true;  // any other errors means that bp is unusable.

    }

    /// <summary>
    /// Get from a reading the most severe out of range alarm and set it in that
    /// reading.  Also update any global alarm data that might need it.
    /// </summary>
    /// <param name="aReading"></param>
    /// <returns></returns>
    private TCurrentAlarmState GetAlarmState(smiReadingValue aReading)
    {
      if (aReading == null)
      {
        return TCurrentAlarmState.curralarmNone;
      }
      if (!aReading.IsAlarmed)
      {
        return TCurrentAlarmState.curralarmNone;
      }
      if (aReading.IsAlarmedLow)
      {
        return TCurrentAlarmState.curralarmLow;
      }
      return TCurrentAlarmState.curralarmHigh;
    }

    /// <summary>
    /// Add a new alarm element to the string builder of all current alarm
    /// elements.  Account for changing values between various alarms (high/low) as well.
    /// </summary>
    /// <param name="aAlarmText">StringBuilder object that receives this alarm.</param>
    /// <param name="aAlarmItem">Alarm passed in as a string.</param>
    /// <param name="aThisAlarmState">Is this a high or low alarm.</param>
    private void AddAlarmItem(ref StringBuilder aAlarmText, string aAlarmItem, TCurrentAlarmState aThisAlarmState)
    {
      if (aAlarmText == null)
      {
        aAlarmText = new StringBuilder(aAlarmItem);
      }
      else
      {
        // The high/low word is written only when the alarm direction changes between items, so
        // that items sharing a direction also share one suffix. Example: systolic high followed by
        // heart rate low produces "Systolic High, Heart rate". The final "Low" is added by the
        // caller.
        if (aThisAlarmState != FCurrentAlarmState && 0 != (int)FCurrentAlarmState)
        {
          if (TCurrentAlarmState.curralarmLow == FCurrentAlarmState)
          {
            aAlarmText.Append(" " + tmdCommonText.AlarmMessageLow);
          }
          else
          {
            aAlarmText.Append(" " + tmdCommonText.AlarmMessageHigh);
          }
        }
        aAlarmText.Append(", " + aAlarmItem);
      }
      // The caller relies on this to know the direction of the last item when it appends the
      // closing suffix.
      FCurrentAlarmState = aThisAlarmState;
    }

    /// <summary>
    /// Builds the out of range big bolded message that is displayed for each
    /// out of range reading.
    /// </summary>
    /// <param name="aBpReading">Input text.</param>
    /// <returns>StringBuilder containing appropriate text</returns>
    public string GetOORAlarmText(smiBpReading aBpReading)
    {
      bool lSystolicOor = aBpReading.SystolicReading.IsOutOfRange;
      bool lDiastolicOor = !aBpReading.IsSysOnly && aBpReading.DiastolicReading.IsOutOfRange;

      if (lSystolicOor)
      {
        if (lDiastolicOor)
        {
          // When both values are out of range, the direction of the systolic value decides whether
          // both limits are shown as maximums or as minimums.
          if ((aBpReading).SystolicReading.cValueRangeMaximum < (aBpReading).SystolicReading.RawValue)
          {
            return string.Format(tmdCommonText.OorMessageFormatBpHigh,
              smiPressureSupport.PressureValueToString((aBpReading).SystolicReading.cValueRangeMaximum),
              smiPressureSupport.PressureValueToString((aBpReading).DiastolicReading.cValueRangeMaximum),
              smiPressureSupport.PressureUnitText);
          }
          else
          {
            return string.Format(tmdCommonText.OorMessageFormatBpLow,
              smiPressureSupport.PressureValueToString((aBpReading).SystolicReading.cValueRangeMinimum),
              smiPressureSupport.PressureValueToString((aBpReading).DiastolicReading.cValueRangeMinimum),
              smiPressureSupport.PressureUnitText);
          }
        }
      }
      if (lSystolicOor)
      {
        if ((aBpReading).SystolicReading.cValueRangeMaximum < (aBpReading).SystolicReading.RawValue)
        {
          return string.Format(tmdCommonText.OorMessageFormatSysHigh,
            smiPressureSupport.PressureValueToString((aBpReading).SystolicReading.cValueRangeMaximum),
            smiPressureSupport.PressureUnitText);
        }
        else
        {
          return string.Format(tmdCommonText.OorMessageFormatSysLow,
            smiPressureSupport.PressureValueToString((aBpReading).SystolicReading.cValueRangeMinimum),
            smiPressureSupport.PressureUnitText);
        }
      }
      else if (lDiastolicOor)
      {
        if ((aBpReading).DiastolicReading.cValueRangeMaximum < (aBpReading).DiastolicReading.RawValue)
        {
          return string.Format(tmdCommonText.OorMessageFormatDiaHigh,
            smiPressureSupport.PressureValueToString((aBpReading).DiastolicReading.cValueRangeMaximum),
            smiPressureSupport.PressureUnitText);
        }
        else
        {
          return string.Format(tmdCommonText.OorMessageFormatDiaLow,
            smiPressureSupport.PressureValueToString((aBpReading).DiastolicReading.cValueRangeMinimum),
            smiPressureSupport.PressureUnitText);
        }
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Called to update a particular reading to see if it is outside a high high or low low
    /// alarm threshold value.
    /// </summary>
    private bool CheckIsAlarmed(smiReadingValue aReading, tmdSettingIntValue aLowAlarm, tmdSettingIntValue aHighAlarm)
    {
      // Undefined or zero values never raise an alarm. A limit of 0 means that limit is switched
      // off.
      if ((smiReading.sTextValueUndefined == aReading.ToString()) || (0 == aReading.Value))
      {
        return false;
      }
      if ((0 != aLowAlarm.CurrentIntValue) && (aReading.Value < aLowAlarm.CurrentIntValue))
      {
        // The flags are only ever set here, never cleared, so a reading keeps any alarm state it
        // already had.
        aReading.IsAlarmed = true;
        aReading.IsAlarmedLow = true;
      }
      if ((0 != aHighAlarm.CurrentIntValue) && aReading.Value > aHighAlarm.CurrentIntValue)
      {
        aReading.IsAlarmed = true;
      }
      return aReading.IsAlarmed;
    }

    /// <summary>
    /// Based on user settings, check a particular reading for the alarm conditions it has
    /// the potential to meet.  Advisory only, not a reportable condition.
    /// </summary>
    private void CheckReadingForAlarms(smiBpReading aBpReading, int aLastSystolicValue, bool aUpdateAlarmText)
    {
      CheckIsAlarmed(aBpReading.SystolicReading, Program.FAppSettings.FAlarmSystolicLow, Program.FAppSettings.FAlarmSystolicHigh);
      CheckIsAlarmed(aBpReading.DiastolicReading, Program.FAppSettings.FAlarmDiastolicLow, Program.FAppSettings.FAlarmDiastolicHigh);
      CheckIsAlarmed(aBpReading.HeartRateReading, Program.FAppSettings.FAlarmHeartRateLow, Program.FAppSettings.FAlarmHeartRateHigh);

      // A drop alarm requires an earlier systolic value and a drop setting other than index 0.
      // Example: limit 20, previous 140, current 115 gives a drop of 25, which is greater than 20,
      // so the alarm is set.
      if (0 < aLastSystolicValue)
      {
        if (Program.FAppSettings.FAlarmSystolicDrop.CurrentIndex != 0)
        {
          aBpReading.IsAlarmSystolicDrop = Program.FAppSettings.FAlarmSystolicDrop.CurrentIntValue < aLastSystolicValue - aBpReading.Systolic;
        }
        else
        {
          aBpReading.IsAlarmSystolicDrop = false;
        }
      }
      else
      {
        aBpReading.IsAlarmSystolicDrop = false;
      }

      if (!aUpdateAlarmText)
      {
        return;
      }

      // FCurrentAlarmState carries the direction between AddAlarmItem calls, so it must be reset
      // before the first item.
      FCurrentAlarmState = TCurrentAlarmState.curralarmNone;
      StringBuilder lAlarmText = null;

      if (aBpReading.SystolicReading.IsAlarmed)
      {
        AddAlarmItem(ref lAlarmText, tmdCommonText.AlarmMessageSystolic, GetAlarmState(aBpReading.SystolicReading));
      }

      // Only do something if this is a normal BP.
      if (!aBpReading.IsSysOnly && aBpReading.DiastolicReading.IsAlarmed)
      {
        AddAlarmItem(ref lAlarmText, tmdCommonText.AlarmMessageDiastolic, GetAlarmState(aBpReading.DiastolicReading));
      }
      if (aBpReading.HeartRateReading.IsAlarmed)
      {
        AddAlarmItem(ref lAlarmText, tmdCommonText.AlarmMessageHeartRate, GetAlarmState(aBpReading.HeartRateReading));
      }

      if (lAlarmText != null)
      {
        if (TCurrentAlarmState.curralarmHigh == FCurrentAlarmState)
        {
          lAlarmText.Append(" " + tmdCommonText.AlarmMessageHigh);
        }
        else if (TCurrentAlarmState.curralarmLow == FCurrentAlarmState)
        {
          lAlarmText.Append(" " + tmdCommonText.AlarmMessageLow);
        }
        // The state is reset so that the systolic drop item added next does not write a high/low
        // word in front of itself.
        FCurrentAlarmState = TCurrentAlarmState.curralarmNone;
      }

      if (aBpReading.IsAlarmSystolicDrop)
      {
        AddAlarmItem(ref lAlarmText, tmdCommonText.AlarmMessageSysDrop, TCurrentAlarmState.curralarmNone);
      }

      if (lAlarmText == null)
      {
        FScreen.SetBpStatusText(string.Empty);
      }
      else
      {
        FScreen.SetBpStatusText(lAlarmText.ToString());
      }
    }
    
    /// <summary>
    /// Stat mode timer.
    /// </summary>
    private void RestartStatModeTimer()
    {
      // The timer period runs 50 ms longer than FRequiredSecondsBetweenStatBps, which is 2 s or 10
      // s. The extra margin lets the timer fire after the required gap has fully passed.
      uint lSecondTime = (FIsSysOnly ? 2050u : 10050u);
      FRequiredSecondsBetweenStatBps = (FIsSysOnly ? 2u : 10u);
      FTimerBpInterval.Restart(lSecondTime);
    }

    /// <summary>
    /// Stat mode flash interval.
    /// </summary>
    private void DoStatModeFlash(Object state)
    {
      // While a user message is shown, flashing is paused and checked again every 500 ms.
      if (Program.FUserMessage != null)
      {
        FTimerStatModeFlash.Change(500, System.Threading.Timeout.Infinite);
        return;
      }
      // When stat mode has ended, the values are left visible and the timer is stopped.
      if (!FIsStatMode)
      {
        FIsStatModeBpDisplayed = true;
        FScreen.ShowSystolicDiastolicAndMapValues();
        FTimerStatModeFlash.Change(Timeout.Infinite, Timeout.Infinite);
      }
      else if (FIsStatModeBpDisplayed)
      {
        FIsStatModeBpDisplayed = false;

        // Need to hide graph, but only if in a mode that even runs a graph (Elsafen Oscillometric)
        FScreen.HideSysDiaMap(!FIsBpDisplayGraph || !FBpControl.IsBpInProgress());
        // The values are hidden for 500 ms and shown for 1000 ms.
        FTimerStatModeFlash.Change(500, Timeout.Infinite);
      }
      else
      {
        FIsStatModeBpDisplayed = true;
        FScreen.ShowSystolicDiastolicAndMapValues();
        FTimerStatModeFlash.Change(1000, Timeout.Infinite);
      }
      FIsNeedScreenRedraw = true;
    }

    /// <summary>
    /// Used when actively including a procedure to abort BP due to timeout, 
    /// attendant error, etc.
    /// </summary>
    private void StopWaitingForBpResult()
    {
      FIsWaitingForBpResult = false;
      tmrForceGetBpData.StopTiming(false);
    }

    /// <summary>
    /// If any user messages are ever able to be dismissed while still in effect,
    /// then we need to clear the message at this time.
    /// </summary>
    private void ClearUserMessage()
    {
      FCurrentMessageBoxInfo.Title = string.Empty;
    }


    /// <summary>
    /// Reading Interrupt
    /// </summary>
    private void DoOnBpReadingReceived(object sender, System.EventArgs e)
    {
      // The reading is drawn into the shared screen buffer, which libgdiplus can't draw from two
      // threads at once: the BP thread hands it to the UI thread.
      if (InvokeRequired)
      {
        Invoke(new EventHandler(DoOnBpReadingReceived), sender, e);
        return;
      }
      // This only extends a countdown that has less than one minute left. A stopped countdown at 0
      // is never started here.
      if (FSecondsToNewPatientPrompt > 0 && FSecondsToNewPatientPrompt < cOneMinuteSecondCount)
      {
        FSecondsToNewPatientPrompt = cOneMinuteSecondCount;  // If the reading comes in just shortly before the new patient 
                                                            // prompt, show the new patient prompt for another 60 seconds.
      }
      // While the abort timer is running, incoming readings are ignored.
      if (!FTimerIsAbortingBp.IsExpired())
      {
        return;
      }
      ClearUserMessage();
      StopWaitingForBpResult();

      if (FBpControl.BpReading.IsNew)
      {
        RestartUserActivityTimer();
        FScreen.ShowDiastolicLabel();
        this.Invoke(new MethodInvoker(UnshrinkBpDisplay));
        FBpControl.BpReading.IsDka = FIsDkaMode;
        if (Program.FIsDemoMode)
        {
          if (FIsDkaMode)
          {
            FBpControl.BpReading.BpType = enumBpType.DemoDKA;
          }
          else
          {
            FBpControl.BpReading.BpType = enumBpType.DemoOsc;
          }
        }
        else
        {
          if (FIsDkaMode)
          {
            FBpControl.BpReading.BpType = enumBpType.DKA;
          }
          else
          {
            FBpControl.BpReading.BpType = enumBpType.Oscillometric;
          }
        }
        // The reading is copied so that it does not change when FBpControl.BpReading is reused for
        // the next measurement.
        FLastReceivedBpReading = new smiBpReading(FBpControl.BpReading);  // save the reading
        FLastReceivedBpReading.IsSysOnly = FIsInProgressBpSysOnly;
        // An empty study means a new patient, so reading numbering starts again at 1.
        FLastReceivedBpReading.IsNewPatent = FStudyInfo.BpReadings.Count == 0;
        if (FLastReceivedBpReading.IsNewPatent)
        {
          FCurrentReadingNumber = 0;
        }
        FCurrentReadingNumber++;
        FLastReceivedBpReading.ReadingNumber = FCurrentReadingNumber;
        SetDisplayToSysOnly(FIsInProgressBpSysOnly, true);
        // Clearing IsNew prevents the same reading from being handled twice when the event fires
        // again.
        FBpControl.BpReading.IsNew = false;
        FIsNeedDisplayBpReading = true;
      }
    }

    /// <summary>
    /// For dual cuff mode, reading messages can come in without the accompanying data to support
    /// them.  After every message type that requests this data, check to see if it is there and
    /// turn off the request if it is already in hand.  Returns false if header data is not there
    /// and is required.  Returns true if header data is needed and is there or if this is not one
    /// of the header data required messages.
    /// </summary>
    /// <param name="aBpReading"></param>
    /// <returns></returns>
    private bool IsNeedHeaderDataForDisplay(smiBpReading aBpReading)
    {
      // in dual cut mode, the fetch header flags always turn themselves off.  Since we don't
      // overwrite the error code for bad data, we copy the results to the reading data and
      // test that reading data for any missing structure component.          
      if (2 == aBpReading.ErrorCode)
        return true;
      else
        return false;
    }



    /// <summary>
    /// Hide especially for the alarm symbol.
    /// </summary>
    private void HideAlarmSymbol(bool aWantForceRedraw)
    {
      FIsAlarmSymbolDisplayed = false;
      HideSymbol(FScreen.AlarmSymbolBounds, aWantForceRedraw);
    }

    /// <summary>
    /// Hide all alarm symbols and need to redraw the screen.
    /// </summary>
    private void HideAllAlarmSymbols(bool aWantForceRedraw)
    {
      HideAlarmSymbol(aWantForceRedraw);
      HideSilenceSymbol(aWantForceRedraw);
    }

    /// <summary>
    /// Show the particular symbol passed in properly on the main screen.
    /// </summary>
    private void ShowSymbol(Bitmap aBitmap, int aX, int aY)
    {
      if (aBitmap == null)
      {
        return;
      }
      Program.FOffscreen.FBufferGraphics.DrawImage(aBitmap, aX, aY);
      // Sometimes C# hides these Graphics objects behind a disposable wrapper, so this is
      // added just to more cleanly read the C#-recommended coding habit
      using (Graphics lGraphics = this.CreateGraphics())
      {
        Rectangle lBoundary = new Rectangle(aX, aY, aBitmap.Width, aBitmap.Height);
        lGraphics.DrawImage(Program.FOffscreen.FBufferBitmap, lBoundary, lBoundary, GraphicsUnit.Pixel);
      }
    }

    /// <summary>
    /// Cause the alarm symbol to "mute" itself.  Changes to the silence/mute symbol, 
    /// which disappears after a set time limit.
    /// </summary>
    private void ShowAlarmAcknowledgedSymbol()
    {
      FIsAlarmSymbolDisplayed = true;
      FIsSilenceSymbolDisplayed = true;

      Bitmap lSilenceSymbolArea = new Bitmap((Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("SilenceSymbol"));
      ShowSymbol(lSilenceSymbolArea, 79, 16);

      tmrResetSilenceSymbol.Interval = 7000;
      tmrResetSilenceSymbol.Enabled = true;
    }


    /// <summary>
    /// Test for alarm being displayed but not acknowledged (silenced with the button
    /// at the top of the screen).
    /// </summary>
    private void CheckForAlarmAcknowledgeNeeded()
    {
      if (FIsAlarmSymbolDisplayed && !FIsAlarmAlreadyAcknowledged)
      {
        FIsAlarmAlreadyAcknowledged = true;
        tmdBeeperControl.PlaySoundFromFile(null);
        ShowAlarmAcknowledgedSymbol();
      }
    }

    /// <summary>
    /// Show alarm symbol triggered by an alarm.
    /// </summary>
    private void ShowHighPriorityAlarmSymbol()
    {
      FIsAlarmSymbolDisplayed = true;
      FIsAlarmAlreadyAcknowledged = false;
      ShowSymbol((Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("AlarmSymbol"), 22, 16);
    }


    /// <summary>
    /// Reading showing if no error...
    /// </summary>
    private void DisplayReceivedBpReading()
    {
      if (FLastReceivedBpReading == null)
      {
        FIsNeedDisplayBpReading = false;
        return;
      }
      // For code 2, display waits until the header data has arrived. Returning here keeps
      // FIsNeedDisplayBpReading set, so the display is tried again later.
      if (IsNeedHeaderDataForDisplay(FLastReceivedBpReading))
      {
        if (FBpControl.gblBpFdrGetHeader || 0 == FBpControl.GetBpFdrStatus())
        {
          return;
        }
        if (128 == FBpControl.GetBpFdrStatus())
        {
          FLastReceivedBpReading.vSnr = FBpControl.GetBpFdrVsnr();
        }
      }

      // This is cleared before IsReadingError runs, because IsReadingError can change ErrorCode
      // and must not run twice on the same reading.
      FIsNeedDisplayBpReading = false;
      if (IsReadingError(FLastReceivedBpReading))
      {
        FScreen.ClearBpReading(FIsSysOnly);
        RedrawCenterScreenArea();
        DisplayReadingError(FLastReceivedBpReading);
        // The values are zeroed after DisplayReadingError, so the history stores an error entry
        // with no pressures.
        FLastReceivedBpReading.SystolicReading.Value = 0;
        FLastReceivedBpReading.DiastolicReading.Value = 0;
        FLastReceivedBpReading.HeartRateReading.Value = 0;
        FLastReceivedBpReading.Map = 0;
        Program.FBpHistory.Add(FLastReceivedBpReading);
        tmdBeeperControl.StartBeeper(BeepType.ReadingError);
        if (FIsStatMode)
        {
          RestartStatModeTimer();
        }
      }
      else
      {
        Program.FBpHistory.Add(FLastReceivedBpReading);
        if (0 != Program.FAppSettings.FBpResetAfterPeriod.CurrentIndex)
        {
          FTimerBpReset.Restart();
        }
        if (0 != Program.FAppSettings.FBpShrinkAfterPeriod.CurrentIndex)
        {
          FTimerBpShrink.Restart();
        }

        // The previous systolic value must be read before FLastSystolicValue is overwritten on the
        // next line. Readings that are errors never update it.
        CheckReadingForAlarms(FLastReceivedBpReading, FLastSystolicValue, true);
        FLastSystolicValue = FLastReceivedBpReading.Systolic;
        BeepType lNewState = BeepType.None;
        if (FLastReceivedBpReading.IsSysOnly)
        {
          if (FLastReceivedBpReading.SystolicReading.IsAlarmed || FLastReceivedBpReading.IsAlarmSystolicDrop)
          {
            lNewState = BeepType.ReadingAlarm;
          }
          else if (FLastReceivedBpReading.SystolicReading.IsOutOfRange)
          {
            lNewState = BeepType.ReadingOutOfRange;
          }
        }
        else
        {
          if (FLastReceivedBpReading.SystolicReading.IsAlarmed || FLastReceivedBpReading.DiastolicReading.IsAlarmed || FLastReceivedBpReading.IsAlarmSystolicDrop)
          {
            lNewState = BeepType.ReadingAlarm;
          }
          else if (FLastReceivedBpReading.SystolicReading.IsOutOfRange || FLastReceivedBpReading.DiastolicReading.IsOutOfRange)
          {
            lNewState = BeepType.ReadingOutOfRange;
          }
        }
        // A heart rate alarm outranks an earlier reading alarm only when the heart rate is out of
        // range. An out-of-range result is never downgraded to a plain alarm.
        if (FLastReceivedBpReading.HeartRateReading.IsAlarmed)
        {
          if (FLastReceivedBpReading.HeartRateReading.IsOutOfRange)
          {
            lNewState = BeepType.ReadingOutOfRange;
          }
          else if (lNewState != BeepType.ReadingOutOfRange)
          {
            lNewState = BeepType.ReadingAlarm;
          }
        }

        if (BeepType.None != lNewState)
        {
          tmdBeeperControl.StartBeeper(lNewState);
        }

        // graph out of range systolic bp's
        if (IsBpReadingGoodForGraph(FLastReceivedBpReading))
        {
          FStudyInfo.AddBpReading(FLastReceivedBpReading);  // last reading id set on reading received, added here
        }

        if (FLastReceivedBpReading.Unsure != 0)
        {
          BpControl.BpReading.Unsure = FLastReceivedBpReading.Unsure;
          FIsOscModeTextInverted = false;
          FOscModeFlashCount = 4;
          FTimerOscModeFlash.Restart(500u);
        }

        RedrawCenterScreenArea(FLastReceivedBpReading);

        if (BeepType.None != lNewState)
        {
          if (BeepType.ReadingAlarm == lNewState || BeepType.ReadingOutOfRange == lNewState)
          {
            ShowHighPriorityAlarmSymbol();
          }
        }
        if (FIsStatMode)
        {
          RestartStatModeTimer();
          FIsStatModeBpDisplayed = true;
          // The flash timer is created lazily on the first stat reading and reused after that.
          if (FTimerStatModeFlash == null)
          {
            FTimerStatModeFlash = new System.Threading.Timer(new TimerCallback(DoStatModeFlash), null, 1000, Timeout.Infinite);
          }
          else
          {
            FTimerStatModeFlash.Change(1000, Timeout.Infinite);
          }
        }

        if (FIsDkaMode)
        {
          FSecondsToNewPatientPrompt = cOneMinuteSecondCount;
        }
        else
        {
          FSecondsToNewPatientPrompt = cTenMinuteSecondCount;
        }
      }
      // Both the error path and the normal path end here, so the stress system receives every
      // reading. FLastReceivedBpReading must stay set until after SetNewBp.
      FStudyInfo.EndReading(true);
      if (Program.FStressSystem != null)
      {
        Program.FStressSystem.SetNewBp(FLastReceivedBpReading, false);
      }
      IsBpStartFromButtonPress = false;
      FIsNeedScreenRedraw = true;
      FLastReceivedBpReading = null;

    }

    /// <summary>
    /// Set brand logo to firware / safety version from module.
    /// </summary>
    private void SetBpModuleVersions(string aFirmwareVersion, string aSafetyVersion)
    {
      if (FSplashScreen != null)
      {
        FSplashScreen.ShowVersionInfo(aFirmwareVersion + " / " + aSafetyVersion);
      }
    }

    /// <summary>
    /// Received from module with firmware version. 
    /// </summary>
    private void DoOnBpVersionReceived(object sender, System.EventArgs e)
    {
      // If the firmware version is still empty, the request is sent again, either now while the
      // splash screen is up or later through the flags.
      FNeedSendGetVersionData = false;
      // Received from module, then "firmware / safety" version info. 
      // If device wasn't initialized - send request to get version later.
      if (string.IsNullOrEmpty(FBpControl.FirmwareVersion))
      {
        if (FSplashScreen != null)
        {
          StartGetBpFirmwareVersion();
          FNeedSendGetVersionData = true;
        }
        else
        {
          FNeedSendPrepGetVersion = true;
          FNeedSendGetVersionData = true;
        }
      }
      else
      {
        SetBpModuleVersions(FBpControl.FirmwareVersion, FBpControl.SafetyVersion);
      }
    }

    /// <summary>
    /// Called if a different project mode is needed with the hardware.
    /// </summary>
    private void LocalSetBpMode()
    {
      // Mode is asking for Dual CUFF functionality.
      SetBpMethod(FStressSystemWantDka);
      FIsNeedScreenRedraw = true;
    }
    private void LocalRedrawEntireScreen()
    {
      RedrawEntireScreen(true);
    }

    #endregion Private Fields and Methods

    #region StressSystem Callback Functions

    /// <summary>
    /// Set Brightness
    /// </summary>
    /// <param name="aNewBrightness"></param>
    public void SetBrightness(int aNewBrightness)
    {
      TangoHwSupport.SetLcdBrightness(aNewBrightness);
    }

    /// <summary>
    /// Clear user message box.
    /// </summary>
    public void StressSystemClearUserMessage()
    {
      FIsNeedScreenRedraw = true;
      if (Program.FUserMessage != null)
      {
        Program.FUserMessage = null;

        // This kind of sillyness cannot get called via a normal delegate because
        // of a separate thread made up by the calling interface.  This is the only
        // case of a user message being displayed on a less important thread than
        // the normal main UI thread, all other calls are done via a strategic redraw
        // where FIsNeedScreenRedraw is true and the screen is smart enough to decide
        // whether or not the code needs to be called from the main UI thread.
        this.Invoke(new MethodInvoker(LocalRedrawEntireScreen));

      }
    }

    /// <summary>
    /// Chops off an extra BP that stops the current BP.  Send this when you know that
    /// the BP isn't completing an expected string of readings.
    /// </summary>
    public void StressSystemEndStudy()
    {
      EndTest(false);
      StressSystemClearUserMessage();
    }

    /// <summary>
    /// Sets a flag that will cause the Timer code to send the sleep command on the next Timer
    /// Callback.
    /// </summary>
    public void StressSystemGoToSleep()
    {
      FStressSystemGoToSleep = true;
    }

    /// <summary>
    /// Get CuffPressure
    /// </summary>
    /// <returns></returns>
    public int StressSystemGetCuffPressure()
    {
      return FBpControl.CuffPressure;
    }

    /// <summary>
    /// Reset parameters available from the Stress System Interface
    /// aDeflateRate - if true, causes the next timer to send a deflate rate parameter
    /// aMaxInflate - if true, causes the next timer to send a max inflation setting
    /// aInitialInflate - if true, causes the next timer to trigger an initial inflation.
    /// </summary>
    /// <param name="aDeflateRate"></param>
    /// <param name="aMaxInflate"></param>
    /// <param name="aInitialInflate"></param>
    public void StressSystemResetBpParameter(bool aDeflateRate, bool aMaxInflate, bool aInitialInflate)
    {
      if (aDeflateRate)
      {
        SetNeedSendDeflateRate(true);
      }
      if (aMaxInflate)
      {
        SetNeedSendMaxInflate(true);
      }
      if (aInitialInflate)
      {
        // There is no separate initial inflate command, so a request for initial inflation sends
        // the max inflate setting instead.
        SetNeedSendMaxInflate(true);   // initial inflate functionality is not in the hardware
      }
    }

    /// <summary>
    /// We can actually set this to a non id number since Stress System sends over the actual
    /// value, not an index.
    /// </summary>
    /// <param name="aDeflateRate"></param>
    public void StressSystemSetDeflateRate(int aDeflateRate)
    {
      int lNewDeflateRate = Program.FAppSettings.FDeflateRate.IndexForValue(aDeflateRate);
      // An IndexForValue result below zero, or an index that is already current, changes nothing
      // and does not mark the settings for saving.
      if (lNewDeflateRate >= 0 && lNewDeflateRate != Program.FAppSettings.FDeflateRate.CurrentIndex)
      {
        // index can't == -1 since the stress system can only send supported values.
        Program.FAppSettings.FDeflateRate.SetPersistentValue((byte)lNewDeflateRate);
        SetNeedSendDeflateRate(true);
        FNeedToSaveAppSettings = true;
      }
    }

    /// <summary>
    /// Set the BP repeat interval in seconds.  It will signal a need to save the change
    /// at the first opportunity.
    /// </summary>
    /// <param name="aMinutes"></param>
    /// <param name="aSeconds"></param>
    public bool StressSystemSetInterval(int aMinutes, int aSeconds)
    {
      // The total seconds must match an entry in the interval list exactly. Otherwise the method
      // returns false and the interval is left unchanged.
      int lIntervalSeconds = aMinutes * cOneMinuteSecondCount + aSeconds;
      int lNewIntervalIndex = Program.FAppSettings.FInterval.IndexForValue(lIntervalSeconds);
      if (lNewIntervalIndex >= 0 && lNewIntervalIndex != Program.FAppSettings.FInterval.CurrentIndex)
      {
        Program.FAppSettings.FInterval.SetPersistentValue((byte)lNewIntervalIndex);
        FInterval = Program.FAppSettings.FInterval.CurrentIntValue;
        FScreen.DisplayInterval.Text = Program.FAppSettings.FInterval.CurrentValueText;
        Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
        FScreen.DrawExtraInfoLabels();
        FIsNeedScreenRedraw = true;
        FNeedToSaveAppSettings = true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Set the BP repeat interval in seconds.  It will signal a need to save the change
    /// at the first opportunity.
    /// </summary>
    /// <param name="aSeconds"></param>
    public bool StressSystemSetRawInterval(int aSeconds)
    {
      tmdBeeperControl.StartBeeper(BeepType.ProgramStart);
      // Zero is passed to StressSystemSetInterval, so it succeeds only if the interval list
      // contains a 0 entry.
      if (aSeconds == 0)
      {
        return StressSystemSetInterval(0, 0);
      }
      // Values of one minute or more are used directly without matching the settings list. The
      // text is shown as minutes:seconds, for example 90 becomes "1:30" with no zero padding.
      // Values between 1 and 59 are rejected.
      if (aSeconds >= cOneMinuteSecondCount)
      {
        FInterval = aSeconds;
        FScreen.DisplayInterval.Text = string.Format("{0}:{1}", (short)(aSeconds / cOneMinuteSecondCount), aSeconds % cOneMinuteSecondCount);
        Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
        FScreen.DrawExtraInfoLabels();
        FIsNeedScreenRedraw = true;
        FNeedToSaveAppSettings = true;
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Stress System start a new study function.
    /// </summary>
    /// <param name="aWantAbort"></param>
    /// <param name="aWantStartBp"></param>
    /// <param name="aWantForceDkaMode"></param>
    public void StressSystemElsafenNewPatient(bool aWantAbort, bool aWantStartBp, bool aWantForceDkaMode)
    {

      if (aWantAbort)
      {
        FStressSystemQuietAbortBp = true;
      }
      // The repeat timer is stopped before the study is cleared, so that no scheduled BP starts
      // while the patient data is being reset.
      FTimerBpInterval.StopTiming(false);
      StartStressSystemInitTimer();

      ClearBpReading(FIsSysOnly);
      FScreen.SetBp(FBpControl.BpReading);
      FStudyInfo.BpReadings.Clear();
      FCurrentGraphSelectionReadingNumber = 0;
      FStudyInfo.IsStudyInProgress = false;
      StressSystemClearUserMessage();
      FScreen.SetBpStatusText(string.Empty);
      HideAllAlarmSymbols(true);
      if (aWantForceDkaMode)
      {
        StressSystemSetBpMode(true);  // Stress System wants to force some BP's to be Dual Cuff so the user could
      }                              // conserve battery life in Single Cuff mode.
      SetNeedSendNewPatient(true);
      SetNeedSendInitialInflate(true);
      SetNeedSendMaxInflate(true);
      SetNeedSendDumpPressure(true);
      // Resetting this prevents the first reading for the new patient from raising a drop alarm
      // against the previous patient's systolic value.
      FLastSystolicValue = 0;

      FTimerBpShrink.StopTiming(false);
      FTimerBpReset.StopTiming(false);

      if (aWantStartBp)
      {
        StressSystemStartBp();
      }
    }

    /// <summary>
    /// Set Bp Mode.
    /// </summary>
    /// <param name="aWantDkaMode"></param>
    public void StressSystemSetBpMode(bool aWantDkaMode)
    {
      FStressSystemWantDka = aWantDkaMode;
      // LocalSetBpMode runs on the UI thread, and it reads FStressSystemWantDka, so the field has
      // to be set first.
      this.Invoke(new MethodInvoker(LocalSetBpMode));
    }

    /// <summary>
    /// Set Want Init.
    /// </summary>
    /// <param name="aWantInit"></param>
    public void StressSystemSetWantInit(bool aWantInit)
    {
      if (aWantInit)
      {
        StartStressSystemInitTimer();
      }
      else
      {
        StopStressSystemInitTimer();
      }
    }

    /// <summary>
    /// Set Operate Pneumatics.
    /// </summary>
    public void StressSystemOperatePneumatics(int aWantPump, int aWantAdultValve, int aWantDumpValve, int aWantStepValve)
    {
      // Pneumatics commands are ignored while a BP measurement is in progress.
      if (FBpControl.IsBpInProgress())
      {
        return;
      }
      FBpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand((byte)aWantPump, (byte)aWantAdultValve, (byte)aWantDumpValve, (byte)aWantStepValve));
    }

    private void SetWaveformDisplay(bool aIsEcg, bool aIsStressSystemConnected)
    {
      // Comparing the old waveform setting with the new mode clears the real-time graph only when
      // the ECG/microphone source actually changes.
      bool lWantOldEcgDisplayed = !(Program.FAppCurrentSettings.GetWaveformDisplay() == 0);
      bool lIsEcgModeBeforeChange = false;
      String lWaveformDisplayText;
      if (FIsDkaMode)
      {
        if (aIsEcg)
        {
          lIsEcgModeBeforeChange = true;
          Program.FAppCurrentSettings.SetWaveformDisplay(true);
          // don't turn it off if the product espcially allows it to run continuously
          if (tmdProductionParameters.IsAllowContinuousEcgGraph)
          {
            FTimerEcgDisplayDuration.StopTiming(false);
          }
          else
          {
            FTimerEcgDisplayDuration.Restart(60000u);
          }

          // Copy Ecg command to pump command
          Array.Copy(smiCommandConstants.cCommandGetGraphDataEcg, FUpdateCommand, smiCommandConstants.cCommandGetGraphDataEcg[0] + 1);
          lWaveformDisplayText = tmdCommonText.WaveDisplayEcg;
        }
        else
        {
          Program.FAppCurrentSettings.SetWaveformDisplay(false);
          FTimerEcgDisplayDuration.StopTiming(false);

          // Copy Ksound command to pump command
          Array.Copy(smiCommandConstants.cCommandGetGraphDataKSound, FUpdateCommand, smiCommandConstants.cCommandGetGraphDataKSound[0] + 1);
          lWaveformDisplayText = tmdCommonText.WaveDisplayMic;
        }
      }
      else
      {
        lWaveformDisplayText = string.Empty;
      }
      if (lWantOldEcgDisplayed != lIsEcgModeBeforeChange)
      {
        ClearRealTimeData();
        FIsNeedScreenRedraw = true;
      }

      if (aIsStressSystemConnected)
      {
        // A leading bullet on the graph label shows that the stress system is connected.
        FScreen.SetRealTimeGraphType('•' + lWaveformDisplayText);
      }
      else
      {
        FScreen.SetRealTimeGraphType(lWaveformDisplayText);
      }
      FIsStressSystemDisplayedAsConnected = aIsStressSystemConnected;
    }

    /// <summary>
    /// Actually change the measurement displayed on the screen, regardless of what
    /// the internal bp reading system is setup to calculate.  Calculated values are
    /// maintained for each setting change.  The current setting can be changed with
    /// the Elsafen function FBpControl.SetPressureSettings(aPressureUnits, aRoundDown).
    /// </summary>
    private void SetBpPressureUnits()
    {
      FScreen.SetPressureUnitText();
      FScreen.BpReading.SystolicReading.ResetReadingText();
      FScreen.BpReading.DiastolicReading.ResetReadingText();
      FScreen.BpReading.MapReading.ResetReadingText();
      FScreen.SetBp(FScreen.BpReading);
      FScreen.SetBpStatusText(string.Empty);
      HideAllAlarmSymbols(false);
      if (FStudyInfo != null)
      {
        // Cached text for every stored reading is reset so that it is formatted again in the new
        // pressure unit.
        for (int lSetting = 0; lSetting < FStudyInfo.BpReadings.Count; lSetting++)
        {
          FStudyInfo.BpReadings[lSetting].SystolicReading.ResetReadingText();
          FStudyInfo.BpReadings[lSetting].DiastolicReading.ResetReadingText();
          FStudyInfo.BpReadings[lSetting].MapReading.ResetReadingText();
        }
      }
      if (Program.FBpHistory != null)
      {
        for (int lSetting = 0; lSetting < Program.FBpHistory.Count; lSetting++)
        {
          Program.FBpHistory.Readings(lSetting).SystolicReading.ResetReadingText();
          Program.FBpHistory.Readings(lSetting).DiastolicReading.ResetReadingText();
          Program.FBpHistory.Readings(lSetting).MapReading.ResetReadingText();
        }
      }
      FIsNeedScreenRedraw = true;
    }

    #endregion StressSystem Callback

  }
}
