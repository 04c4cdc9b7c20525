/*
 * Handles the main form's keyboard commands, switches the BP display between the normal and graph
 * layouts, redraws the screen and the BP graph, and drives the BP machine's start, abort,
 * thread-exit and setup-command handling. Keypresses go through a security gate before the
 * codec-register editor, display tweaks and logging switches. The two view setters rebind
 * FScreen's text slots to different labels, and the redraw methods then paint from those bindings
 * into Program.FOffscreen. Two System.Threading.Timer instances share state with the UI: one
 * clears notifications after a delay, and one periodically sends the stress system init string.
 * Setup commands are queued on the lazily created BpMachine according to the FNeedSend* flags.
 */
using NativeCode;
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;
using ElsaFen.Tango.Screen;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace TangoUI
{
	public partial class MainForm : TangoMdBase
	{
		//----------------------------------------------------------------------------------------
		// Event Handlers
		//----------------------------------------------------------------------------------------

		private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Upper-casing lets lower- and upper-case letters share one branch; control characters
			// such as ESC and carriage return are unchanged by it.
			char lKeyChar = char.ToUpper(e.KeyChar);

			// The toggled bit of the key state gives the NumLock and CapsLock lock states, while
			// the pressed bit tells whether Shift is currently held down.
			bool isNumlockOn = (Win32.GetKeyState(Win32.VK_NUMLOCK) & Win32.KEY_TOGGLED) != 0;
			bool isCapsLockOn = (Win32.GetKeyState(Win32.VK_CAPITAL) & Win32.KEY_TOGGLED) != 0;
			bool isShiftOn = ((Win32.GetKeyState(Win32.VK_SHIFT) & Win32.KEY_PRESSED) != 0);

			// This check sits before the keyboard gate and does not return, so 'H' always starts
			// the alarm beep and symbol, and later reaches the reading-history branch too if the
			// keyboard is unlocked.
			if ('H' == lKeyChar)
			{
				tmdBeeperControl.StartBeeper(BeepType.ReadingAlarm);
				ShowHighPriorityAlarmSymbol();
			}

			// Unlocking needs four conditions together: the keyboard is locked, NumLock is off,
			// CapsLock is on, and Shift+K is pressed. Nothing in this handler ever sets the flag
			// back to false.
			if ((false == FIsKeyboardAllowed) && (false == isNumlockOn) && isCapsLockOn)
			{

				// Check for Shift-CapsLock-K Press
				if ((isShiftOn) && ('K' == lKeyChar))
				{
					FIsKeyboardAllowed = true;
					e.Handled = true;
					return;		// SUCCESS: Now allowing keypresses
				}
			}

			// Make sure we allow the keypress
			if (false == FIsKeyboardAllowed)
			{
				// While locked, every remaining key is marked handled and dropped, so none of the
				// commands below can run.
				e.Handled = true;
				return;			// FAIL: Invalid Security Code, Keys Ignored
			}

			// exit tango (diagnostic only)
			if (0x1B == lKeyChar) // ESC (exit tango)
			{
				Close();
				e.Handled = true;
				return;
			}

			// 'R' zeroes the register and directs later hex digits into it; 'V' does the same for
			// the value. These keys are how a maintainer picks which of the two numbers is being
			// typed.
			if ('R' == lKeyChar) // show register (reset register value)
			{
				FCodecRegister = 0;
				FIsRegisterEntry = true;
				ShowCodecInfo();
				return;
			}

			if ('V' == lKeyChar) // show value (reset value)
			{
				FCodecValue = 0;
				FIsRegisterEntry = false;
				ShowCodecInfo();
				return;
			}

			if ('I' == lKeyChar) // set (both) register (and) value
			{
				// Writes the register/value pair currently typed in to the codec hardware, then
				// shows the pair again.
				TangoHwSupport.SetCodecRegister(FCodecRegister, FCodecValue);
				ShowCodecInfo();
				return;
			}

			if ('G' == lKeyChar) // Get codec (register) content
			{
				// On a failed read the value is forced to 0xFFFFFFFF, so the display shows all
				// bits set instead of a stale value.
				int success = TangoHwSupport.GetCodecRegister(FCodecRegister, out FCodecValue);
				if (TangoHwSupport.FALSE == success)
				{
					FCodecValue = 0xFFFFFFFF;
				}
				ShowCodecInfo();
				return;
			}

			// Hex numbers input
			if ((('0' <= lKeyChar) && ('9' >= lKeyChar)) || (('A' <= lKeyChar) && ('F' >= lKeyChar)))
			{
				byte nibbleValue = GetNibbleValueFromChar(lKeyChar);
				if (FIsRegisterEntry)
				{
					FCodecRegister = (FCodecRegister << 4) + nibbleValue;
				}
				else
				{
					FCodecValue = (FCodecValue << 4) + nibbleValue;
				}
				ShowCodecInfo();
				return;
			}

			// ENTER key for start/stop bp
			if ('\r' == lKeyChar) // Enter 
			{
				// Enter is routed through DoButtonActivity with the start/stop button mask.
				DoButtonActivity(tmdButtons.cButtonMaskStartStop);
				return;
			}

			// Hide Taskbar & Title for Debugging & Diagnostics
			if ('X' == lKeyChar)
			{
				// 'X' hides the taskbar, clears the title and re-shows the window, so the form
				// covers the screen; 'M' below reverses this.
				Win32.Win32HideTaskbar();
				this.Text = string.Empty;
				Win32.Win32ShowWindow(this.Handle);
				return;
			}

			if ('B' == lKeyChar) // make backup
			{
				tmdUpdate.CreateProgramBackup();
				tmdUpdate.Update(null);
				Close();
				e.Handled = true;
				return;
			}

			if ('C' == lKeyChar) // set (decrement) cuff pressure
			{
				if (FScreen.CuffPressure <= 0)
				{
					FScreen.CuffPressure = cFiveMinuteSecondCount;
				}
				FScreen.CuffPressure -= 1;
				this.Invalidate(FScreen.DisplayPressureBounds);
				return;
			}

			if ('D' == lKeyChar) // show error status text
			{
				FScreen.SetBpStatusText("SYS < 40 mmHg");
				RedrawEntireScreen(true);
				this.Invalidate();
				return;
			}

			if ('E' == lKeyChar) // exception out of tango program (then return to MainForm)
			{
				this.Text = "Throw and exception";
				CreateException(); // create an exception to test
				return;
			}

			if ('F' == lKeyChar) // remove any error screen BP Prefix
			{
				FScreen.SetBpStatusText(string.Empty);
				HideAllAlarmSymbols(false);
				RedrawEntireScreen(true);
				this.Invalidate();
				return;
			}

			if ('G' == lKeyChar) // toggle main screen BP graph display
			{
				IsGraphMainBpDisplay = !IsGraphMainBpDisplay;
				RestoreMainBackground(); // WAITING animation glyphs must be erased
				RedrawEntireScreen(false);
				this.Invalidate();
				return;
			}

			if ('H' == lKeyChar) // Create a reading History for display on Graph screen
			{
				MakeDummyReadingHistory();
				RedrawEntireScreen(true);
				this.Invalidate();
				return;
			}

			if ('L' == lKeyChar) // Enable Logging to "BpMachine.Log" file
			{
				// Reading BpMachine creates the coordinator if it does not exist yet. The logger
				// is created only once, and the same instance is then handed to BpControl and its
				// Receiver, so all three write to one log file.
				if (BpMachine != null)
				{
					if (BpMachine.Logger == null)
					{
						BpMachine.Logger = new smiLogger(@"\BpMachine.log");
					}
					BpMachine.SetLogging(true, false, true, true, true);
					BpControl.Logger = BpMachine.Logger;
					BpControl.Receiver.Logger = BpMachine.Logger;
				}
				return;
			}

			if ('M' == lKeyChar) // show (minimize) tasbar & title (when in debug or diagnostic)
			{
				// Restores the title, shows the taskbar and minimizes the form for debug or
				// diagnostic access.
				this.Text = "TangoM2";
				Win32.Win32ShowTaskbar();
				Win32.Win32MinimizeWindow(this.Handle);
				return;
			}

			if ('S' == lKeyChar) // set (decrement) SpO2
			{
				// SpO2 wraps only once it has gone below zero: a value of 0 becomes -1, and the
				// next press resets it to 100 and decrements it to 99. Only the SpO2 region is
				// invalidated.
				if (FScreen.SpO2 < 0)
				{
					FScreen.SpO2 = 100;
				}
				FScreen.SpO2 -= 1;
				this.Invalidate(FScreen.SpO2Bounds);
				return;
			}

			if ('U' == lKeyChar) // disable BP Machine Debug Logging
			{
				// Unlike 'L', this uses the FBpMachine field directly, so it never creates a
				// coordinator just to turn logging off. The control and receiver loggers are
				// cleared either way.
				if (FBpMachine != null)
				{
					FBpMachine.SetLogging(false, false, false, false, false);
					FBpMachine.Logger = null;
				}
				FBpControl.Logger = null;
				FBpControl.Receiver.Logger = null;
				return;
			}

			if ('W' == lKeyChar) // explore (return to Windows Explorer)
			{
				// Starts the shell and then ends the program.
				System.Diagnostics.Process.Start("explorer.exe", string.Empty);
				Program.EndProgram(false);
				return;
			}

			// Diagnostic Messages

			if ('1' == lKeyChar) // Internal Comm Error in Visual Q3 (SpO2?)
			{
				ShowNotification(
					tmdNotificationText.InternalCommErrorTitle,
					string.Format(tmdNotificationText.InternalCommErrorMessageFormat, 0));
				return;
			}

			if ('2' == lKeyChar) // System (Tablet) Error
			{
				ShowNotification(tmdNotificationText.SystemErrorTitle, "This is exception text");
				return;
			}

			if ('3' == lKeyChar) // Q1 Test Error
			{
				ShowNotification(
					tmdNotificationText.HardwareInitializationErrorTitle,
					string.Format(tmdNotificationText.HardwareInitializationErrorMessageFormat, 0));
				return;
			}

			if ('4' == lKeyChar) // Factory Defaults Loaded
			{
				ShowNotification(tmdNotificationText.FactoryDefaultsTitle, tmdNotificationText.FactoryDefaultsMessage);
				return;
			}

			if ('5' == lKeyChar) // New Patient Prompt (usually shown by uC when powered up for the first time)
			{
				ShowNewPatientPrompt();
				return;
			}

		}	// private void MainForm_KeyPress(object sender, KeyPressEventArgs e)

		//--------------------------------------------------------------------
		// public bool IsGraphMainBpDisplay
		//--------------------------------------------------------------------
		public bool IsGraphMainBpDisplay
		{
			get
			{
				return FIsBpDisplayGraph;
			}
			// The setter always rebinds the layout, even when the value is unchanged, so assigning
			// the current value is a way to reapply the screen bindings.
			set
			{
				FIsBpDisplayGraph = value;
				if (FIsBpDisplayGraph)
				{
					SetForGraphView();
				}
				else
				{
					SetForNormalView();
				}
			}
		}

		private void SetForGraphView()
		{
			// Binds FScreen's text slots to the graph-view labels. Any item that must be hidden is
			// bound to lblDoNotDisplay, which acts as a sink for it.
			FScreen.SetTextInfoValueSpO2(gvValueMapSpO2);
			FScreen.SetTextInfoValueCuffPressure(gvValueDiastolic);

			FScreen.BrushDisplaySysDiaNormal = tmdDrawingSupport.GetBrushFromColor(gvValueSystolic.ForeColor);
			FScreen.BrushDisplaySysDiaShrunk = tmdDrawingSupport.GetBrushFromColor(gvValueShrunkSystolic.ForeColor);

			FScreen.SetTextInfoValueSystolic(gvValueSystolic);
			FScreen.SetTextInfoValueDiastolic(gvValueDiastolic);

			FScreen.SetTextInfoLabelSystolic(gvLabelSystolic);
			FScreen.SetTextInfoLabelDiastolic(gvLabelDiastolic);

			// The setting text chooses between heart rate and double product. With heart rate, the
			// heart graphic sits at a fixed graph-view position. With double product, the graphic
			// moves to the hidden label's position and double product takes over the heart-rate
			// value and unit labels.
			if (Program.FAppSettings.FGraphDisplayHrOrDp.CurrentValueText == tmdCommonText.GraphDisplayHeartRate)
			{
				FScreen.SetTextInfoLabelHeartRate(gvUnitsHeartRate);
				FScreen.SetTextInfoValueHeartRate(gvValueHeartRate);
				FScreen.SetHeartBeatGraphic(592, 212);

				FScreen.SetTextInfoValueDoubleProduct(lblDoNotDisplay);
				FScreen.SetTextInfoLabelDoubleProduct(lblDoNotDisplay);
			}
			else
			{
				FScreen.SetTextInfoLabelHeartRate(lblDoNotDisplay);
				FScreen.SetTextInfoValueHeartRate(lblDoNotDisplay);

				FScreen.SetHeartBeatGraphic(lblDoNotDisplay.Left, lblDoNotDisplay.Top);

				FScreen.SetTextInfoValueDoubleProduct(gvValueHeartRate);
				FScreen.SetTextInfoLabelDoubleProduct(gvUnitsHeartRate);
			}

			// When SpO2 is excluded, the shared MAP/SpO2 labels show MAP instead; otherwise they
			// show SpO2 and MAP is hidden.
			if (tmdProductionParameters.IsExcludeSpO2)
			{
				FScreen.SetTextInfoLabelSpO2(lblDoNotDisplay);
				FScreen.SetTextInfoValueSpO2(lblDoNotDisplay);
				// USE MAP in it's place: SpO2 display is not allowed
				FScreen.SetTextInfoLabelMap(gvLabelMapSpO2);
				FScreen.SetTextInfoValueMap(gvValueMapSpO2);
			}
			else
			{
				FScreen.SetTextInfoLabelSpO2(gvLabelMapSpO2);
				FScreen.SetTextInfoValueSpO2(gvValueMapSpO2);

				if (FSpO2Control != null)
				{
					// The initial-reading callback is registered each time a view is applied, and
					// only when an SpO2 control exists.
					FSpO2Control.SetOnInitialSpO2Reading(
						new smiSpO2Control.OnInitialReadingDelegate(DoOnInitialSpO2Reading));
				}

				FScreen.SetTextInfoLabelMap(lblDoNotDisplay);
				FScreen.SetTextInfoValueMap(lblDoNotDisplay);
			}

			FScreen.SetTextInfoLabelCuffPressure(gvUnitsSysDia);
		}

		private void SetForNormalView()
		{
			// Binds FScreen's text slots to the normal-view labels, using the same lblDoNotDisplay
			// sink for anything that is excluded.
			FScreen.SetTextInfoValueSpO2(lblSpO2);
			FScreen.SetTextInfoValueCuffPressure(lblCuffPressure);

			FScreen.BrushDisplaySysDiaNormal = tmdDrawingSupport.GetBrushFromColor(lblSystolic.ForeColor);
			FScreen.BrushDisplaySysDiaShrunk = tmdDrawingSupport.GetBrushFromColor(lblShrunkSystolic.ForeColor);

			FScreen.SetTextInfoValueSystolic(lblSystolic);
			FScreen.SetTextInfoValueDiastolic(lblDiastolic);
			FScreen.SetTextInfoValueDoubleProduct(lblDoubleProduct);
			FScreen.SetHeartBeatGraphic(592, 56);

			// Change HR to right justified (just like other "value" labels)
			// Make sure we don't overlap onto the KSound glyph when re-justifying
			int hrLabelRightMost = lblHeartRate.Right;
			lblHeartRate.Left = FScreen.KSoundBounds.Right + 1;
			lblHeartRate.Width = hrLabelRightMost - lblHeartRate.Left;
			FScreen.SetTextInfoValueHeartRate(lblHeartRate);

			FScreen.SetTextInfoLabelSystolic(lbllblSystolic);
			FScreen.SetTextInfoLabelDiastolic(lbllblDiastolic);
			FScreen.SetTextInfoLabelHeartRate(lbllblHeartRate);
			FScreen.SetTextInfoLabelDoubleProduct(lbllblDoubleProduct);

			if (tmdProductionParameters.IsExcludeSpO2)
			{
				FScreen.SetTextInfoLabelSpO2(lblDoNotDisplay); // lblDoNotDisplay is NOT visible
				FScreen.SetTextInfoValueSpO2(lblDoNotDisplay);
			}
			else
			{
				FScreen.SetTextInfoLabelSpO2(lbllblSpO2);
				FScreen.SetTextInfoValueSpO2(lblSpO2);

				if (FSpO2Control != null)
				{
					FSpO2Control.SetOnInitialSpO2Reading(
						new smiSpO2Control.OnInitialReadingDelegate(DoOnInitialSpO2Reading));
				}
			}

			// MAP appears only when production parameters allow it. If SpO2 is also excluded, MAP
			// reuses SpO2's label and value positions.
			if (tmdProductionParameters.IsMapAllowed)
			{
				if (tmdProductionParameters.IsExcludeSpO2)
				{
					// USE MAP in it's place: SpO2 display is not allowed
					FScreen.SetTextInfoLabelMap(lbllblSpO2);
					FScreen.SetTextInfoValueMap(lblSpO2);
				}
				else
				{
					FScreen.SetTextInfoLabelMap(lbllblMap);
					FScreen.SetTextInfoValueMap(lblMap);
				}
			}
			else
			{
				FScreen.SetTextInfoLabelMap(lblDoNotDisplay); // lblDoNotDisplay is NOT visible
				FScreen.SetTextInfoValueMap(lblDoNotDisplay); // lblDoNotDisplay is NOT visible
			}

			FScreen.SetTextInfoLabelCuffPressure(lbllblCuffPressure);

			// Switching back to the normal view can immediately shrink a BP display that is
			// already on screen.
			CheckForShrunkBp();
		}

		private void CheckForShrunkBp()
		{
			// Index 0 of the shrink-period setting disables shrinking. Otherwise the display
			// shrinks only when a positive systolic value is shown and the shrink timer reports
			// NeverExpire.
			if (0 != Program.FAppSettings.FBpShrinkAfterPeriod.CurrentIndex)
			{
				if ((0 < FScreen.BpReading.SystolicReading.RawValue) &&
					(TickCountTimerStatus.NeverExpire == FTimerBpShrink.TimerStatus))
				{
					ShrinkBpDisplay();
				}
			}
		}

		//----------------------------------------------------------------------------------------
		// Keypad support
		//----------------------------------------------------------------------------------------

		public bool IsKeyInterruptActive
		{
			get
			{
				return _FIsKeyInterruptActive;
			}
			set
			{
				_FIsKeyInterruptActive = value;
			}
		}

		private void InitKeypadInterrupt()
		{
			// The delegate is created once and kept in a field, so the same instance is passed on
			// every start and stays referenced while the keypad interrupt uses it.
			if (FKeyChangeCallback == null)
			{
				FKeyChangeCallback = new TangoHwSupport.KeyChangeCallbackDelegate(Program.DoKeyChangedProcedure);
			}
			IsKeyInterruptActive = true;

			// The callback's thread priority is passed as the numeric value of
			// ThreadPriority.AboveNormal.
			TangoHwSupport.KeypadStartInterrupt(
				Convert.ToUInt32(ThreadPriority.AboveNormal),
				FKeyChangeCallback);
		}

		private void StopKeypadInterrupt()
		{
			// The active flag is cleared only after the hardware interrupt has been stopped.
			TangoHwSupport.KeypadStopInterrupt();
			IsKeyInterruptActive = false;
		}

		//----------------------------------------------------------------------------------------
		// Diagnostic & testing methods (to be called from Keyboard or from other methods)
		//----------------------------------------------------------------------------------------

		private void CreateException()
		{
			int p = 2;

			p = p - 1;
			p = p - 1;

			throw new tmdNonFatalException(tmdExceptionMessagesGeneral.UserCreatedException);

		} // private void CreateException()

		//--------------------------------------------------------------------------------------------
		// Bp Control Methods
		//--------------------------------------------------------------------------------------------

		internal void ShowAbortMessage()
		{
			// The reading is cleared before the center area is redrawn, so the redraw paints an
			// empty BP under the abort box.
			ClearBpReading(FIsSysOnly);
			RedrawCenterScreenArea(BpControl.BpReading);

			FCurrentMessageBoxInfo.Title = tmdNotificationText.AbortBpTitle;
			FCurrentMessageBoxInfo.TitleBrush = tmdDrawingSupport.GetBrushFromColor(System.Drawing.Color.White); // Color.White

			FCurrentMessageBoxInfo.Message = tmdNotificationText.AbortBpMessage;
			FCurrentMessageBoxInfo.MessageBrush = tmdDrawingSupport.GetBrushFromColor(System.Drawing.Color.Black); // Color.Black

			tmdDrawingSupport.DrawMessageBoxInfo(FCurrentMessageBoxInfo);
			// The abort box is cleared automatically after 1000 ms through the one-shot
			// notification timer.
			StartClearNotificationTimer(1000);
			this.Invalidate();
		}

		/// <summary>
		/// Runs as a System.Threading.Timer callback on a thread-pool thread, and is also called
		/// directly with null. It draws only to the offscreen buffer and sets FIsNeedScreenRedraw
		/// instead of invalidating the form.
		/// </summary>
		private void ClearNotificationDisplay(object state)
		{
			ClearUserMessage();
			RedrawCenterScreenArea();
			FIsNeedScreenRedraw = true;
		}

		/// <summary>
		/// Repaints the center area from the current BP and cuff pressure. In graph view the graph
		/// is drawn without recalculating its scale.
		/// </summary>
		private void RedrawCenterScreenArea()
		{
			Program.FOffscreen.RefreshBackground(Program.FOffscreen.CenterScreenBounds);
			FScreen.DrawLabels();
			FScreen.RedrawBp();
			FScreen.RedrawCuffPressure();

			if (FIsBpDisplayGraph)
			{
				FScreen.DrawGraphLabels();
				DrawBPGraphsAndHighlighting(false);
			}
		}

		/// <summary>
		/// Applies a new BP reading. In graph view the graph scale is recalculated from the
		/// readings; cuff pressure is redrawn only in the normal view.
		/// </summary>
		private void RedrawCenterScreenArea(smiBpReading aBp)
		{
			Program.FOffscreen.RefreshBackground(Program.FOffscreen.CenterScreenBounds);
			FScreen.DrawLabels();
			FScreen.SetBp(aBp);

			if (FIsBpDisplayGraph)
			{
				FScreen.DrawGraphLabels();
				DrawBPGraphsAndHighlighting(true);
			}
			else
			{
				FScreen.RedrawCuffPressure();
			}
		}

		private void MakeDummyReadingHistory()
		{
			// Adds seven fixed readings to both the study and the global history. One has an
			// undefined diastolic, which the graph's scale search skips because it is not
			// positive.
			smiBpReading lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 120;
			lNewBpReading.Diastolic = 80;
			lNewBpReading.HeartRate = cOneMinuteSecondCount;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 130;
			lNewBpReading.Diastolic = 85;
			lNewBpReading.HeartRate = 62;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 108;
			lNewBpReading.Diastolic = 76;
			lNewBpReading.HeartRate = 66;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 128;
			lNewBpReading.Diastolic = 91;
			lNewBpReading.HeartRate = 69;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 135;
			lNewBpReading.Diastolic = smiReading.cValueUndefined;
			lNewBpReading.HeartRate = 78;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 131;
			lNewBpReading.Diastolic = 94;
			lNewBpReading.HeartRate = cOneMinuteSecondCount;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			lNewBpReading = new smiBpReading();
			lNewBpReading.Systolic = 132;
			lNewBpReading.Diastolic = 87;
			lNewBpReading.HeartRate = 75;
			FStudyInfo.BpReadings.Add(lNewBpReading);
			Program.FBpHistory.Add(lNewBpReading);

			// Selects the reading about two-thirds of the way through the list. Example: with only
			// these 7 readings, (7*2)/3 = 4.
			FCurrentGraphSelectionReadingNumber = (FStudyInfo.BpReadings.Count * 2) / 3;

			if (FIsBpDisplayGraph)
			{
				RedrawEntireScreen(true);
			}
		}

		private void DrawBPGraphsAndHighlighting(bool aWantRecalculate)
		{
			int lastMin, lastMax, i;

			// Recalculate scale limits, if required
			if (aWantRecalculate)
			{
				// The scale starts at 80..120 and only widens. Any positive diastolic below the
				// minimum lowers it, and any systolic above the maximum raises it. Example: the
				// dummy history alone gives 76..135.
				lastMin = 80;
				lastMax = 120;

				// Search for reading highest systolic & lowest diastolic
				for (i = 0; i < FStudyInfo.BpReadings.Count; i++)
				{
					if ((0 < FStudyInfo.BpReadings[i].DiastolicReading.Value) 
						&& (lastMin > FStudyInfo.BpReadings[i].DiastolicReading.Value))
					{
						lastMin = FStudyInfo.BpReadings[i].DiastolicReading.Value;
					}

					if (lastMax < FStudyInfo.BpReadings[i].SystolicReading.Value)
					{
						lastMax = FStudyInfo.BpReadings[i].SystolicReading.Value;
					}
				}
				// Set up the Graph scale
				FScreen.InitBpGraph(lastMin, lastMax);

			}

			// Reading numbers are 1-based, which is why the list is indexed with iBpReading - 1.
			// The highlight slot is the selected reading's offset from the first displayed
			// reading.
			int lCurrentGraphReadingNumber = GetCurrentGraphReadingNumber(FCurrentGraphSelectionReadingNumber);
			int lBaseReadingNumber =
				FScreen.GetDisplayBaseReadingNumber(
				lCurrentGraphReadingNumber,
				FStudyInfo.BpReadings.Count,
				FScreen.cMaxBpScreenDisplayCount);

			FScreen.DrawBpGraphBackground();
			FScreen.DrawBpGraphReadingHighlightBackground(lCurrentGraphReadingNumber - lBaseReadingNumber);
			FScreen.DrawBpGraphReadingLabels(FStudyInfo.BpReadings.Count, lBaseReadingNumber);

			// Counts the readings from the base through the last one, inclusive, capped at the
			// screen maximum. Example: 10 readings with base 4 give 7 slots before the cap is
			// applied.
			int lMaxDisplayCountInBaseRange = FStudyInfo.BpReadings.Count - lBaseReadingNumber + 1;

			if (lMaxDisplayCountInBaseRange > FScreen.cMaxBpScreenDisplayCount)
			{
				lMaxDisplayCountInBaseRange = FScreen.cMaxBpScreenDisplayCount;
			}

			bool lIsSelectedReading;
			bool lSuccessfullyDisplayed = false;

			if (FStudyInfo.BpReadings.Count > 0)
			{
				for (int j = 0; j < lMaxDisplayCountInBaseRange; j++)
				{
					int iBpReading = lBaseReadingNumber + j;

					lIsSelectedReading = (iBpReading == lCurrentGraphReadingNumber);

					smiBpReading lBpReading = FStudyInfo.BpReadings[iBpReading - 1];
					// Records whether at least one reading was actually drawn; the legend drawn at
					// the end depends on this.
					if (FScreen.DrawBpGraphReading(j, lBpReading, lIsSelectedReading))
					{
						lSuccessfullyDisplayed = true;
					}

					if (lIsSelectedReading)
					{
						FScreen.DrawGraphTextSelectedBp(iBpReading, lBpReading);
					}
				}
			}
			else
			{
				// If no readings are shown, erase the "3/3" label
				if (FScreen.FLabelGvSelectedIndex != null)
				{
					// With no readings, the selected-index label area is repainted with background
					// so no stale index remains.
					Program.FOffscreen.RefreshBackground(FScreen.FLabelGvSelectedIndex.Bounds);
				}
			}

			FScreen.DrawBpGraphLegend(lSuccessfullyDisplayed);
		}

		public void RedrawEntireScreen(bool aNeedRefreshBackground)
		{
			// Passing false keeps the current offscreen background and only redraws the content on
			// top of it.
			if (aNeedRefreshBackground)
			{
				Program.FOffscreen.RefreshBackground();
			}
			FScreen.DrawLabels();
			FScreen.RedisplayBp();
			FScreen.ResetCuffPressure();

			// An interval of 0 shows the manual/external information; any other interval shows the
			// stat-mode timer information instead.
			if (0 == FInterval)
			{
				FScreen.UpdateExternalManualInfo(FStudyInfo, FIsWaitingForBpResult);
			}
			else
			{
				FScreen.UpdateStatModeInfo(FTimerBpInterval);
			}
			FScreen.UpdateDateTime();
			FScreen.RedisplaySpO2();

			if (FIsBpDisplayGraph)
			{
				// In graph view a full redraw always recalculates the graph scale.
				FScreen.DrawGraphLabels();
				DrawBPGraphsAndHighlighting(true);
			}
		}

		private void StressSystemSendInit(object state)
		{
			// Timer callback; it does nothing while another form is the current one.
			if (Program.FMainForm != Program.FCurrentForm)
			{
				return;
			}

			// We only want to issue this at "rest" (i.e., not while we're in the middle of a BP)
			if (Program.FStressSystem != null)
			{
				// Sends the init string when no BP is in progress, or when nothing has been sent
				// yet. The flag is set afterwards even if no stress system exists.
				if ((false == FBpControl.IsBpInProgress()) || (false == FIsStressSystemInitSent))
				{
					Program.FStressSystem.SendInitString();
				}
			}
			FIsStressSystemInitSent = true;

			// A stop requested before the first send is carried out here, so the timer is disposed
			// only after at least one callback has run.
			if (FWantStopSendInit)
			{
				FWantStopSendInit = false;
				ReleaseStressSystemInitTimer();
			}
		}

		private void StartStressSystemInitTimer()
		{
			FWantStopSendInit = false;
			if (FStressSystemInitTimer == null)
			{
				// First tick after 200 ms, then every 5000 ms. An existing timer is left running,
				// and only the stop request is cleared.
				FStressSystemInitTimer
					= new System.Threading.Timer(
					new TimerCallback(StressSystemSendInit), null, 200, 5000);

				// Do immediate transmit at BP Complete
				if (false == FBpControl.IsBpInProgress())
				{
					// Clearing the sent flag makes the first tick send even if a BP has started by
					// then.
					FIsStressSystemInitSent = false;
				}
			}
		}

		private void ReleaseStressSystemInitTimer()
		{
			if (FStressSystemInitTimer != null)
			{
				FStressSystemInitTimer.Dispose();
				FStressSystemInitTimer = null;
			}
			FWantStopSendInit = false;
		}

		private void StopStressSystemInitTimer()
		{
			// Once the init string has been sent, the timer is released at once; before that, only
			// a stop request is recorded for the callback to act on.
			if (FIsStressSystemInitSent)
			{
				ReleaseStressSystemInitTimer();
			}
			else
			{
				// Toss the timer once we've already sent a transmission
				FWantStopSendInit = true;
			}
		}

		private void StartClearNotificationTimer(int aTimerPeriod)
		{
			// One-shot timer: a later call re-arms the same timer through Change, so each new
			// notification restarts the countdown instead of creating another timer.
			if (FMessageBoxTimer == null)
			{
				FMessageBoxTimer
					= new System.Threading.Timer(
					new TimerCallback(ClearNotificationDisplay), null, aTimerPeriod, System.Threading.Timeout.Infinite);
			}
			else
			{
				FMessageBoxTimer.Change(aTimerPeriod, System.Threading.Timeout.Infinite);
			}
		}

		private void CancelClearNotificationTimer()
		{
			if (FMessageBoxTimer != null)
			{
				// Disarms the timer without disposing it, so StartClearNotificationTimer can
				// re-arm it later.
				FMessageBoxTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			}
		}

		internal void ShowRelaxMessage()
		{
			// Unlike the abort box, this message starts no clear timer, so it stays until other
			// code clears it.
			FScreen.RedrawCuffPressure();
			FScreen.RedrawBp();

			FCurrentMessageBoxInfo.Title = tmdNotificationText.BpInProgressTitle;
			FCurrentMessageBoxInfo.TitleBrush = tmdDrawingSupport.GetBrushFromColor(System.Drawing.Color.White); // Color.White
			
			FCurrentMessageBoxInfo.Message = tmdNotificationText.BpInProgressMessage;
			FCurrentMessageBoxInfo.MessageBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Blue20); // tmdColors.Blue20
			
			tmdDrawingSupport.DrawMessageBoxInfo(FCurrentMessageBoxInfo);
			this.Invalidate();
		}

		private bool IsAllowedToShowMenu()
		{
			// The menu is blocked whenever the start-BP command flag is set.
			return !FBpControl.IsStartBpCommand;
		}

		//----------------------------------------------------------------------------------------
		// Start/ Stop Methods
		//----------------------------------------------------------------------------------------

		private void DoOnExitBpMachineThread(object aSender, object aData)
		{
			// Drawn on the UI thread, as DoOnBpReadingReceived.
			if (InvokeRequired)
			{
				// This handler is called as the coordinator's exit-thread handler and marshals
				// itself onto the UI thread before touching the screen.
				Invoke(new EventHandler(DoOnExitBpMachineThread), aSender, aData);
				return;
			}
			// The stop beep sounds only if a take-BP command was pending and the beeper setting
			// includes the finish beep. Nulling the command makes the beep happen at most once per
			// command.
			if (BpMachine.FTakeBpCommand != null)
			{
				if ((tmdBeeper.Finish == FBeeper) || (tmdBeeper.Both == FBeeper))
				{
					tmdBeeperControl.StartBeeper(BeepType.ReadingStop);
				}

				BpMachine.FTakeBpCommand = null;
			}

			if (BpMachine.IsRunning)
			{
				// An error exit runs the setup-complete callback, clears any notification and the
				// start flag, and shows the communication error with the numeric error state. It
				// then saves the log, if one exists.
				if (BpMachine.ErrorState != smiBpCommandCooridinator.cBpErrorStateNone)
				{
					// InternalCommError

					if (BpMachine.OnSetupCommandsComplete != null)
					{
						BpMachine.OnSetupCommandsComplete();
					}

					ClearNotificationDisplay(null);
					FBpControl.ClearIsStartBpCommand();
					ShowNotification(
						tmdNotificationText.InternalCommErrorTitle,
						string.Format(tmdNotificationText.InternalCommErrorMessageFormat, BpMachine.ErrorState));

					// Automatically save the log to the registry
					if (BpMachine.Logger != null)
					{
						BpMachine.Logger.SaveLogToFlash();
					}
				}
				else
				{
					// normal exiting thread operation...
					if (BpMachine.Logger != null)
					{
						// On a normal exit the log is saved only in serial analyzer mode;
						// CheckDelete(false) is then called on the logger.
						if (Program.FIsSerialAnalyzerMode && (BpMachine != null) && (BpMachine.Logger != null))
						{
							BpMachine.Logger.SaveLogToFlash();
						}
						BpMachine.Logger.CheckDelete(false);
					}
				}
			}
		}	// private void DoOnExitBpMachineThread(object aSender, object aData)

		public void AbortBp(bool aWantUserMessage, bool aWantNotifyStressSystem)
		{
			// The abort timer is restarted and the abort command set before the machine is
			// stopped.
			FTimerIsAbortingBp.Restart();
			FBpControl.SetAbortCommand();
			BpMachine.Stop();

			// With no readings in the study, the interval timer is stopped so the external
			// screen's last-BP text is cleared.
			if (0 == FStudyInfo.BpReadings.Count)
			{
				// Clear the "Last Bp:" message from External screen
				FTimerBpInterval.StopTiming(false);
			}

			StopWaitingForBpResult();
			FTimerBpShrink.StopTiming(false);
			FTimerBpReset.StopTiming(false);

			// Clear the center of the screen with text only if requested (not likely on a shutdown)
			if (aWantUserMessage)
			{
				ShowAbortMessage();
			}
			else
			{
				// Without a message, the center is redrawn plainly and the screen is flagged for a
				// later redraw.
				RedrawCenterScreenArea();
				FIsNeedScreenRedraw = true;
			}

			// Clear the other "stat" screen display portion from unfinished S1, 4SP & Plan BP
			if (FIsStatMode)
			{
				StopStatMode(true);

				ClearBpReading(FIsSysOnly);

				FScreen.SetBp(FBpControl.BpReading);
				RedrawCenterScreenArea(FBpControl.BpReading);
				 
				// Clear the "Interval:..." message from External screen
				Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
				FScreen.DrawExtraInfoLabels();
				FIsNeedScreenRedraw = true;
			}

			// Notify listeners of the abort (was automatically done for an error abort)
			if (aWantNotifyStressSystem && (Program.FStressSystem != null))
			{
				// The reading sent to the stress system carries the abort status as its error
				// code.
				FBpControl.BpReading.ErrorCode = (int)smiBpControl.Status.cBP_STATUS_ABORT;
				Program.FStressSystem.SetNewBp(FBpControl.BpReading, true);
			}

			IsBpStartFromButtonPress = false;

		}	// public void AbortBp(bool aWantUserMessage, bool aWantNotifyStressSystem)

		//------------------------------------------------------------------------------------------
		// BP Machine Handling Methods
		//------------------------------------------------------------------------------------------

		private smiBpCommandCooridinator BpMachine
		{
			get
			{
				// Lazily creates the coordinator around FBpControl and wires
				// DoOnExitBpMachineThread as its exit handler. Any read of this property therefore
				// creates the coordinator.
				if (FBpMachine == null)
				{
					FBpMachine = new smiBpCommandCooridinator(FBpControl);
					FBpMachine.OnExitThread = new EventHandler(DoOnExitBpMachineThread);
				}
				return FBpMachine;
			}
		}

		/// <summary>
		/// Picks the start command from the current modes. Oscillometric mode always uses the auto
		/// oscillometric command and is never systolic-only. In DKA mode, stat plus systolic-only
		/// uses a timed command built from FRequiredSecondsBetweenStatBps. Without stat mode and
		/// not systolic-only, a deflate rate above 0 selects the fixed stress command and 0 selects
		/// the auto stress command.
		/// </summary>
		public byte[] GetStartBpCommand()
		{
			byte[] effectiveCommand;
			bool isSysOnly = false;

			if (FIsDkaMode)
			{
				if (FIsStatMode)
				{
					if (FIsSysOnly)
					{
						isSysOnly = true;
						effectiveCommand = smiCommandConstants.cCommandStartAutoSysOnlyStressBp;
						effectiveCommand =
							smiCommandConstants.GetTimedStartAutoSysOnlyStressBp(FRequiredSecondsBetweenStatBps);
					}
					else
					{
						// PARTIAL or FULL BP in STAT MODE
						effectiveCommand = smiCommandConstants.cCommandStartAutoStressBp;
					}
				}
				else
				{
					if (FIsSysOnly)
					{
						isSysOnly = true;
						effectiveCommand = smiCommandConstants.cCommandStartAutoSysOnlyStressBp;
					}
					else
					{
						if (0 < Program.FAppSettings.FDeflateRate.CurrentIntValue)
						{
							effectiveCommand = smiCommandConstants.cCommandStartFixedStressBp;
						}
						else
						{
							effectiveCommand = smiCommandConstants.cCommandStartAutoStressBp;
						}
					}
				}
			}
			else
			{
				// OSCILLOMETRIC
				effectiveCommand = smiCommandConstants.cCommandStartAutoOscBp;
			}

			// Side effect: records whether the BP about to start is systolic-only.
			FIsInProgressBpSysOnly = isSysOnly;

			return effectiveCommand;
		}	// public byte[] GetStartBpCommand()

		private void ClearNeedSendFlags()
		{
			// Resets the pending BP command, the prep-version flag and each setup setter's flag.
			FIsNeedSendBpCommand = false;
			FNeedSendPrepGetVersion = false;

			SetNeedSendDateTime(false);
			SetNeedSendSetWaveformMode(false);
			SetNeedSendSetTriggerMode(false);
			SetNeedSendSetBinSkip(false);
			SetNeedSendSetEcgDelay(false);
			SetNeedSendSetEKGain(false);
			SetNeedSendNewPatient(false);
			SetNeedSendDeflateRate(false);
			SetNeedSendInitialInflate(false);
			SetNeedSendMaxInflate(false);
			SetNeedSendDumpPressure(false);
		}

		private bool AddRequiredBpSetupCommands()
		{
			// Queues a setup command for each pending flag, in the order checked here, and returns
			// true if any flag was set.
			bool areSetupCommandsRequired = false;

			if (FNeedSendPrepGetVersion)
			{
				BpMachine.AddSetupCommand(smiCommandConstants.cCommandPrepVersionData);
				areSetupCommandsRequired = true;
			}

			if (FNeedSendGetVersionData)
			{
				BpMachine.AddSetupCommand(smiCommandConstants.cCommandGetVersionData);
				areSetupCommandsRequired = true;
			}

			if (FNeedSendDateTime)
			{
				// The RTC command is built from the local clock at the moment of queuing;
				// DayOfWeek is sent as its enum number, with Sunday as 0.
				DateTime dt = DateTime.Now;
				BpMachine.AddSetupCommand(
					smiCommandConstants.GetSetRtcCommand(dt.Second, dt.Minute, dt.Hour, (int)dt.DayOfWeek, dt.Day, dt.Month, dt.Year));
				areSetupCommandsRequired = true;
			}

			if (FNeedSendSetWaveformMode)
			{
				// Serial sync uses the serial waveform command. Otherwise the trigger flag is true
				// for either digital edge, and the rising flag picks which edge.
				if (EcgTrigger.SerialSync == FEcgTrigger)
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetWaveformModeSerialCommand());
				}
				else
				{
					bool isTrigger = (EcgTrigger.DigitalRising == FEcgTrigger) || (EcgTrigger.DigitalFalling == FEcgTrigger);
					bool isDigitalRisingEdge = (EcgTrigger.DigitalRising == FEcgTrigger);
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetWaveformModeCommand(isTrigger, isDigitalRisingEdge));
				}
				areSetupCommandsRequired = true;
			}

			if (FNeedSendSetTriggerMode)
			{
				// Any trigger source other than Internal is reported as external.
				bool isExternal = (EcgTrigger.Internal != FEcgTrigger);
				BpMachine.AddSetupCommand(smiCommandConstants.GetSetEcgTriggerSourceCommand(isExternal));
				areSetupCommandsRequired = true;
			}

			if (FNeedSendSetBinSkip)
			{
				// Bin-skip index 0 queues nothing, but the method still reports that setup
				// commands are required.
				if (0 != Program.FAppSettings.FBinSkip.CurrentIndex)
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetBinSkipCommand(Program.FAppSettings.FBinSkip.CurrentIntValue));
				}
				areSetupCommandsRequired = true;
			}
			if (FNeedSendNewPatient)
			{
				BpMachine.AddSetupCommand(smiCommandConstants.cCommandSetNewPatient);
				areSetupCommandsRequired = true;
			}

			if (FNeedSendDeflateRate)
			{
				// DKA mode sends the configured deflate rate; oscillometric mode always sends 0.
				if (FIsDkaMode)
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetDeflateRateCommand(Program.FAppSettings.FDeflateRate.CurrentIntValue));
				}
				else
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetDeflateRateCommand(0));
				}
				areSetupCommandsRequired = true;
			}

			if (FNeedSendInitialInflate)
			{
				// The initial inflate pressure comes from the auscultatory setting in DKA mode and
				// from the oscillometric setting otherwise.
				if (FIsDkaMode)
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetInitialPressureCommand(Program.FAppSettings.FInitialInflateAus.CurrentIntValue));
				}
				else
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetInitialPressureCommand(Program.FAppSettings.FInitialInflateOsc.CurrentIntValue));
				}
				areSetupCommandsRequired = true;
			}

			if (FNeedSendMaxInflate)
			{
				if (FIsDkaMode)
				{
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetMaxPressureCommand(Program.FAppSettings.FMaxInflate.CurrentIntValue));
				}
				else
				{ // OSCILLOMETRIC
					// Doesn't use Max Inflate setting from Tools menu, so Max Inflate for Osc is set here
					BpMachine.AddSetupCommand(smiCommandConstants.GetSetMaxPressureCommand(280));
				}
				areSetupCommandsRequired = true;
			}

			if (FNeedSendDumpPressure)
			{
				BpMachine.AddSetupCommand(smiCommandConstants.GetSetDumpPressureCommand(Program.FAppSettings.FDumpPressure.CurrentIntValue));
				areSetupCommandsRequired = true;
			}

			if (FNeedSendSetEcgDelay)
			{
				BpMachine.AddSetupCommand(smiCommandConstants.GetSetEcgDelayCommand(Program.FAppSettings.FEcgDelay.CurrentIntValue));
				areSetupCommandsRequired = true;
			}

			if (FNeedSendSetEKGain)
			{
				// Both gains are cast to byte, so values above 255 keep only their low 8 bits.
				BpMachine.AddSetupCommand(
					smiCommandConstants.GetSetEKGainCommand(
					(byte)Program.FAppSettings.FEcgGain.CurrentIntValue, (byte)Program.FAppSettings.FKSoundGain.CurrentIntValue));
				areSetupCommandsRequired = true;
			}

			return areSetupCommandsRequired;
		}

	}	// public partial class MainForm : TangoMdBase
}
