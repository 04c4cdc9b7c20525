using System;
using System.Drawing;
using System.Threading;


using TangoUI;

using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;
using ElsaFen.Tango.Screen;

using System.Windows.Forms;

namespace TangoUI
{
	/// <summary>
	/// The main screen of the monitor.
	/// </summary>
	public partial class MainForm : TangoMdBase
	{
		//*******************************
		//       +-----------------+
		// +-----| Private Methods |---------------------------------------------+
		// |     +-----------------+                                             |
		//*******************************

#region Private Methods
		/// <summary>
		/// Send the Bp machine the commands that will send the parameters the Bp Control needs to know.
		/// </summary>
		private void SendBpSetupCommands()
		{
			// Clearing first keeps setup commands from an earlier pass from being sent again.
			smiBpCommandCooridinator bpMachine = BpMachine;

			bpMachine.ClearSetupCommands();

			// With nothing required there is nothing to send, so the coordinator is left untouched
			// and not marked in use.
			if (AddRequiredBpSetupCommands())
			{
				// The need-send flags are cleared only once the coordinator reports the commands
				// done. If the commands fail, the flags stay set and are sent again later.
				bpMachine.OnSetupCommandsComplete = ClearNeedSendFlags;
			}
			else
			{
				return;
			}

			// A null take command makes this pass run setup commands only, with no reading.
			// StartBp relies on this: in use with a null take command means setup, not a
			// measurement.
			bpMachine.FTakeBpCommand = null;
			bpMachine.IsRunning = true;
			bpMachine.IsMachineInUse = true;

			FBpControl.BpModuleAction = bpMachine.DoBpCommands();
		}

		/// <summary>
		/// Starts a Bp.
		/// </summary>
		/// <returns>
		/// True if it starts the Bp.  False if a Bp is in progress or a Bp was just aborted.
		/// </returns>
		public bool StartBp()
		{
			// While the abort timer runs, a new start is refused so a just-aborted reading cannot
			// restart at once.
			if (false == FTimerIsAbortingBp.IsExpired())
			{
				return false;
			}

			smiBpCommandCooridinator bpMachine = BpMachine;

			// already in a Bp
			if (bpMachine.IsMachineInUse && null != bpMachine.FTakeBpCommand)
			{
				return false;
			}

			CancelClearNotificationTimer();

			FTimerBpReset.StopTiming(false);
			FTimerBpShrink.StopTiming(false);
			FScreen.SetBpStatusText(string.Empty);
			HideAllAlarmSymbols(true);
			if (tmdBeeper.Start == FBeeper || tmdBeeper.Both == FBeeper)
			{
				tmdBeeperControl.StartBeeper(BeepType.ReadingStart);
			}

			// The coordinator is busy with setup commands only. Stop them and post a message so
			// the start is retried after the abort. Returns true even though no reading has begun
			// yet.
			if (bpMachine.IsMachineInUse)
			{ // Abort what was in progress.
				bpMachine.Stop();
				// Wait for the abort to finish.
				NativeCode.Win32.PostMessage(FMessageWindow.Hwnd, cMessageRetryStartBp, IntPtr.Zero, IntPtr.Zero);

				// The program will restart this after the abort is complete.
				// 		Do this because we have to also do the machine parameters.
				return true;
			}
			else
			{
				// Setup commands are rebuilt before every reading so changed parameters go out
				// ahead of the measurement.
				bpMachine.ClearSetupCommands();
				if (AddRequiredBpSetupCommands())
				{
					bpMachine.OnSetupCommandsComplete = ClearNeedSendFlags;
				}
				else
				{
					// With nothing to send, a completion handler left from an earlier run must not
					// clear flags again.
					bpMachine.OnSetupCommandsComplete = null;
				}
			}

			// The take command is set after setup so the coordinator runs setup first and measures
			// last.
			bpMachine.FTakeBpCommand = GetStartBpCommand();

			bpMachine.IsRunning = true;
			bpMachine.IsMachineInUse = true;

			FBpControl.IsCurrentlyTakingBp = true;
			FBpControl.BpModuleAction = bpMachine.DoBpCommands();

			StopStressSystemInitTimer();
			FStudyInfo.StartReading();
			ClearBpReading(FIsSysOnly);
			// The DKA flag is copied onto the cleared reading so the result knows which method
			// produced it.
			BpControl.BpReading.IsDka = FIsDkaMode;

			UnshrinkBpDisplay();
			// In stat mode the flash timer drives the display and the interval timer stays off.
			// The flash comes after 500 ms, one shot.
			if (FIsStatMode)
			{
				FTimerStatModeFlash.Change(500, -1);
			}
			else
			{
				FScreen.SetBp(BpControl.BpReading);
				ShowRelaxMessage();
				// A zero or negative interval means no repeat, so the timer is stopped rather than
				// restarted.
				if (0 < FInterval)
				{
					FTimerBpInterval.Restart(GetIntervalTickCount(FInterval));
				}
				else
				{
					FTimerBpInterval.StopTiming(false);
				}
			}

			if (FIsBpDisplayGraph)
			{
				FScreen.HideDiastolicLabel();
			}
			// K-sound detection is shown only outside DKA mode.
			if (true == FIsDkaMode)
			{
				FScreen.SetKSoundDetect(false);
			}
			else
			{
				FScreen.SetKSoundDetect(true);
			}
			Invalidate(FScreen.KSoundBounds);

			// Set last, so a result is expected only once every step of the start has run.
			FIsWaitingForBpResult = true;

			return true;
		}

