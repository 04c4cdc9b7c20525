using System;
using System.Drawing;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;
using NativeCode;

namespace TangoUI
{
  #region Main Form

  /// <summary>
  /// Implements the main user interface. The first onto the screen is the splash screen. 
  /// Tango app version is put up on the splash, then splash goes away and main screen  
  /// comes onto the screen.
  /// </summary>
  public partial class MainForm : TangoMdBase
  {

    #region public methods

    private void InitializeTangoMd()
    {
      bool lFactoryDefaultsLoaded = false;
      int lProgress = 0;

      FSplashScreen.ProgressText = "Get app version";
      FSplashScreen.ShowProgress(lProgress);

      // Get name
      Assembly lAssembly = System.Reflection.Assembly.GetExecutingAssembly();
      Program.ProgramDirectory = tmdUpdate.ExeDirectoryName;
      AssemblyName lCurrentName = lAssembly.GetName();
      Program.SetApplicationVersion(lCurrentName.Version);

      // The offscreen buffer is created only once, and at the form's current size.
      if (Program.FOffscreen == null)
      {
        Program.FOffscreen = new tmdOffscreenBuffer(Width, Height);
      }

      FSplashScreen.FIsVerboseProgress = true;
      FSplashScreen.ProgressText = "Create BP control";
      lProgress += 3;
      FSplashScreen.ShowProgress(lProgress);

      FBpControl = new smiBpControl(new smiSerialPortSerialPort("COM3", 9600, System.IO.Ports.Parity.None, 8,
                                         System.IO.Ports.StopBits.One));
      FBpControl.OnBpVersionReceived += DoOnBpVersionReceived;

      FThreadBpControl = new Thread(FBpControl.DoBpControl);
      FThreadBpControl.Name = "BpControl";

      FThreadBpControl.Start();

      BpMachine.Logger = new smiLogger(@"\BpMachine.log");
      BpMachine.SetLogging(true, false, false, true, true);
      BpControl.Logger = BpMachine.Logger;
      BpControl.Receiver.Logger = BpMachine.Logger;
      BpMachine.Logger.LogCurrentTime();

      lProgress += 5;
      FSplashScreen.ProgressText = "Start Get BP module version";
      FSplashScreen.ShowProgress(lProgress);

      // Cache the name of the font for the OSC mode text (needed to change font size later)
      Program.cFontNameOscModeText= lblOscModeText.Font.Name;
      Program.cFontNameMessageBoxNormal = lblInterval.Font.Name;

      // Get BP module version early, because it takes long to load
      StartGetBpFirmwareVersion();

      FScreen = new tmdBackground();

      lProgress += 2;
      FSplashScreen.ProgressText = "Unit parameters";
      FSplashScreen.ShowProgress(lProgress);

      LoadProductionParameters();

      FSplashScreen.ShowAppVersion(string.Format("V{0}", Program.GetApplicationVersionString()));

      lProgress += 5;
      FSplashScreen.ProgressText = "Load configuration";
      FSplashScreen.ShowProgress(lProgress);

      // Create settings from persistent store
      Program.FAppSettingStore = LoadProgramConfiguration(ref lFactoryDefaultsLoaded);

      lProgress += 3;
      FSplashScreen.ProgressText = "Load parameters";
      FSplashScreen.ShowProgress(lProgress);

      // Create value store using the program settings
      Program.FAppSettings = new TangoMdSettings(Program.FAppSettingStore, Program.FAppCurrentSettings);

      // Load debugging settings
      Program.FDebugSettingsStore = new tmdDebugSettingsStore();
      // The primary store is tried first, then the backup. Only when both fail do the debug
      // settings fall back to defaults.
      if (!smiConfigStore.LoadConfiguration<tmdDebugSettingsStore>(ref Program.FDebugSettingsStore,
          TangoPersistence.PersistenceDirectoryName, string.Empty)
          && !smiConfigStore.LoadConfigurationBackup<tmdDebugSettingsStore>(ref Program.FDebugSettingsStore,
            TangoPersistence.PersistenceDirectoryName, string.Empty))
      {
        // If this also failed, use factory defaults for these debug settings
        Program.FDebugSettingsStore = new tmdDebugSettingsStore();
      }

      // Create value store using the debug settings
      Program.FDebugSettings = new TangoMdDebugSettings(Program.FDebugSettingsStore);

      // These flags depend on the debug settings, so they must be set after the store above is
      // loaded.
      tmdProductionParameters.IsMapAllowed = Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue();
      tmdProductionParameters.IsSpO2Allowed = Program.FDebugSettings.FIsSpO2Allowed.GetCurrentBooleanValue();

      lProgress += 5;
      FSplashScreen.ProgressText = "Show application version";
      FSplashScreen.ShowProgress(lProgress);
      FScreen.SetHeartBeatGraphic(592, 56, (Bitmap)Properties.Resources.ResourceManager.GetObject("HeartBeat"));

      lProgress += 5;
      FSplashScreen.ProgressText = "Set bp mode";
      FSplashScreen.ShowProgress(lProgress);
      Rectangle lTextInfoRectangle = new Rectangle(175, 320, 384, 142);
      StringToRect(Properties.Resources.ResourceManager.GetString("RectangleIntervalBox"), ref lTextInfoRectangle);
      FScreen.ExtraInfoBounds = lTextInfoRectangle;

      lProgress += 5;
      FSplashScreen.ProgressText = "Set background labels";
      FSplashScreen.ShowProgress(lProgress);
      FScreen.SetGraphExtents(179, 361, 378, 76);
      FScreen.SetTextInfoAlarmSettings(lblAlarmSettings);
      FScreen.SetTextInfoAlarmInfoLeftTop(lblAlarmsLeftTop);
      FScreen.SetTextInfoAlarmInfoLeftBottom(lblAlarmsLeftBottom);
      FScreen.SetTextInfoAlarmInfoRightTop(lblAlarmsRightTop);
      FScreen.SetTextInfoAlarmInfoRightBottom(lblAlarmsRightBottom);
      FScreen.SetTextInfoLabelDoubleProduct(lbllblDoubleProduct);
      FScreen.SetTextInfoValueDoubleProduct(lblDoubleProduct);
      FScreen.SetTextInfoLabelSpO2(lbllblSpO2);
      FScreen.SetTextInfoValueSpO2(lblSpO2);
      FScreen.SetTextInfoLabelMap(lbllblMap);
      FScreen.SetTextInfoValueMap(lblMap);
      FScreen.SetTextInfoLabelHeartRate(lbllblHeartRate);
      FScreen.SetTextInfoValueHeartRate(lblHeartRate);
      FScreen.SetTextInfoValueUpCounter(lblUpCounter);
      FScreen.SetTextInfoLabelGraphType(lbllblGraphType);
      FScreen.SetTextInfoLabelInterval(lbllblInterval);
      FScreen.SetTextInfoValueInterval(lblInterval);
      FScreen.SetTextInfoValueDate(lblDate);
      FScreen.SetTextInfoValueTime(lblTime);
      FScreen.SetTextInfoLabelGvSelectedDiastolic(gvLabelSelectedDiastolic);
      FScreen.SetTextInfoLabelGvSelectedHeartRate(gvLabelSelectedHeartRate);
      FScreen.SetTextInfoLabelGvSelectedIndex(gvIndexSelectedReading);
      FScreen.SetTextInfoLabelGvSelectedSystolic(gvLabelSelectedSystolic);
      FScreen.SetTextInfoValueGvSelectedDiastolic(gvValueSelectedDiastolic);
      FScreen.SetTextInfoValueGvSelectedHeartRate(gvValueSelectedHeartRate);
      FScreen.SetTextInfoValueGvSelectedSystolic(gvValueSelectedSystolic);
      FScreen.SetTextInfoValueGvLegendDiastolic(gvLegendDiastolic);
      FScreen.SetTextInfoValueGvLegendSystolic(gvLegendSystolic);
      FScreen.SetTextInfoValueGvUnitsGraphPressure(gvUnitsGraphPressure);
      FScreen.SetBpGraphLabel(gvGraphLabels);
      FScreen.SetTextInfoBpStatus(lblBpStatus);
      FScreen.SetBpAlarmColor(Color.Red);
      FScreen.SetBpStatusText(string.Empty);

      // Check module version response
      lProgress += 5;
      FSplashScreen.ProgressText = "Request BP module version...";
      FSplashScreen.ShowProgress(lProgress);
      /* The BP module version takes a while to be initialised. 
       * Therefore we check the response first and only if we didn't get a response yet we wait for a bit.
       */
      ContinueGetBpFirmwareVersion(true);

      lProgress += 10;
      FSplashScreen.ProgressText = "Update settings";
      FSplashScreen.ShowProgress(lProgress);
      UpdateSettings(Program.FAppSettings);

      if (FStressSystemInitTimer != null)
      {
        FStressSystemInitTimer.Change(5000, 5000);
      }

      lProgress += 5;
      FSplashScreen.ProgressText = "Restore main background";
      FSplashScreen.ShowProgress(lProgress);

      lProgress += 5;
      FSplashScreen.ProgressText = "Load STAT mode indicator";
      FSplashScreen.ShowProgress(lProgress);

      FStudyInfo = new tmdStudyInfo();
      FScreen.StatModeIndicator = (Bitmap)Properties.Resources.ResourceManager.GetObject("StatModeIndicator");

      lProgress += 10;
      FSplashScreen.ProgressText = "Set waveform display";
      FSplashScreen.ShowProgress(lProgress);

      // Track time of last second update to gracefully handle watchdog timer.
      FLastSecondUpdate = DateTime.Now;
      FLastDateTimeUpdate = DateTime.Now;

      // The first byte of the command array is its length, so length + 1 bytes are copied,
      // including that length byte.
      Array.Copy(smiCommandConstants.cCommandGetGraphDataKSound, FUpdateCommand, smiCommandConstants.cCommandGetGraphDataKSound[0] + 1);

      SetWaveformDisplay(false, FIsStressSystemConnected);

      FScreen.SetBp(FBpControl.BpReading);

      if (FIsSysOnly)
      {
        SetDisplayToSysOnly(FIsSysOnly, true);
      }

      FScreen.CuffPressure = 0;

      lProgress += 10;
      FSplashScreen.ProgressText = "Create timer circle";
      FSplashScreen.ShowProgress(lProgress);
      FTimerCircle = new TimerCircle(btnTimerCircle);

      lProgress += 5;
      FSplashScreen.ProgressText = "Set reading recieved handler";
      FSplashScreen.ShowProgress(lProgress);

      lProgress += 5;
      FSplashScreen.ProgressText = "Create real-time threads";
      FSplashScreen.ShowProgress(lProgress);

      // Create SpO2 control.
      FSpO2Control = new smiSpO2Control();

      // Create and start thread to handle the realtime data updating.
      FThreadRealTimeData = new Thread(ProcessRealTimeData);
      FThreadRealTimeData.Name = "Real-time data";
      FThreadRealTimeData.Start();

      lProgress += 5;
      FSplashScreen.ProgressText = "Check drawing setup";
      FSplashScreen.ShowProgress(lProgress);
      FScreen.CheckDrawingSetup();

      lProgress += 5;
      FSplashScreen.ProgressText = "Init hardware support";
      FSplashScreen.ShowProgress(lProgress);
      
      ShowStatus = ShowStatusInCaption;

      ResetUserActivity();

      if (Program.FStartupStatus != 0)
      {
        RestoreMainBackground();
        ShowNotification(tmdNotificationText.HardwareInitializationErrorTitle,
            string.Format(tmdNotificationText.HardwareInitializationErrorMessageFormat, Program.FStartupStatus));
        // Any nonzero status is reported, but only bit value 2 stops the rest of initialisation,
        // leaving audio, keypad and the BP event handlers unset.
        if ((Program.FStartupStatus & 2) != 0)
        {
          return;
        }
      }

      // Set the current brightness
      SetBrightness(Program.FAppSettings.FBrightness.CurrentIntValue);

      TangoHwSupport.EnableSerialDriverChip();

      lProgress += 2;
      FSplashScreen.ProgressText = "Setup audio";
      FSplashScreen.ShowProgress(lProgress);

      int lSetAudioResult = 0;
      lSetAudioResult = TangoHwSupport.SetSpeakerVolume(TangoHwSupport.FALSE, TangoHwSupport.TRUE, 5);
      // Sometimes the command doesn't work the first time around, so we try again if it failed.
      if (lSetAudioResult == TangoHwSupport.FALSE)
      {
        lSetAudioResult = TangoHwSupport.SetSpeakerVolume(TangoHwSupport.FALSE, TangoHwSupport.TRUE, 5);
      }

      // Line In gain
      lSetAudioResult = TangoHwSupport.SetLineInGain(TangoHwSupport.FALSE, TangoHwSupport.FALSE, TangoHwSupport.FALSE, 31);
      // Sometimes the command doesn't work the first time around, so we try again if it failed.
      if (lSetAudioResult == TangoHwSupport.FALSE)
      {
        lSetAudioResult = TangoHwSupport.SetLineInGain(TangoHwSupport.FALSE, TangoHwSupport.FALSE, TangoHwSupport.FALSE, 31);
      }

      lSetAudioResult = TangoHwSupport.SetCodecRegister(0x24, 0x0444);
      lSetAudioResult = TangoHwSupport.SetCodecRegister(0x14, 0x2D00);
      lSetAudioResult = TangoHwSupport.SetCodecRegister(0x0E, 0x6002);
      lSetAudioResult = TangoHwSupport.SetCodecRegister(0x16, 0x8000);
      lSetAudioResult = TangoHwSupport.SetCodecRegister(0x18, 0xA808);

      lSetAudioResult = TangoHwSupport.BeeperStop();

      // Create delegate to invalidate the button area.
      ButtonInvalidationDelegate = DoInvalidateButtonArea;

      FSpO2Control.SpO2 = smiReading.cValueNotAvailable;
      FSpO2Control.SetOnInitialSpO2Reading(DoOnInitialSpO2Reading);

      InitKeypadInterrupt();

      FSplashScreen.ProgressText = "Load reading history";
      FSplashScreen.ShowProgress(lProgress);
      BpHistoryPersistence.GetInitialHistoryReadingNumber(ref Program.FBpHistory);
      FOldGpioLevelEcg = TangoHwSupport.GetCurrentEcgGpioLevel();

      FSplashScreen.ProgressText = "Wait for all buttons to be released";
      FSplashScreen.ShowProgress(lProgress);
      // This loop spins until every key is released, echoing the pressed buttons on the splash
      // screen. A key held at startup therefore blocks initialisation here.
      while (Program.IsKeyPressed())
      {
        FScreen.ShowButtons(Program.CurrentKeys);
        FSplashScreen.ShowButtons(FScreen.AllButtonBounds);
      }

      // The serial-analyzer sequence is counted only after the stress system was loaded above,
      // so its traffic is hooked to the log here.
      if (Program.FIsSerialAnalyzerMode && null != Program.FStressSystem)
      {
        Program.FStressSystem.OnReceiveRawBytes = new tmdProtocolBase.MonitorBytesDelegate(DoLogStressSystemReceiveRawBytes);
        Program.FStressSystem.OnSendRawBytes = new tmdProtocolBase.MonitorBytesDelegate(DoLogStressSystemSendRawBytes);
      }

      // When factory defaults are requested, the configuration is reloaded, the user is told, and
      // the program ends. Nothing after this runs for that case.
      if (Program.FWantFactoryDefaults)
      {
        FSplashScreen.ProgressText = "Loading factory defaults...";
        FSplashScreen.ShowProgress(lProgress);
        Program.FAppSettingStore = LoadProgramConfiguration(ref lFactoryDefaultsLoaded);
        ShowNotification(tmdNotificationText.FactoryDefaultsTitle, tmdNotificationText.FactoryDefaultsMessage);
        Program.EndProgram(true);
      }
      else if (lFactoryDefaultsLoaded)
      {
        ShowNotification(tmdNotificationText.FactoryDefaultsTitle, tmdNotificationText.FactoryDefaultsMessage);
      }

      // In demo mode the live control is stopped, unsubscribed and disposed before a demo-port
      // control and its thread replace it, so two controls never feed the same handler.
      if (Program.FIsDemoMode)
      {
        // Overwrite the BP control
        FSplashScreen.ProgressText = "Initialize demo mode";
        FSplashScreen.ShowProgress(lProgress);
        FBpControl.Stop();
        FBpControl.OnBpVersionReceived -= DoOnBpVersionReceived;
        FBpControl.Dispose();
        FBpMachine.Stop();
        FBpMachine = null;
        FBpControl = new smiBpControl(new smiSerialPortBpDemo("COM3", 9600, System.IO.Ports.Parity.None, 8,
                                         System.IO.Ports.StopBits.One));
        FBpControl.OnBpVersionReceived += DoOnBpVersionReceived;

        FThreadBpControl = new Thread(FBpControl.DoBpControl);
        FThreadBpControl.Name = "BpControlDemo";

        FThreadBpControl.Start();
      }
      else if (!Program.FIsKdkaInterfaceVoltageSet)
      {
        FSplashScreen.ProgressText = "Checking interface voltage. Please wait...";
        FSplashScreen.ShowProgress(lProgress);

        CheckKdkaInterfaceVoltage();
      }
      
      FSplashScreen.ProgressText = "Initialize screen";
      FSplashScreen.ShowProgress(lProgress);

      RestoreMainBackground();

      FScreen.RefreshBackground();
      FScreen.RedrawBp();
      Invalidate();
      // The reading and abort handlers are attached last, after the demo swap, so they are bound
      // to the control that remains.
      FBpControl.OnAbortComplete += DoOnAbortComplete;
      FBpControl.OnBpReadingReceived += DoOnBpReadingReceived;

      FSplashScreen.ProgressText = "Initialize beeper";
      FSplashScreen.ShowProgress(lProgress);

      tmdBeeperControl.StartBeeper(BeepType.ProgramStart);

      Program.FCurrentForm = this;

      // Cleanup starts only once the approximate file count exceeds twice the history limit, which
      // avoids deleting after every reading.
      if (BpHistoryPersistence.FApproximateBpFileCount > Program.FBpHistoryMaxCount * 2)
      {
        // Start thread to delete excess files
        CreateThreadToDeleteExtraHistoryFiles();
      }

      if (Program.FAppSettings.FEcgDelay.CurrentIntValue > 0)
      {
        SetNeedSendSetEcgDelay(true);
      }

      FSplashScreen.ProgressText = "Initialize complete";
    }

