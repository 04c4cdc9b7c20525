/*
 * Builds and runs the main TangoMd screen, on top of TangoMdBase. The constructor tunes the device
 * before the form exists: it changes the memory division, caps the thread quantum, shows a splash
 * screen, releases the BP module, turns on the LCD and registers missing fonts. It then puts
 * localized text on the labels, runs InitializeTangoMd and starts the idle timer. Mode state lives
 * in shared fields: SetBpMethod switches between DKA and oscillometric display and marks the BP
 * setup commands to resend. Every SetNeedSend* setter feeds CheckForNeedSendBpCommand, so one
 * flag, FIsNeedSendBpCommand, collects all pending command work. SetTestBp and SetFakeBp build a
 * reading by hand and push it through the normal received-reading path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using NativeCode;
using static TangoUI.ActivityTimer;
using ElsaFen;
using ElsaFen.Tango;
using ElsaFen.Tango.Screen;
using ElsaFen.BpControl;

namespace TangoUI
{
	public partial class MainForm : TangoMdBase
	{
		public MainForm()
		{
			// These receive the current division by ref; only lSmall and lMedium feed the new
			// value, and lLarge is read but not used.
			int lSmall = 0;
			int lMedium = 0;
			int lLarge = 0;

			// Give more heap memory to processes and less to the graphics card
			Win32.GetSystemMemoryDivision(ref lSmall, ref lMedium, ref lLarge);
			// Sums the small and medium parts and passes a third of the total. Example: 30 and 60
			// give 90 / 3 = 30, with integer division dropping any remainder.
			Win32.SetSystemMemoryDivision( (lSmall + lMedium) / 3); // Set all to equal for simple math.

			// The quantum is only ever lowered: 100 becomes 50, while 20 stays 20 because the call
			// is skipped.
			nint lCurrentThread = Win32.GetCurrentThread();
			uint lOldQuantum = Win32.CeGetThreadQuantum(lCurrentThread);
			if (lOldQuantum > 50)
			{
				Win32.CeSetThreadQuantum(lCurrentThread, 50);
			}

      // The splash screen is shown and DoEvents pumps pending messages so it paints before the
      // slow hardware and font setup below. DoUnhandledException also prefers FSplashScreen as the
      // form to draw on while it is non-null.
      FSplashScreen = new SplashScreen();
      FSplashScreen.Owner = this;
      FSplashScreen.Show();
      Application.DoEvents();

			Program.ReleaseBpModuleFromReset();

			TangoHwSupport.EnableLcd();

			// A Font built from a family that is not installed reports a substitute family in
			// Name. A mismatch therefore means HebarCond is missing, and all four font files are
			// registered, Futura included.
			using (Font lTestFont = new Font("HebarCond", 20f, FontStyle.Bold))
			{
				if ( string.Compare(lTestFont.Name, "HebarCond") != 0 )
				{
					Win32.AddFontResource(Program.cFontFileNameHebarCondBold);
					Win32.AddFontResource(Program.cFontFileNameHebarCondNormal);
					Win32.AddFontResource(Program.cFontFileNameFuturaBold);
					Win32.AddFontResource(Program.cFontFileNameFuturaNormal);
				}
			}

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			tmrShowProgress.Enabled = false; // Only displaying the parts we want

			// Registered only after InitializeComponent, so this handler does not see exceptions
			// thrown earlier in the constructor.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(DoUnhandledException);

			int lLeftWidth = lblInterval.Left - lbllblInterval.Right; // Original Width
			{
				// The designer text is kept for two uses: to tell whether localization changed the
				// caption, and to measure the padding the designer gave it.
				string lOriginalText = lbllblInterval.Text;
				{
					int lOriginalWidth = lbllblInterval.Width;
					// Localized captions are set before InitializeTangoMd, so whatever it builds
					// from these labels sees the final text.
					lbllblInterval.Text = tmdCommonText.MenuInterval;
					lbllblSystolic.Text = tmdCommonText.Sys;
					lbllblDiastolic.Text = tmdCommonText.Dia;
					lbllblHeartRate.Text = tmdCommonText.Bpm;
					lbllblMap.Text = tmdCommonText.Map;
					lbllblSpO2.Text = tmdCommonText.SpO2;
					gvLabelSystolic.Text = tmdCommonText.Sys;
					gvLabelDiastolic.Text = tmdCommonText.Dia;
					gvLabelSelectedSystolic.Text = tmdCommonText.Sys;
					gvLabelSelectedDiastolic.Text = tmdCommonText.Dia;
					gvLegendSystolic.Text = tmdCommonText.Sys;
					gvLegendDiastolic.Text = tmdCommonText.Dia;
					gvLabelMapSpO2.Text = tmdCommonText.SpO2;
					gvUnitsHeartRate.Text = tmdCommonText.Bpm;
					tmdStressSystems.Custom = tmdCommonText.StressSystemCustom;

					// Initialize the larger aspects of TangoMd
					InitializeTangoMd();
					
					tmrShowProgress.Enabled = true;

					// Resizing happens only when the localized caption differs from the designer
					// text; otherwise the designer layout is kept.
					if (string.Compare(lbllblInterval.Text, lOriginalText) != 0 )
					{
						SizeF lStringSize = Program.FOffscreen.FBufferGraphics.MeasureString(lOriginalText, lbllblInterval.Font);
						int lSizeDiff = lOriginalWidth - Convert.ToInt32( lStringSize.Width );

						if (lSizeDiff < 0)
							lSizeDiff = 0;

						lStringSize = Program.FOffscreen.FBufferGraphics.MeasureString(lbllblInterval.Text, lbllblInterval.Font);
						lbllblInterval.Width = lSizeDiff + Convert.ToInt32(lStringSize.Width);

						// Save current location for data side
						lblInterval.Left = lbllblInterval.Right + lLeftWidth;

						// FScreen gets both labels again after their width or position changed.
						FScreen.SetTextInfoLabelInterval(lbllblInterval);
						FScreen.SetTextInfoValueInterval(lblInterval);
					}

					smiPressureSupport.PressureUnitTextMmHg = tmdCommonText.PressureUnitsMmHg;
					smiPressureSupport.PressureUnitTextKPa  = tmdCommonText.PressureUnitsKPa;


					// The static ResetTimer runs before StartTimer, so the idle count begins from
					// a fresh reset.
					FActivityTimer = new ResetIdleTimer(500);
					ResetIdleTimer.ResetTimer();
					FActivityTimer.StartTimer();
					
					Win32.ShowCursor(false); // Remove all traces of the cursor
				}
			}
		}

		public ElsaFen.BpControl.smiBpControl BpControl
		{
			get
			{
				return FBpControl;
			}
		}

		/// <summary>
		/// Converts an interval count into ticks, one thousand per step after the first. Example: 5
		/// gives 4000, and 1 gives 0.
		/// </summary>
		internal uint GetIntervalTickCount(int aInterval)
		{
			return (uint) ((aInterval - 1) * 1000);
		}

		#region Stat and Sys

		/// <summary>
		/// Sys-only is true only in auscultatory mode with the systolic-only technique: in stat mode
		/// the stat technique, otherwise the normal one.
		/// </summary>
		private void CheckForSysOnly(TangoMdSettings aSettings)
		{
			bool lIsSysOnly = false;
			// In both modes a non-DKA setting always yields false. Stat mode only decides which
			// technique setting is read. The result is written to FIsSysOnly, which SetBpMethod
			// compares with its earlier value.
			if (FIsStatMode)
			{
				if (FIsDkaMode)
				{
					lIsSysOnly = (aSettings.FStatBpTechniqueAus.CurrentIndex == TangoMdSettings.cSettingIndexBpModeSysOnly);
				}
				else
				{
					lIsSysOnly = false;
				}
			}
			else
			{
				if (FIsDkaMode)
				{
					lIsSysOnly = (aSettings.FBpTechniqueAus.CurrentIndex == TangoMdSettings.cSettingIndexBpModeSysOnly);
				}
				else
				{
					lIsSysOnly = false;
				}
			}
			FIsSysOnly = lIsSysOnly;
		}

		private void SetBpMethod(bool aIsDka)
		{
			// The earlier sys-only state is kept so the labels and values are redrawn only when it
			// actually flips.
			bool lPastIsSysOnly = FIsSysOnly;
			// Detects a real mode switch. RestoreMainBackground calls this with the current mode,
			// so there lIsDkaChange is false and nothing is cleared or resent.
			bool lIsDkaChange = (FIsDkaMode != aIsDka);
			// FIsDkaMode must be updated before CheckForSysOnly, which reads it. The interval
			// choices are then limited before SetUpReadingInterval uses the settings.
			FIsDkaMode = aIsDka;
			CheckForSysOnly(Program.FAppSettings);
			Program.FAppSettings.LimitIntervalToSysOnlyChoices(FIsSysOnly);
			SetUpReadingInterval(Program.FAppSettings);

			if (aIsDka)
			{
				// Zeroing the flash count stops any oscillometric-mode prompt flashing when DKA
				// mode is entered.
				FOscModeFlashCount = 0;

				FScreen.SetBpModeGraphic(24, 328,
					(Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("DkaMode"));

				FScreen.ClearOscModeText();

				// Real-time data is cleared only on an actual switch into DKA mode, not on a
				// redraw of the current mode.
				if (lIsDkaChange)
				{
					ClearRealTimeData();
				}

				SetWaveformDisplay(
					tmdCommonText.WaveDisplayEcg == Program.FAppSettings.FWaveformDisplay.CurrentValueText,
					FIsStressSystemConnected );
				FScreen.DrawExtraInfoLabels();
			}
			else
			{
				FScreen.SetBpModeGraphic(24, 328,
					(Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject("OscMode"));

				// Only the oscillometric branch repaints the background under the extra-info area
				// before the labels are drawn again.
				Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);

				SetWaveformDisplay(
					tmdCommonText.WaveDisplayEcg == Program.FAppSettings.FWaveformDisplay.CurrentValueText,
					 FIsStressSystemConnected	);
				FScreen.DrawExtraInfoLabels();

				FIsOscModeTextInverted = true;
				FScreen.DrawOscModeText(FIsOscModeTextInverted);

        // The forced prompt runs only when switching modes and FIsDisplayAuscultToOscPrompt is
        // false. It sets the flash count to 4 and restarts the flash timer with 500.
        if (lIsDkaChange && ( ! Program.FAppSettings.FIsDisplayAuscultToOscPrompt.GetCurrentBooleanValue() ) )
        {
          // go ahead and force the prompt
          FOscModeFlashCount = 4;
          FTimerOscModeFlash.Restart(500);
        }
      }

			// Any mode switch marks initial inflate, max inflate and deflate rate for resending.
			// Each setter also raises FIsNeedSendBpCommand.
			if (lIsDkaChange)
			{
				SetNeedSendInitialInflate(true);
				SetNeedSendMaxInflate(true);
				SetNeedSendDeflateRate(true);
			}

			// Sys-only changes alter which values are shown, so labels, values and a full redraw
			// follow only when the state flipped.
			if (lPastIsSysOnly != FIsSysOnly)
			{
				SetDisplayToSysOnly(FIsSysOnly, false);
				FScreen.DrawSysDiaMapLabels();
				FScreen.ShowSystolicDiastolicAndMapValues();
				FIsNeedScreenRedraw = true;
			}
		}

		public bool IsStatMode
		{
			get
			{
				return FIsStatMode;
			}
		}

		/// <summary>
		/// Runs when SpO2 data first arrives. It marks the sensor connected, redraws the labels and
		/// restarts the 10000 disconnect-check timer, so a later silence can be detected from this
		/// point.
		/// </summary>
		private void DoOnInitialSpO2Reading()
		{
			FScreen.SetSpO2Connection(true);
			FScreen.DrawLabels();
			FIsNeedScreenRedraw = true;
			FTimerSpO2DisconnectCheck.Restart();
		}

		private Bitmap GetMainBackgoundBitmap(bool aIsGraphDisplay)
		{
			// Graph display and numeric display each use their own background bitmap from the
			// resources.
			string lResourceName = aIsGraphDisplay ? "GraphViewBackground" : "MainAscultBackground";
			return (Bitmap)TangoUI.Properties.Resources.ResourceManager.GetObject(lResourceName);
		}

		public void RestoreMainBackground()
		{
			// After the background is replaced, demo text, mode graphics and alarm info are all
			// drawn again on top of it, in this order.
			Program.FOffscreen.SetMainBackground(GetMainBackgoundBitmap(FIsBpDisplayGraph));
			if (Program.FIsDemoMode)
			{
				Program.SetDemoModeText(FIsBpDisplayGraph);
			}
			SetBpMethod(FIsDkaMode);
			ShowAlarmSettingInfo();
		}

		private void ClearAlarmSettingInfo()
		{
			// Repaints only the alarm-info rectangle from the current background bitmap, leaving
			// the rest of the screen as it is.
			Program.FOffscreen.SetMainBackground(
				GetMainBackgoundBitmap(FIsBpDisplayGraph),
				Program.FOffscreen.AlarmDisplayInfoBounds);
		}

		private bool IsAnyClinicalAlarmSet()
		{
			// Index 0 counts as off for each of the six clinical alarms; any non-zero index counts
			// as set.
			TangoMdSettings lSettings = Program.FAppSettings;
			return (lSettings.FAlarmSystolicLow.CurrentIndex != 0)
				|| (lSettings.FAlarmSystolicHigh.CurrentIndex != 0)
				|| (lSettings.FAlarmSystolicDrop.CurrentIndex != 0)
				|| (lSettings.FAlarmDiastolicLow.CurrentIndex != 0)
				|| (lSettings.FAlarmDiastolicHigh.CurrentIndex != 0)
				|| (lSettings.FAlarmHeartRateHigh.CurrentIndex != 0);
		}

		private string GetAlarmLimitText(tmdSettingIntValue aSetting)
		{
			// "---" is shown only when the setting allows a default and sits at index 0. A setting
			// without FIsAllowedDefault shows its value text even at index 0.
			if (aSetting.FIsAllowedDefault && (aSetting.CurrentIndex == 0))
			{
				return cAlarmLimitOffText;
			}
			return aSetting.CurrentValueText;
		}

		private void ShowAlarmSettingInfo()
		{
			TangoMdSettings lSettings = Program.FAppSettings;

			// With any alarm set, all four corner texts are filled; the two right-hand ones show a
			// single limit each. With none set, one all-off text replaces them.
			if (IsAnyClinicalAlarmSet())
			{
				FScreen.DisplayAlarmInfoLeftTop.Text = string.Format(tmdCommonText.FormatAlarmDisplayInfoValue,
					tmdCommonText.Sys,
					GetAlarmLimitText(lSettings.FAlarmSystolicLow),
					GetAlarmLimitText(lSettings.FAlarmSystolicHigh));
				FScreen.DisplayAlarmInfoLeftBottom.Text = string.Format(tmdCommonText.FormatAlarmDisplayInfoValue,
					tmdCommonText.Dia,
					GetAlarmLimitText(lSettings.FAlarmDiastolicLow),
					GetAlarmLimitText(lSettings.FAlarmDiastolicHigh));
				FScreen.DisplayAlarmInfoRightTop.Text = string.Format(tmdCommonText.FormatAlarmDisplayInfoHighOnly,
					tmdCommonText.AlarmMessageSysDrop,
					GetAlarmLimitText(lSettings.FAlarmSystolicDrop));
				FScreen.DisplayAlarmInfoRightBottom.Text = string.Format(tmdCommonText.FormatAlarmDisplayInfoHighOnly,
					tmdCommonText.GraphDisplayHeartRate,
					GetAlarmLimitText(lSettings.FAlarmHeartRateHigh));
				FScreen.DrawAlarmSettings(true);
			}
			else
			{
				FScreen.DisplayAlarmSettingsOff.Text = tmdCommonText.AllAlarmsOff;
				FScreen.DrawAlarmSettings(false);
			}

			// Both branches end by handing the alarm area to SetMainBackgroundFromBuffer, the
			// region-level counterpart of ClearAlarmSettingInfo.
			Program.FOffscreen.SetMainBackgroundFromBuffer(Program.FOffscreen.AlarmDisplayInfoBounds);
		}

		private void DisplayReadingError(smiBpReading aBpReading)
		{
			// Error code 5 takes the no-ECG notification path and skips the general BP error
			// display.
			if (aBpReading.ErrorCode == 5)
			{
				ShowNoEcgNotification();
				return;
			}

			// A code of 0 is rewritten to 1000 on the reading object itself, so callers see the
			// changed ErrorCode after this returns.
			if (aBpReading.ErrorCode == 0)
			{
				aBpReading.ErrorCode = 1000;
			}

			ShowNotificationBpError(aBpReading.IsDka, aBpReading.ErrorCode, aBpReading);
		}

		private bool IsNeedReadingDelay(smiBpReading aBpReading)
		{
			// Always false, so no caller currently delays a reading display.
			return false;
		}

		private bool FIsNeedDisplayBpReading = false;
		private smiBpReading FLastReceivedBpReading = null;
		private bool FIsIgnoreInterBpSafetyDelay = false;

		internal bool IsBpStartFromButtonPress = false;
		private ActivityTimer.ResetIdleTimer FActivityTimer;

		public uint FBpScreenSecondCount = 0;

		/// <summary>
		/// Starts in DKA mode, which is the value SetBpMethod compares against on its first call.
		/// </summary>
		private bool FIsDkaMode = true;
		private int FCountConsecutiveBadReads = 0;
		private int FCurrentGraphSelectionReadingNumber = 0;
		private uint FCurrentReadingNumber;
		private bool FNeedSendSetWaveformMode = true;
		private bool FNeedSendSetTriggerMode = true;
		private bool FNeedSendSetBinSkip = true;
		private EcgTrigger FEcgTrigger = EcgTrigger.None;
		private int FFirstButton;
		private bool FHasStressSystemBeenConnected = false;
		private bool FIsEcgDetected = false; // Used mostly to Validation measurement differences
		private bool FIsOscModeTextInverted = false;
		private DateTime FLastActivityTime;
		private bool FNeedSendNewPatient = true;
		private bool FNeedSendDeflateRate = true;
		private bool FOldGpioLevelEcg = false;
		private bool FIsRealTimeDataClearInProgress;
		private bool FIsStressSystemConnected;
		private bool FIsStressSystemDisplayedAsConnected;
		private byte FLastButtons;
		private int FOscModeFlashCount;
		private bool FIsInProgressBpSysOnly;
		private bool FIsNeedScreenRedraw;
		private bool FIsStatModeBpDisplayed;
		/// <summary>
		/// The volatile keyword makes every read fetch the current value, so a flag written on one
		/// thread is seen on another.
		/// </summary>
		private volatile bool FIsWaitingForBpResult;
		private int FLastSystolicValue;

    private bool FNeedSendDateTime;
    private bool FNeedSendInitialInflate = true;
    private bool FNeedSendMaxInflate = true;
    private bool FNeedSendDumpPressure = true;
    private bool FIsNeedSendBpCommand = true;

    /// <summary>
    /// Only a true value does anything: a false argument clears the specific flag in the caller but
    /// leaves FIsNeedSendBpCommand untouched. While the machine is in use, the pending completion
    /// callback is dropped first.
    /// </summary>
    internal void CheckForNeedSendBpCommand(bool aIsNeedSend)
    {
      if (aIsNeedSend)
      {
        if (BpMachine.IsMachineInUse)
        {
          BpMachine.OnSetupCommandsComplete = null;
        }

        FIsNeedSendBpCommand = true;
      }
    }

    public void ResetStressSystemHasBeenConnectedStatus()
    {
      // The been-connected status is reset only when the cached connection state disagrees with a
      // fresh check.
      if (FIsStressSystemConnected != CheckIsStressSystemConnected())
      {
        FHasStressSystemBeenConnected = false;
      }
    }

    /// <summary>
    /// Each setter below follows one pattern: store its own flag, then let
    /// CheckForNeedSendBpCommand raise the shared send flag when the value is true.
    /// </summary>
    internal void SetNeedSendDateTime(bool aNewValue)
    {
      FNeedSendDateTime = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendSetWaveformMode(bool aNewValue)
    {
      FNeedSendSetWaveformMode  = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendSetTriggerMode(bool aNewValue)
    {
      FNeedSendSetTriggerMode = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendSetBinSkip(bool aNewValue)
    {
      FNeedSendSetBinSkip = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendSetEcgDelay(bool aNewValue)
    {
      FNeedSendSetEcgDelay = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }


    internal void SetNeedSendSetEKGain(bool aNewValue)
    {
      FNeedSendSetEKGain = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendNewPatient(bool aNewValue)
    {
      FNeedSendNewPatient = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }


    internal void SetNeedSendDeflateRate(bool aNewValue)
    {
      FNeedSendDeflateRate = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendInitialInflate(bool aNewValue)
    {
      FNeedSendInitialInflate = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendMaxInflate(bool aNewValue)
    {
      FNeedSendMaxInflate = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

    internal void SetNeedSendDumpPressure(bool aNewValue)
    {
      FNeedSendDumpPressure = aNewValue;
      CheckForNeedSendBpCommand(aNewValue);
    }

		private bool FNeedToSaveAppSettings = false;
		private uint FRequiredSecondsBetweenStatBps;
		private int FSecondsToNewPatientPrompt;

		private bool FStressSystemAbortBp = false;
		private bool FStressSystemQuietAbortBp = false;

		private bool FStressSystemWantStartBp = false;

		private bool FIsStatMode;
		private bool FIsSysOnly;
		private int FInterval;

    #region SetTestBp
    public void SetTestBp(int aSystolic, int aDiastolic, int aHeartRate, int aErrorCode, int[] aTestCodes, int aVsnr)
    {
      // The reading object shared with FBpControl is cleared and refilled in place, so the values
      // already there are overwritten.
      smiBpReading lBpReading = FBpControl.BpReading;

      StopStressSystemInitTimer();
			Program.FUserMessage = null; // Take down any error messages

      lBpReading.Clear();

      lBpReading.Systolic = aSystolic;
      lBpReading.Diastolic = aDiastolic;
      // Readings that are out of range or non-positive get MAP 0 when both values are 0, otherwise
      // cValueUndefined. Valid values give round((sys + 2*dia) / 3). Example: 120/80 gives 280 / 3
      // = 93.33, plus 0.5 floored to 93.
      if (lBpReading.SystolicReading.IsOutOfRange || lBpReading.DiastolicReading.IsOutOfRange || lBpReading.Systolic <= 0 || lBpReading.Diastolic <= 0)
      {
        if ( ( lBpReading.Systolic == 0 ) && ( lBpReading.Diastolic == 0 ) )
        {
          lBpReading.Map = 0;
        }
        else
        {
          lBpReading.Map = smiReading.cValueUndefined;
        }
      }
      else
      {
        lBpReading.Map = Convert.ToInt16(Math.Floor((double) (lBpReading.Systolic + lBpReading.Diastolic * 2) / 3 + 0.5));
      }
      lBpReading.HeartRate = aHeartRate;
      lBpReading.ErrorCode = aErrorCode;

      // aTestCodes needs at least eight entries; each one is cast to a byte.
      for (int i = 0; i < 8; i++)
      {
        lBpReading.FTestCodes[i] = (byte) aTestCodes[i];
      }

      lBpReading.vSnr = (ushort) aVsnr;
      lBpReading.DateTime = DateTime.Now;
      lBpReading.IsNew = true;

			// Demo mode is forced on only for the DoOnBpReadingReceived call, and the finally
			// block restores the old value even if handling throws.
			bool lOldDemoMode = Program.FIsDemoMode;
			try
			{
				Program.FIsDemoMode = true;
				DoOnBpReadingReceived(null, new EventArgs());
			}
			finally
			{
				Program.FIsDemoMode = lOldDemoMode;
			}
    }
    #endregion

    #region SetFakeBp
    /// <summary>
    /// Same path as SetTestBp without test codes or vSnr. Example: 130/85 gives (130 + 170) / 3 =
    /// 100 for MAP.
    /// </summary>
    public void SetFakeBp(int aSystolic, int aDiastolic, int aHeartRate, int aErrorCode)
    {
      smiBpReading lBpReading = FBpControl.BpReading;

      StopStressSystemInitTimer();
      Program.FUserMessage = null; // Take down any error messages

      lBpReading.Clear();

      lBpReading.Systolic = aSystolic;
      lBpReading.Diastolic = aDiastolic;
      if (lBpReading.SystolicReading.IsOutOfRange || lBpReading.DiastolicReading.IsOutOfRange || lBpReading.Systolic <= 0 || lBpReading.Diastolic <= 0)
      {
        if ((lBpReading.Systolic == 0) && (lBpReading.Diastolic == 0))
        {
          lBpReading.Map = 0;
        }
        else
        {
          lBpReading.Map = smiReading.cValueUndefined;
        }
      }
      else
      {
        lBpReading.Map = Convert.ToInt16(Math.Floor((double)(lBpReading.Systolic + lBpReading.Diastolic * 2) / 3 + 0.5));
      }
      lBpReading.HeartRate = aHeartRate;
      lBpReading.ErrorCode = aErrorCode;
      lBpReading.DateTime = DateTime.Now;
      lBpReading.IsNew = true;

      bool lOldDemoMode = Program.FIsDemoMode;
      try
      {
        Program.FIsDemoMode = true;
        DoOnBpReadingReceived(null, new EventArgs());
      }
      finally
      {
        Program.FIsDemoMode = lOldDemoMode;
      }
    }
    #endregion

    #region FNeedSendPrepGetVersion
    private bool FNeedSendPrepGetVersion;
    #endregion FNeedSendPrepGetVersion

    #region FNeedSendGetVersionData
    private bool FNeedSendGetVersionData;
    #endregion FNeedSendGetVersionData

    private bool FNeedSendSetEcgDelay;

    private bool FNeedSendSetEKGain;

    private bool FIsAlarmSymbolDisplayed = false;
    private bool FIsSilenceSymbolDisplayed = false;
    private bool FIsAlarmAlreadyAcknowledged = false;

    private byte[] FUpdateCommand = new byte[20];

    private TangoHwSupport.KeyChangeCallbackDelegate FKeyChangeCallback;

    #region Misc Members
    /// <summary>
    /// 2,500,000 ticks of 100 ns each make 0.25 s.
    /// </summary>
    private TimeSpan FOneQuarterSecond = new TimeSpan(2500000L);
    private TimeSpan FOneSecond = new TimeSpan( 0,0,1 );
    private TimeSpan FFiveSeconds = new TimeSpan( 0,0,5 );
    private TimeSpan FFifteenSecond = new TimeSpan( 0,0,15 );

    private tmdBeeper FBeeper = tmdBeeper.Finish;

    private nint FRealTimeDataThreadHandle = IntPtr.Zero;
		private volatile bool FIsRunning = true;
    private System.Threading.Timer FTimerStatModeFlash;

    private Rectangle FRealTimeUpdateRect = new Rectangle();
    private Pen FRealTimeDataPen = new Pen(Color.White);
    private Pen FPenDataEnd = new Pen(Color.RoyalBlue);

    private Brush BrushBlue40 = new SolidBrush(tmdColors.Blue40);
    private Brush BrushBlue100 = new SolidBrush(tmdColors.Blue100);


    private tmdBackground FScreen;
    private TimerCircle FTimerCircle;

    private smiTickCountTimer FTimerBpShrink = new smiTickCountTimer(60000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerBpReset = new smiTickCountTimer(300000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerBpInterval = new smiTickCountTimer(60000, TickCountTimerStatus.NeverExpire);
    /// <summary>
    /// The only timer here built with AlwaysExpire; all the others use NeverExpire.
    /// </summary>
    private smiTickCountTimer FTimerIsAbortingBp = new smiTickCountTimer(
      800, TickCountTimerStatus.AlwaysExpire);
    private smiTickCountTimer FTimerSerialEcgTriggerReset = new smiTickCountTimer(
      50, TickCountTimerStatus.NeverExpire);

    #endregion

    #region Timers
    private smiTickCountTimer FTimerOscModeFlash = new smiTickCountTimer(
      500, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerSpO2DisconnectCheck = new smiTickCountTimer(
      10000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerEcgDisplayDuration = new smiTickCountTimer(
      60000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerSleepAfter = new smiTickCountTimer(
      1800000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerUserActivityReset = new smiTickCountTimer(
      1800000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer FTimerStatModeDuration = new smiTickCountTimer(600000, TickCountTimerStatus.NeverExpire);
    private smiTickCountTimer tmrForceGetBpData = new smiTickCountTimer(1000, TickCountTimerStatus.NeverExpire);
    #endregion

    internal bool FIsRestartUserInitiated = true;

    private const int cTenMinuteSecondCount = 600;
    private const int cFiveMinuteSecondCount = 300;
    private const int cOneMinuteSecondCount = 60;

    private const string sRegistryEntryKdkaInterfaceVoltage = "IsKdkaInterfaceVoltageChecked";

    /// <summary>
    /// Shown by GetAlarmLimitText for a limit that is switched off.
    /// </summary>
    private const string cAlarmLimitOffText = "---";

    #region Logging
    private const int cErrorNumberUnhandledException = -9999;
    private MessageBoxInfo FCurrentMessageBoxInfo = new MessageBoxInfo();

    private void DoUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // Logged first, so the record exists even if showing the notification fails.
      Program.LogException(cErrorNumberUnhandledException, e.ExceptionObject.ToString());

			Exception lTmdException = e.ExceptionObject as tmdException;

      Form lForm = Program.FCurrentForm;

      // The target form is the splash screen while it exists, else the current form, else this
      // form.
      if (FSplashScreen != null)
        lForm = FSplashScreen;

      if (lForm == null)
        lForm = this;

			string lMessageString;
			if ( lTmdException != null )
			{
				lMessageString = lTmdException.Message;
			}
			else
			{
				lMessageString = e.ToString();
			}

      ShowNotification(
				tmdNotificationText.SystemErrorTitle,
				lMessageString);

			// The message is drawn straight onto the form's graphics instead of waiting for a
			// paint event.
			using ( Graphics lGraphics = lForm.CreateGraphics() )
			{
				if (Program.FUserMessage != null )
				{
					Program.FUserMessage.Draw(lGraphics);
				}
			}

      // Busy-waits until any key is pressed or 30 seconds have passed, then shuts the hardware
      // down. The order is: keypad interrupt, hardware, BP control stop and close, SpO2 close, and
      // finally the stress serial port reference.
      DateTime lWaitUntil = DateTime.Now.AddSeconds(30);

      while(Program.CurrentKeys == 0)
      {
        if(0 < DateTime.Now.CompareTo(lWaitUntil))
          break;
      }

      StopKeypadInterrupt();

      TangoHwSupport.TangoDeInit();
      if ( BpControl != null )
      {
        BpControl.Stop();
        BpControl.Close();
      }

			if (FSpO2Control != null)
			{
				FSpO2Control.Close();
			}
			Program.FStressSerialPort = null;
      
    }
    #endregion

    #region KeyChange
    private System.Drawing.Rectangle FShowProgressUpdateRectangle = new Rectangle();
    private bool FIsButtonChange = false;
    private MethodInvoker ButtonInvalidationDelegate;

    private bool FIsNeedClearStatusMessage;
    private TCurrentAlarmState FCurrentAlarmState;
    #endregion

    #region Stress Members
    private bool FStressSystemWantDka = false;
    private bool FStressSystemGoToSleep = false;
    #endregion

    #region MainLoop
    // Graphing variables

    private int FGraphCurrentX;
    private int FGraphCurrentY;

    private bool FIsKSoundDetect;
    #region Realtimedata
    private int FRealTimeDataSetCount;
    #endregion
    #endregion

    private bool FFormPaintInProgress;
    private bool FIsKeyboardAllowed;
    private bool FIsRegisterEntry = false;

    private uint FCodecRegister;
    private uint FCodecValue;

    private bool _FIsKeyInterruptActive = false;

    private bool FWantStopSendInit = false;
    private bool FIsStressSystemInitSent = false;
    private System.Threading.Timer FStressSystemInitTimer = null;
    private System.Threading.Timer FMessageBoxTimer = null;
    private byte FLastKeyState;
    private bool FIsUsbConnectionFailureLogged = false;

    private bool FWantDiagnosticMenu = false;
    private bool FWantConfigurationMenu = false;

    private bool FIsPoweredDown = false;
    private bool FIsPutToSleep = false;

    private ElsaFen.smiLogger FTemperatureLogger = null;

    public MainForm.TShowStatus ShowStatus = null;

    #region Display
    private DateTime FLastSecondUpdate;
    private DateTime FLastDateTimeUpdate;

    private smiBpCommandCooridinator FBpMachine;

    internal tmdStudyInfo FStudyInfo;
    #endregion

    public bool IsDkaMode
    {
      get
      {
        return FIsDkaMode;
      }
    }

		public bool IsNeedClearStatusMessage
		{
			get
			{
				return FIsNeedClearStatusMessage;
			}
			set
			{
				FIsNeedClearStatusMessage = value;
			}
		}
    #endregion


		#region ClearReadings
		/// <summary>
		/// When Unsure is non-zero, the oscillometric mode text and real-time data are cleared
		/// before the reading. This overload passes the sys-only flag on to Clear.
		/// </summary>
		private void ClearBpReading(bool aIsSysOnly)
		{
			if (BpControl.BpReading.Unsure != 0)
			{
				FScreen.ClearOscModeText();
				ClearRealTimeData();
			}
			BpControl.BpReading.Clear(aIsSysOnly);
		}

		/// <summary>
		/// Same as the overload above but calls Clear with no sys-only argument.
		/// </summary>
		private void ClearBpReading()
		{
			if (BpControl.BpReading.Unsure != 0)
			{
				FScreen.ClearOscModeText();
				ClearRealTimeData();
			}
			BpControl.BpReading.Clear();
		}
		#endregion

		public int GetSpO2Value()
		{
			// Returns 0 when no SpO2 control exists or the value lies outside 0 to 100. Example:
			// 101 and -1 both give 0, while 98 stays 98.
			if (FSpO2Control == null)
			{
				return 0;
			}
			else
			{
				int lReturnValue = FSpO2Control.SpO2;
				if (lReturnValue < 0)
					lReturnValue = 0;
				if (lReturnValue >= 101)
					lReturnValue = 0;
				return lReturnValue;
			}
		}

		private ElsaFen.BpControl.smiBpControl FBpControl;
		private ElsaFen.BpControl.smiSpO2Control FSpO2Control;

    private Thread FThreadBpControl = null;
		private Thread FThreadRealTimeData = null;

    /// <summary>
    /// Deleter to remove extra history files to save memory
    /// </summary>
		private ExtraHistoryFileDeleter FDeleteExtraHistoryFiles;

		#region Controls
		/// <summary>
		/// Designer controls. A "lbllbl" label is the caption drawn to the left of the matching
		/// "lbl" value label, as the interval pair in the constructor shows.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer tmrShowProgress;
		private System.Windows.Forms.Label lblDate;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.Label lbllblSystolic;
		private System.Windows.Forms.Label lbllblDiastolic;
		private System.Windows.Forms.Label lblSystolic;
		private System.Windows.Forms.Label lblDiastolic;
		private System.Windows.Forms.Label lbllblInterval;
		private System.Windows.Forms.Label lbllblGraphType;
		private System.Windows.Forms.Label lbllblCuffPressure;
		private System.Windows.Forms.Label lblUpCounter;
		private System.Windows.Forms.Label lblHeartRate;
		private System.Windows.Forms.Label lbllblHeartRate;
		private System.Windows.Forms.Label lblDoubleProduct;
		private System.Windows.Forms.Label lbllblDoubleProduct;
		private System.Windows.Forms.Label lblSpO2;
		private System.Windows.Forms.Label lbllblSpO2;
		private System.Windows.Forms.Label lblInterval;
		private System.Windows.Forms.Label lblCuffPressure;
		private System.Windows.Forms.Button btnTimerCircle;
		internal System.Windows.Forms.Label lblSelectionSelected;
		internal System.Windows.Forms.Label lblSelectionNormal;
		private System.Windows.Forms.Label lblShrunkSystolic;
		private System.Windows.Forms.Label lblShrunkDiastolic;
		private System.Windows.Forms.Panel pnlGraphView;
		private System.Windows.Forms.Label gvLabelSystolic;
		private System.Windows.Forms.Label gvValueSystolic;
		private System.Windows.Forms.Label gvLabelDiastolic;
		private System.Windows.Forms.Label gvValueDiastolic;
		private System.Windows.Forms.Label gvUnitsSysDia;
		private System.Windows.Forms.Label gvValueHeartRate;
		private System.Windows.Forms.Label gvUnitsHeartRate;
		private System.Windows.Forms.Label gvLabelMapSpO2;
		private System.Windows.Forms.Label gvValueMapSpO2;
		private System.Windows.Forms.Label gvIndexSelectedReading;
		private System.Windows.Forms.Label gvLabelSelectedSystolic;
		private System.Windows.Forms.Label gvValueSelectedSystolic;
		private System.Windows.Forms.Label gvLabelSelectedDiastolic;
		private System.Windows.Forms.Label gvValueSelectedDiastolic;
		private System.Windows.Forms.Label gvLabelSelectedHeartRate;
		private System.Windows.Forms.Label gvValueSelectedHeartRate;
		private System.Windows.Forms.Label gvGraphLabels;
		private System.Windows.Forms.Panel gvIconHeartRate;
		private System.Windows.Forms.Label gvValueShrunkSystolic;
		private System.Windows.Forms.Label gvValueShrunkDiastolic;
		private System.Windows.Forms.Label lblDoNotDisplay;
		public System.Windows.Forms.Label gvLegendSystolic;
		public System.Windows.Forms.Label gvLegendDiastolic;
		public System.Windows.Forms.Label gvUnitsGraphPressure;
		private System.Windows.Forms.Label lblBpStatus;
		private System.Windows.Forms.Label lblShrunkDoubleProduct;
		private System.Windows.Forms.Label lblMap;
		private System.Windows.Forms.Label lbllblMap;
		private System.Windows.Forms.Timer tmrCheckForStressSystemConnect;
		private System.Windows.Forms.Label lblOscModeText;
		private System.Windows.Forms.Label lblAlarmsLeftTop;
		private System.Windows.Forms.Label lblAlarmsRightTop;
		private System.Windows.Forms.Timer tmrResetSilenceSymbol;
		private System.Windows.Forms.Label lblAlarmSettings;
		private System.Windows.Forms.Label lblAlarmsLeftBottom;
		private System.Windows.Forms.Label lblAlarmsRightBottom;
		#endregion
	}
}
