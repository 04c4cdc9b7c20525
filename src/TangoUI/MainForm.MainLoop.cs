/*
 * Runs the main form's periodic update cycle and its power states, from the progress timer tick
 * down to sleep, wake-up and registry-held production settings. Each tick first resets an
 * accumulated dirty rectangle, the IncludeUpdateArea overloads grow it as screen parts change, and
 * the tick ends by invalidating either that rectangle or the whole form. Work flagged by other
 * threads, such as stress-system start, abort, clear and sleep requests, is set as boolean fields
 * and carried out later by the tick. GoToSleep and WakeUp toggle FIsPoweredDown, which
 * RestartUserActivityTimer checks to decide whether user or stress-system activity must wake the
 * unit.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using System.Windows.Forms;
using System.Reflection;

// ********************
// * Client Libraries *
// ********************
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;

namespace TangoUI
{
  public partial class MainForm : TangoMdBase
  {
    //***************
    //* Form events *
    //***************
    private void IncludeUpdateArea(int aLeft, int aTop, int aWidth, int aHeight)
    {
      // A negative X marks the dirty rectangle as empty, because the tick sets X to -1 before each
      // pass, so the first area added is copied in as it is.
      if (0 > FShowProgressUpdateRectangle.X)
      {
        FShowProgressUpdateRectangle.X = aLeft;
        FShowProgressUpdateRectangle.Y = aTop;
        FShowProgressUpdateRectangle.Width = aWidth;
        FShowProgressUpdateRectangle.Height = aHeight;
      }
      else
      {
        // Grows the rectangle to cover both areas. Example: current (10,10,20,20) has Right 30;
        // adding (5,5,10,10) gives right max(30,15)=30, X 5, width 30-5+1=26.
        int lRight = Math.Max(FShowProgressUpdateRectangle.Right, aLeft + aWidth);
        int lBottom = Math.Max(FShowProgressUpdateRectangle.Bottom, aTop + aHeight);
        FShowProgressUpdateRectangle.X = Math.Min(FShowProgressUpdateRectangle.X, aLeft);
        FShowProgressUpdateRectangle.Y = Math.Min(FShowProgressUpdateRectangle.Y, aTop);
        FShowProgressUpdateRectangle.Width = lRight - FShowProgressUpdateRectangle.X + 1;
        FShowProgressUpdateRectangle.Height = lBottom - FShowProgressUpdateRectangle.Y + 1;
      }
    }

    /// <summary>
    /// Rectangle overload of the same accumulation, sharing the negative-X empty test with the
    /// integer version.
    /// </summary>
    private void IncludeUpdateArea(Rectangle aBounds)
    {
      if (0 > FShowProgressUpdateRectangle.X)
      {
        FShowProgressUpdateRectangle.X = aBounds.X;
        FShowProgressUpdateRectangle.Y = aBounds.Y;
        FShowProgressUpdateRectangle.Width = aBounds.Width;
        FShowProgressUpdateRectangle.Height = aBounds.Height;
      }
      else
      {
        // Rectangle.Union gives the smallest rectangle containing both, with no extra pixel added.
        FShowProgressUpdateRectangle = Rectangle.Union(FShowProgressUpdateRectangle, aBounds);
      }
    }

    /// <summary>
    /// Reports whether a stress system is reachable over RS232 or USB and, as a side effect, opens
    /// or closes the USB port and moves the stress comm link to whichever link is connected.
    /// </summary>
    private bool CheckIsStressSystemConnected()
    {
      bool lRs232Connection = false;
      bool lUsbConnection = false;

      lRs232Connection = TangoHwSupport.IsStressSystemConnectedRs232();
      // The USB path is only probed when a USB port object exists; without one only the RS232
      // result counts.
      if (null != Program.FUsbSerialPort)
      {
        lUsbConnection = TangoHwSupport.IsStressSystemConnectedUsb();
        if (lUsbConnection)
        {
          // A detected USB device with a closed port is opened here; if it still is not open
          // afterwards, USB is treated as not connected for this check.
          if (!Program.FUsbSerialPort.IsOpen())
          {
            try
            {
              Program.FUsbSerialPort.Open();
              if (!Program.FUsbSerialPort.IsOpen())
              {
                lUsbConnection = false;
              }
            }
            catch (Exception lEx)
            {
              lUsbConnection = false;

              // The flag keeps a failing open from writing to the exception log on every
              // one-second check; only the first failure is logged.
              if (!FIsUsbConnectionFailureLogged)
              {
                FIsUsbConnectionFailureLogged = true;
                Program.LogException(-1000, "Could not open USB serial port\n[" + lEx.GetType().ToString() + "]");
              }
            }
          }
        }
        else
        {
          // With no USB device, the comm link falls back to COM1 and the USB port is closed,
          // discarding pending output first so nothing queued for the vanished device is kept.
          if (!ReferenceEquals(Program.FCom1SerialPort, Program.FStressSerialPort))
          {
            Program.SetStressSystemCommLink(Program.FCom1SerialPort, false);
          }
          if (Program.FUsbSerialPort.IsOpen())
          {
            Program.FUsbSerialPort.DiscardOutBuffer();
            Program.FUsbSerialPort.Close();
          }
        }
      }
      // The link is switched only when exactly one side is connected; with both connected or
      // neither, the current link stays as it is.
      if (lRs232Connection != lUsbConnection && null != Program.FStressSerialPort)
      {
        if (lUsbConnection)
        {
          if (!ReferenceEquals(Program.FUsbSerialPort, Program.FStressSerialPort))
          {
            Program.SetStressSystemCommLink(Program.FUsbSerialPort, false);
          }
        }
        else
        {
          if (!ReferenceEquals(Program.FCom1SerialPort, Program.FStressSerialPort))
          {
            Program.SetStressSystemCommLink(Program.FCom1SerialPort, false);
          }
        }
      }

      // Any successful connection marks the stress system as having been connected, which the tick
      // later uses to spot a disconnect.
      if (lRs232Connection || lUsbConnection)
      {
        FHasStressSystemBeenConnected = true;
      }

      return lRs232Connection || lUsbConnection;
    }

    public bool IsPoweredDown
    {
      get { return FIsPoweredDown; }
    }

    public void SetSoundControl(bool aWantEnable)
    {
      TangoHwSupport.SetSoundControl(aWantEnable);
    }
    public void SetLcdControl(bool aWantEnableGpio, bool aWantPower, bool aWantEnableLcd)
    {
      TangoHwSupport.SetLcdControl(aWantEnableGpio, aWantPower, aWantEnableLcd);
    }

    /// <summary>
    /// Puts the unit into its powered-down state: display off, test ended, mode flags cleared and a
    /// timer enabled to watch for a stress system connecting.
    /// </summary>
    private void GoToSleep()
    {
      //* DO NOT remove the following line.  The timer must be stopped asynchronously. *
      this.tmrShowProgress.Enabled = false;

      //* Power-down LCD *
      SetLcdControl(false, false, false);
      // Brightness 0 after the LCD power-down leaves the backlight dark as well.
      SetBrightness(0);

      //* Save all unsaved logs *
      if (Program.FIsSerialAnalyzerMode && null != BpMachine && null != BpMachine.Logger)
      {
        BpMachine.Logger.SaveLogToFlash();
      }
      // EndTest aborts any running BP and ends the study; a false argument clears the reading
      // without an immediate redraw while the screen is off.
      EndTest(false);
      StopStressSystemInitTimer();

      Program.FIsSerialAnalyzerMode = false;
      Program.FCurrentForm = null;

      FIsPoweredDown = true;
      FIsPutToSleep = true;
      FHasStressSystemBeenConnected = false;
      // While asleep this timer polls for a stress-system connection; WakeUp disables it again.
      tmrCheckForStressSystemConnect.Enabled = true;

      //* Delete Extra History Files *
      if (null == FDeleteExtraHistoryFiles)
      {
        // History cleanup runs in a separate thread during sleep and is only created when none
        // exists.
        CreateThreadToDeleteExtraHistoryFiles();
      }
    }

    /// <summary>
    /// Second half of the wake-up sequence, run on the UI thread through Invoke from WakeUp.
    /// </summary>
    public void RestartTimersOnWakeup()
    {
      // A cleanup thread started at sleep is forced to end before normal screen work resumes.
      if (null != FDeleteExtraHistoryFiles)
      {
        FDeleteExtraHistoryFiles.ForceThreadEnd();
      }

      RedrawEntireScreen(true);
      this.Invalidate();

      // The inactivity timer is restarted only for a user-initiated wake-up; a stress-system
      // wake-up leaves it to ResetUserActivity.
      if (FIsRestartUserInitiated)
      {
        RestartUserActivityTimer();
      }
      StartStressSystemInitTimer();

      // Stops the background command so no stale background requests run before the progress timer
      // is enabled again at the end.
      BpControl.StopTimerBackgroundCommand();

      RestoreMainBackground();
      RedrawEntireScreen(true);

      this.tmrShowProgress.Enabled = true;
    }

    /// <summary>
    /// Brings the unit out of sleep, resets live readings and restores the display, ramping
    /// brightness up if it had been put to sleep.
    /// </summary>
    public void WakeUp(bool aIsUserInitiated)
    {
      tmrCheckForStressSystemConnect.Enabled = false;

      // FIsPoweredDown is cleared before RestartTimersOnWakeup runs, so its call to
      // RestartUserActivityTimer does not see the unit as powered down and call WakeUp again.
      FIsPoweredDown = false;
      FScreen.ShowButtons(Program.CurrentKeys);

      if (null != Program.FStressSystem)
      {
        Program.FStressSystem.ClearCurrentBpReading();
        Program.FStressSystem.HasReceivedCommand = false;
      }

      FTimerSpO2DisconnectCheck.StopTiming(false);
      FScreen.SetSpO2Connection(false);
      // The SpO2 value is set to not-available and the initial-reading handler is re-registered,
      // so the next valid SpO2 reading is handled as a first one again.
      FSpO2Control.SpO2 = smiReading.cValueNotAvailable;
      FSpO2Control.SetOnInitialSpO2Reading(DoOnInitialSpO2Reading);

      Program.FCurrentForm = this;
      FScreen.SetBpStatusText(string.Empty);
      HideAllAlarmSymbols(false);
      Program.FUserMessage = null;
      FIsNeedScreenRedraw = true;
      FStudyInfo.ClearCurrentReading();
      FIsRestartUserInitiated = aIsUserInitiated;
      FFormPaintInProgress = false;
      // Invoke runs RestartTimersOnWakeup on the form's thread and waits for it, so timers and the
      // redraw are in place before the backlight comes on.
      this.Invoke(new MethodInvoker(RestartTimersOnWakeup));

      SetLcdControl(true, true, true);
      // The backlight ramps up in 200 ms steps instead of jumping. Example with a setting of 60:
      // 5, 10, 15, 20, 30, then 60/3*2 = 40, and finally 60 at the end.
      if (FIsPutToSleep)
      {
        SetBrightness(5);
        Program.DelayWait(200);
        SetBrightness(10);
        Program.DelayWait(200);
        SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue / 4);
        Program.DelayWait(200);
        SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue / 3);
        Program.DelayWait(200);
        SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue / 2);
        Program.DelayWait(200);
        SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue / 3 * 2);
        Program.DelayWait(200);
        FIsPutToSleep = false;
      }
      // Runs on every wake-up, so a wake-up without a prior sleep still sets the configured
      // brightness at once.
      SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue);
    }

    private bool IsBpInProgress()
    {
      // * Check for both GPIO and application level bp in progress, because we need to check more than once. *
      return FBpControl.IsBpInProgress() || FBpControl.IsModuleBpInProgress;
    }

    /// <summary>
    /// Appends the raw value of one codec register, in hexadecimal, to a timestamped log file
    /// created on the first call.
    /// </summary>
    private void LogTemperature()
    {
      if (null == FTemperatureLogger)
      {
        // The file name is built from the current time, so each run of the application writes to
        // its own log file.
        FTemperatureLogger = new smiLogger(@"\TempAdc_" + DateTime.Now.ToString(@"yyyyMMdd""T""HHmmsss") + ".txt");
      }
      if (null == FTemperatureLogger)
      {
        return;
      }

      int lGoodResult = 0;

      const uint REG_TEMP_ADC = 122;
      uint lTemperature = 0;

      // The register is read into lTemperature, and a line is written only when the hardware call
      // returns its TRUE code.
      lGoodResult = TangoHwSupport.GetCodecRegister(REG_TEMP_ADC, out lTemperature);
      if (TangoHwSupport.TRUE == lGoodResult)
      {
        FTemperatureLogger.Log(smiLoggerStatusLevel.None, DateTime.Now.ToString(@"yyyyMMdd""T""HHmmsss") + " = Register:" + REG_TEMP_ADC.ToString("x2") + " - " + lTemperature.ToString("x4"));
      }
    }

    private void StartTimerSerialEcgTriggerReset()
    {
      FTimerSerialEcgTriggerReset.Restart();
    }

    private void StopTimerSerialEcgTriggerReset()
    {
      FTimerSerialEcgTriggerReset.StopTiming(false);
    }

    /// <summary>
    /// Drives the serial ECG trigger output. A raised level starts the reset timer, which the tick
    /// checks to lower the line again, and also counts as ECG activity.
    /// </summary>
    private void SetSerialEcgTrigger(bool aIsSignalled)
    {
      if (aIsSignalled)
      {
        TangoHwSupport.SetSerialEcgTriggerLevel(aIsSignalled);
        StartTimerSerialEcgTriggerReset();
        FIsEcgDetected = true;
      }
      else
      {
        TangoHwSupport.SetSerialEcgTriggerLevel(aIsSignalled);
        StopTimerSerialEcgTriggerReset();
      }
    }

    /// <summary>
    /// Main periodic update. It handles queued stress-system requests first, picks the next timer
    /// interval from the background read result, updates study and flash elements, then does
    /// once-a-second or once-every-fifteen-seconds work, and ends with cuff, BP and heart-rate
    /// display updates and one invalidate.
    /// </summary>
    private void tmrShowProgress_Tick(object sender, EventArgs e)
    {
      //* Monitor GPIO ECG *
      bool lIsNewGpioLevelEcg = TangoHwSupport.GetCurrentEcgGpioLevel();
      // Any change of the ECG GPIO level counts as ECG detected; demo mode counts as detected on
      // every tick.
      if (lIsNewGpioLevelEcg != FOldGpioLevelEcg || Program.FIsDemoMode)
      {
        FOldGpioLevelEcg = lIsNewGpioLevelEcg;
        FIsEcgDetected = true;
      }
      // Lowers the serial ECG trigger once the pulse started in SetSerialEcgTrigger has lasted its
      // timer period.
      if (FTimerSerialEcgTriggerReset.IsExpired())
      {
        SetSerialEcgTrigger(false);
      }

      // New stress system stuff goes here.
      if (FStressSystemAbortBp || FStressSystemQuietAbortBp)
      {
        // A quiet abort follows the same path but passes false for the second AbortBp argument.
        // The tick returns early after the redraw, so no other work runs on this pass.
        FStressSystemAbortBp = false;
        if (IsBpInProgress())
        {
          FStressSystemWantStartBp = false;
          ClearUserMessage();
          AbortBp(false, !FStressSystemQuietAbortBp);
        }
        FStressSystemQuietAbortBp = false;
        RedrawEntireScreen(true);
        return;
      }

      if (FStressSystemWantStartBp)
      {
        // The start request is consumed at once; if a BP is already running it is dropped rather
        // than queued.
        FStressSystemWantStartBp = false;
        if (null != Program.FUserMessage)
        {
          ClearUserMessage();
          Program.FUserMessage = null;
          RedrawEntireScreen(true);
          this.Invalidate();
        }
        if (!IsBpInProgress())
        {
          // Zero required seconds removes the stat-mode spacing check, so the next stat-mode check
          // is not held back by the pressure-detect period.
          FRequiredSecondsBetweenStatBps = 0;
          StartBp();
          return;
        }
      }

      if (FIsNeedSendBpCommand)
      {
        // Setup commands wait while the BP machine is busy; the flag stays set, so they are
        // retried on later ticks.
        if (!BpMachine.IsMachineInUse)
        {
          SendBpSetupCommands();
        }
      }

      // Resets the dirty rectangle to the empty marker that IncludeUpdateArea tests for.
      FShowProgressUpdateRectangle.X = -1;
      FShowProgressUpdateRectangle.Y = -1;
      FShowProgressUpdateRectangle.Width = 0;
      FShowProgressUpdateRectangle.Height = 0;

      // The interval depends on the background read: 200 ms while the header flag is set, 105 ms
      // after a good read, and 100 or 350 ms after a failed one.
      if (FBpControl.gblBpFdrGetHeader)
      {
        tmrShowProgress.Interval = 200;
      }
      else if (!FBpControl.SetBackgroundCommandExtended(0, 180, FUpdateCommand))
      {
        if (FBpControl.gblBpFdrGetHeader)
        {
          tmrShowProgress.Interval = 200;
        }
        else if (10 < FCountConsecutiveBadReads)
        {
          tmrShowProgress.Interval = 350;
          FCountConsecutiveBadReads = 0;
        }
        else
        {
          // The failure counter is reset only after backing off. Eleven failures run at 100 ms
          // each and push it to 11; the twelfth sees 10 < 11, waits 350 ms and restarts the count
          // at 0.
          tmrShowProgress.Interval = 100;
          FCountConsecutiveBadReads++;
        }
      }
      else if (FBpControl.gblBpFdrGetHeader)
      {
        tmrShowProgress.Interval = 200;
      }
      else
      {
        tmrShowProgress.Interval = 105;
      }

      //* Study Element Updates *
      if (FIsStatMode)
      {
        // Stat mode and interval mode share the same study display; only an interval of 0 shows
        // the external manual info.
        FScreen.UpdateStatModeInfo(FTimerBpInterval);
      }
      else if (0 == FInterval)
      {
        FScreen.UpdateExternalManualInfo(FStudyInfo, FIsWaitingForBpResult);
      }
      else
      {
        FScreen.UpdateStatModeInfo(FTimerBpInterval);
      }
      this.Invalidate(FScreen.StudyInfoBounds);

      if (false == FIsDkaMode)
      {
        // The flash toggles at each expiry of the flash timer, and the count drops only on turning
        // inverted, so a count of 3 gives three inverted phases before the timer is stopped.
        if (0 < FOscModeFlashCount && FTimerOscModeFlash.IsExpired())
        {
          FIsOscModeTextInverted = !FIsOscModeTextInverted;
          FScreen.DrawOscModeText(FIsOscModeTextInverted);
          IncludeUpdateArea(FScreen.FOscTextRect);

          if (FIsOscModeTextInverted)
          {
            FOscModeFlashCount--;
            if (0 < FOscModeFlashCount)
            {
              FTimerOscModeFlash.Restart();
            }
            else
            {
              FTimerOscModeFlash.StopTiming(false);
            }
          }
          else
          {
            FTimerOscModeFlash.Restart();
          }
        }
      }
      else
      {
        // In DKA mode the same timer and counter flash the unsure text instead, for as long as the
        // reading's unsure flag is set.
        if (smiBpCommand.UnsureFlag.NoProblem != BpControl.BpReading.Unsure && FTimerOscModeFlash.IsExpired())
        {
          FIsOscModeTextInverted = !FIsOscModeTextInverted;
          FScreen.DrawUnsureText(FIsOscModeTextInverted, BpControl.BpReading);
          IncludeUpdateArea(FScreen.FUnsureTextRect);

          if (FIsOscModeTextInverted)
          {
            FOscModeFlashCount--;
            if (0 < FOscModeFlashCount)
            {
              FTimerOscModeFlash.Restart();
            }
            else
            {
              FTimerOscModeFlash.StopTiming(false);
            }
          }
          else
          {
            FTimerOscModeFlash.Restart();
          }
        }
      }

      //* Update bar circle around "Tango" logo for btn1 and btn2 update frequency. *
      DateTime lTimeNow = DateTime.Now;
      // Duration makes the test hold even if the clock has moved backwards, so a clock change
      // still lets the one-second work run.
      TimeSpan lDiff = lTimeNow.Subtract(FLastSecondUpdate);
      if (lDiff.Duration() >= FOneSecond)
      {
        FLastSecondUpdate = DateTime.Now;
        FBpScreenSecondCount++;
        // The abort-complete state is cleared only once the abort timer has expired, which the
        // cuff-pressure check near the end of the tick keeps from happening while pressure stays
        // above 15.
        if (BpControl.IsAbortComplete && FTimerIsAbortingBp.IsExpired())
        {
          BpControl.ResetIsAbortComplete();
        }

        // Stat mode or a running BP counts as activity, so history cleanup, which waits for seven
        // idle minutes, stays deferred.
        if (FIsStatMode || FBpControl.IsBpInProgress())
        {
          FLastActivityTime = DateTime.Now;
        }

        //* Update Logo glyph *
        Program.FOffscreen.RefreshBackground(FTimerCircle.Bounds);

        if (!FIsStatMode && 0 < FInterval && TickCountTimerStatus.Timing == FTimerBpInterval.TimerStatus && FStudyInfo.IsStudyInProgress)
        {
          // The arc shows interval progress in degrees. Example: 30 of 120 timeout ticks gives
          // round(0.25 * 360) = 90.
          FTimerCircle.Paint(Program.FOffscreen.FBufferGraphics, (int)Math.Round(Convert.ToDouble(FTimerBpInterval.TicksFromStart()) / Convert.ToDouble(FTimerBpInterval.TimeoutPeriod) * 360.0), true);
        }
        else
        {
          FTimerCircle.Paint(Program.FOffscreen.FBufferGraphics, 45, false);
        }
        this.Invalidate(FTimerCircle.Bounds);

        //* Update DateTime display *
        FScreen.UpdateDateTime();
        IncludeUpdateArea(0, 0, this.lblTime.Right, this.lblTime.Bottom);

        if (FScreen.DisplayedHeartRateReading.IsOutOfRange)
        {
          FScreen.DrawHeartRate();
          IncludeUpdateArea(FScreen.HeartRateBounds);
        }

        if (FIsStatMode)
        {
          // When the stat-mode duration runs out, stat mode stops and the last values are shown
          // with the extra info labels.
          if (FTimerStatModeDuration.IsExpired())
          {
            StopStatMode(true);   // External directed - needs a redraw.
            Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
            FScreen.DrawExtraInfoLabels();
            FIsStatModeBpDisplayed = true;
            FScreen.ShowSystolicDiastolicAndMapValues();
            FTimerStatModeDuration.StopTiming(false);

            FIsNeedScreenRedraw = true;
          }
          else if (!FBpControl.IsBpInProgress() && FTimerBpInterval.IsExpired() && (FBpControl.FPeriodBelowPressureDetect < 0 || FBpControl.FPeriodBelowPressureDetect >= FRequiredSecondsBetweenStatBps))
          {
            // A new stat BP starts when none is running, the interval has expired and the cuff has
            // been below the pressure-detect level long enough; a negative period is treated as
            // long enough.
            FTimerBpInterval.StopTiming(false);
            if (null != Program.FUserMessage)
            {
              Program.FUserMessage = null;
              RedrawEntireScreen(true);
              this.Invalidate();
            }
            StartBp();
          }
        }
        else if (FStudyInfo.IsStudyInProgress && 0 < FInterval)
        {
          // The interval timer is created on demand from FInterval if it does not exist yet.
          if (null == FTimerBpInterval)
          {
            FTimerBpInterval = new smiTickCountTimer(GetIntervalTickCount(FInterval), TickCountTimerStatus.Timing);
          }
          if (FTimerBpInterval.IsExpired())
          {
            FTimerBpInterval.Restart();
            if (!FBpControl.IsBpInProgress())
            {
              // Outside stat mode the spacing is a fixed 30 seconds unless the safety delay is
              // ignored; otherwise notification 83 is shown instead of starting a BP.
              if (FIsIgnoreInterBpSafetyDelay || (FBpControl.FPeriodBelowPressureDetect < 0) || (FBpControl.FPeriodBelowPressureDetect >= 30))
              {
                if (null != Program.FUserMessage)
                {
                  Program.FUserMessage = null;
                  RedrawEntireScreen(true);
                  this.Invalidate();
                }
                StartBp();
              }
              else
              {
                ShowNotificationBpError(FIsDkaMode, 83, null);
              }
            }
          }
        }

        // Check the current value of the stress system connected state.
        // TRUE = Stress system connected.
        // FALSE = Stress system not connected.

        bool lIsStressSystemConnected = CheckIsStressSystemConnected();

        // The waveform display is refreshed when its timer expires or when the detected connection
        // differs from the stored or displayed state.
        if (FTimerEcgDisplayDuration.IsExpired() || FIsStressSystemConnected != lIsStressSystemConnected || FIsStressSystemDisplayedAsConnected != lIsStressSystemConnected)
        {
          FIsStressSystemConnected = lIsStressSystemConnected;
          SetWaveformDisplay(false, FIsStressSystemConnected);    // External directed - needs a redraw.
          IncludeUpdateArea(FScreen.ExtraInfoBounds);

          if (FIsStressSystemConnected)
          {
            FHasStressSystemBeenConnected = true;
            // A stress system connecting while asleep wakes the unit without counting as user
            // activity, and ResetUserActivity then stops the sleep timer so the unit stays awake
            // while connected.
            if (IsPoweredDown)
            {
              FIsRestartUserInitiated = false;
              RestartUserActivityTimer();
              ResetUserActivity();
            }
          }
          else if (FHasStressSystemBeenConnected)
          {
            // After a disconnect, and only when no BP, ECG activity, pending result, key press or
            // running interval is present, sleep is scheduled 10 seconds ahead and the rest of
            // this tick is skipped.
            FHasStressSystemBeenConnected = false;
            if ((
               FBpControl.IsBpInProgress()
               || FIsEcgDetected
               || FIsWaitingForBpResult
               || Program.IsKeyPressed()
               || TickCountTimerStatus.Timing == FTimerBpInterval.TimerStatus
               ) == false)
            {
              FTimerSleepAfter.Restart(FTimerSleepAfter.ConvertSecondsToTimeoutPeriod(10));

              this.Invalidate(FShowProgressUpdateRectangle);
              return;
            }
          }
        }

        //* If no new-patient action is done for FSecondsToNewPatientPrompt, we clear the results *
        if (!FIsWaitingForBpResult && FSecondsToNewPatientPrompt > 0)
        {
          // ECG activity postpones the new-patient action, giving it at least
          // cOneMinuteSecondCount more seconds.
          if (FIsEcgDetected)
          {
            FIsEcgDetected = false;
            RestartUserActivityTimer();
            if (FSecondsToNewPatientPrompt < cOneMinuteSecondCount)
            {
              FSecondsToNewPatientPrompt = cOneMinuteSecondCount;
            }
          }
          else
          {
            // Counts down once per second; at zero the setting decides between showing the
            // new-patient prompt and clearing the test directly.
            FSecondsToNewPatientPrompt--;
            if (FSecondsToNewPatientPrompt == 0)
            {
              //* Only show the new patient relevant prompt while no longer in patient-end display. *
              if (tmdCommonText.NewPatientActionPrompt == Program.FAppSettings.FNewPatientPrompt.CurrentValueText)
              {
                ShowNewPatientPrompt();
              }
              else
              {
                //* Perform the clear function. *
                EndTest(false);
                RedrawEntireScreen(true);
                this.Invalidate();
              }
            }
          }
        }
      }
      else
      {
        // This branch runs on ticks where the one-second work did not, and acts at most once every
        // fifteen seconds.
        DateTime lTimeNow15 = DateTime.Now;
        TimeSpan lDiff15 = lTimeNow15.Subtract(FLastDateTimeUpdate);
        if (lDiff15.Duration() >= FFifteenSecond)
        {
          FLastDateTimeUpdate = DateTime.Now;
          FScreen.UpdateDateTime();
          IncludeUpdateArea(0, 0, this.lblTime.Right, this.lblTime.Bottom);

          if (FNeedToSaveAppSettings)
          {
            // Settings changed elsewhere are saved here, so saving happens at most once every
            // fifteen seconds.
            Program.SaveSettings();
            FNeedToSaveAppSettings = false;
          }

          // An expired SpO2 disconnect timer marks the sensor as disconnected and resets SpO2 to
          // not-available, as WakeUp does.
          if (FTimerSpO2DisconnectCheck.IsExpired())
          {
            FTimerSpO2DisconnectCheck.StopTiming(false);
            FScreen.SetSpO2Connection(false);
            FScreen.DrawLabels();
            IncludeUpdateArea(FScreen.SpO2Bounds);
            IncludeUpdateArea(FScreen.FLabelSpO2.Bounds);
            FSpO2Control.SpO2 = smiReading.cValueNotAvailable;
            FSpO2Control.SetOnInitialSpO2Reading(DoOnInitialSpO2Reading);
          }

          // A command from the stress system counts as activity and restarts the inactivity timer.
          if (null != Program.FStressSystem && Program.FStressSystem.HasReceivedCommand)
          {
            Program.FStressSystem.HasReceivedCommand = false;
            RestartUserActivityTimer();
          }

          //* Power-down times, subject to restart by external system (StressSystem) *
          if (!FIsStressSystemConnected && FTimerSleepAfter.IsExpired())
          {
            // When the sleep timer expires, ongoing BP work, a pending result, a key press or a
            // running interval restarts the inactivity timer instead of sleeping.
            if (
               FBpControl.IsBpInProgress()
               || FIsWaitingForBpResult
               || Program.IsKeyPressed()
               || TickCountTimerStatus.Timing == FTimerBpInterval.TimerStatus)
            {
              RestartUserActivityTimer();
            }
            else
            {
              GoToSleep();
            }
          }

          //* Delete save history files *
          DateTime lTimeNow3 = DateTime.Now;
          if (!FBpControl.IsBpInProgress())
          {
            // Cleanup is considered only with no BP running, after seven minutes without activity
            // or when the approximate history file count exceeds 8000.
            if (lTimeNow3 > FLastActivityTime.AddMinutes(7) || BpHistoryPersistence.FApproximateBpFileCount > 8000)
            {
              if (null == FDeleteExtraHistoryFiles)
              {
                // A new cleanup thread is created only when the count exceeds the configured
                // maximum by more than 50.
                if (BpHistoryPersistence.FApproximateBpFileCount > Program.FBpHistoryMaxCount + 50)
                {
                  CreateThreadToDeleteExtraHistoryFiles();
                }
              }
              else if (FDeleteExtraHistoryFiles.IsThreadInProgress)
              {
                // A running thread is pushed to run again if its last run was more than three
                // seconds ago.
                if (lTimeNow3 > FDeleteExtraHistoryFiles.LastRunTime.AddSeconds(3))
                {
                  FDeleteExtraHistoryFiles.ForceThreadRun();
                }
              }
              else
              {
                // A finished thread is dropped so that a new one can be created on a later check.
                FDeleteExtraHistoryFiles = null;
              }
            }
          }
        }
      }

      if (FIsNeedClearStatusMessage)
      {
        IncludeUpdateArea(FScreen.StatusMessageBounds);
        FIsNeedClearStatusMessage = false;
      }

      // The pressure display is redrawn only when the cuff value has changed.
      if (FBpControl.CuffPressure != FScreen.CuffPressure)
      {
        FScreen.CuffPressure = FBpControl.CuffPressure;
        IncludeUpdateArea(FScreen.DisplayPressureBounds);
      }

      // Above 15 the abort timer is restarted as long as it has not expired, so its expiry can
      // only come after the pressure has stayed at or below 15.
      if (FBpControl.CuffPressure > 15)
      {
        if (!FTimerIsAbortingBp.IsExpired())
        {
          FTimerIsAbortingBp.Restart();
        }
      }

      if (FIsWaitingForBpResult)
      {
        // While the module reports a BP in progress the force-get timer keeps restarting; once it
        // expires, the result is requested directly.
        if (FBpControl.IsModuleBpInProgress)
        {
          tmrForceGetBpData.Restart();
        }
        else if (tmrForceGetBpData.IsExpired())
        {
          // The machine is marked running and in use before DoGetBpResult, so other tick paths
          // that check IsMachineInUse hold back until it is free.
          if (!BpMachine.IsMachineInUse)
          {
            BpMachine.FTakeBpCommand = null;
            BpMachine.IsRunning = true;
            BpMachine.IsMachineInUse = true;
            FBpControl.BpModuleAction = BpMachine.DoGetBpResult();
          }
        }
      }
      else if (FIsNeedDisplayBpReading)
      {
        DisplayReceivedBpReading();
      }

      if (FIsDkaMode)
      {
        if (FBpControl.IsNewHeartRate)
        {
          FScreen.SetCurrentHeartRate(FBpControl.CurrentHeartRate);
          FBpControl.ClearNewHeartRateFlag();
          IncludeUpdateArea(FScreen.HeartRateBounds);
        }
      }
      // The heart-rate display is reset when its reset timer expires, in any mode.
      if (FScreen.TimerCurrentHeartRateReset.IsExpired())
      {
        FScreen.ResetCurrentHeartRate();
        IncludeUpdateArea(FScreen.HeartRateBounds);
      }

      // Shrinking comes first: the BP values are redrawn small and a full redraw is requested; the
      // reset timer later clears them.
      if (FTimerBpShrink.IsExpired())
      {
        FScreen.RefreshBackgroundBpValues(true, true, false);
        ShrinkBpDisplay();
        FScreen.RedrawBp();
        FIsNeedScreenRedraw = true;
        FTimerBpShrink.StopTiming(false);
      }

      // On reset the normal-size layout is restored and the reading, status text and alarm symbols
      // are cleared.
      if (FTimerBpReset.IsExpired())
      {
        UnshrinkBpDisplay();
        ClearBpReading(FIsSysOnly);
        FScreen.SetBp(FBpControl.BpReading);
        FScreen.SetBpStatusText(string.Empty);
        HideAllAlarmSymbols(false);
        FIsNeedScreenRedraw = true;
        FTimerBpReset.StopTiming(false);
      }

      // XOR picks up only a change in K-sound detection, so the symbol is redrawn only when the
      // state flips.
      if (FIsDkaMode && (FBpControl.IsKSoundDetect ^ FIsKSoundDetect))
      {
        FIsKSoundDetect = FBpControl.IsKSoundDetect;
        FScreen.SetKSoundDetect(FIsKSoundDetect);
        IncludeUpdateArea(FScreen.KSoundBounds);
      }

      // A full invalidate covers the dirty rectangle, which is used only when no full redraw is
      // pending and something was added to it.
      if (FIsNeedScreenRedraw)
      {
        this.Invalidate();
        FIsNeedScreenRedraw = false;
      }
      else if (0 <= FShowProgressUpdateRectangle.X)
      {
        this.Invalidate(FShowProgressUpdateRectangle);
      }

      // A sleep request from the stress system is acted on last, after the screen updates of this
      // tick have been queued.
      if (FStressSystemGoToSleep)
      {
        FStressSystemGoToSleep = false;
        GoToSleep();
      }
    }

    /// <summary>
    /// RestartUserActivityTimer should be called to signal user interface activity.  This includes
    /// both GoToSleep and WakeUp.  If a GoToSleep is active, the power-down mode will be terminated
    /// and restarted after the FTimerSleepAfter period expires.
    /// If the tango is already in low power mode and the user performs activity, the user will be
    /// signaled before this routine is called.
    /// </summary>
    public void RestartUserActivityTimer()
    {
      // Index 0 of the power-off setting disables automatic sleep; otherwise the value is taken in
      // minutes and converted to seconds.
      if (0 != Program.FAppSettings.FPowerOffInactivityPeriod.CurrentIndex)
      {
        FTimerSleepAfter.Restart(FTimerSleepAfter.ConvertSecondsToTimeoutPeriod(Program.FAppSettings.FPowerOffInactivityPeriod.CurrentIntValue * cOneMinuteSecondCount));
      }
      else
      {
        FTimerSleepAfter.StopTiming(false);
      }

      // If the unit is asleep, activity wakes it, using the stored user-initiated flag.
      if (IsPoweredDown)
      {
        WakeUp(FIsRestartUserInitiated);
      }
    }

    /// <summary>
    /// User input restarts both the activity-reset and sleep timers, and also counts as activity
    /// for history cleanup timing.
    /// </summary>
    public void SignalUserActivity()
    {
      FTimerUserActivityReset.Restart();
      RestartUserActivityTimer();
      FLastActivityTime = DateTime.Now;
    }

    /// <summary>
    /// This routine is called in response to a user-initiated activity event which indicate
    /// a enough passage of time to let the background BP take to finish - such as a delay
    /// before sending Sys Only in BP Auto mode.
    /// </summary>
    public void ResetUserActivity()
    {
      // Both timers are stopped, so no inactivity sleep can trigger until RestartUserActivityTimer
      // runs again.
      FTimerUserActivityReset.StopTiming(false);
      FTimerSleepAfter.StopTiming(false);
    }

    private void ShrinkBpDisplay()
    {
      // Graph display has no shrunk form; only the text layout swaps to the shrunk labels and
      // brush.
      if (FIsBpDisplayGraph)
      {
      }
      else
      {
        FScreen.SetTextInfoValueDiastolic(lblShrunkDiastolic);
        FScreen.SetTextInfoValueSystolic(lblShrunkSystolic);
        FScreen.SetTextBrushValueMap(FScreen.BrushDisplaySysDiaShrunk);
        FScreen.SetTextInfoValueDoubleProduct(lblShrunkDoubleProduct);
      }
    }

    private void UnshrinkBpDisplay()
    {
      if (FIsBpDisplayGraph)
      {
      }
      else
      {
        FScreen.SetTextInfoValueDiastolic(lblDiastolic);
        FScreen.SetTextInfoValueSystolic(lblSystolic);
        FScreen.SetTextBrushValueMap(FScreen.BrushDisplaySysDiaNormal);
        FScreen.SetTextInfoValueDoubleProduct(lblDoubleProduct);
      }
      // The systolic-only layout is reapplied after unshrinking in both text and graph display.
      FScreen.SetIsSysOnly(FIsSysOnly, FIsBpDisplayGraph);
    }

    //* This should be a safer method to call than tmrShowProgress.Start. *
    public void StartRealTimeData()
    {
      // The background command is stopped before the timer is enabled, so the tick starts a fresh
      // background request.
      BpControl.StopTimerBackgroundCommand();
      tmrShowProgress.Enabled = true;
    }

    // Note: smiBpControl.StopTimerBackgroundCommand does not stop the timer; it stops the background command.
    //       When the timer is disabled in MainForm, the StopTimerBackgroundCommand is executed to stop all
    //       background calls to the TANGO itself, to allow a single block of comm with the TANGO uninterrupted.
    //       This is especially useful when writing the abort code, otherwise multiple background calls can 
    //       collide in the middle of the norm transmissions of the TANGO in limited user state - such as when
    //       a user is initiating a new abort, and two background calls go out and collide on the line 
    //       (resulting in much tango grumbling.
    public void StopMainFormUpdates()
    {
      // The timer is disabled first so no new tick can issue a background command after it has
      // been stopped.
      tmrShowProgress.Enabled = false;
      BpControl.StopTimerBackgroundCommand();
    }

    internal void ClearRealTimeData()
    {
      // Holds the real-time data lock so the stop index reset and background refresh are not mixed
      // with writes to the real-time data; the flag is cleared in finally even if the refresh
      // throws.
      lock (FBpControl.lockObjectRealTimeData)
      {
        FIsRealTimeDataClearInProgress = true;
        try
        {
          FBpControl.FRealTimeDataStopIndex = 0;
          FScreen.RefreshGraphBackground();
        }
        finally
        {
          FIsRealTimeDataClearInProgress = false;
        }
      }
    }

    /// <summary>
    /// This method is called when the tango has been turned off, global stop study, or on restarts with a study in progress
    /// that becomes invalid - such as a change of system/screen state.  A change in tango variant also invalidates the
    /// study, which might even lead to preventing a restart.  Tango portable has a notion of picking su, sudk, or dka, but
    /// we chose to require a restart for changes.
    /// </summary>
    internal void EndTest(bool aWantRedrawBp)
    {
      // A running BP is aborted silently before the study and interval timer are stopped.
      if (BpControl.IsBpInProgress())
      {
        AbortBp(false, false);
      }

      FTimerBpInterval.StopTiming(false);
      FStudyInfo.EndStudy();
      ClearBpReading(FIsSysOnly);

      FCurrentGraphSelectionReadingNumber = 0;
      if (aWantRedrawBp)
      {
        FScreen.SetBp(FBpControl.BpReading);
      }
      else
        FScreen.SetBpWithoutRedraw(FBpControl.BpReading);

      // The new-patient flag is set so the next test starts as a new patient, and the prompt
      // countdown is cleared at the end.
      SetNeedSendNewPatient(true);
      FLastSystolicValue = 0;
      FScreen.SetBpStatusText(string.Empty);
      HideAllAlarmSymbols(true);
      FIsNeedClearStatusMessage = true;
      FTimerBpShrink.StopTiming(false);
      FTimerBpReset.StopTiming(false);
      SetBpMethod(true);
      UnshrinkBpDisplay();
      FSecondsToNewPatientPrompt = 0;

      // The stress-system init timer is restarted after each test end, including the one inside
      // GoToSleep, which stops it again right after.
      StartStressSystemInitTimer();

      if (null != Program.FStressSystem)
      {
        Program.FStressSystem.ClearCurrentBpReading();
      }

      // In serial analyzer mode the log is saved to flash before the logger is asked to delete old
      // files.
      if (null != BpMachine.Logger)
      {
        if (Program.FIsSerialAnalyzerMode)
        {
          BpMachine.Logger.SaveLogToFlash();
        }
        BpMachine.Logger.CheckDelete(true);
      }
    }

    /// <summary>
    /// Called from the stress-system side; the request is only flagged and is carried out by the
    /// next progress timer tick.
    /// </summary>
    internal void StressSystemStartBp()
    {
      FStressSystemWantStartBp = true;
    }

    internal void StressSystemAbortBp()
    {
      // The abort is flagged for the tick; a start that was still pending is cancelled and the
      // init timer stopped.
      FStressSystemAbortBp = true;
      if (FStressSystemWantStartBp)
      {
        StopStressSystemInitTimer();
      }
      FStressSystemWantStartBp = false;
    }


    /// <summary>
    /// Each argument clears one store independently; clearing the graph history also redraws the
    /// whole screen on the form's thread through Invoke.
    /// </summary>
    internal void StressSystemClearReadings(bool aCurrentReading, bool aGraphHistory, bool aCycleHistory)
    {
      if (aCurrentReading)
      {
        ClearBpReading(FIsSysOnly);
        FScreen.SetBp(FBpControl.BpReading);
      }
      if (aCycleHistory)
      {
        Program.FBpHistory.Clear();
      }
      if (aGraphHistory)
      {
        FStudyInfo.BpReadings.Clear();
        this.Invoke(new MethodInvoker(this.LocalRedrawEntireScreen));
      }
      FIsNeedScreenRedraw = true;
    }

    /// <summary>
    /// A missing key or value yields the default; a stored value goes through Convert.ToBoolean.
    /// </summary>
    private bool GetRegistryBooleanValue(Microsoft.Win32.RegistryKey aKey, string aValueName, bool aDefaultValue)
    {
      if (null == aKey)
      {
        return aDefaultValue;
      }
      return Convert.ToBoolean(aKey.GetValue(aValueName, aDefaultValue));
    }

    private bool SetRegistryBooleanValue(Microsoft.Win32.RegistryKey aKey, string aValueName, bool aValue)
    {
      if (null == aKey)
      {
        return false;
      }

      // The write is flushed and read back with the opposite value as default, so a value that did
      // not persist returns false.
      aKey.SetValue(aValueName, aValue);
      aKey.Flush();
      return (GetRegistryBooleanValue(aKey, aValueName, !aValue) == aValue);
    }

    /// <summary>
    /// Opens the writable Software key under LocalMachine, opens or creates the company and product
    /// subkeys, and sets the interface-voltage flag to true there; it stops silently at any null
    /// key.
    /// </summary>
    internal void SetKdkaInterfaceVoltageRegistryKey()
    {
      Microsoft.Win32.RegistryKey lRegistryRoot = Microsoft.Win32.Registry.LocalMachine;
      if (null == lRegistryRoot)
      {
        return;
      }
      Microsoft.Win32.RegistryKey lKeyLocalMachineSoftware = lRegistryRoot.OpenSubKey(@"Software", true);
      if (null == lKeyLocalMachineSoftware)
      {
        return;
      }

      Microsoft.Win32.RegistryKey lKeyLocalMachineSoftwareElsaFen = lKeyLocalMachineSoftware.CreateSubKey(@"ElsaFen");
      if (null == lKeyLocalMachineSoftwareElsaFen)
      {
        return;
      }
      Microsoft.Win32.RegistryKey lKeyLocalMachineSoftwareElsaFenTango = lKeyLocalMachineSoftwareElsaFen.CreateSubKey(@"TangoMD");
      if (null == lKeyLocalMachineSoftwareElsaFenTango)
      {
        return;
      }
      //* Now, we have @"\Software\ElsaFen\TangoMD" in lKeyLocalMachineSoftwareElsaFenTango *
      SetRegistryBooleanValue(lKeyLocalMachineSoftwareElsaFenTango, sRegistryEntryKdkaInterfaceVoltage, true);
    }

    internal void LoadProductionParameters()
    {
      Microsoft.Win32.RegistryKey lRegistryRoot = Microsoft.Win32.Registry.LocalMachine;
      if (null == lRegistryRoot)
      {
        return;
      }
      Microsoft.Win32.RegistryKey lKeyParameters = lRegistryRoot.OpenSubKey(@"Software\ElsaFen\TangoMD");
      if (null == lKeyParameters)
      {
        return;
      }

      // Each flag keeps its current value when its registry entry is missing.
      tmdProductionParameters.IsMapAllowed = GetRegistryBooleanValue(lKeyParameters, "IsMapAllowed", tmdProductionParameters.IsMapAllowed);
      tmdProductionParameters.IsExcludeSpO2 = GetRegistryBooleanValue(lKeyParameters, "IsExcludeSpO2", tmdProductionParameters.IsExcludeSpO2);
      tmdProductionParameters.IsSpO2Allowed = GetRegistryBooleanValue(lKeyParameters, "IsSpO2Allowed", tmdProductionParameters.IsSpO2Allowed);
      tmdProductionParameters.IsAllowContinuousEcgGraph = GetRegistryBooleanValue(lKeyParameters, "IsAllowContinuousEcgGraph", tmdProductionParameters.IsAllowContinuousEcgGraph);

      // Unlike the other flags, this one defaults to false when the entry is absent.
      Program.FIsKdkaInterfaceVoltageSet = GetRegistryBooleanValue(lKeyParameters, sRegistryEntryKdkaInterfaceVoltage, false);

      // The variant is read as a string and upper-cased, so matching ignores case; any other
      // string or non-string value leaves the variant as it was.
      object lVariant = lKeyParameters.GetValue("TangoVariant", string.Empty);
      string lVariantString = lVariant as string;
      if (null != lVariantString)
      {
        if ("GE" == lVariantString.ToUpper())
        {
          tmdProductionParameters.TangoVariant = 'G';
        }
        else if ("BELRILIX" == lVariantString.ToUpper())
        {
          tmdProductionParameters.TangoVariant = 'U';
        }
        else if ("SOLBEREL" == lVariantString.ToUpper())
        {
          tmdProductionParameters.TangoVariant = 'Q';
        }
      }
    }
  }
}