		/// <summary>
		/// Show the given notification.
		/// </summary>
		/// <param name="aCaption">
		/// The main message.
		/// </param>
		/// <param name="aMessage">
		/// The smaller message below it.
		/// </param>
		private void ShowNotification(string aCaption, string aMessage)
		{
			UserNotificationMain	userNotification = new UserNotificationMain(aCaption, aMessage);

			userNotification.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NoImage");
			userNotification.AdjustTextPlacement(Program.FOffscreen.FBufferGraphics);
			Program.FUserMessage = userNotification;
			FIsNeedScreenRedraw = true;
		}

		/// <summary>
		/// Show the Ec3 no ecg found emssage.
		/// </summary>
		private void ShowNoEcgNotification()
		{
			UserNotificationMain		userNotification = new UserNotificationMain(tmdBpErrorNotificationText.NoEcgDetectedTitle, tmdBpErrorNotificationText.NoEcgDetectedMessage);

			userNotification.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NoImage");

			Program.FUserMessage = userNotification;
			FIsNeedScreenRedraw = true;
		}


		/// <summary>
		/// Get the title, message and symbol for the given Bp error in DKA mode.
		/// </summary>
		internal void GetDkaBpErrorMessage(Int32 aBpError, out string aTitle, out string aMessage, out TMessageSymbol aSymbol)
		{
			aSymbol = TMessageSymbol.msgsymNone;
			// Codes not listed fall to the default branch. Only cuff overpressure and the
			// service-required range carry the warning symbol; all others keep none.
			switch ((tmdBpErrorCodes) aBpError)
			{
				case tmdBpErrorCodes.CheckMicCuff:					// 11  0x0B
				{
					aTitle = tmdBpErrorNotificationText.CheckMicCuffTitle;
					aMessage = tmdBpErrorNotificationText.CheckMicCuffMessage;
				}
				break;

				case tmdBpErrorCodes.ExcessiveArmMovement:			/// 23
				{
					aTitle = tmdBpErrorNotificationText.ExcessiveArmMovementTitle;
					aMessage = tmdBpErrorNotificationText.ExcessiveArmMovementMessage;
				}
				break;

				case tmdBpErrorCodes.ExceededMeasurementTime:		// 24  0x18	//Time out
				{
					aTitle = tmdBpErrorNotificationText.ExceededMeasurementTimeTitle;
					aMessage = tmdBpErrorNotificationText.ExceededMeasurementTimeMessage;
				}
				break;

				case tmdBpErrorCodes.MeasurementOutOfRange:			// 47  0x2F
				{
					aTitle = tmdBpErrorNotificationText.MeasurementOutOfRangeTitle;
					aMessage = tmdBpErrorNotificationText.MeasurementOutOfRangeMessage;
				}
				break;

				case tmdBpErrorCodes.NoEcgDetected:					// 51  0x33
				{
					aTitle = tmdBpErrorNotificationText.NoEcgDetectedTitle;
					aMessage = tmdBpErrorNotificationText.NoEcgDetectedMessage;
				}
				break;

				case tmdBpErrorCodes.CheckEcg:						// 52  0x34
				{
					aTitle = tmdBpErrorNotificationText.CheckEcgTitle;
					aMessage = tmdBpErrorNotificationText.CheckEcgMessage;
				}
				break;

				case tmdBpErrorCodes.InflationTooLow:				// 53  0x35
				{
					aTitle = tmdBpErrorNotificationText.InflationTooLowTitle;
					aMessage = tmdBpErrorNotificationText.InflationTooLowMessage;
				}
				break;

				case tmdBpErrorCodes.CheckMicEcg:					// 57  0x39
				{
					aTitle = tmdBpErrorNotificationText.CheckMicEcgTitle;
					aMessage = tmdBpErrorNotificationText.CheckMicEcgMessage;
				}
				break;

				case tmdBpErrorCodes.MeasurementDelayed:			// 62  0x3E
				{
					aTitle = tmdBpErrorNotificationText.MeasurementDelayedTitle;
					aMessage = tmdBpErrorNotificationText.MeasurementDelayedMessage;
				}
				break;

				case tmdBpErrorCodes.DurationVoilation:
				{
					aTitle = tmdBpErrorNotificationText.DurationVoilationTitle;
					aMessage = tmdBpErrorNotificationText.DurationVoilationMessage;
				}
				break;

				case tmdBpErrorCodes.BlockedHose:					// 80  0x50
				{
					aTitle = tmdBpErrorNotificationText.BlockedHoseTitle;
					aMessage = tmdBpErrorNotificationText.BlockedHoseMessage;
				}
				break;

				case tmdBpErrorCodes.UserAbort:						// 81  0x51
				{
					aTitle = tmdBpErrorNotificationText.UserAbortTitle;
					aMessage = tmdBpErrorNotificationText.UserAbortMessage;
				}
				break;

				case tmdBpErrorCodes.AirLeak:						// 82  0x52
				{
					aTitle = tmdBpErrorNotificationText.AirLeakTitle;
					aMessage = tmdBpErrorNotificationText.AirLeakMessage;
				}
				break;

				case tmdBpErrorCodes.CuffOverpressure:						// 85  0x55
				{
					aTitle = tmdBpErrorNotificationText.CuffOverpressureTitle;
					aMessage = tmdBpErrorNotificationText.CuffOverpressureMessage;
					aSymbol = TMessageSymbol.msgsymWarning;
				}
				break;

				case tmdBpErrorCodes.RepeatBP:
				case tmdBpErrorCodes.InternalRepeatBp:
				case tmdBpErrorCodes.InternalRepeatBpEc3:
				{
					aTitle = tmdBpErrorNotificationText.RepeatBPTitle;
					aMessage = tmdBpErrorNotificationText.RepeatBPMessage;
				}
				break;

				default:
				{
					// 0x58 and 0x5A through 0x61 (88, 90 to 97) report service required with the
					// code in the text. 0x59 (89) is not in the range and reads as unknown.
					if (0x58 == aBpError
						||
						(0x5A <= aBpError && 0x61 >= aBpError)
						)
					{
						aTitle = tmdBpErrorNotificationText.ServiceRequiredTitle;
						aMessage = string.Format(tmdBpErrorNotificationText.ServiceRequiredMessageFormat, aBpError.ToString());
						aSymbol = TMessageSymbol.msgsymWarning;
					}
					else
					{
						aTitle = tmdBpErrorNotificationText.UnknownTitle;
						aMessage = string.Format(tmdBpErrorNotificationText.UnknownMessageFormat, aBpError.ToString());
					}
				}
				break;
			}
		}

