/*
 * Links device and display state on the main screen. A five-second timer compares the stress
 * system connection with the last state it saw, and on a new connection wakes a powered-down unit.
 * The USB methods write a driver choice to the registry and then read it back to confirm it. The
 * BP voltage check subscribes to an event, marks the BP machine busy and hands its action to the
 * BP control. Designer code builds the controls and wires the timers and form events; static byte
 * tables and match indexes track key sequences.
 */
using System;
using System.Reflection;
using System.Data.Common;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace TangoUI
{
	public partial class MainForm : TangoMdBase
	{
        /// <summary>
        /// Looks up a public instance method on the runtime type by exact name. Returns false when
        /// no such method exists or when the call throws for any reason, including a parameter
        /// count or type mismatch, so callers cannot tell those cases apart.
        /// </summary>
        internal bool CallMethodByName(string aMethodName, object[] aParameters)
        {
            MethodInfo oMethod = this.GetType().GetMethod(aMethodName);
            if (oMethod == null)
            {
                return false;
            }
            try
            {
                // This form is the target. An exception thrown inside the called method is caught
                // here, so any work it did before throwing stays done.
                oMethod.Invoke(this, aParameters);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Properties

        /// <summary>
        /// Read-only, so outside code can see the flag but not change it.
        /// </summary>
        public bool IsWaitingForBpResult
        {
            get { return FIsWaitingForBpResult; }
        }

        #endregion Properties
        #region Event handlers

        /// <summary>
        /// Runs every five seconds. Only a change in connection state is acted on, so a steady
        /// connection does not keep resetting user activity.
        /// </summary>
        private void tmrCheckForStressSystemConnect_Tick(object sender, EventArgs e)
        {
            // FIsStressSystemConnected holds the state seen on the last tick, so each tick
            // compares against it.
            bool bIsStressSystemConnected = this.CheckIsStressSystemConnected();
            if (FIsStressSystemConnected != bIsStressSystemConnected)
            {
                FIsStressSystemConnected = bIsStressSystemConnected;
                if (FIsStressSystemConnected)
                {
                    // A newly seen connection wakes a powered-down unit as if the user had pressed
                    // a key, but marks the restart as not user initiated.
                    if (this.IsPoweredDown)
                    {
                        // Set before the two calls below, so the flag is already in place when
                        // they run.
                        FIsRestartUserInitiated = false;
                        this.RestartUserActivityTimer();
                        this.ResetUserActivity();
                    }
                }
            }
            
        }

        /// <summary>
        /// Only one deleter is kept at a time. Any previous one is told to end before a new one
        /// starts, and the counter gives each deleter a distinct number, starting at 1.
        /// </summary>
        private void CreateThreadToDeleteExtraHistoryFiles()
        {
            if (FDeleteExtraHistoryFiles != null)
            {
                this.FDeleteExtraHistoryFiles.ForceThreadEnd();
                FDeleteExtraHistoryFiles = null;
            }
            FDeleteFilesThreadCount++;
            // The count is increased first, so the first deleter gets 1 and a third gets 3.
            FDeleteExtraHistoryFiles = new ExtraHistoryFileDeleter(FDeleteFilesThreadCount);
        }

        #endregion Event handlers

        #region StressSystem USB Item Identification

        /// <summary>
        /// Makes aClassName the default USB function client driver; true when the registry then
        /// names it.
        /// </summary>
        private bool SetDefaultUsbDriver(string aClassName)
        {
            // The first flag is true only for the UsbSer class and the second only for the mass
            // storage class. Any other name, such as the serial class, writes both as false.
            Program.SetRegistryStressSystemUsbPort(
                Program.STR_RegValueUsbSerClass == aClassName,
                Program.STR_RegValueMassStorageClass == aClassName);
            // The registry is read again so the check below tests what was stored, not what was
            // asked for. A write that did not take effect gives false.
            Program.GetRegistryStressSystemPortIsUsb();
            return Program.FDefaultUsbDriverName == aClassName;
        }



        internal bool StressSystemSetUsbForActiveSynch()
        {
            // The serial class matches neither registry flag, so this choice writes both flags as
            // false.
            return SetDefaultUsbDriver(Program.STR_RegValueSerialClass);
        }


        internal bool StressSystemSetUsbForVirtualSerialPort()
        {
            return SetDefaultUsbDriver(Program.STR_RegValueUsbSerClass);
        }

        internal bool StressSystemSetUsbForMassStorage()
        {
            return SetDefaultUsbDriver(Program.STR_RegValueMassStorageClass);
        }
        #endregion StressSystem USB Item Identification

        #region Methods to check BP Interface Voltage

        /// <summary>
        /// Raised by the BP control when the module reports its interface voltage is already set.
        /// The flag and the registry key record that, so later code can see it.
        /// </summary>
        private void DoOnBpInterfaceVoltageAlreadySet(object sender, EventArgs e)
        {
            // The flag is set before the registry write, so it holds even if that write does not
            // finish.
            Program.FIsKdkaInterfaceVoltageSet = true;
            this.SetKdkaInterfaceVoltageRegistryKey();
        }

        /// <summary>
        /// The handler is added on every call, so calling this more than once makes the handler run
        /// more than once per event.
        /// </summary>
        private void CheckKdkaInterfaceVoltage()
        {
            // Kept in a local so the setup steps and the action request below work on one machine
            // object.
            smiBpCommandCooridinator oBpMachine = this.BpMachine;
            this.FBpControl.OnBpInterfaceVoltageAlreadySet += new EventHandler(this.DoOnBpInterfaceVoltageAlreadySet);
            // Clears any pending BP command and marks the machine busy before the voltage check
            // starts, so no reading is taken at the same time.
            oBpMachine.FTakeBpCommand = null;
            oBpMachine.IsRunning = true;
            oBpMachine.IsMachineInUse = true;

            // The action built by the machine is handed to the BP control, which runs it. The
            // result comes back through the event subscribed above.
            this.FBpControl.BpModuleAction = oBpMachine.DoCheckBpInterfaceVoltage();
        }

		#endregion

        #region Methods to Show and Hide the Silence Symbol

        /// <summary>
        /// Restores the background under the symbol in the offscreen buffer. Without a forced
        /// redraw the screen only changes on the next paint.
        /// </summary>
        private void HideSymbol(Rectangle aBounds, bool aWantForceRedraw)
        {
            // Only the buffer changes here. The screen keeps showing the old pixels until
            // something copies the buffer to it.
            Program.FOffscreen.RefreshBackground(aBounds);

            if (aWantForceRedraw)
            {
                using (Graphics g = CreateGraphics())
                {
                    // The same rectangle is used as source and target, so only the symbol's area
                    // is copied from the buffer to the form, in pixels. The using block disposes
                    // the Graphics object afterwards.
                    g.DrawImage(Program.FOffscreen.FBufferBitmap, aBounds, aBounds, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// Stops the timer first so a pending tick cannot hide the symbol a second time.
        /// </summary>
        private void HideSilenceSymbol(bool aWantForceRedraw)
        {
            tmrResetSilenceSymbol.Enabled = false;
            FIsSilenceSymbolDisplayed = false;
            // The bounds come from FScreen, so the cleared area always matches where that screen
            // places the symbol.
            this.HideSymbol(this.FScreen.SilenceSymbolBounds, aWantForceRedraw);
        }

        /// <summary>
        /// Fires ten seconds after the timer is enabled and clears the symbol from the screen at
        /// once.
        /// </summary>
        private void tmrResetSilenceSymbol_Tick(object sender, EventArgs e)
        {
            this.HideSilenceSymbol(true);
        }

        #endregion Methods to Show and Hide the Silence Symbol

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer components are disposed only on an explicit dispose, not when the form is
        /// finalized.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while every control gets its resources, colours and parent, then
        /// resumed once at the end. Of the three timers only tmrShowProgress starts enabled, at 50
        /// ms. The connection timer (5000 ms) and the silence timer (10000 ms) must be enabled
        /// elsewhere. KeyPreview sends key presses to the form before the focused control sees
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.tmrShowProgress = new System.Windows.Forms.Timer();
            this.lblDate = new Label();
            this.lblTime = new Label();
            this.lbllblSystolic = new Label();
            this.lbllblDiastolic = new Label();
            this.lblSystolic = new Label();
            this.lblDiastolic = new Label();
            this.lbllblInterval = new Label();
            this.lbllblGraphType = new Label();
            this.lbllblCuffPressure = new Label();
            this.lblUpCounter = new Label();
            this.lblHeartRate = new Label();
            this.lbllblHeartRate = new Label();
            this.lblDoubleProduct = new Label();
            this.lbllblDoubleProduct = new Label();
            this.lblSpO2 = new Label();
            this.lbllblSpO2 = new Label();
            this.lblInterval = new Label();
            this.lblCuffPressure = new Label();
            this.btnTimerCircle = new Button();
            this.lblSelectionSelected = new Label();
            this.lblSelectionNormal = new Label();
            this.lblShrunkSystolic = new Label();
            this.lblShrunkDiastolic = new Label();
            this.pnlGraphView = new Panel();
            this.lblAlarmSettings = new Label();
            this.lblAlarmsRightTop = new Label();
            this.lbllblMap = new Label();
            this.lblMap = new Label();
            this.lblShrunkDoubleProduct = new Label();
            this.gvValueShrunkSystolic = new Label();
            this.gvValueShrunkDiastolic = new Label();
            this.gvIconHeartRate = new Panel();
            this.gvLabelSystolic = new Label();
            this.gvLabelDiastolic = new Label();
            this.gvValueDiastolic = new Label();
            this.gvUnitsSysDia = new Label();
            this.gvValueHeartRate = new Label();
            this.gvUnitsHeartRate = new Label();
            this.gvLabelMapSpO2 = new Label();
            this.gvValueMapSpO2 = new Label();
            this.gvIndexSelectedReading = new Label();
            this.gvLabelSelectedSystolic = new Label();
            this.gvValueSelectedSystolic = new Label();
            this.gvLabelSelectedDiastolic = new Label();
            this.gvValueSelectedDiastolic = new Label();
            this.gvLabelSelectedHeartRate = new Label();
            this.gvValueSelectedHeartRate = new Label();
            this.gvUnitsGraphPressure = new Label();
            this.gvGraphLabels = new Label();
            this.gvLegendSystolic = new Label();
            this.gvLegendDiastolic = new Label();
            this.gvValueSystolic = new Label();
            this.lblDoNotDisplay = new Label();
            this.lblBpStatus = new Label();
            this.tmrCheckForStressSystemConnect = new System.Windows.Forms.Timer();
            this.lblOscModeText = new Label();
            this.lblAlarmsLeftTop = new Label();
            this.tmrResetSilenceSymbol = new System.Windows.Forms.Timer();
            this.lblAlarmsLeftBottom = new Label();
            this.lblAlarmsRightBottom = new Label();
            this.pnlGraphView.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmrShowProgress
            // 
            this.tmrShowProgress.Enabled = true;
            this.tmrShowProgress.Interval = 50;
            this.tmrShowProgress.Tick += new EventHandler(this.tmrShowProgress_Tick);
            // 
            // lblDate
            // 
            resources.ApplyResources(this.lblDate, "lblDate");
            this.lblDate.ForeColor = Color.White;
            this.lblDate.Name = "lblDate";
            // 
            // lblTime
            // 
            resources.ApplyResources(this.lblTime, "lblTime");
            this.lblTime.ForeColor = Color.White;
            this.lblTime.Name = "lblTime";
            // 
            // lbllblSystolic
            // 
            resources.ApplyResources(this.lbllblSystolic, "lbllblSystolic");
            this.lbllblSystolic.ForeColor = Color.FromArgb(149, 184, 225);
            this.lbllblSystolic.Name = "lbllblSystolic";
            // 
            // lbllblDiastolic
            // 
            resources.ApplyResources(this.lbllblDiastolic, "lbllblDiastolic");
            this.lbllblDiastolic.ForeColor = Color.FromArgb(149, 184, 225);
            this.lbllblDiastolic.Name = "lbllblDiastolic";
            // 
            // lblSystolic
            // 
            resources.ApplyResources(this.lblSystolic, "lblSystolic");
            this.lblSystolic.ForeColor = Color.White;
            this.lblSystolic.Name = "lblSystolic";
            // 
            // lblDiastolic
            // 
            resources.ApplyResources(this.lblDiastolic, "lblDiastolic");
            this.lblDiastolic.ForeColor = Color.White;
            this.lblDiastolic.Name = "lblDiastolic";
            // 
            // lbllblInterval
            // 
            resources.ApplyResources(this.lbllblInterval, "lbllblInterval");
            this.lbllblInterval.ForeColor = Color.White;
            this.lbllblInterval.Name = "lbllblInterval";
            // 
            // lbllblGraphType
            // 
            resources.ApplyResources(this.lbllblGraphType, "lbllblGraphType");
            this.lbllblGraphType.ForeColor = Color.White;
            this.lbllblGraphType.Name = "lbllblGraphType";
            // 
            // lbllblCuffPressure
            // 
            resources.ApplyResources(this.lbllblCuffPressure, "lbllblCuffPressure");
            this.lbllblCuffPressure.ForeColor = Color.FromArgb(149, 184, 225);
            this.lbllblCuffPressure.Name = "lbllblCuffPressure";
            // 
            // lblUpCounter
            // 
            resources.ApplyResources(this.lblUpCounter, "lblUpCounter");
            this.lblUpCounter.ForeColor = Color.White;
            this.lblUpCounter.Name = "lblUpCounter";
            // 
            // lblHeartRate
            // 
            resources.ApplyResources(this.lblHeartRate, "lblHeartRate");
            this.lblHeartRate.ForeColor = Color.FromArgb(0, 119, 192);
            this.lblHeartRate.Name = "lblHeartRate";
            // 
            // lbllblHeartRate
            // 
            resources.ApplyResources(this.lbllblHeartRate, "lbllblHeartRate");
            this.lbllblHeartRate.ForeColor = Color.FromArgb(69, 85, 96);
            this.lbllblHeartRate.Name = "lbllblHeartRate";
            // 
            // lblDoubleProduct
            // 
            resources.ApplyResources(this.lblDoubleProduct, "lblDoubleProduct");
            this.lblDoubleProduct.ForeColor = Color.FromArgb(0, 119, 192);
            this.lblDoubleProduct.Name = "lblDoubleProduct";
            // 
            // lbllblDoubleProduct
            // 
            resources.ApplyResources(this.lbllblDoubleProduct, "lbllblDoubleProduct");
            this.lbllblDoubleProduct.ForeColor = Color.FromArgb(69, 85, 96);
            this.lbllblDoubleProduct.Name = "lbllblDoubleProduct";
            // 
            // lblSpO2
            // 
            resources.ApplyResources(this.lblSpO2, "lblSpO2");
            this.lblSpO2.ForeColor = Color.White;
            this.lblSpO2.Name = "lblSpO2";
            // 
            // lbllblSpO2
            // 
            resources.ApplyResources(this.lbllblSpO2, "lbllblSpO2");
            this.lbllblSpO2.ForeColor = Color.FromArgb(100, 117, 127);
            this.lbllblSpO2.Name = "lbllblSpO2";
            // 
            // lblInterval
            // 
            resources.ApplyResources(this.lblInterval, "lblInterval");
            this.lblInterval.ForeColor = Color.White;
            this.lblInterval.Name = "lblInterval";
            // 
            // lblCuffPressure
            // 
            resources.ApplyResources(this.lblCuffPressure, "lblCuffPressure");
            this.lblCuffPressure.ForeColor = Color.White;
            this.lblCuffPressure.Name = "lblCuffPressure";
            // 
            // btnTimerCircle
            // 
            resources.ApplyResources(this.btnTimerCircle, "btnTimerCircle");
            this.btnTimerCircle.BackColor = Color.White;
            this.btnTimerCircle.ForeColor = Color.White;
            this.btnTimerCircle.Name = "btnTimerCircle";
            // 
            // lblSelectionSelected
            // 
            resources.ApplyResources(this.lblSelectionSelected, "lblSelectionSelected");
            this.lblSelectionSelected.BackColor = Color.FromArgb(0, 119, 192);
            this.lblSelectionSelected.ForeColor = Color.White;
            this.lblSelectionSelected.Name = "lblSelectionSelected";
            // 
            // lblSelectionNormal
            // 
            resources.ApplyResources(this.lblSelectionNormal, "lblSelectionNormal");
            this.lblSelectionNormal.BackColor = Color.FromArgb(67, 86, 94);
            this.lblSelectionNormal.ForeColor = Color.FromArgb(169, 179, 188);
            this.lblSelectionNormal.Name = "lblSelectionNormal";
            // 
            // lblShrunkSystolic
            // 
            resources.ApplyResources(this.lblShrunkSystolic, "lblShrunkSystolic");
            this.lblShrunkSystolic.ForeColor = Color.FromArgb(199, 216, 240);
            this.lblShrunkSystolic.Name = "lblShrunkSystolic";
            // 
            // lblShrunkDiastolic
            // 
            resources.ApplyResources(this.lblShrunkDiastolic, "lblShrunkDiastolic");
            this.lblShrunkDiastolic.ForeColor = Color.FromArgb(199, 216, 240);
            this.lblShrunkDiastolic.Name = "lblShrunkDiastolic";
            // 
            // pnlGraphView
            // 
            resources.ApplyResources(this.pnlGraphView, "pnlGraphView");
            this.pnlGraphView.Controls.Add(this.lblAlarmSettings);
            this.pnlGraphView.Controls.Add(this.lblAlarmsRightTop);
            this.pnlGraphView.Controls.Add(this.lbllblMap);
            this.pnlGraphView.Controls.Add(this.lblMap);
            this.pnlGraphView.Controls.Add(this.lblShrunkDoubleProduct);
            this.pnlGraphView.Controls.Add(this.gvValueShrunkSystolic);
            this.pnlGraphView.Controls.Add(this.gvValueShrunkDiastolic);
            this.pnlGraphView.Controls.Add(this.gvIconHeartRate);
            this.pnlGraphView.Controls.Add(this.gvLabelSystolic);
            this.pnlGraphView.Controls.Add(this.gvLabelDiastolic);
            this.pnlGraphView.Controls.Add(this.gvValueDiastolic);
            this.pnlGraphView.Controls.Add(this.gvUnitsSysDia);
            this.pnlGraphView.Controls.Add(this.gvValueHeartRate);
            this.pnlGraphView.Controls.Add(this.lblDate);
            this.pnlGraphView.Controls.Add(this.gvUnitsHeartRate);
            this.pnlGraphView.Controls.Add(this.gvLabelMapSpO2);
            this.pnlGraphView.Controls.Add(this.gvValueMapSpO2);
            this.pnlGraphView.Controls.Add(this.gvIndexSelectedReading);
            this.pnlGraphView.Controls.Add(this.gvLabelSelectedSystolic);
            this.pnlGraphView.Controls.Add(this.gvValueSelectedSystolic);
            this.pnlGraphView.Controls.Add(this.gvLabelSelectedDiastolic);
            this.pnlGraphView.Controls.Add(this.gvValueSelectedDiastolic);
            this.pnlGraphView.Controls.Add(this.gvLabelSelectedHeartRate);
            this.pnlGraphView.Controls.Add(this.gvValueSelectedHeartRate);
            this.pnlGraphView.Controls.Add(this.gvUnitsGraphPressure);
            this.pnlGraphView.Controls.Add(this.gvGraphLabels);
            this.pnlGraphView.Controls.Add(this.gvLegendSystolic);
            this.pnlGraphView.Controls.Add(this.lblTime);
            this.pnlGraphView.Controls.Add(this.gvLegendDiastolic);
            this.pnlGraphView.Controls.Add(this.gvValueSystolic);
            this.pnlGraphView.Controls.Add(this.lblShrunkSystolic);
            this.pnlGraphView.Controls.Add(this.lblShrunkDiastolic);
            this.pnlGraphView.Controls.Add(this.lblSystolic);
            this.pnlGraphView.Controls.Add(this.lblDiastolic);
            this.pnlGraphView.Name = "pnlGraphView";
            // 
            // lblAlarmSettings
            // 
            resources.ApplyResources(this.lblAlarmSettings, "lblAlarmSettings");
            this.lblAlarmSettings.ForeColor = Color.White;
            this.lblAlarmSettings.Name = "lblAlarmSettings";
            // 
            // lblAlarmsRightTop
            // 
            resources.ApplyResources(this.lblAlarmsRightTop, "lblAlarmsRightTop");
            this.lblAlarmsRightTop.ForeColor = Color.White;
            this.lblAlarmsRightTop.Name = "lblAlarmsRightTop";
            // 
            // lbllblMap
            // 
            resources.ApplyResources(this.lbllblMap, "lbllblMap");
            this.lbllblMap.ForeColor = Color.FromArgb(149, 184, 225);
            this.lbllblMap.Name = "lbllblMap";
            // 
            // lblMap
            // 
            resources.ApplyResources(this.lblMap, "lblMap");
            this.lblMap.ForeColor = Color.White;
            this.lblMap.Name = "lblMap";
            // 
            // lblShrunkDoubleProduct
            // 
            resources.ApplyResources(this.lblShrunkDoubleProduct, "lblShrunkDoubleProduct");
            this.lblShrunkDoubleProduct.ForeColor = Color.FromArgb(0, 119, 192);
            this.lblShrunkDoubleProduct.Name = "lblShrunkDoubleProduct";
            // 
            // gvValueShrunkSystolic
            // 
            resources.ApplyResources(this.gvValueShrunkSystolic, "gvValueShrunkSystolic");
            this.gvValueShrunkSystolic.ForeColor = Color.FromArgb(100, 117, 127);
            this.gvValueShrunkSystolic.Name = "gvValueShrunkSystolic";
            // 
            // gvValueShrunkDiastolic
            // 
            resources.ApplyResources(this.gvValueShrunkDiastolic, "gvValueShrunkDiastolic");
            this.gvValueShrunkDiastolic.ForeColor = Color.FromArgb(100, 117, 127);
            this.gvValueShrunkDiastolic.Name = "gvValueShrunkDiastolic";
            // 
            // gvIconHeartRate
            // 
            resources.ApplyResources(this.gvIconHeartRate, "gvIconHeartRate");
            this.gvIconHeartRate.BackColor = Color.Red;
            this.gvIconHeartRate.Name = "gvIconHeartRate";
            // 
            // gvLabelSystolic
            // 
            resources.ApplyResources(this.gvLabelSystolic, "gvLabelSystolic");
            this.gvLabelSystolic.ForeColor = Color.FromArgb(69, 85, 96);
            this.gvLabelSystolic.Name = "gvLabelSystolic";
            // 
            // gvLabelDiastolic
            // 
            resources.ApplyResources(this.gvLabelDiastolic, "gvLabelDiastolic");
            this.gvLabelDiastolic.ForeColor = Color.FromArgb(69, 85, 96);
            this.gvLabelDiastolic.Name = "gvLabelDiastolic";
            // 
            // gvValueDiastolic
            // 
            resources.ApplyResources(this.gvValueDiastolic, "gvValueDiastolic");
            this.gvValueDiastolic.ForeColor = Color.FromArgb(0, 119, 192);
            this.gvValueDiastolic.Name = "gvValueDiastolic";
            // 
            // gvUnitsSysDia
            // 
            resources.ApplyResources(this.gvUnitsSysDia, "gvUnitsSysDia");
            this.gvUnitsSysDia.ForeColor = Color.FromArgb(98, 158, 213);
            this.gvUnitsSysDia.Name = "gvUnitsSysDia";
            // 
            // gvValueHeartRate
            // 
            resources.ApplyResources(this.gvValueHeartRate, "gvValueHeartRate");
            this.gvValueHeartRate.ForeColor = Color.FromArgb(0, 119, 192);
            this.gvValueHeartRate.Name = "gvValueHeartRate";
            // 
            // gvUnitsHeartRate
            // 
            resources.ApplyResources(this.gvUnitsHeartRate, "gvUnitsHeartRate");
            this.gvUnitsHeartRate.ForeColor = Color.FromArgb(69, 85, 96);
            this.gvUnitsHeartRate.Name = "gvUnitsHeartRate";
            // 
            // gvLabelMapSpO2
            // 
            resources.ApplyResources(this.gvLabelMapSpO2, "gvLabelMapSpO2");
            this.gvLabelMapSpO2.ForeColor = Color.FromArgb(149, 184, 224);
            this.gvLabelMapSpO2.Name = "gvLabelMapSpO2";
            // 
            // gvValueMapSpO2
            // 
            resources.ApplyResources(this.gvValueMapSpO2, "gvValueMapSpO2");
            this.gvValueMapSpO2.ForeColor = Color.White;
            this.gvValueMapSpO2.Name = "gvValueMapSpO2";
            // 
            // gvIndexSelectedReading
            // 
            resources.ApplyResources(this.gvIndexSelectedReading, "gvIndexSelectedReading");
            this.gvIndexSelectedReading.ForeColor = Color.FromArgb(0, 119, 192);
            this.gvIndexSelectedReading.Name = "gvIndexSelectedReading";
            // 
            // gvLabelSelectedSystolic
            // 
            resources.ApplyResources(this.gvLabelSelectedSystolic, "gvLabelSelectedSystolic");
            this.gvLabelSelectedSystolic.ForeColor = Color.FromArgb(149, 184, 224);
            this.gvLabelSelectedSystolic.Name = "gvLabelSelectedSystolic";
            // 
            // gvValueSelectedSystolic
            // 
            resources.ApplyResources(this.gvValueSelectedSystolic, "gvValueSelectedSystolic");
            this.gvValueSelectedSystolic.ForeColor = Color.White;
            this.gvValueSelectedSystolic.Name = "gvValueSelectedSystolic";
            // 
            // gvLabelSelectedDiastolic
            // 
            resources.ApplyResources(this.gvLabelSelectedDiastolic, "gvLabelSelectedDiastolic");
            this.gvLabelSelectedDiastolic.ForeColor = Color.FromArgb(149, 184, 224);
            this.gvLabelSelectedDiastolic.Name = "gvLabelSelectedDiastolic";
            // 
            // gvValueSelectedDiastolic
            // 
            resources.ApplyResources(this.gvValueSelectedDiastolic, "gvValueSelectedDiastolic");
            this.gvValueSelectedDiastolic.ForeColor = Color.White;
            this.gvValueSelectedDiastolic.Name = "gvValueSelectedDiastolic";
            // 
            // gvLabelSelectedHeartRate
            // 
            resources.ApplyResources(this.gvLabelSelectedHeartRate, "gvLabelSelectedHeartRate");
            this.gvLabelSelectedHeartRate.ForeColor = Color.FromArgb(149, 184, 224);
            this.gvLabelSelectedHeartRate.Name = "gvLabelSelectedHeartRate";
            // 
            // gvValueSelectedHeartRate
            // 
            resources.ApplyResources(this.gvValueSelectedHeartRate, "gvValueSelectedHeartRate");
            this.gvValueSelectedHeartRate.ForeColor = Color.White;
            this.gvValueSelectedHeartRate.Name = "gvValueSelectedHeartRate";
            // 
            // gvUnitsGraphPressure
            // 
            resources.ApplyResources(this.gvUnitsGraphPressure, "gvUnitsGraphPressure");
            this.gvUnitsGraphPressure.ForeColor = Color.FromArgb(199, 216, 240);
            this.gvUnitsGraphPressure.Name = "gvUnitsGraphPressure";
            // 
            // gvGraphLabels
            // 
            resources.ApplyResources(this.gvGraphLabels, "gvGraphLabels");
            this.gvGraphLabels.ForeColor = Color.White;
            this.gvGraphLabels.Name = "gvGraphLabels";
            // 
            // gvLegendSystolic
            // 
            resources.ApplyResources(this.gvLegendSystolic, "gvLegendSystolic");
            this.gvLegendSystolic.ForeColor = Color.White;
            this.gvLegendSystolic.Name = "gvLegendSystolic";
            // 
            // gvLegendDiastolic
            // 
            resources.ApplyResources(this.gvLegendDiastolic, "gvLegendDiastolic");
            this.gvLegendDiastolic.ForeColor = Color.White;
            this.gvLegendDiastolic.Name = "gvLegendDiastolic";
            // 
            // gvValueSystolic
            // 
            resources.ApplyResources(this.gvValueSystolic, "gvValueSystolic");
            this.gvValueSystolic.ForeColor = Color.FromArgb(0, 119, 192);
            this.gvValueSystolic.Name = "gvValueSystolic";
            // 
            // lblDoNotDisplay
            // 
            resources.ApplyResources(this.lblDoNotDisplay, "lblDoNotDisplay");
            this.lblDoNotDisplay.Name = "lblDoNotDisplay";
            // 
            // lblBpStatus
            // 
            resources.ApplyResources(this.lblBpStatus, "lblBpStatus");
            this.lblBpStatus.BackColor = Color.FromArgb(69, 86, 96);
            this.lblBpStatus.ForeColor = Color.Red;
            this.lblBpStatus.Name = "lblBpStatus";
            // 
            // tmrCheckForStressSystemConnect
            // 
            this.tmrCheckForStressSystemConnect.Interval = 5000;
            this.tmrCheckForStressSystemConnect.Tick += new EventHandler(this.tmrCheckForStressSystemConnect_Tick);
            // 
            // lblOscModeText
            // 
            resources.ApplyResources(this.lblOscModeText, "lblOscModeText");
            this.lblOscModeText.ForeColor = SystemColors.Info;
            this.lblOscModeText.Name = "lblOscModeText";
            // 
            // lblAlarmsLeftTop
            // 
            resources.ApplyResources(this.lblAlarmsLeftTop, "lblAlarmsLeftTop");
            this.lblAlarmsLeftTop.ForeColor = Color.White;
            this.lblAlarmsLeftTop.Name = "lblAlarmsLeftTop";
            // 
            // tmrResetSilenceSymbol
            // 
            this.tmrResetSilenceSymbol.Interval = 10000;
            this.tmrResetSilenceSymbol.Tick += new EventHandler(this.tmrResetSilenceSymbol_Tick);
            // 
            // lblAlarmsLeftBottom
            // 
            resources.ApplyResources(this.lblAlarmsLeftBottom, "lblAlarmsLeftBottom");
            this.lblAlarmsLeftBottom.ForeColor = Color.White;
            this.lblAlarmsLeftBottom.Name = "lblAlarmsLeftBottom";
            // 
            // lblAlarmsRightBottom
            // 
            resources.ApplyResources(this.lblAlarmsRightBottom, "lblAlarmsRightBottom");
            this.lblAlarmsRightBottom.ForeColor = Color.White;
            this.lblAlarmsRightBottom.Name = "lblAlarmsRightBottom";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.lblAlarmsRightBottom);
            this.Controls.Add(this.lblAlarmsLeftBottom);
            this.Controls.Add(this.lblAlarmsLeftTop);
            this.Controls.Add(this.lblOscModeText);
            this.Controls.Add(this.lblSpO2);
            this.Controls.Add(this.lblDoubleProduct);
            this.Controls.Add(this.lblBpStatus);
            this.Controls.Add(this.lblDoNotDisplay);
            this.Controls.Add(this.lblSelectionSelected);
            this.Controls.Add(this.lblSelectionNormal);
            this.Controls.Add(this.btnTimerCircle);
            this.Controls.Add(this.lbllblCuffPressure);
            this.Controls.Add(this.lblCuffPressure);
            this.Controls.Add(this.lblInterval);
            this.Controls.Add(this.lbllblDoubleProduct);
            this.Controls.Add(this.lbllblHeartRate);
            this.Controls.Add(this.lblHeartRate);
            this.Controls.Add(this.lblUpCounter);
            this.Controls.Add(this.lbllblGraphType);
            this.Controls.Add(this.lbllblInterval);
            this.Controls.Add(this.lbllblDiastolic);
            this.Controls.Add(this.lbllblSystolic);
            this.Controls.Add(this.lbllblSpO2);
            this.Controls.Add(this.pnlGraphView);
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.Paint += new PaintEventHandler(this.MainForm_Paint);
            this.Activated += new EventHandler(this.MainForm_Activated);
            this.KeyPress += new KeyPressEventHandler(this.MainForm_KeyPress);
            this.Closing += new CancelEventHandler(this.MainForm_Closing);
            this.pnlGraphView.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// Choices for how the date is laid out.
        /// </summary>
        private enum DateFormat
        {
            MMDDYYYY,
            DDMMYYYY,
            DDMMMYYYY
        }

        /// <summary>
        /// Public, unlike the other enums here, so code outside the form can name a symbol kind.
        /// </summary>
        public enum TMessageSymbol
        {
            msgsymNone,
            msgsymCaution,
            msgsymWarning
        }

        /// <summary>
        /// Choices for how the time is laid out, with or without seconds and AM/PM.
        /// </summary>
        private enum TimeFormat
        {
            HHMM24Hr,
            HHMMAmPm,
            HHMMSS24Hr,
            HHMMSSAmPm
        }

        /// <summary>
        /// Whether the current alarm is off, low or high.
        /// </summary>
        private enum TCurrentAlarmState
        {
            curralarmNone,
            curralarmLow,
            curralarmHigh
        }
        /// <summary>
        /// Static, so it is shared by every MainForm instance.
        /// </summary>
        private static bool FIsBpDisplayGraph = false;

        public static SplashScreen FSplashScreen = null;

        /// <summary>
        /// Takes an object rather than a string, so callers can pass any value to show as status.
        /// </summary>
        public delegate void TShowStatus(object aText);

        /// <summary>
        /// Counts how many keys of FTestCodeKeySequence have matched so far.
        /// </summary>
        private static int FTestCodeSequenceIndex = 0;


        /// <summary>
        /// Key codes pressed in order to trigger a hidden action. The index counts how many have
        /// matched so far.
        /// </summary>
        private static byte[] FTestCodeKeySequence = {
                                                         8, 8, 40,
                                                         32, 0
                                                     };


        /// <summary>
        /// Counts how many keys of FDiagnosticMenuKeySequence have matched so far.
        /// </summary>
        private static int FDiagnosticMenuSequenceIndex = 0;


        private static byte[] FDiagnosticMenuKeySequence = {
                                                               1, 1, 33, 1,
                                                               9, 1, 9, 1,
                                                               33, 1, 0
                                                           };



        /// <summary>
        /// Counts how many keys of FConfigurationMenuKeySequence have matched so far.
        /// </summary>
        private static int FConfigurationMenuSequenceIndex = 0;


        private static byte[] FConfigurationMenuKeySequence = {
                                                              1, 1, 33, 1,
                                                              9, 1, 0
                                                          };


        /// <summary>
        /// Counts how many keys of FToggleMapKeySequence have matched so far. Like the other
        /// indexes it is static, so progress is shared by all instances.
        /// </summary>
        private static int FToggleMapSequenceIndex = 0;

        private static byte[] FToggleMapKeySequence = {
                                                          1, 1, 9, 1,
                                                          9, 1, 0
                                                      };


        /// <summary>
        /// Increases once per deleter created and is never reset.
        /// </summary>
        private static int FDeleteFilesThreadCount = 0;
	}


}