    private void StringToRect(string aText, ref Rectangle aRectangle)
    {
      // With fewer than four comma-separated parts the caller's default rectangle is kept.
      // Non-numeric parts make Int32.Parse throw.
      string[] lStringParts = aText.Split(new char[] { ',' });
      if (lStringParts.Length < 4)
      {
        return;
      }

      int lLeft = Int32.Parse(lStringParts[0].Trim());
      int lTop = Int32.Parse(lStringParts[1].Trim());
      int lWidth = Int32.Parse(lStringParts[2].Trim());
      int lHeight = Int32.Parse(lStringParts[3].Trim());
      aRectangle.X = lLeft;
      aRectangle.Y = lTop;
      aRectangle.Width = lWidth;
      aRectangle.Height = lHeight;
    }

    /// <summary>
    /// Updates the titlebar as BP machine runs thru the various phases
    /// </summary>
    /// <param name="aText">Text to be assigned to the caption</param>
    private void ShowStatusInCaption(object aText)
    {
      // Called from worker threads; Invoke re-enters this method on the UI thread, where the else
      // branch sets the caption.
      if (InvokeRequired)
      {
        Invoke(ShowStatus, new object[] { aText });
      }
      else
      {
        Text = (string)aText;
      }
    }

    #region Test support

    private void DoOnAbortComplete(object aSender, EventArgs e)
    {
      // Drawn on the UI thread, as DoOnBpReadingReceived.
      if (InvokeRequired)
      {
        Invoke(new EventHandler(DoOnAbortComplete), aSender, e);
        return;
      }
      // Stop animation
      StopWaitingForBpResult();
      FStudyInfo.EndReading(false);

      FScreen.ShowDiastolicLabel();
    }