		/// <summary>
		/// Get the title, message and symbol for the given Bp error in OSC mode.
		/// </summary>
		internal void GetOscBpErrorMessage(Int32 aBpError, out string aTitle, out string aMessage, out TMessageSymbol aSymbol)
		{
			aSymbol = TMessageSymbol.msgsymNone;
			// Only these two codes read differently in OSC mode. Every other code falls back to
			// the DKA text and symbol.
			switch ((tmdBpErrorCodes) aBpError)
			{								   
				case tmdBpErrorCodes.CheckMicCuff:								// 11  0x0B
				{
					aTitle = tmdBpErrorNotificationText.OscCheckMicCuffTitle;
					aMessage = tmdBpErrorNotificationText.OscCheckMicCuffMessage;
					aSymbol = TMessageSymbol.msgsymCaution;
				}
				break;

				case tmdBpErrorCodes.ExcessiveArmMovement:			/// 23
				{
					aTitle = tmdBpErrorNotificationText.OscExcessiveArmMovementTitle;
					aMessage = tmdBpErrorNotificationText.OscExcessiveArmMovementMessage;
				}
				break;

				default:
				{
					GetDkaBpErrorMessage(aBpError, out aTitle, out aMessage, out aSymbol);
				}
				break;
			}
		}

		/// <summary>
		/// Get the error message corresponding to the given error code.
		/// </summary>
		public string GetBpErrorCodeText(int aErrorCode, bool aIsDka)
		{
			// Only the title is returned. The message and symbol are computed and dropped.
			string				title;
			string				message;
			TMessageSymbol		symbol;


			if (aIsDka)
			{
				Program.FMainForm.GetDkaBpErrorMessage(aErrorCode, out title, out message, out symbol);
			}
			else
			{
				Program.FMainForm.GetOscBpErrorMessage(aErrorCode, out title, out message, out symbol);
			}

			// Get rid of newlines since this will be used as an additional popup message that is already multi-line.
			//		Replace each newline character with a space so words from the two lines of text are not smashed together.
			title = title.Replace('\r', ' ').Replace('\n', ' ');
			// After two spaces we may have created a double space.
			title = title.Replace("  ", " ");
			// Example: "Air\r\nLeak" becomes "Air  Leak" after the replacements, then "Air Leak".
			return title;
		}

		/// <summary>
		/// Show the given notificraiton.
		/// </summary>
		/// <param name="aBpError">
		/// The Bp error code.
		/// </param>
		private void ShowNotificationBpError(bool aIsDka, int aBpError, smiBpReading aBp)
		{
			string						title;
			string						message;
			TMessageSymbol				symbol;


			if (aIsDka)
			{
				GetDkaBpErrorMessage(aBpError, out title, out message, out symbol);
			}
			else
			{
				GetOscBpErrorMessage(aBpError, out title, out message, out symbol);
			}

			// Reads eight test code entries, so FTestCodes must hold at least eight values
			// whenever test codes are shown.
			if (Program.FIsShowTestCodes && null != aBp)
			{
				message = message + string.Format("\nTC: {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}  EC:{8}", 
					aBp.FTestCodes[0],
					aBp.FTestCodes[1],
					aBp.FTestCodes[2],
					aBp.FTestCodes[3],
					aBp.FTestCodes[4],
					aBp.FTestCodes[5],
					aBp.FTestCodes[6],
					aBp.FTestCodes[7],
					aBp.ErrorCode
					);
			}

			UserNotificationMain	   userNotification = new UserNotificationMain(title, message);
			userNotification.ExtraPromptColor = tmdColors.Green100;

			switch (symbol)
			{
				case TMessageSymbol.msgsymCaution:
				{
					userNotification.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NotificationExclamation");
				}
				break;

				case TMessageSymbol.msgsymWarning:
				{
					userNotification.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NotificationWarning");
				}
				break;

				default:
				{
					userNotification.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NoImage");
				}
				break;
			}

			// Text placement needs a Graphics for measuring, and it is released even if placement
			// throws.
			Graphics graphics = CreateGraphics();
			try
			{
				userNotification.AdjustTextPlacement(graphics);
			}
			finally
			{
				if (graphics != null) // which it should not be
				{
					graphics.Dispose();
				}
			}

			Program.FUserMessage = userNotification;
			FIsNeedScreenRedraw = true;
		}


		/// <summary>
		/// Do all resetup for new patient.
		/// </summary>
		private void DoNewPatient()
		{
			FStudyInfo.EndStudy();

			// Start timer to clear measurements we can't use on reinitialization of stress system.
			StartStressSystemInitTimer();
			FSecondsToNewPatientPrompt = 0;
			SetNeedSendNewPatient(true);
		}

		/// <summary>
		/// Handle the user's response to the New Patient prompt.
		/// </summary>
		private void DoNewPatientResponse(UserMessage aUserMessage, int aResponse)
		{
			// A selection index past the list is ignored, leaving the prompt state unchanged.
			if (aResponse >= aUserMessage.Selections.Count)
			{
				return;
			}

			if (tmdCommonText.Yes == aUserMessage.Selections[aResponse])
			{
				EndTest(false);
			}
			else
			{
				// 'No' postpones the next prompt until at least the five-minute count. A longer
				// wait already set is not shortened.
				if (FSecondsToNewPatientPrompt < cFiveMinuteSecondCount)
				{
					FSecondsToNewPatientPrompt = cFiveMinuteSecondCount;
				}
			}
		}


		/// <summary>
		/// Handle the user's response to the Transparent Mode prompt.
		/// </summary>
		private void DoTransparentModeResponse(UserMessage aUserMessage, int aResponse)
		{
			if (aResponse >= aUserMessage.Selections.Count)
			{
				return;
			}

			// If they select 'Quit' we quit.  Same if they say 'No' and then push the quit button.
			//		Even though we ask the user if they want to quit, don't call DoButtonActivity
			//		because they don't want to bring up the user message, they presumably know
			//		what they want and them just pushing exit will do that.
			if (tmdCommonText.Quit == aUserMessage.Selections[aResponse])
			{
				Close();
			}

			if (tmdCommonText.Yes == aUserMessage.Selections[aResponse])
			{
				if (Program.IsKeyPressed(0x10))
				{
					// Holding button 0x10 while choosing Yes writes the even-numbered codec
					// registers from 0x02 to 0x7E to a time-stamped file. Only reads that return
					// TRUE are logged.
					smiLogger logger = new smiLogger("\\Audio_" + DateTime.Now.ToString("yyyyMMdd\"T\"HHmmsss") + ".txt");
					int   status = 0;
					uint register = 0xff;
					uint  value = 0;

					for (register = 0x02; register <= 0x7E; register += 2)
					{
						status = TangoHwSupport.GetCodecRegister(register, out value);
						if (TangoHwSupport.TRUE == status)
						{
							logger.Log(smiLoggerStatusLevel.None, string.Format("Register:{0:x2} - {1:x4}", register, value));
						}
					}
				}
				// Selections are cleared and the prompt text changed, so the message shows a reset
				// notice instead of choices while transparent mode runs.
				aUserMessage.Selections.Clear();
				UserMessageMain userMain = aUserMessage as UserMessageMain;
				if (userMain != null)
				{
					userMain.Prompt = tmdNotificationText.TransparentModeResetMessage;
				}
				StartTransparentMode();
			}
			else if (tmdCommonText.No == aUserMessage.Selections[aResponse])
			{
				UInt32		addr;
				UInt32		value;

				// The starting value is overwritten by the read. The register is read, bit 15
				// (0x8000) is flipped, and the result is written back, so each 'No' toggles that
				// bit.
				addr = 0x76;
				value = 0xC0E0;
				TangoHwSupport.GetCodecRegister(addr, out value);
				value ^= 0x8000;
				addr = 0x76;
				TangoHwSupport.SetCodecRegister(addr, value);
			}
		}


		/// <summary>
		/// Show the New Patient prompt.
		/// </summary>
		private void ShowNewPatientPrompt()
		{
			UserMessageMain			userMessage = new UserMessageMain(tmdNotificationText.NewPatientPromptTitle, tmdNotificationText.NewPatientPromptMessage);

			userMessage.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NoImage");
			userMessage.Selections.Add(tmdCommonText.No);
			userMessage.Selections.Add(tmdCommonText.Yes);
			userMessage.OnUserSelect = DoNewPatientResponse;

			Program.FUserMessage = userMessage;
			Invalidate();
		}

		/// <summary>
		/// Show the Transparent Mode prompt.
		/// </summary>
		private void ShowTransparentModePrompt()
		{
			UserMessageMain			userMessage = new UserMessageMain(tmdNotificationText.TransparentModePromptTitle, tmdNotificationText.TransparentModePromptMessage);

			userMessage.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NoImage");
			userMessage.Selections.Add(tmdCommonText.No);
			userMessage.Selections.Add(tmdCommonText.Yes);
			userMessage.Selections.Add(tmdCommonText.Quit);
			userMessage.OnUserSelect = DoTransparentModeResponse;

			// Text placement is measured before the prompt becomes the current message.
			using (Graphics graphics = CreateGraphics())
			{
				userMessage.AdjustTextPlacement(graphics);
			}

			Program.FUserMessage = userMessage;
			Invalidate();
		}

		/// <summary>
		/// Show the prompt.
		/// </summary>
		private void ShowPrompt()
		{
			UserMessageMain			userMessage = new UserMessageMain("Test prompt", "");

			userMessage.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("NotificationExclamation");
			userMessage.Selections.Add(tmdCommonText.No);
			userMessage.Selections.Add(tmdCommonText.Yes);
			userMessage.IsAskDoNotShow = true;

			Program.FUserMessage = userMessage;
			Invalidate();
		}

		/// <summary>
		/// Handle the user's response to the confirmation to switch to OSC Mode.
		/// </summary>
		/// <param name="aResponse">
		/// The index of the selection the user chose.  'Yes' enters OSC Mode, 'No' leaves the method unchanged.
		/// </param>
		private void DoConfirmOscModeEntry(UserMessage aUserMessage, int aResponse)
		{
			if (aResponse >= aUserMessage.Selections.Count)
			{
				return; // no change, just return
			}

			// Any choice other than Yes leaves the method unchanged, but the checkbox is still
			// saved below.
			if (aUserMessage.Selections[aResponse] == tmdCommonText.Yes)
			{
				SetBpMethod(false);
				FIsNeedScreenRedraw = true;
			}

			// Save current value of 'Do not show again' checkbox
			UserMessageMain userMain = aUserMessage as UserMessageMain;
			// The setting stores the inverse of "do not show again". When they are equal the
			// setting is out of date, so it is flipped and saved. Otherwise nothing is written.
			if (userMain != null && Program.FAppSettings.FIsDisplayAuscultToOscPrompt.GetCurrentBooleanValue() == userMain.IsDoNotShowAgain)
			{
				Program.FAppSettings.FIsDisplayAuscultToOscPrompt.SetCurrentBooleanValue(!userMain.IsDoNotShowAgain);
				Program.SaveSettings();
			}
		}