    #endregion

    private bool IsBpReadingGoodForGraph(smiBpReading aBpReading)
    {
      // A reading is graphed only when its systolic value is positive.
      return aBpReading.SystolicReading.Value > 0;
    }

    private void InvalidateRealTimeGraph()
    {
      Invalidate(FRealTimeUpdateRect);
    }

    /// <summary>
    /// This method is to run in a separate thread to read and display the real-time bp data stream from the bp reding device.  
    /// After all this method is decidated to reading the data from the serial port and putting up on 
    /// the graph. It was separated out from through a separate thread due to the time dependent nature of the data.
    /// </summary>
    public void ProcessRealTimeData()
    {
      long lAveragePressureSum = 0;

      // Use 800 as maximal initial value of changing pressure
      // Tested: -100..100 results in unreadable real-time curves, 200..400 results in readable curves
      int lChangingPressureMax = 800;  
      // Use 800 as minimal initial value of changing pressure
      int lChangingPressureMin = -800;  
      int lCurrentChangingPressure = 0;

      // Get the thread handle so we can adjust the scheduling of the realtime data thread.
      FRealTimeDataThreadHandle = Win32.GetCurrentThread();

      // Check the current quantum of this thread
      uint lThreadQuantumCurrent = Win32.CeGetThreadQuantum(FRealTimeDataThreadHandle);

      // Limit the thread's quantum to 50.
      if (lThreadQuantumCurrent > 50)
      {
        Win32.CeSetThreadQuantum(
          FRealTimeDataThreadHandle, 
          50);
      }

      FGraphCurrentX = FScreen.GraphLeft;
      FGraphCurrentY = FScreen.GraphTop + FScreen.GraphHeight / 2;

      // This is the starting scale until the first 150-sample rebuild. With a height of 76 it is
      // 2048 / 76 = 26. GraphHeight must be nonzero here.
      int lPressureUnits = 2048 / FScreen.GraphHeight;

      // Continue until the FIsRunning flag has been changed to false by the main thread.
      while (FIsRunning == true)
      {
        // The 500 ms timeout wakes the loop twice a second even without data, so a cleared
        // FIsRunning is still seen. Reset then re-arms the event for the next batch.
        FBpControl.FRealTimeDataProcessingNeeded.WaitOne(500, false);
        FBpControl.FRealTimeDataProcessingNeeded.Reset();

        // Data is drawn only in DKA mode, on this form, with no user message up and no unsure
        // reading. In every other state the buffer is discarded below.
        if (FIsRunning && !FIsRealTimeDataClearInProgress && FIsDkaMode && Program.FCurrentForm == this && Program.FUserMessage == null
          && FBpControl.BpReading.Unsure == 0)
        {
          // For DKA mode only, the main real-time thread will check the FIsDkaMode flag before it sends the command.
          // Only then will it be okay to read the serial port, and we'll be sure we're in DKA mode.

          // Lock the real-time data so it doesn't change in the middle of it being used.
          lock (FBpControl.lockObjectRealTimeData)
          {
            #region scroll display to the left when we find more realtime to display
            // The stop index counts bytes and each sample is two bytes, so this is the number of
            // samples waiting. Adding 1 rounds an odd count up, e.g. a stop index of 9 gives 5
            // samples.
            int lGraphSetSize = (FBpControl.FRealTimeDataStopIndex + 1) / 2;

            if (lGraphSetSize > 0)
            {
              // Two extra columns are scrolled beyond the sample count, so the freed strip is a
              // little wider than the new trace needs.
              lGraphSetSize += 2;

              IntPtr lBufferHdc = Program.FOffscreen.GetGraphicsMainBufferHdc();
              // 0x00CC0020 = SRCCOPY
              Win32Graphics.BitBlt(
                lBufferHdc,
                FScreen.GraphLeft,
                FScreen.GraphTop,
                FScreen.GraphWidth - lGraphSetSize,
                FScreen.GraphHeight,
                lBufferHdc,
                FScreen.GraphLeft + lGraphSetSize,
                FScreen.GraphTop,
                0x00CC0020u);
              // The HDC must be released before the buffer's Graphics object draws again below.
              Program.FOffscreen.ReleaseGraphicsMainBufferHdc(ref lBufferHdc);

              int lGraphRight = FScreen.GraphLeft + FScreen.GraphWidth - 1;

              int lNewGraphCurrentX = lGraphRight - lGraphSetSize + 1;

              // Cover a width of the previous real-time waveform from the displayed area
              FScreen.RefreshGraphBackground(lNewGraphCurrentX, lGraphSetSize + 1);

                int lByteIndex = 0;
                int lValueCurrent = lNewGraphCurrentX;
              
                FGraphCurrentX = lNewGraphCurrentX;
                FCountConsecutiveBadReads = 0;
                while (lByteIndex < FBpControl.FRealTimeDataStopIndex)
                {
                  // If a clear starts mid-batch, drawing stops at once and the remaining samples
                  // are dropped when the stop index is reset.
                  if (FIsRealTimeDataClearInProgress)
                  {
                    lGraphRight = FScreen.GraphLeft + FScreen.GraphWidth - 1;

                    lNewGraphCurrentX = lGraphRight - lGraphSetSize + 1;

                    lByteIndex = 0;
                    lValueCurrent = lNewGraphCurrentX;
              
                    FGraphCurrentX = lNewGraphCurrentX;
                    break;
                  }

                  ++lValueCurrent;
                  ++FRealTimeDataSetCount;
                  if (FRealTimeDataSetCount > 150)
                  {
                    FRealTimeDataSetCount = 0;
                    // Every 150 samples the vertical scale is rebuilt from the range seen since
                    // the last rebuild. Integer division happens before the doubling. For example,
                    // max 800, min -800 and height 76 give 1600 / 76 = 21, then 21 * 2 = 42
                    // pressure units per pixel.
                    lPressureUnits = (lChangingPressureMax - lChangingPressureMin) / FScreen.GraphHeight * 2;
                    // The floor of 18 stops a nearly flat signal from being magnified into a
                    // full-height trace.
                    if (lPressureUnits < 18)
                    {
                      lPressureUnits = 18;
                    }
                    // The range restarts from the current average rather than from the ±800 start
                    // values, so later scales follow the recent signal only.
                    lChangingPressureMax = lCurrentChangingPressure;
                    lChangingPressureMin = lCurrentChangingPressure;
                  }

                  int lNextSample = FBpControl.as_int(FBpControl.FRealTimeDataBuffer[lByteIndex + 1], 
                    FBpControl.FRealTimeDataBuffer[lByteIndex]);

                  // Calculate the running average
                  lCurrentChangingPressure = (int)(lAveragePressureSum >> 8);
                  lAveragePressureSum -= lCurrentChangingPressure;
                  lAveragePressureSum += lNextSample;

                  // The clamp applies only to the average that seeds the min/max range. It is not
                  // applied to the plotted sample.
                  if (lCurrentChangingPressure < 0)
                  {
                    lCurrentChangingPressure = 0;
                  }

                  // Keep track of min and max to adjust the size of the displayed waveform
                  if (lChangingPressureMax < lNextSample)
                  {
                    lChangingPressureMax = lNextSample;
                  }
                  if (lChangingPressureMin > lNextSample)
                  {
                    lChangingPressureMin = lNextSample;
                  }

                  // A sample of 0 lands just below the vertical centre, and positive samples move
                  // upward. For example, GraphTop 361, height 76, sample 420 and 42 units per
                  // pixel give 361 + 38 - 10 + 1 = 390.
                  int lTargetHeightInPixel = 
                    FScreen.GraphTop + 
                    (FScreen.GraphHeight / 2 - lNextSample / lPressureUnits + 1);
                  // Clamped to the graph band, so large swings are flattened at the top or bottom
                  // edge and do not draw over neighbouring screen areas.
                  if (lTargetHeightInPixel < FScreen.GraphTop)
                  {
                    lTargetHeightInPixel = FScreen.GraphTop;
                  }
                  if (lTargetHeightInPixel > FScreen.GraphTop + FScreen.GraphHeight)
                  {
                    lTargetHeightInPixel = FScreen.GraphTop + FScreen.GraphHeight;
                  }

                  Program.FOffscreen.FBufferGraphics.DrawLine(
                    FRealTimeDataPen,
                    FGraphCurrentX,
                    FGraphCurrentY,
                    lValueCurrent,
                    lTargetHeightInPixel);
                  // A second line one pixel down and to the right makes the trace two pixels
                  // thick.
                  Program.FOffscreen.FBufferGraphics.DrawLine(
                    FRealTimeDataPen,
                    FGraphCurrentX + 1,
                    FGraphCurrentY + 1,
                    lValueCurrent + 1,
                    lTargetHeightInPixel + 1);

                  FGraphCurrentX = lValueCurrent;
                  FGraphCurrentY = lTargetHeightInPixel;

                  if (lValueCurrent > lGraphRight)
                  {
                    lValueCurrent = 0;
                  }

                  lByteIndex += 2;
                  if (!FIsRunning) break;
                }
            }
            // The index is reset while the lock is still held, so the producer refills from the
            // buffer start and no samples are counted twice.
            FBpControl.FRealTimeDataStopIndex = 0;
          }
          #endregion

          FRealTimeUpdateRect.Y = FScreen.GraphTop;
          FRealTimeUpdateRect.Width = FScreen.GraphWidth;
          FRealTimeUpdateRect.Height = FScreen.GraphHeight;
          FRealTimeUpdateRect.X = FScreen.GraphLeft;

          //raise the paint event for the new client rect
          if (FIsRunning && !FIsRealTimeDataClearInProgress)
          {
            // Invalidate must run on the UI thread, so it is marshalled. Invoke blocks until the
            // UI thread has processed it.
            Invoke(new MethodInvoker(InvalidateRealTimeGraph));
          }
        }

        // Discard the "buffer" of the previous datapoints.
        // Otherwise the buffer will keep growing.
        else if (FIsRunning)
        {
          // TryEnter avoids blocking this thread when the producer holds the lock. If it is busy,
          // the discard waits for the next pass.
          if (Monitor.TryEnter(FBpControl.lockObjectRealTimeData))
          {
            FBpControl.FRealTimeDataStopIndex = 0;
            Monitor.Exit(FBpControl.lockObjectRealTimeData);
          }
        }
      }
    }
    private void RedrawBpScreenArea(smiBpReading aBp)
    {
      if (FIsBpDisplayGraph)
      {
        FScreen.SetBp(aBp);
        FScreen.RedisplayPressureUnits();
      }
      else
      {
        RedrawCenterScreenArea(aBp);
      }
    }

    #region Event handlers

    /// <summary>
    /// The splash screen is closed and released on the first activation. Later activations skip
    /// this and only reopen ports and redraw.
    /// </summary>
    private void MainForm_Activated(object sender, EventArgs e)
    {
      if (FSplashScreen != null)
      {
        // Close the splash screen
        FSplashScreen.Close();
        FSplashScreen.Dispose();
        FSplashScreen = null;
      }

      // Ensure the taskbar is hidden
      Win32.Win32HideTaskbar();

      // open BP port and start control loop
      if (!FBpControl.IsOpen) FBpControl.Open();

      // open SpO2 port
      FSpO2Control.Open();

      if (FScreen != null)
      {
        RedrawEntireScreen(true);
      }
    }

    public void DoMainFormCloseItems()
    {
      tmrShowProgress.Enabled = false;

      StopKeypadInterrupt();

      // Reset the cuff pressure to 0 at exit.
      if (FBpControl.IsStartBpCommand)
      {
        // An abort is sent first so a running measurement deflates the cuff before the control is
        // stopped.
        FBpControl.SetAbortCommand();
        Thread.Sleep(1);
      }
      // FIsRunning is cleared before the event is set, so the real-time thread wakes immediately
      // and sees it should exit.
      FIsRunning = false;
      FBpControl.FRealTimeDataProcessingNeeded.Set();
      Thread.Sleep(1);

      if (FBpMachine != null)
      {
        FBpMachine.Stop();
      }


      FBpControl.Stop();
      FBpControl.Dispose();

      // Stop thread
      FSpO2Control.Stop();

      // Close SpO2 port
      FSpO2Control.Dispose();

      TangoHwSupport.TangoDeInit();

      Application.DoEvents();
      Thread.Sleep(1);
      Application.DoEvents();
      // A bounded join keeps shutdown from hanging if the BP thread does not finish.
      FThreadBpControl.Join(500);

      // Bring the hardware cursor back so other applications can use it.
      Win32.ShowCursor(true);
    }