		/// <summary>
		/// Show the the OSC Mode prompt to confirm switching methods.
		/// </summary>
		private void ShowOscModePrompt()
		{
			// The numbers here set the layout of this one prompt: font sizes and pixel positions
			// for its title, message and icon.
			UserMessageMain			userMessage = new UserMessageMain(tmdNotificationText.OscModePromptTitle, 33,
				tmdNotificationText.OscModePromptMessage, 14);

			userMessage.ExtraPromptColor = tmdColors.Orange100;
			userMessage.MessageTop = 86;
			userMessage.PromptTop = 100;
			userMessage.Bitmap = (Bitmap) TangoUI.Properties.Resources.ResourceManager.GetObject("OscModeOnly");
			userMessage.MessageLeft -= 20;
			userMessage.Selections.Add(tmdCommonText.Yes);
			userMessage.Selections.Add(tmdCommonText.No);
			userMessage.IsAskDoNotShow = true;
			userMessage.OnUserSelect = DoConfirmOscModeEntry;
			Program.FUserMessage = userMessage;
		}
		/// <summary>
		/// Enter Stat Mode and start Bps.
		/// </summary>
		private void StartStatMode()
		{
			// During the abort hold-off, stat mode may still start once cuff pressure is below 40.
			// The timer is then stopped early. At 40 or above the request is ignored.
			if (false == FTimerIsAbortingBp.IsExpired())
			{
				if (FBpControl.CuffPressure < 40)
				{
					FTimerIsAbortingBp.StopTiming(true);
				}
				else
				{
					return;
				}
			}

			FIsStatMode = true;
			FScreen.IsStatMode = true;

			FTimerBpInterval.StopTiming(false);

			// The stat-mode duration is timed from entry, not from the first reading.
			FTimerStatModeDuration.Restart();

			// Zero has no graph marker selected.
			FCurrentGraphSelectionReadingNumber = 0;

			// The flash timer is created on first use and only rescheduled afterward. It fires
			// once, after 1000 ms.
			if(null == FTimerStatModeFlash)
			{
				FTimerStatModeFlash = new System.Threading.Timer(DoStatModeFlash, null, 1000, Timeout.Infinite);
			}
			else
			{
				FTimerStatModeFlash.Change(1000, Timeout.Infinite);
			}

			// Systolic-only applies only in DKA mode and only when the stat technique setting
			// selects it.
			FIsSysOnly = FIsDkaMode && tmdCommonText.StatKeySysOnly == Program.FAppSettings.FStatBpTechniqueAus.CurrentValueText;
			SetDisplayToSysOnly(FIsSysOnly, false);

			if (false == FBpControl.IsBpInProgress())
			{
				// A zero gap lets the first stat reading start at once.
				FRequiredSecondsBetweenStatBps = 0; // kick start the whole process by starting the first one right away.
				StartBp();
			}
		}

		/// <summary>
		/// Leave Stat Mode.
		/// </summary>
		private void StopStatMode(bool aWantForceScreenUpdate)
		{
			FIsStatMode = false;
			FScreen.IsStatMode = false;
			FStudyInfo.IsStudyInProgress = false;

			// The sys-only layout is not switched during a reading unless forced, so the reading
			// on screen keeps its layout.
			if (false == BpControl.IsBpInProgress() || aWantForceScreenUpdate)
			{
				FIsSysOnly = tmdCommonText.NormalBpSysOnly == Program.FAppSettings.FBpTechniqueAus.CurrentValueText;
				// If not in DKA mode, this setting should be considered off
				if (!FIsDkaMode)
				{
					// Outside DKA mode, systolic-only is always off, whatever the setting says.
					FIsSysOnly = false;
				}
				SetDisplayToSysOnly(FIsSysOnly, false);
			}

			FTimerBpInterval.StopTiming(false);
			// The interval timer is reloaded with the normal interval but left stopped. Stat mode
			// had stopped it.
			FTimerBpInterval.TimeoutPeriod = GetIntervalTickCount(FInterval);

			// The flash timer is disabled, not disposed, so StartStatMode can reuse it. It must
			// already exist here.
			FTimerStatModeFlash.Change(Timeout.Infinite, Timeout.Infinite);
		}


		/// <summary>
		/// Wants to show only systolic.
		/// </summary>
		private void SetDisplayToSysOnly(bool aIsSysOnly, bool aWantForceDisplayUpdate)
		{
			// Unless forced, the layout changes only while no systolic value is shown, so a
			// displayed result is not redrawn in the other layout.
			if (aWantForceDisplayUpdate || FScreen.BpReading.SystolicReading.Value <= 0)
			{
				FScreen.SetIsSysOnly(aIsSysOnly, FIsBpDisplayGraph);
			}
		}

		/// <summary>
		/// Blanks the screen and Thread.Sleeps.  Goes off every so often and handles key presses.
		/// </summary>
		public void StartTransparentMode()
		{
			// A null current form stops normal screen handling while the hardware owns the
			// display.
			Program.FCurrentForm = null;
			// BP control is lowered in priority while blocked here and is restored to Normal
			// afterward.
			FThreadBpControl.Priority = ThreadPriority.Lowest;
			tmrShowProgress.Enabled = false;
			RestoreMainBackground();
			Refresh();

			// These calls will return when a button is pressed.  After routines return look for a button press.
			TangoHwSupport.DoTransparentMode();

			FThreadBpControl.Priority = ThreadPriority.Normal;
			tmrShowProgress.Enabled = true;

			if (Program.IsKeyPressed())
			{
				using (Graphics graphics = CreateGraphics())
				{
					// Redraws the button area until every button is released. This is a busy loop
					// on the UI thread, so the press that woke the hardware is not handled again
					// as a new press.
					while (Program.IsKeyPressed())
					{
						// does not draw message window at all
						FScreen.ShowButtons(Program.CurrentKeys);
						graphics.DrawImage(Program.FOffscreen.FBufferBitmap, FScreen.AllButtonBounds, FScreen.AllButtonBounds, GraphicsUnit.Pixel);
					}
				}
			}

			SignalUserActivity();

			// Restored last, after the release and the activity signal.
			Program.FCurrentForm = this;
		}


		/// <summary>
		/// Get a valid graph reading number for the given selection.
		/// </summary>
		private int GetCurrentGraphReadingNumber(int aCurrentGraphSelectionReadingNumber)
		{
			int currentGraphReadingNumber = aCurrentGraphSelectionReadingNumber;

			// Out-of-range numbers are clamped to the reading before the last. Example: with 5
			// readings, 0 becomes 4, so Next lands on 5 and Previous on 3. With one reading the
			// result is 1, and with none it is 0.
			if (0 >= currentGraphReadingNumber || currentGraphReadingNumber > FStudyInfo.BpReadings.Count)
			{
				if (1 < FStudyInfo.BpReadings.Count)
				{
					currentGraphReadingNumber = FStudyInfo.BpReadings.Count - 1;
				}
				else if (0 < FStudyInfo.BpReadings.Count)
				{
					currentGraphReadingNumber = 1;
				}
				else
				{
					currentGraphReadingNumber = 0;
				}
			}
			return currentGraphReadingNumber;
		}


		/// <summary>
		/// Move the marker on the diagram to the previous Bp result.  If there is no marker, point at the first Bp.  If already pointed at first Bp there is no effect.
		/// </summary>
		private void DoHighlightPreviousGraphReading()
		{
			FCurrentGraphSelectionReadingNumber = GetCurrentGraphReadingNumber(FCurrentGraphSelectionReadingNumber) - 1;

			// Clamped to the first reading. With no readings the number is left below 1.
			if (1 > FCurrentGraphSelectionReadingNumber)
			{
				if (0 < FStudyInfo.BpReadings.Count)
				{
					FCurrentGraphSelectionReadingNumber = 1;
				}
			}
			RedrawCenterScreenArea();
			Invalidate();
		}


		/// <summary>
		/// Move the marker on the diagram to the next Bp result.  If there is no marker, point at the first Bp.  If already pointed at most recent Bp there is no effect.
		/// </summary>
		private void DoHighlightNextGraphReading()
		{
			FCurrentGraphSelectionReadingNumber = GetCurrentGraphReadingNumber(FCurrentGraphSelectionReadingNumber) + 1;
			// Clamped to the newest reading, so Next on the last one has no effect.
			if (FCurrentGraphSelectionReadingNumber > FStudyInfo.BpReadings.Count)
			{
				FCurrentGraphSelectionReadingNumber = FStudyInfo.BpReadings.Count;
			}
			RedrawCenterScreenArea();
			Invalidate();
		}

		/// <summary>
		/// Handle button presses while a user message is shown.
		/// </summary>
		private void ProcessUserMessageButtonPresses(byte aKeys)
		{
			// Only one action is taken per press, in this order: Select (0x01), then Previous
			// (0x20), then Next (0x08). All other buttons go to OtherButtonPress.
			if (0 != (aKeys & 0x01))
			{
				Program.FUserMessage.Select(ref FIsButtonChange);				
			}
			else if (0 != (aKeys & 0x20))
			{
				Program.FUserMessage.Previous();
			}
			else if (0 != (aKeys & 0x08))
			{
				Program.FUserMessage.Next();
			}
			else
			{
				Program.FUserMessage.OtherButtonPress(aKeys);
			}

			// A null message means the response dismissed it. The whole screen is redrawn, and in
			// stat mode the flash timer resumes after 500 ms.
			if (null == Program.FUserMessage)
			{
				RedrawEntireScreen(true);
				if (FIsStatMode)
				{
					// Restart timer
					FTimerStatModeFlash.Change(500, Timeout.Infinite);
				}
				Invalidate();
			}
			else
			{
				Program.FUserMessage.Draw(Program.FOffscreen.FBufferGraphics);
				Invalidate(Program.FUserMessage.FBounds);
			}
		}


		/// <summary>
		/// Handle button presses while in Stat Mode.
		/// </summary>
		private void ProcessStatModeButtonsPresses(byte aKeys)
		{
			if (0 != (aKeys & 0x02) ||		// NIBP STARTS/STOPS
				0 != (aKeys & 0x10))
			{
				if (FBpControl.IsBpInProgress())
				{
					AbortBp(true, false);
				}
				else
				{
					StopStatMode(true);
				}
				RedrawEntireScreen(true);
				Invalidate();
			}
			else if ((aKeys & 0x20) == 0x20 || (aKeys & 0x08) == 0x08)	// same as screen button at lower right
			{
				CheckForAlarmAcknowledgeNeeded();
			}
		}

		/// <summary>
		/// Redraw the whole screen.
		/// </summary>
		private void ShowNewScreen()
		{
			RedrawEntireScreen(true);
			Invalidate();
		}