    private void MainForm_Closing(object sender, CancelEventArgs e)
    {
      if (!e.Cancel)
      {
        DoMainFormCloseItems();
      }
    }

    #endregion

    /// <summary>
    /// Opts BpForm out of CE's smart refresh protocol, which means 
    /// the main form doesn't do the secret painting behind my back.
    /// </summary>
    /// <param name="pevent">The event arguments of PaintBackground event</param>
    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
    }

    /// <summary>
    /// Paints the form from the offscreen buffer and updates the SpO2 and K-sound indicators.
    /// </summary>
    private void MainForm_Paint(
      object sender, 
      PaintEventArgs e)
    {
      // This guard stops nested paint handling. The finally block always clears it, even after an
      // exception.
      if (FFormPaintInProgress)
      {
        return;
      }

      FFormPaintInProgress = true;
      try
      {
        if (Program.FUserMessage != null)
        {
          ClearUserMessage();

          Program.FUserMessage.Draw(Program.FOffscreen.FBufferGraphics);
        }
        else if (!string.IsNullOrEmpty(FCurrentMessageBoxInfo.Title))
        {
          tmdDrawingSupport.DrawMessageBoxInfo(FCurrentMessageBoxInfo);
        }

        // Only the clip rectangle is copied from the offscreen buffer, so partial invalidations
        // stay cheap.
        e.Graphics.DrawImage(Program.FOffscreen.FBufferBitmap,
                e.ClipRectangle.X, e.ClipRectangle.Top,
                e.ClipRectangle, GraphicsUnit.Pixel);

        // Do we have a new SpO2 reading? Update screen display.
        if (FSpO2Control.IsNew)
        {
          // Each new SpO2 packet restarts the disconnect timer, so the sensor only counts as
          // disconnected after the data stops.
          FTimerSpO2DisconnectCheck.Restart();
          FSpO2Control.IsNew = false;
          FSpO2Control.IsNewHeartRate = false;

          if (FSpO2Control.IsNewSpO2)
          {
            FScreen.SpO2 = FSpO2Control.SpO2;
            FSpO2Control.IsNewSpO2 = false;
            Invalidate(FScreen.SpO2Bounds);
          }
        }

        // Only DKA mode, checks and displays KSounds
        if (FIsDkaMode == true && FBpControl.IsKSoundDetect != FIsKSoundDetect)
        {
          FIsKSoundDetect = FBpControl.IsKSoundDetect;

          FScreen.SetKSoundDetect(FIsKSoundDetect);
          Invalidate(FScreen.KSoundBounds);
        }
      }
      finally
      {
        FFormPaintInProgress = false;
      }
    }