		/*
		"Sequence" refers to the sequence of buttons that need to be struck on the front panel to get something to happen.

		"Index" refers to a location in the sequence, an index.

		"Buttons" refers to the pattern of buttons that are currently being struck, formerly "keys" in years past.  Presently "button" is used
		rather than keys because we are referring to the Tango front panel and the pattern of bits does not correspond to keys strike on a 
		keyboard any more.
		*/
		/// <summary>
		/// Check if the buttons pressed are the keys.  If it is, set the index to the next key.  If it is not, set the index back to the first key.  If 
		/// 	it is the last key, return true and reset the index.
		/// </summary>
		/// <param name="aKeys">
		/// The button patterns.
		/// </param>
		/// <param name="aIndex">
		/// The location in the sequence.
		/// </param>
		/// <param name="aSequence">
		/// The sequence.
		/// </param>
		/// <returns>
		/// True if the sequence is completed.
		/// </returns>
		private bool CheckSequence(byte aKeys, ref int aIndex, ref byte[] aSequence)
		{
			bool					isDone = false;


			// aIndex must be below the sequence length. A wrong pattern restarts at the first
			// entry, even when it matches that entry. Example: with sequence {1,2} at index 1,
			// pressing 1 resets to 0, not 1.
			if (aKeys == aSequence[aIndex])
			{
				++aIndex;
				if (aSequence.Length == aIndex)
				{
					isDone = true;
					// Reset on completion so the same sequence can be entered again.
					aIndex = 0;
				}
			}
			else
			{
				aIndex = 0;
			}
			return isDone;
		}

		/// <summary>
		/// Check if the key pattern pressed includes a keystroke that, if completed, will bring up the configuration menu.
		/// </summary>
		/// <param name="aKeys">
		/// A pattern of struck buttons.
		/// </param>
		private void CheckForButtonSequence(byte aKeys)
		{
			// Repeated reports of the same button state are ignored, so a held pattern counts as
			// one step.
			if (FLastKeyState == aKeys)
			{
				return;
			}
			FLastKeyState = aKeys;
			// Every sequence is checked on each change, so one press can advance several sequences
			// at once.
			if (CheckSequence(aKeys, ref FDiagnosticMenuSequenceIndex, ref FDiagnosticMenuKeySequence))
			{
				FWantDiagnosticMenu = true;
			}
			if (CheckSequence(aKeys, ref FConfigurationMenuSequenceIndex, ref FConfigurationMenuKeySequence))
			{
				FWantConfigurationMenu = true;
			}
			if (CheckSequence(aKeys, ref FTestCodeSequenceIndex, ref FTestCodeKeySequence))
			{
				Program.FIsShowTestCodes = !Program.FIsShowTestCodes;
			}

			if (CheckSequence(aKeys, ref FToggleMapSequenceIndex, ref FToggleMapKeySequence))
			{
				Program.FDebugSettings.FIsMapAllowed.SetCurrentBooleanValue(!Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue());
				tmdProductionParameters.IsMapAllowed = Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue();

				smiConfigStore.SaveConfiguration(Program.FDebugSettingsStore, TangoPersistence.PersistenceDirectoryName, string.Empty);
			}
		}
#endregion // Private Methods
		
		//*******************************
		//       -------------
		//*******************************

#region Event Processing
		/// <summary>
		/// Try to restart the Bp.
		/// </summary>
		public override void DoRetryStartBp(int aData)
		{
			if (false == FTimerIsAbortingBp.IsExpired())
			{ // wait a moment so we can't run in high speed
				return;
			}

			if (false == FBpControl.IsBpInProgress())
			{ // did not start
				StartBp();
			}
		}
		/// <summary>
		/// Push.
		/// </summary>
		public override void DoButtonActivity(int aButtonValue)
		{
			// Only the low eight bits carry button state.
			byte		buttons = (Byte)(0xFF & aButtonValue);


			FScreen.ShowButtons(buttons);

			FIsButtonChange = true;
			ButtonInvalidationDelegate();
			ClearUserMessage();

			// In stat mode, button handling is limited to stop and acknowledge. Open messages and
			// menus are not processed here.
			if (FIsStatMode)
			{
				ProcessStatModeButtonsPresses(buttons);
				return; // nothing else to do on this iteration
			}

			// User can respond to a message.  If so nothing else happens with these switches.
			if (null != Program.FUserMessage)
			{
				ProcessUserMessageButtonPresses(buttons);
			}
			else // no user message
			{
				if (0 != (buttons & 0x02))
				{
						// During a reading, this button only aborts. If the abort timer is already
						// running, a plain abort is sent only when the earlier abort has not
						// completed.
						if (IsBpInProgress())
						{
							// Maybe they just didn't see it.
							if (false == FTimerIsAbortingBp.IsExpired())
							{
								if (false == BpControl.IsAbortComplete)
								{
									AbortBp(false, false);
								}
							}
							else if (false == BpControl.IsAbortComplete)
							{
								AbortBp(true, true);
							}

							FFirstButton = 0;
							FLastButtons = 0;
							return;
						}
						else if (0x02 == buttons)		// start a Bp
						{
							FRequiredSecondsBetweenStatBps = 0; // kick start the whole process by starting the first one right away.
							StartBp();
							IsBpStartFromButtonPress = true;
							FFirstButton = 0;
							FLastButtons = 0;
							return;
						}
				} // standby also falls through to end the loop unless it was to start if not measuring

				// This part is to check if we want to change modes
				if (0 != (buttons & 0x10))
				{
					if (FIsStatMode)
					{
						StopStatMode(true);
						ShowNewScreen();

						FFirstButton = 0;
						FLastButtons = 0;
						return;
					}

					// note that FIsStatMode is irrelevant here because StartStatMode sets it to true
					else if (0x10 == buttons)
					{ // nibp is also a start button but we are in here only if we are not already measuring
						StartStatMode(); // this baby also starts the first Bp, in anticipation that the next reading must be a stat one anyway
						ShowNewScreen();
						FFirstButton = 0;
						FLastButtons = 0;
						return;
					}
				}

				// While measuring, every other button is ignored and the tracking state resets.
				if (FBpControl.IsBpInProgress())
				{
					FFirstButton = 0;
					FLastButtons = 0;

					return;
				}

				// OK, they are not measueing.  What are they trying to do?

				if (0 != (buttons & 0x04))
				{
					// Leaving DKA mode asks for confirmation while the prompt setting is on.
					// Entering DKA mode never asks.
					if (true == Program.FAppSettings.FIsDisplayAuscultToOscPrompt.GetCurrentBooleanValue())
					{
						if (FIsDkaMode)
						{
							ShowOscModePrompt();
						}
						else
						{
							SetBpMethod(true);
						}
					}
					else
					{
						SetBpMethod(!FIsDkaMode);
					}
					Invalidate();
				}

				if (FFirstButton == 0)
				{
					switch (buttons)
					{
						case 0x00:								// 0
							FFirstButton = 0;
							break;

						case 0x01:
							if (string.IsNullOrEmpty(FBpControl.FirmwareVersion))
							{
								StartGetBpFirmwareVersion();
							}
							FWantDiagnosticMenu = false;
							// When 0x01 is pressed first, the menu and map sequences are checked
							// from their second entry. The first press counts as their first step.
							FDiagnosticMenuSequenceIndex = 1;
							FWantConfigurationMenu = false;
							FConfigurationMenuSequenceIndex = 1;
							FToggleMapSequenceIndex = 1;
							CheckForButtonSequence(buttons);
							FFirstButton = 0x01;
							break;

						case 0x02:
							FFirstButton = 0x02;
							break;

						case 0x04:
							FFirstButton = 0x04;
							break;

						case 0x08:
							// Likewise, the test-code sequence is checked from its second entry
							// when 0x08 is pressed first.
							FTestCodeSequenceIndex = 1;
							CheckForButtonSequence(buttons);
							FFirstButton = 0x08;
							break;

						case 0x10:
							FFirstButton = 0x10;
							break;

						case 0x20:
							FFirstButton = 0x20;
							break;

						default:
							// Any combination counts as a first button that cannot open the menu.
							FFirstButton = 0x3F;				// 63
							break;
					}
				}
				else
				{	// But first check for diagnostic menu entry sequence
					CheckForButtonSequence(buttons);
				}

				// The menu opens when 0x01 is released after being pressed alone first. A
				// completed hidden sequence selects the diagnostic or configuration menu instead
				// of the normal one.
				if (0x00 == buttons && 0x01 == FLastButtons && 0x01 == FFirstButton)
				{
					if (false == IsAllowedToShowMenu())
					{
						return;
					}

					// Restarting the abort timer blocks a BP start for a moment after leaving the
					// menu.
					FTimerIsAbortingBp.Restart();

					// Assigned before the null check, so the current form is set again once the
					// menu is created.
					Program.FCurrentForm = Program.FMenuForm;
					if (null == Program.FMenuForm)
					{
						Program.FMenuForm = new MenuForm();
						Program.FCurrentForm = Program.FMenuForm;
					}

					if (FWantDiagnosticMenu)
					{
						Program.FMenuForm.SetDiagnosticMenu();
					}
					else if (FWantConfigurationMenu)
					{
						Program.FMenuForm.SetConfigurationMenu();
					}
					else
					{
						Program.FMenuForm.SetNormalMenu(FIsDkaMode);
					}

					StopMainFormUpdates();
					Program.FAppSettings.FLanguage.CurrentIndex = Program.FAppSettings.GetCurrentLanguageIndexFromSystem(Program.FAppSettings.FLanguage.CurrentIndex);

					CancelClearNotificationTimer();

					// The firmware request started on the first press is finished here, so one
					// message box is shown rather than two.
					if (string.IsNullOrEmpty(FBpControl.FirmwareVersion))
					{	// Want one message box, not two halves.
						ContinueGetBpFirmwareVersion(false);
					}

					Program.FMenuForm.Show();
				}

				if (0 != (buttons & 0x20))
				{	// GRAPH: SAME AS SCREEN BUTTON DOWN RIGHT
					if (IsGraphMainBpDisplay)
					{
						DoHighlightNextGraphReading();
					}
					CheckForAlarmAcknowledgeNeeded();
				}

				if (0 != (buttons & 0x08))
				{
					if (IsGraphMainBpDisplay)
					{
						DoHighlightPreviousGraphReading();
					}
					else if (0x20 == FFirstButton && 0 != (buttons & 0x20))
					{
						tmrShowProgress.Enabled = false;

						bool			oldWaveformSetting;

						oldWaveformSetting = (0 == Program.FAppCurrentSettings.FWaveformDisplay);
						SetWaveformDisplay(oldWaveformSetting, FIsStressSystemConnected);

						// Busy waits until 0x08 is released, so the held button does not act
						// again.
						while (Program.IsKeyPressed(0x08))
						{
						} // don't come back to screen on button press while they are holding it down
						// Compares the new setting with the old one and redraws only on a change,
						// to avoid a needless flash.
						if (0 == Program.FAppCurrentSettings.FWaveformDisplay != oldWaveformSetting)
						{	// only refresh if the setting changed, otherwise we get flash for nothing
							Program.FOffscreen.RefreshBackground(FScreen.ExtraInfoBounds);
							FScreen.DrawExtraInfoLabels();
							Invalidate();
						}
						tmrShowProgress.Enabled = true;
					}
					CheckForAlarmAcknowledgeNeeded();
				}

				FLastButtons = buttons;

				// When every button is released, tracking resets so the next press is taken as a
				// first button and a new key state.
				if (0x00 == buttons)
				{
					FFirstButton = 0;
					FLastKeyState = 0;
				}
			}
		}
#endregion // Event Processing
	} // end of class MainForm
} // end of namespace TangoUI