    #endregion

    private void DoInvalidateButtonArea()
    {
      Invalidate(FScreen.AllButtonBounds);
    }

    /// <summary>
    /// Quick hack to convert a single hex char 0..9 A..F to a byte
    /// </summary>
    /// <param name="gThisChar">Hex character to be translated to numeric value.</param>
    /// <returns>Byte having been converted for numeric and hex relative comparison.</returns>
    private byte GetNibbleValueFromChar(char gThisChar)
    {
      // Note: Uppercase A-Z vs. lowercase use ASCII int representation. a-z = 97-122, A-Z=65-90,
      // we have an int representation of 65-70.
      // Therefore only A to F is accounted for.

      if ('0' <= gThisChar && gThisChar <= '9')
      {
        // Anything other than 0-9 and uppercase A-F, including lowercase letters, returns 0 and
        // cannot be told apart from '0'.
        return (byte)(gThisChar - '0');
      }
      if ('A' <= gThisChar && gThisChar <= 'F')
      {
        return (byte)(gThisChar - 'A' + 10);
      }
      return 0;
    }

    private void ShowCodecInfo()
    {
      Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
      // Shows the codec register as two hex digits and its value as four.
      FScreen.SetRealTimeGraphType(string.Format("({0:X2}, {1:X4})", FCodecRegister, FCodecValue));
      FScreen.DrawExtraInfoLabels();
      FIsNeedScreenRedraw = true;
    }
  }

  #endregion
}
