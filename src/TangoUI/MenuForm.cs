/*
 * Full-screen menu form: the constructor builds the normal, diagnostic and configuration menu
 * trees, and SetMainMenu makes one of them the root. DoButtonActivity turns key bits into Select,
 * Previous or Next on FCurrentMenu, or it unwinds the FMenuQueue stack of parent menus and ends
 * the menus. Assigning CurrentMenu calls Exit on the old menu and Enter on the new one. That runs
 * the handlers here, which fill messages, drive the pneumatics, set the clock, copy files or
 * calibrate. Painting layers everything into the shared offscreen buffer and then copies it out.
 * History loading and USB download run on the thread pool and repaint through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

using NativeCode;
using ElsaFen;
using ElsaFen.Tango;
using ElsaFen.BpControl;

namespace TangoUI
{
    /// <summary>
    /// Summary description for MenuForm.
    /// </summary>
    public partial class MenuForm : TangoMdBase
    { 
        #region Member Variables
        /// <summary>
        /// Largest number of rows DrawNotesMenu shows at once; the visible window is shifted so
        /// that the current entry stays inside it.
        /// </summary>
        private const int cMaxDisplayedSubMenuCount = 12;
        /// <summary>
        /// Designer component container; Dispose releases it when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Caption of the left column. DrawMainMenu and DrawPageTitles set its text and draw it,
        /// and SetMainMenu and the constructor may replace its font so the title fits. The
        /// verify-calibration screen borrows its font for the large cuff pressure number.
        /// </summary>
        private System.Windows.Forms.Label lblMainMenuCaption;
        /// <summary>
        /// The label fields below serve the drawing code as style templates. Their Font, BackColor,
        /// ForeColor, Left, Top, Width and Height decide how rows painted into the offscreen buffer
        /// look and where they go. The lblMainItem labels style the left column in its
        /// normal/selected and focused/unfocused states.
        /// </summary>
        private System.Windows.Forms.Label lblMainItemNormalActive;
        private System.Windows.Forms.Label lblMainItemSelectedActive;
        private System.Windows.Forms.Label lblMainItemSelectedInactive;
        private System.Windows.Forms.Label lblMenuItemNormalActive;
        /// <summary>
        /// Defines the column for setting values and choice lists. Its Left and Width place the
        /// choice boxes, its Height is the pitch of choice rows, and its font draws current values
        /// and the cuff pressure units text.
        /// </summary>
        private System.Windows.Forms.Label lblItemSetting;
        private System.Windows.Forms.Label lblMenuItemSelectedActive;
        private System.Windows.Forms.Label lblMenuItemSelectedInactive;
        /// <summary>
        /// Left edge of indented (tertiary) submenu text; ShowSubMenuTertiaryItem draws its
        /// connector lines between this Left and lblMenuItemNormalActive.Left.
        /// </summary>
        private System.Windows.Forms.Label lblMenuItemTertiary;
        private System.Windows.Forms.Label lblMenuItemNormalInactive;
        /// <summary>
        /// BackColor gives the separator line above each submenu row; ForeColor fills the
        /// background behind scroll arrows.
        /// </summary>
        private System.Windows.Forms.Label lblDivisions;
        private System.Windows.Forms.Label lblMainItemNormalInactive;
        /// <summary>
        /// Colors for an unselected entry in a choice list; its ForeColor is also the scroll arrow
        /// pen color.
        /// </summary>
        internal System.Windows.Forms.Label lblSelectionNormal;
        internal System.Windows.Forms.Label lblSelectionSelected;
        /// <summary>
        /// Height sets the table header row and the line pitch of the system info table; Left is
        /// the text indent for every table row.
        /// </summary>
        private System.Windows.Forms.Label lblTableHeader;
        /// <summary>
        /// Left column holding the root menu. Its Right edge is where submenu rows start, and its
        /// own Paint event redraws the root menu.
        /// </summary>
        public System.Windows.Forms.Panel pnlMainMenu;
        /// <summary>
        /// Height is the row pitch of the measurement table; its colors style table rows and the
        /// end-of-data row.
        /// </summary>
        internal System.Windows.Forms.Label lblTableNormal;
        /// <summary>
        /// Ticks every 200 ms, but only while the verify-calibration screen is open;
        /// DoVerifyCalibrationEnter enables it and DoVerifyCalibrationSelect disables it.
        /// </summary>
        private System.Windows.Forms.Timer tmrVerifyCalibration;
        /// <summary>
        /// Its Bottom gives the height of the header area passed to the user page lists, and its
        /// colors become their header colors.
        /// </summary>
        public System.Windows.Forms.Label lblUserDisplayPressMenuToExit;
        /// <summary>
        /// These six labels style the language list: one selected/normal pair per font family,
        /// picked by DrawSubMenuSettingsLanguage from each language's font type.
        /// </summary>
        internal System.Windows.Forms.Label lblEasternSelected;
        internal System.Windows.Forms.Label lblEasternNormal;
        internal System.Windows.Forms.Label lblWesternSelected;
        internal System.Windows.Forms.Label lblWesternNormal;
        internal System.Windows.Forms.Label lblCyrillicNormal;
        internal System.Windows.Forms.Label lblCyrillicSelected;

        /// <summary>
        /// Language index captured on entering the language setting. After a choice it is compared
        /// to decide whether the restart question is needed, and it is written back when the user
        /// declines.
        /// </summary>
        private byte FCurrentLanguage;

        /// <summary>
        /// Set by DoEnterMenuSystemInfo while the yellow key is held; makes DoDrawSystemInfo add
        /// the startup cycle count line.
        /// </summary>
        private bool FIsDisplayCycleCount;
        /// <summary>
        /// Last mode passed to SetNormalMenu; SetDeflateMenuBpMode reads it to choose which deflate
        /// rate setting the menu item edits.
        /// </summary>
        private bool FIsDkaMode;
        /// <summary>
        /// Menu that receives key actions and draws itself. Assigning through CurrentMenu runs the
        /// Exit and Enter hooks. SetMainMenu and the unwind loop in DoButtonActivity write this
        /// field directly and skip those hooks.
        /// </summary>
        private tmdMenuBase FCurrentMenu;
        /// <summary>
        /// SetMenuForBpMode and SetDeflateMenuBpMode rebind these setting items to different stored
        /// settings, so the same menu entries edit DKA or OSC values depending on mode.
        /// </summary>
        private tmdDisplayMenuSetting FDeflateRateSetting;
        private tmdDisplayMenuSetting FIntervalSetting;
        /// <summary>
        /// Created in the constructor for one production variant only; stays null otherwise.
        /// </summary>
        private tmdDisplayMenuSetting FSafetyDelaySetting;
        private tmdDisplayMenuSetting FInitialInflateSetting;
        /// <summary>
        /// Root menu shown in the left column: the normal, diagnostic, configuration or service
        /// tree. Painting and DrawMainMenu read its CurrentIndex to find the open submenu.
        /// </summary>
        private tmdMainMenu FMainMenu;
        private tmdMainMenu FDiagnosticMenu;
        private tmdMainMenu FConfigurationMenu;
        /// <summary>
        /// Update-software action created in UpdateMonitorSetupMenu; DoEnterMenuSystemInfo puts it
        /// back as the first system info item on each entry.
        /// </summary>
        private tmdDisplayMenuItemRetryAction FMenuItemUpdateSoftware;
        private tmdMainMenu FServiceMenu;
        private tmdDisplayMenuSetting FMaxInflateSetting;
        private tmdDisplayMenuSetting FMeasurementModeSetting;
        /// <summary>
        /// Items of the measurement table submenu; SetMeasurementTableMenuItems adds the view and
        /// download items only when the history holds readings.
        /// </summary>
        private tmdDisplayMenuItemAction FMenuItemDownloadData;
        private tmdSubMenu FMenuItemMeasurementTable;
        private tmdDisplayMenuItemTable FMenuItemMeasurementTableViewAll;
        private tmdMainMenu FNormalMainMenu;
        /// <summary>
        /// Y position of the first submenu row; set by CalculateMenuTop and read by GetMenuItemTop.
        /// </summary>
        private int FMenuTop;
        /// <summary>
        /// E-library list rebuilt by UpdateMonitorSetupMenu. Its three child lists load their
        /// entries from disk on entry, and ClearELibrary releases them.
        /// </summary>
        private tmdMenuList FELibraryMenu;
        /// <summary>
        /// Restart question shown when the language choice changed; rebuilt with the monitor setup
        /// menu.
        /// </summary>
        private tmdDisplayMenuItemAction FLanguageExitQuestionAction;
        /// <summary>
        /// Two-step calibration state. It stays false until the zero-pressure step succeeds in
        /// DoDiaCalibrateSelectAction, and the next OK then calibrates the reference point.
        /// DoDiaCalibrateEnterAction clears it.
        /// </summary>
        private bool IsCalibratedAt0;
        private bool IsCalibratedAt250;
        /// <summary>
        /// Delegate passed to Invoke so that cuff pressure events run DoShowPressureUpdate on the
        /// UI thread; created anew on each verify-calibration entry.
        /// </summary>
        private DoShowPressureUpdateDelegate DelegateDoShowPressureUpdate;
        /// <summary>
        /// Last cuff pressure drawn; DoShowPressureUpdate skips drawing when a new value equals it.
        /// It is set to -99 on entry so the first reading is always drawn.
        /// </summary>
        private int FCurrentlyDisplayedCuffPressure;
        /// <summary>
        /// Chooses the valve command in CloseBpValves: true for the diagnostics verify-calibration
        /// entry, false for the normal one.
        /// </summary>
        private bool FIsTestModeCalibrationCheck;
        /// <summary>
        /// Monitor setup submenu whose items UpdateMonitorSetupMenu clears and rebuilds.
        /// </summary>
        private tmdSubMenu FMonitorSetupSubMenu;
        
        // Common Actions
        private bool FDownloadDataSelectProcessed;
        /// <summary>
        /// Screen rectangle of the cuff pressure number. DoVerifyCalibrationEnter computes it, and
        /// DoShowPressureUpdate clears and redraws it.
        /// </summary>
        private Rectangle FCuffPressureBounds = Rectangle.Empty;
        /// <summary>
        /// True until the test hardware submenu is entered. The first entry resets the hardware
        /// test flags, and leaving the submenu sets this back to true.
        /// </summary>
        private bool FIsNewTestHardware = true;
        private tmdDisplayMenuSetting FStatModeSetting;
        /// <summary>
        /// Clear-table question (No, Yes) asked when leaving the measurement table while readings
        /// exist. The exit item wraps it, and DoOnClearMeasurementTableUserMessage handles the
        /// answer.
        /// </summary>
        private UserMessageMenu FUserMessageEraseMeasurementTable;
        private tmdMenuDisplayExitQuestion FMenuItemExitQuestionMeasurementTable;
        /// <summary>
        /// Verify-calibration actions for the normal and diagnostics paths; DoButtonActivity
        /// compares FCurrentMenu with both to filter keys while the pressure screen is up.
        /// </summary>
        private tmdDisplayMenuItemAction FVerifyCalibrationMenu;
        private tmdDisplayMenuItemAction FDiagnosticsVerifyCalibrationMenu;
        /// <summary>
        /// One item shared by the diagnostics input channel submenu and the view submenu, so
        /// rebinding it in SetMenuForBpMode affects both.
        /// </summary>
        private tmdDisplayMenuSetting FWaveformDisplaySetting;
        /// <summary>
        /// Units label text and its top-left position, computed on verify-calibration entry.
        /// </summary>
        private string FCuffPressureUnitsText = string.Empty;
        private Point FCuffPressureLabelPosition;

        /// <summary>
        /// Running counter for the test reading helpers in the sequence part of this class.
        /// </summary>
        private int FCycleCount;

        /// <summary>
        /// Stack of parent menus, despite the name. PeekMenu gives the parent of the current menu,
        /// and the drawing code uses it to find the row a choice list belongs to.
        /// MenuForm_Activated clears it.
        /// </summary>
        private Stack<tmdMenuBase> FMenuQueue = new Stack<tmdMenuBase>();
        /// <summary>
        /// NoWrap keeps each unselected choice on one line, clipped to FBoundsDrawSelection.
        /// </summary>
        private StringFormat FSelectionDrawFormat = new StringFormat(StringFormatFlags.NoWrap);
        /// <summary>
        /// Clip box for unselected choices. X, Width and Height come from lblItemSetting in the
        /// constructor, and DrawSelection sets Y for each row.
        /// </summary>
        private System.Drawing.RectangleF FBoundsDrawSelection = new RectangleF();

        /// <summary>
        /// Signature of DoShowPressureUpdate, so that method can be passed to Invoke.
        /// </summary>
        private delegate void DoShowPressureUpdateDelegate(object aSender);
        #endregion

        #region Construction And Destruction

        /// <summary>
        /// Builds each fixed menu tree in turn: configuration, diagnostics, then the normal main
        /// menu, which becomes current. Label geometry is read from the designer controls, so every
        /// step must follow InitializeComponent.
        /// </summary>
        public MenuForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Set on the type, so every exit item gets the localized exit text from this shared
            // value.
            tmdMenuDisplayExit.ExitText = tmdCommonText.Exit;
            // Unselected choice boxes share lblItemSetting's column and size; only Y changes per
            // row.
            FBoundsDrawSelection.X = lblItemSetting.Left;
            FBoundsDrawSelection.Width = lblItemSetting.Width;
            FBoundsDrawSelection.Height = lblItemSetting.Height;

            UserMessageMenu lMessageMenu;
            // auto text changing
            SizeF lTextSize = Program.FOffscreen.FBufferGraphics.MeasureString(tmdCommonText.MainMenuTitle, lblMainMenuCaption.Font);
            // Shrinks the caption font when the main menu title is wider than its label. The size
            // from CalcNewSize is used only when it is above 5 points.
            if (lTextSize.Width > lblMainMenuCaption.Width)
            {
                float lNewSize = tmdDrawingSupport.CalcNewSize(lblMainMenuCaption.Font.Size, lTextSize.Width, lblMainMenuCaption.Width);
                if (lNewSize > 5)
                {
                    Font lFont = new Font(lblMainMenuCaption.Font.Name, lNewSize, lblMainMenuCaption.Font.Style);
                    if (!object.ReferenceEquals(lFont, null))
                    {
                        lblMainMenuCaption.Font = lFont;
                    }
                }
            }
            #region Configuration Menu
            // The configuration tree reuses the diagnostics title text and holds one submenu with
            // the ECG delay setting, followed by an exit entry.
            FConfigurationMenu = new tmdMainMenu(tmdCommonText.MenuDiagnostics);
            tmdSubMenu lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaConfiguration);
            FConfigurationMenu.Menus.Add(lSubMenu);
            //
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaECGDelay, Program.FAppSettings.FEcgDelay));
            #region Diagnostics.Configuration.(Exit)
            // Each root tree ends with an exit entry; MenuForm_Activated highlights the root's
            // entry at index Count() - 1.
            FConfigurationMenu.Menus.Add(new tmdMainMenuExit());
            #endregion
            #endregion

            #region Diagnostic Menu
            // Normal-path verify-calibration action; it is reused in the Calibrate submenu and,
            // while the yellow key is held, in system info.
            FVerifyCalibrationMenu = new tmdDisplayMenuItemAction(tmdCommonText.MenuVerifyCalibration, new UserMessageMenu(tmdCommonText.TitleVerifyCalibration),
                new DoUserMessageEnterDelegate(DoVerifyCalibrationEnterNormal), new DoUserMessageSelectDelegate(DoVerifyCalibrationSelect));
            #region Diagnostics
            FDiagnosticMenu = new tmdMainMenu(tmdCommonText.MenuDiagnostics);
            #region Diagnostics.Verify Calibration
            // Diagnostics-path version. Its enter hook sets test mode, so CloseBpValves sends the
            // test-mode pneumatics command.
            FDiagnosticsVerifyCalibrationMenu = new tmdDisplayMenuItemAction(tmdCommonText.MenuVerifyCalibration, new UserMessageMenu(tmdCommonText.TitleVerifyCalibration),
                new DoUserMessageEnterDelegate(DoVerifyCalibrationEnterDiagnostics), new DoUserMessageSelectDelegate(DoVerifyCalibrationSelect));
            FDiagnosticMenu.Items.Add(FDiagnosticsVerifyCalibrationMenu);
            #endregion
            #region Diagnostics.Calibrate
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaCalibrate);
            FDiagnosticMenu.Menus.Add(lSubMenu);
            lSubMenu.Items.Add(FVerifyCalibrationMenu);
            // Starting text with OK/Cancel; DoDiaCalibrateEnterAction replaces both with its
            // zero-pressure prompt on every entry.
            lMessageMenu = new UserMessageMenu(tmdCommonText.MenuDiaCalibrate + " 0");
            lMessageMenu.Selections.Add(tmdCommonText.OK);
            lMessageMenu.Selections.Add(tmdCommonText.Cancel);
            lSubMenu.Items.Add(new tmdDisplayMenuItemRetryAction(tmdCommonText.MenuDiaCalibrate, lMessageMenu, new DoUserMessageEnterDelegate(DoDiaCalibrateEnterAction),
                new DoUserMessageSelectDelegate(DoDiaCalibrateSelectAction)));
            #endregion
            #region Diagnostics.Test Input Channels
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaTestInputChannels);
            FDiagnosticMenu.Menus.Add(lSubMenu);
            // Created here and added again to the normal view submenu below.
            FWaveformDisplaySetting = new tmdDisplayMenuSetting(tmdCommonText.MenuWaveformDisplay, Program.FAppSettings.FWaveformDisplay);
            lSubMenu.Items.Add(FWaveformDisplaySetting);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaKSoundGain, Program.FAppSettings.FKSoundGain));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaECGGain, Program.FAppSettings.FEcgGain));
            #endregion
            #region Diagnostics.Test Hardware
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaTestHardware);
            FDiagnosticMenu.Menus.Add(lSubMenu);
            // Entering runs DoOnEnterTestHardware, which applies the pump, valve and beeper flags
            // edited by the settings below. The custom exit item runs DoOnExitTestHardware, which
            // switches them all off.
            lSubMenu.DoEnterMenu = new DoEnterMenuDelegate(DoOnEnterTestHardware);
            lSubMenu.CustomExitMenu = new tmdMenuDisplayExit();
            lSubMenu.CustomExitMenu.DoExitMenu = new DoExitMenuDelegate(DoOnExitTestHardware);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaTestPump, Program.DiagnosticTestHardware.Pump));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaTestValve, Program.DiagnosticTestHardware.AdultValve));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaTestBleedValve, Program.DiagnosticTestHardware.DumpValve));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaTestControlValve, Program.DiagnosticTestHardware.StepValve));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaTestBeeper, Program.DiagnosticTestHardware.Beeper));
            #endregion
            #region Diagnostics.Configuration
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaConfiguration);
            FDiagnosticMenu.Menus.Add(lSubMenu);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaBinSkip, Program.FAppSettings.FBinSkip));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaECGDelay, Program.FAppSettings.FEcgDelay));
            #endregion
            #region Diagnostics.Transparent Mode
            // Choices are No then Yes; DoEndTestEnterAction preselects No.
            lMessageMenu = new UserMessageMenu(tmdCommonText.MenuDiaEnterTransparentMode);
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            FDiagnosticMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuDiaTransparentMode, lMessageMenu,
                new DoUserMessageEnterDelegate(DoEndTestEnterAction), new DoUserMessageSelectDelegate(DoDiagnosticTransparentModeSelectAction)));
            #endregion
            #region Diagnostic.KadenzDKA to Sleep
            // Same No/Yes pattern; choosing Yes runs the sleep command sequence handled further
            // down.
            lMessageMenu = new UserMessageMenu("Put KadenzDKA To Sleep");
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            FDiagnosticMenu.Items.Add(new tmdDisplayMenuItemAction("KadenzDKA to sleep", lMessageMenu,
                new DoUserMessageEnterDelegate(DoEndTestEnterAction), new DoUserMessageSelectDelegate(DoPutKadenzDkaToSleep)));

            #endregion
            #region Diagnostics.Special
            lSubMenu = new tmdSubMenu("Special");
            FDiagnosticMenu.Menus.Add(lSubMenu);
            // Special submenu: copy log files to the USB drive, and a gated entry to the service
            // menu.
            lMessageMenu = new UserMessageMenu("Copy debug file\nto USB drive?");
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lSubMenu.Items.Add(new tmdDisplayMenuItemRetryAction("Debug info to USB", lMessageMenu,
                new DoUserMessageEnterDelegate(DoDiagnosticEnterActionDebugFileToUsb), new DoUserMessageSelectDelegate(DoDiagnosticSelectActionDebugFileToUsb)));
            // The enter handler replaces these choices, so this OK is only the starting state.
            lMessageMenu = new UserMessageMenu("Service menu not implemented");
            lMessageMenu.Selections.Add(tmdCommonText.OK);
            lSubMenu.Items.Add(new tmdDisplayMenuItemRetryAction("Service menu", lMessageMenu,
                new DoUserMessageEnterDelegate(DoDiagnosticEnterActionServiceMenu), new DoUserMessageSelectDelegate(DoDiagnosticSelectActionServiceMenu)));
            #endregion
            #region Diagnostics.(Exit)
            FDiagnosticMenu.Menus.Add(new tmdMainMenuExit());
            #endregion
            #endregion
            #endregion

            #region Normal Main Menu
            FNormalMainMenu = new tmdMainMenu(tmdCommonText.MainMenuTitle);
            #region Normal Main Menu.Monitor Setup
            // Fills the monitor setup submenu according to the stored stress system choice.
            FMonitorSetupSubMenu = new tmdSubMenu(tmdCommonText.MenuMonitorSetup);
            FNormalMainMenu.Menus.Add(FMonitorSetupSubMenu);
            UpdateMonitorSetupMenu(Program.FAppSettings.FStressSystem.CurrentIndex);
            #endregion
            #region Normal Main Menu.Measurement Setup
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuMeasurementSetup);
            FNormalMainMenu.Menus.Add(lSubMenu);
            FMeasurementModeSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuNormalMeasurementMode, Program.FAppSettings.FBpTechniqueAus);
            // Leaving the measurement mode setting updates the interval limits and the deflate
            // rate binding.
            FMeasurementModeSetting.DoExitMenu = new DoExitMenuDelegate(DoMeasurementModeExit);
            lSubMenu.Items.Add(FMeasurementModeSetting);
            FIntervalSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuInterval, Program.FAppSettings.FInterval);
            lSubMenu.Items.Add(FIntervalSetting);
            // The safety delay setting exists only for this production variant.
            if (tmdProductionParameters.VariantBelrilix == tmdProductionParameters.TangoVariant)
            {
                FSafetyDelaySetting = new tmdDisplayMenuSetting(tmdCommonText.MenuSafetyDelay, Program.FAppSettings.FSafetyDelay);
                lSubMenu.Items.Add(FSafetyDelaySetting);
            }
            FInitialInflateSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuInitialInflate, Program.FAppSettings.FInitialInflateAus);
            lSubMenu.Items.Add(FInitialInflateSetting);
            FMaxInflateSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuMaxInflate, Program.FAppSettings.FMaxInflate);
            lSubMenu.Items.Add(FMaxInflateSetting);
            FDeflateRateSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuDeflateRate, Program.FAppSettings.FDeflateRate);
            lSubMenu.Items.Add(FDeflateRateSetting);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuBeeper, Program.FAppSettings.FBeeper));
            FStatModeSetting = new tmdDisplayMenuSetting(tmdCommonText.MenuStatModeMeasurementMode, Program.FAppSettings.FStatBpTechniqueAus);
            lSubMenu.Items.Add(FStatModeSetting);
            #endregion
            #region Normal Main Menu.View Setup
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuView);
            FNormalMainMenu.Menus.Add(lSubMenu);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuMainDisplay, Program.FAppSettings.FMainBpDisplayView));
            lSubMenu.Items.Add(FWaveformDisplaySetting);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuGraphDisplay, Program.FAppSettings.FGraphDisplayHrOrDp));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuBpClearAfter, Program.FAppSettings.FBpResetAfterPeriod));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuBpShrinkAfter, Program.FAppSettings.FBpShrinkAfterPeriod));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuNewPatient, Program.FAppSettings.FNewPatientPrompt));
            // Leaving the pressure unit setting updates the global mmHg/kPa flag.
            tmdDisplayMenuSetting lPressureUnits = new tmdDisplayMenuSetting(tmdCommonText.MenuBpPressureUnits, Program.FAppSettings.FBpPressureUnits);
            lPressureUnits.DoExitMenu = new DoExitMenuDelegate(DoOnMenuExitPressureUnit);
            lSubMenu.Items.Add(lPressureUnits);
            #endregion
            #region Normal Main Menu.Alarms Setup
            lSubMenu = new tmdSubMenu(tmdCommonText.MenuAlarms);
            FNormalMainMenu.Menus.Add(lSubMenu);
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuSysLow, Program.FAppSettings.FAlarmSystolicLow));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuSysHigh, Program.FAppSettings.FAlarmSystolicHigh));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuSysDrop, Program.FAppSettings.FAlarmSystolicDrop));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaLow, Program.FAppSettings.FAlarmDiastolicLow));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuDiaHigh, Program.FAppSettings.FAlarmDiastolicHigh));
            lSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuHeartRateHigh, Program.FAppSettings.FAlarmHeartRateHigh));
            #endregion
            #region Normal Main Menu.Measurement Table Setup
            // Drawn as a fixed table by DrawMenuBpTableEntries instead of as plain rows.
            FMenuItemMeasurementTable = new tmdSubMenuShowFixedTable(tmdCommonText.MenuMeasurementTable, new DrawMenuShowFixedTableEntriesDelegate(DrawMenuBpTableEntries));
            FUserMessageEraseMeasurementTable = new UserMessageMenu(tmdCommonText.TitleClearMeasurementTable);
            // Exit item that asks before leaving. The No/Yes choices are added just below, so Yes
            // is index 1.
            FMenuItemExitQuestionMeasurementTable = new tmdMenuDisplayExitQuestion(FUserMessageEraseMeasurementTable);
            FMenuItemExitQuestionMeasurementTable.OnUserMessageSelect = new DoUserMessageSelectDelegate(DoOnClearMeasurementTableUserMessage);
            FUserMessageEraseMeasurementTable.Selections.Add(tmdCommonText.No);
            FUserMessageEraseMeasurementTable.Selections.Add(tmdCommonText.Yes);
            // Loads history on entry if needed; the MethodInvoker lets the item cancel that load.
            FMenuItemMeasurementTableViewAll = new tmdDisplayMenuItemTable(tmdCommonText.MenuViewAllReadings, new MethodInvoker(Program.CancelBpHistoryLoad));
            FMenuItemMeasurementTableViewAll.DoEnterMenu = new DoEnterMenuDelegate(DoEnterMenuMeasurementTableViewAll);
            FMenuItemDownloadData = new tmdDisplayMenuItemRetryAction(tmdCommonText.MenuDownloadData, new UserMessageMenu(tmdCommonText.TitleDownloadData),
                new DoUserMessageEnterDelegate(DoDownloadDataEnter), new DoUserMessageSelectDelegate(DoDownloadDataSelect));
            #endregion
            #region Normal Main Menu.Methods
            FNormalMainMenu.Menus.Add(FMenuItemMeasurementTable);
            // Entry re-checks the history so the items match its current contents.
            FMenuItemMeasurementTable.DoEnterMenu = new DoEnterMenuDelegate(DoMeasurementTableEnter);
            // A null or empty history leaves no items and no clear question on exit.
            SetMeasurementTableMenuItems(Program.FBpHistory != null && Program.FBpHistory.Count > 0);
            lMessageMenu = new UserMessageMenu(tmdCommonText.TitleEndTest);
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            // End-test action: No/Yes, with No preselected.
            FNormalMainMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuEndTest, lMessageMenu, new DoUserMessageEnterDelegate(
                DoEndTestEnterAction), new DoUserMessageSelectDelegate(DoEndTestSelectAction)));
            #endregion
            #region Normal Main Menu.(Exit)
            FNormalMainMenu.Menus.Add(new tmdMainMenuExit());
            #endregion
            #endregion
            // The form starts on the normal menu; SetDiagnosticMenu and SetConfigurationMenu
            // switch the root later.
            SetMainMenu(FNormalMainMenu);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer pattern: managed components are released only when disposing is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Construction And Destruction

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer-generated. It creates the template labels, applies layout from resources, sets
        /// colors, and wires the Paint, Activated, KeyPress and Closing handlers. KeyPreview lets
        /// the form's KeyPress see keys first. The 200 ms timer tick goes to
        /// tmrVerifyCalibration_Tick.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MenuForm));
            this.pnlMainMenu = new System.Windows.Forms.Panel();
            this.lblTableHeader = new System.Windows.Forms.Label();
            this.lblMainItemNormalInactive = new System.Windows.Forms.Label();
            this.lblMainItemSelectedInactive = new System.Windows.Forms.Label();
            this.lblMainItemSelectedActive = new System.Windows.Forms.Label();
            this.lblMainItemNormalActive = new System.Windows.Forms.Label();
            this.lblMainMenuCaption = new System.Windows.Forms.Label();
            this.lblMenuItemNormalActive = new System.Windows.Forms.Label();
            this.lblItemSetting = new System.Windows.Forms.Label();
            this.lblMenuItemSelectedActive = new System.Windows.Forms.Label();
            this.lblMenuItemSelectedInactive = new System.Windows.Forms.Label();
            this.lblMenuItemTertiary = new System.Windows.Forms.Label();
            this.lblMenuItemNormalInactive = new System.Windows.Forms.Label();
            this.lblDivisions = new System.Windows.Forms.Label();
            this.lblSelectionNormal = new System.Windows.Forms.Label();
            this.lblSelectionSelected = new System.Windows.Forms.Label();
            this.lblTableNormal = new System.Windows.Forms.Label();
            this.tmrVerifyCalibration = new System.Windows.Forms.Timer();
            this.lblUserDisplayPressMenuToExit = new System.Windows.Forms.Label();
            this.lblEasternSelected = new System.Windows.Forms.Label();
            this.lblEasternNormal = new System.Windows.Forms.Label();
            this.lblWesternSelected = new System.Windows.Forms.Label();
            this.lblWesternNormal = new System.Windows.Forms.Label();
            this.lblCyrillicNormal = new System.Windows.Forms.Label();
            this.lblCyrillicSelected = new System.Windows.Forms.Label();
            this.pnlMainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainMenu
            // 
            resources.ApplyResources(this.pnlMainMenu, "pnlMainMenu");
            this.pnlMainMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(91)))), ((int)(((byte)(98)))));
            this.pnlMainMenu.Controls.Add(this.lblTableHeader);
            this.pnlMainMenu.Controls.Add(this.lblMainItemNormalInactive);
            this.pnlMainMenu.Controls.Add(this.lblMainItemSelectedInactive);
            this.pnlMainMenu.Controls.Add(this.lblMainItemSelectedActive);
            this.pnlMainMenu.Controls.Add(this.lblMainItemNormalActive);
            this.pnlMainMenu.Controls.Add(this.lblMainMenuCaption);
            this.pnlMainMenu.Name = "pnlMainMenu";
            this.pnlMainMenu.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlMainMenu_Paint);
            // 
            // lblTableHeader
            // 
            resources.ApplyResources(this.lblTableHeader, "lblTableHeader");
            this.lblTableHeader.BackColor = System.Drawing.Color.Black;
            this.lblTableHeader.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.lblTableHeader.Name = "lblTableHeader";
            // 
            // lblMainItemNormalInactive
            // 
            resources.ApplyResources(this.lblMainItemNormalInactive, "lblMainItemNormalInactive");
            this.lblMainItemNormalInactive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(85)))), ((int)(((byte)(96)))));
            this.lblMainItemNormalInactive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(183)))), ((int)(((byte)(188)))));
            this.lblMainItemNormalInactive.Name = "lblMainItemNormalInactive";
            // 
            // lblMainItemSelectedInactive
            // 
            resources.ApplyResources(this.lblMainItemSelectedInactive, "lblMainItemSelectedInactive");
            this.lblMainItemSelectedInactive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(115)))), ((int)(((byte)(128)))), ((int)(((byte)(138)))));
            this.lblMainItemSelectedInactive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(208)))), ((int)(((byte)(216)))), ((int)(((byte)(220)))));
            this.lblMainItemSelectedInactive.Name = "lblMainItemSelectedInactive";
            // 
            // lblMainItemSelectedActive
            // 
            resources.ApplyResources(this.lblMainItemSelectedActive, "lblMainItemSelectedActive");
            this.lblMainItemSelectedActive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblMainItemSelectedActive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(216)))), ((int)(((byte)(240)))));
            this.lblMainItemSelectedActive.Name = "lblMainItemSelectedActive";
            // 
            // lblMainItemNormalActive
            // 
            resources.ApplyResources(this.lblMainItemNormalActive, "lblMainItemNormalActive");
            this.lblMainItemNormalActive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(85)))), ((int)(((byte)(96)))));
            this.lblMainItemNormalActive.ForeColor = System.Drawing.Color.White;
            this.lblMainItemNormalActive.Name = "lblMainItemNormalActive";
            // 
            // lblMainMenuCaption
            // 
            resources.ApplyResources(this.lblMainMenuCaption, "lblMainMenuCaption");
            this.lblMainMenuCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(180)))), ((int)(((byte)(189)))));
            this.lblMainMenuCaption.Name = "lblMainMenuCaption";
            this.lblMainMenuCaption.ParentChanged += new System.EventHandler(this.lblMainMenuCaption_ParentChanged);
            // 
            // lblMenuItemNormalActive
            // 
            resources.ApplyResources(this.lblMenuItemNormalActive, "lblMenuItemNormalActive");
            this.lblMenuItemNormalActive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(51)))), ((int)(((byte)(57)))));
            this.lblMenuItemNormalActive.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.lblMenuItemNormalActive.Name = "lblMenuItemNormalActive";
            // 
            // lblItemSetting
            // 
            resources.ApplyResources(this.lblItemSetting, "lblItemSetting");
            this.lblItemSetting.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lblItemSetting.Name = "lblItemSetting";
            // 
            // lblMenuItemSelectedActive
            // 
            resources.ApplyResources(this.lblMenuItemSelectedActive, "lblMenuItemSelectedActive");
            this.lblMenuItemSelectedActive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblMenuItemSelectedActive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(216)))), ((int)(((byte)(240)))));
            this.lblMenuItemSelectedActive.Name = "lblMenuItemSelectedActive";
            // 
            // lblMenuItemSelectedInactive
            // 
            resources.ApplyResources(this.lblMenuItemSelectedInactive, "lblMenuItemSelectedInactive");
            this.lblMenuItemSelectedInactive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(116)))), ((int)(((byte)(132)))), ((int)(((byte)(143)))));
            this.lblMenuItemSelectedInactive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(208)))), ((int)(((byte)(216)))), ((int)(((byte)(220)))));
            this.lblMenuItemSelectedInactive.Name = "lblMenuItemSelectedInactive";
            // 
            // lblMenuItemTertiary
            // 
            resources.ApplyResources(this.lblMenuItemTertiary, "lblMenuItemTertiary");
            this.lblMenuItemTertiary.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(69)))), ((int)(((byte)(85)))), ((int)(((byte)(96)))));
            this.lblMenuItemTertiary.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(180)))), ((int)(((byte)(189)))));
            this.lblMenuItemTertiary.Name = "lblMenuItemTertiary";
            // 
            // lblMenuItemNormalInactive
            // 
            resources.ApplyResources(this.lblMenuItemNormalInactive, "lblMenuItemNormalInactive");
            this.lblMenuItemNormalInactive.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(41)))), ((int)(((byte)(50)))), ((int)(((byte)(57)))));
            this.lblMenuItemNormalInactive.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(164)))), ((int)(((byte)(183)))), ((int)(((byte)(188)))));
            this.lblMenuItemNormalInactive.Name = "lblMenuItemNormalInactive";
            // 
            // lblDivisions
            // 
            resources.ApplyResources(this.lblDivisions, "lblDivisions");
            this.lblDivisions.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(82)))), ((int)(((byte)(91)))), ((int)(((byte)(94)))));
            this.lblDivisions.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(50)))), ((int)(((byte)(61)))));
            this.lblDivisions.Name = "lblDivisions";
            // 
            // lblSelectionNormal
            // 
            resources.ApplyResources(this.lblSelectionNormal, "lblSelectionNormal");
            this.lblSelectionNormal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(86)))), ((int)(((byte)(94)))));
            this.lblSelectionNormal.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(179)))), ((int)(((byte)(188)))));
            this.lblSelectionNormal.Name = "lblSelectionNormal";
            // 
            // lblSelectionSelected
            // 
            resources.ApplyResources(this.lblSelectionSelected, "lblSelectionSelected");
            this.lblSelectionSelected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblSelectionSelected.ForeColor = System.Drawing.Color.White;
            this.lblSelectionSelected.Name = "lblSelectionSelected";
            // 
            // lblTableNormal
            // 
            resources.ApplyResources(this.lblTableNormal, "lblTableNormal");
            this.lblTableNormal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(86)))), ((int)(((byte)(94)))));
            this.lblTableNormal.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(179)))), ((int)(((byte)(188)))));
            this.lblTableNormal.Name = "lblTableNormal";
            // 
            // tmrVerifyCalibration
            // 
            this.tmrVerifyCalibration.Interval = 200;
            this.tmrVerifyCalibration.Tick += new System.EventHandler(this.tmrVerifyCalibration_Tick);
            // 
            // lblUserDisplayPressMenuToExit
            // 
            resources.ApplyResources(this.lblUserDisplayPressMenuToExit, "lblUserDisplayPressMenuToExit");
            this.lblUserDisplayPressMenuToExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(117)))), ((int)(((byte)(127)))));
            this.lblUserDisplayPressMenuToExit.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(199)))), ((int)(((byte)(232)))));
            this.lblUserDisplayPressMenuToExit.Name = "lblUserDisplayPressMenuToExit";
            // 
            // lblEasternSelected
            // 
            resources.ApplyResources(this.lblEasternSelected, "lblEasternSelected");
            this.lblEasternSelected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblEasternSelected.ForeColor = System.Drawing.Color.White;
            this.lblEasternSelected.Name = "lblEasternSelected";
            // 
            // lblEasternNormal
            // 
            resources.ApplyResources(this.lblEasternNormal, "lblEasternNormal");
            this.lblEasternNormal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(86)))), ((int)(((byte)(94)))));
            this.lblEasternNormal.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(179)))), ((int)(((byte)(188)))));
            this.lblEasternNormal.Name = "lblEasternNormal";
            // 
            // lblWesternSelected
            // 
            resources.ApplyResources(this.lblWesternSelected, "lblWesternSelected");
            this.lblWesternSelected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblWesternSelected.ForeColor = System.Drawing.Color.White;
            this.lblWesternSelected.Name = "lblWesternSelected";
            // 
            // lblWesternNormal
            // 
            resources.ApplyResources(this.lblWesternNormal, "lblWesternNormal");
            this.lblWesternNormal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(86)))), ((int)(((byte)(94)))));
            this.lblWesternNormal.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(179)))), ((int)(((byte)(188)))));
            this.lblWesternNormal.Name = "lblWesternNormal";
            // 
            // lblCyrillicNormal
            // 
            resources.ApplyResources(this.lblCyrillicNormal, "lblCyrillicNormal");
            this.lblCyrillicNormal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(86)))), ((int)(((byte)(94)))));
            this.lblCyrillicNormal.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(179)))), ((int)(((byte)(188)))));
            this.lblCyrillicNormal.Name = "lblCyrillicNormal";
            // 
            // lblCyrillicSelected
            // 
            resources.ApplyResources(this.lblCyrillicSelected, "lblCyrillicSelected");
            this.lblCyrillicSelected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(119)))), ((int)(((byte)(192)))));
            this.lblCyrillicSelected.ForeColor = System.Drawing.Color.White;
            this.lblCyrillicSelected.Name = "lblCyrillicSelected";
            // 
            // MenuForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.Black;
            this.ControlBox = false;
            this.Controls.Add(this.lblCyrillicSelected);
            this.Controls.Add(this.lblCyrillicNormal);
            this.Controls.Add(this.lblEasternSelected);
            this.Controls.Add(this.lblEasternNormal);
            this.Controls.Add(this.lblWesternSelected);
            this.Controls.Add(this.lblWesternNormal);
            this.Controls.Add(this.lblUserDisplayPressMenuToExit);
            this.Controls.Add(this.lblTableNormal);
            this.Controls.Add(this.lblSelectionSelected);
            this.Controls.Add(this.lblSelectionNormal);
            this.Controls.Add(this.lblDivisions);
            this.Controls.Add(this.lblMenuItemNormalInactive);
            this.Controls.Add(this.lblMenuItemTertiary);
            this.Controls.Add(this.lblMenuItemSelectedInactive);
            this.Controls.Add(this.lblMenuItemSelectedActive);
            this.Controls.Add(this.lblItemSetting);
            this.Controls.Add(this.lblMenuItemNormalActive);
            this.Controls.Add(this.pnlMainMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MenuForm";
            this.TopMost = true;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MenuForm_Paint);
            this.Activated += new System.EventHandler(this.MenuForm_Activated);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MenuForm_KeyPress);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MenuForm_Closing);
            this.pnlMainMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region Methods
        #region Date And Time

        // Set the system clock
        private void SetCurrentDeviceTime(DateTime aDateTime)
        {
            // Converted to UTC because SetSystemTime takes UTC. A failed call is tried once more,
            // and the second result is not checked.
            Win32.SYSTEMTIME st = new Win32.SYSTEMTIME(aDateTime.ToUniversalTime()); // Use UTC - Coordinated Universal Time
            if(!Win32.SetSystemTime(ref st))
            {
                Win32.SetSystemTime(ref st);
            }
            // Flags the main form to pass the new date and time on.
            Program.FMainForm.SetNeedSendDateTime(true);
        }


        /// <summary>
        /// Setting index N stands for year 2011 + N. The clock is moved by whole years from now,
        /// keeping the month, day and time. Nothing is written when the year already matches.
        /// </summary>
        private void SetCurrentYear(byte aValue)
        {
            int lNewYear = 2011 + aValue;
            DateTime lNow = DateTime.Now;
            if (lNow.Year == lNewYear)
            {
                return;
            }
            // AddYears keeps the date valid: day 29 of February moved to a non-leap year becomes
            // the 28th.
            int lOffset = lNewYear - lNow.Year;
            lNow = lNow.AddYears(lOffset);
            SetCurrentDeviceTime(lNow);
        }

        /// <summary>
        /// Inverse of SetCurrentYear: the current year minus 2011 as the setting index, cast to
        /// byte.
        /// </summary>
        private byte GetCurrentYear()
        {
            int lCurrYear = DateTime.Now.Year;
            return (byte)(lCurrYear - 2011);
        }

        /// <summary>
        /// Index 0 to 11 maps to month 1 to 12, and the clock moves by the month difference.
        /// </summary>
        private void SetCurrentMonth(byte aValue)
        {
            int lNewMonth = aValue + 1;

            DateTime lNow = DateTime.Now;
            if(lNow.Month == lNewMonth)
            {
                return;
            }
            int lOffset = lNewMonth - lNow.Month;
            // AddMonths clamps the day: moving from day 31 to a 30-day month ends on day 30 of
            // that month.
            lNow = lNow.AddMonths(lOffset);
            SetCurrentDeviceTime(lNow);
        }

        /// <summary>
        /// Month as a zero-based index, matching SetCurrentMonth.
        /// </summary>
        private byte GetCurrentMonth()
        {
            int lCurrMonth = DateTime.Now.Month;
            return (byte)(lCurrMonth - 1);
        }

        /// <summary>
        /// Index 0 is day 1, and the clock moves by the day difference. A day the month lacks rolls
        /// over: in a 30-day month, choosing day 31 from day 10 adds 21 days and lands on day 1 of
        /// the next month.
        /// </summary>
        private void SetCurrentDay(byte aValue)
        {
            int lNewDay = aValue + 1;
            DateTime lNow = DateTime.Now;
            if(lNow.Day == lNewDay)
            {
                return;
            }
            int lOffset = lNewDay - lNow.Day;
            lNow = lNow.AddDays(lOffset);
            SetCurrentDeviceTime(lNow);
        }

        /// <summary>
        /// Day as a zero-based index, matching SetCurrentDay.
        /// </summary>
        private byte GetCurrentDay()
        {
            int lCurrentDay = DateTime.Now.Day;
            return (byte)(lCurrentDay - 1);
        }

        /// <summary>
        /// The hour index equals the hour, 0 to 23. The clock moves by the difference and keeps
        /// minutes and seconds.
        /// </summary>
        private void SetCurrentHour(byte aValue)
        {
            int lNewHour = aValue;
            DateTime lNow = DateTime.Now;
            if (lNow.Hour == lNewHour)
            {
                return;
            }
            int lOffset = lNewHour - lNow.Hour;
            lNow = lNow.AddHours(lOffset);
            SetCurrentDeviceTime(lNow); 
        }

        /// <summary>
        /// The hour is returned as is, with no offset.
        /// </summary>
        private byte GetCurrentHour()
        {
            int lCurrentHour = DateTime.Now.Hour;
            return (byte)lCurrentHour;
        }

        /// <summary>
        /// Unlike the other setters, this one always writes the clock. The minute moves if it
        /// differs, and the seconds are zeroed; for example, at 10:15:42 choosing 20 gives
        /// 10:20:00.
        /// </summary>
        private void SetCurrentMinute(byte aValue)
        {
            int lNewMinute = aValue;
            DateTime lNow = DateTime.Now;
            if (lNow.Minute != lNewMinute)
            {
                int lOffset = lNewMinute - lNow.Minute;
                lNow = lNow.AddMinutes(lOffset);
            }
            lNow = lNow.AddSeconds(-(lNow.Second));
            SetCurrentDeviceTime(lNow);
        }

        /// <summary>
        /// The minute is returned as is, with no offset.
        /// </summary>
        private byte GetCurrentMinute()
        {
            int lCurrentMinute = DateTime.Now.Minute;
            return (byte)lCurrentMinute;
        }
        #endregion
        #region Menu Draw Functions

        /// <summary>
        /// Fixed-table draw callback for system info; aStartIndex is not used. It draws a
        /// separator, the title on row 0, and the version and serial lines on rows 2 to 4, using
        /// lblTableHeader.Height as the row pitch. The cycle count goes on row 5 when
        /// FIsDisplayCycleCount is set.
        /// </summary>
        private void DoDrawSystemInfo(Graphics aGraphics, Rectangle aBounds, int aStartIndex)
        {
            Rectangle lBounds = new Rectangle(aBounds.Left, aBounds.Top, aBounds.Width, lblTableHeader.Height);
            Label lTitleLabel = lblTableHeader;
            Label lTextLabel = lblMenuItemNormalActive;
            // Brush comes from the drawing support helper and is handed back through ReleaseBrush
            // at the end.
            Brush lBrush = tmdDrawingSupport.GetBrushFromColor(lTextLabel.ForeColor);
            Pen lPen = new Pen(lTextLabel.ForeColor);
            aGraphics.DrawLine(lPen, aBounds.Left, lBounds.Top, lBounds.Right, lBounds.Top);
            
            lPen.Dispose();
            aGraphics.DrawString(tmdCommonText.SystemInfoTitle, lTextLabel.Font, lBrush, lBounds.Left + lTitleLabel.Left, lBounds.Top);

            string lVersionString = string.Format(tmdCommonText.SystemInfoUiVersionFormat, Program.GetApplicationVersionString());
            aGraphics.DrawString(lVersionString, lTextLabel.Font, lBrush, lBounds.Left + lTitleLabel.Left, lBounds.Top + lTitleLabel.Height * 2);

            lVersionString = string.Format(tmdCommonText.SystemInfoBpModuleVersionsFormat, Program.FMainForm.BpControl.FirmwareVersion, Program.FMainForm.BpControl.SafetyVersion);
            aGraphics.DrawString(lVersionString, lTextLabel.Font, lBrush, lBounds.Left + lTitleLabel.Left, lBounds.Top + lTitleLabel.Height * 3);

            lVersionString = string.Format(tmdCommonText.SystemInfoBpSnFormat, Program.FMainForm.BpControl.HardwareSerialNumber);
            aGraphics.DrawString(lVersionString, lTextLabel.Font, lBrush, lBounds.Left + lTitleLabel.Left, lBounds.Top + lTitleLabel.Height * 4);

            if (FIsDisplayCycleCount)
            {
                // Formats the startup cycle count in brackets, so 1234 shows as (#1234).
                lVersionString = string.Format("(#{0})", Program.FMainForm.BpControl.FLastStartupCycleCount.ToString("d"));
                aGraphics.DrawString(lVersionString, lTextLabel.Font, lBrush, lBounds.Left + lTitleLabel.Left, lBounds.Top + lTitleLabel.Height * 5);
            }
            tmdDrawingSupport.ReleaseBrush(ref lBrush);
        }
        #endregion

        #region Diagnostics Menu
        /// <summary>
        /// Prepares the update message on each entry. When update content is found it lists the
        /// parts needing an update and offers Cancel/Start. Otherwise it shows a not-found or
        /// no-drive text with Cancel/Retry.
        /// </summary>
        private void DoUpdateSoftwareEnter(UserMessage aUserMessage)
        {
            bool lIsFlashDriveFound = false;
            aUserMessage.Selections.Clear();

            // Returns whether there is something to install. lIsFlashDriveFound separates "drive
            // present without update" from "no drive".
            if (tmdUpdate.VerifyUpdatePrecondition(ref lIsFlashDriveFound))
            {
                string lMessage;
                // The title seeds lMessage, and one line is appended for each part flagged for
                // update.
                aUserMessage.FMessage = lMessage = tmdCommonText.UpdateSoftwareListTitle;
                if (tmdUpdate.NeedUpdateUi)
                {
                    lMessage += tmdCommonText.UpdateSoftwareListItemUi;
                }
                if (tmdUpdate.NeedUpdateBp)
                {
                    lMessage += tmdCommonText.UpdateSoftwareListItemBp;
                }
                if (tmdUpdate.NeedUpdateIFNotes)
                {
                    lMessage += tmdCommonText.UpdateSoftwareListItemNotes;
                }
                if (tmdUpdate.NeedUpdateTutorials)
                {
                    lMessage += tmdCommonText.UpdateSoftwareListItemTutorials;
                }
                if (tmdUpdate.NeedUpdateStatusMessages)
                {
                    lMessage += tmdCommonText.UpdateSoftwareListItemStatusMessages;
                }
                // The list length varies, so the message is told to refit its text.
                aUserMessage.ForceTextResize = true;
                aUserMessage.FMessage = lMessage;
                aUserMessage.Selections.Add(tmdCommonText.UpdateCancel);
                aUserMessage.Selections.Add(tmdCommonText.UpdateStart);
                // Defaults to Cancel and mirrors the index into the action menu so both show the
                // same choice.
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.UpdateCancel);
                FCurrentMenu.CurrentIndex = aUserMessage.CurrentIndex;
            }
            else if (lIsFlashDriveFound)
            {
                aUserMessage.FMessage = tmdCommonText.UpdateSoftwareNotFoundOnUsbDrive;
                aUserMessage.Selections.Add(tmdCommonText.UpdateCancel);
                aUserMessage.Selections.Add(tmdCommonText.UpdateRetry);
                // Retry is preselected when nothing could be installed.
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.UpdateRetry);
            }
            else
            {
                aUserMessage.FMessage = tmdCommonText.UpdateSoftareNoUsbDriveDetected;
                aUserMessage.Selections.Add(tmdCommonText.UpdateCancel);
                aUserMessage.Selections.Add(tmdCommonText.UpdateRetry);
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.UpdateRetry);
            }
        }

        /// <summary>
        /// Draws one message straight to the screen without waiting for a paint: it renders into
        /// the offscreen buffer, then copies only the message bounds. Used while long synchronous
        /// work keeps the UI thread busy. Returns quietly if the message or the buffer is missing.
        /// </summary>
        internal void ForceMessageRedraw(UserMessage aUserMessage)
        {
            if (aUserMessage == null)
            {
                return;
            }
            if (Program.FOffscreen.FBufferGraphics == null)
            {
                return;
            }
            if (Program.FOffscreen.FBufferBitmap == null)
            {
                return;
            }
            aUserMessage.Draw(Program.FOffscreen.FBufferGraphics);
            using (Graphics lGraphics = this.CreateGraphics())
            {
                lGraphics.DrawImage(Program.FOffscreen.FBufferBitmap, aUserMessage.FBounds, aUserMessage.FBounds, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Handles the update choices. Cancel or Exit returns to the parent menu, or first calls
        /// Program.EndProgram(true) when tmdUpdate.NeedRestart is set. Retry re-runs the entry
        /// check, and Start installs.
        /// </summary>
        private void DoUpdateSoftwareSelect(UserMessage aUserMessage)
        {
            if (tmdCommonText.UpdateCancel == aUserMessage.Selections[aUserMessage.CurrentIndex] ||
                tmdCommonText.Exit == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                if (tmdUpdate.NeedRestart)
                {
                    Program.EndProgram(true);
                }
                Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
                // Leaves the highlight on the last item of the menu returned to.
                CurrentMenu.CurrentIndex = CurrentMenu.Count() - 1;
            }
            else if (tmdCommonText.UpdateRetry == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                this.DoUpdateSoftwareEnter(aUserMessage);
                // Retry rewrites the message in place, so it is redrawn at once.
                ForceMessageRedraw(aUserMessage);
            }
            else if (tmdCommonText.UpdateStart == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                // Shows a wait state and paints it before Update. Update runs on the UI thread, so
                // no other painting happens until it returns.
                aUserMessage.FMessage = tmdCommonText.UpdateInProgress;
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.PleaseWait);
                ForceMessageRedraw(aUserMessage);
                tmdUpdate.Update(aUserMessage);
                // After the update, settings are saved and the BP module is queried and
                // reinitialized. Only Exit is offered afterwards, which leads back through the
                // Cancel/Exit branch.
                Program.SaveSettings();
                Program.FMainForm.ContinueGetBpFirmwareVersion(false);
                Program.FMainForm.ReinitializeBpModule();
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.Exit);
            }
        }

        /// <summary>
        /// Rebuilds the system info items on each entry. The update item is always added; the
        /// verify-calibration action and the cycle count line are added only while the yellow key
        /// is held. CurrentIndex -1 leaves no item selected.
        /// </summary>
        private void DoEnterMenuSystemInfo(tmdMenuBase aMenu)
        {
            FIsDisplayCycleCount = false;
            aMenu.Items.Clear();
            aMenu.Items.Add(FMenuItemUpdateSoftware);
            if (Program.IsKeyPressed(KeypadKey.yellow))
            {
                aMenu.Items.Add(FVerifyCalibrationMenu);
                FIsDisplayCycleCount = true;
            }
            aMenu.CurrentIndex = -1;
        }

        /// <summary>
        /// Sorts page files by upper-cased name with string.Compare, so the order goes by
        /// characters rather than by number: "P10" comes before "P2".
        /// </summary>
        private int CompareUserPageFilenames(System.IO.FileInfo x, System.IO.FileInfo y)
        {
            string fn_x = x.Name.ToUpper();
            string fn_y = y.Name.ToUpper();

            return string.Compare(fn_x, fn_y);
        }
        /// <summary>
        /// Fills a user display menu with one page per *.Pge file in its directory, sorted by name
        /// and titled by the file name without extension. Does nothing if the menu already has
        /// pages or the directory is absent, so pages are listed once until ClearUserDisplayPages
        /// empties them.
        /// </summary>
        private void DoEnterUserDisplayMenu(tmdMenuBase aMenu)
        {
            if (object.ReferenceEquals(null, aMenu))
            {
                return;
            }
            tmdMenuUserDisplay lNotesMenu = aMenu as tmdMenuUserDisplay;
            if (object.ReferenceEquals(null, lNotesMenu))
            {
                return;
            }
            if (0 < lNotesMenu.PageCollection.Count)
            {
                return;
            }
            if (!System.IO.Directory.Exists(lNotesMenu.Directory))
            {
                return;
            }
            System.IO.DirectoryInfo Dir = new System.IO.DirectoryInfo(lNotesMenu.Directory);
            System.IO.FileInfo[] RootFiles;

            tmdUserPage lHelpPage;
            // Pull a list of files from the system into an array
            RootFiles = Dir.GetFiles("*.Pge");

            // Sort files in place with own comparer
            Comparison<System.IO.FileInfo> comp = new Comparison<System.IO.FileInfo>(this.CompareUserPageFilenames);
            Array.Sort(RootFiles, comp);

            // Loop through each file found
            foreach (System.IO.FileInfo RootFileName in RootFiles)
            {
                // Build a message containing root filename
                lHelpPage = new tmdUserPage(Path.GetFileNameWithoutExtension(RootFileName.Name));
                lNotesMenu.PageCollection.Pages.Add(lHelpPage);
            }
        }
        /// <summary>
        /// Leaving a page display releases its pages and items.
        /// </summary>
        private void DoExitMenuUserDisplayMenu(tmdMenuBase aMenu, tmdMenuBase aNextMenu)
        {
            ClearUserDisplayPages(aMenu);
        }
        /// <summary>
        /// Builds a notes list from the title file in its directory, preferring a culture-specific
        /// title file. Lines starting with VERSION set the version, and each other "dir=title" line
        /// adds a page display for an existing subdirectory. An exit entry is always appended.
        /// Skips all work if the list already has items.
        /// </summary>
        private void GetUserPagesInfoFromFile(tmdMenuListNotesUserPages aMenu)
        {
            if (object.ReferenceEquals(null, aMenu))
            {
                return;
            }
            if (0 < aMenu.Items.Count)
            {
                return;
            }
            // The list's directory is relative to the flash data folder.
            string lNotesDir = Path.Combine(tmdUpdate.cDirectoryNameFlashElsaFen, aMenu.Directory);

            if (Directory.Exists(lNotesDir))
            {
                string lTitleFile = Path.Combine(lNotesDir, Path.Combine(Program.CultureName, tmdUpdate.cTitleFilename));
                if (!System.IO.File.Exists(lTitleFile))
                {
                    lTitleFile = Path.Combine(lNotesDir, tmdUpdate.cTitleFilename);
                }
                if (System.IO.File.Exists(lTitleFile))
                {
                    string lDir;
                    string lTitle;
                    tmdMenuUserDisplay lPages;
                    TextReader lTextReader;
                    string lLine;
                    char[] lSeperators = new char[1] { '=' };
                    string[] lSplitDescription;
                    string lPath;
                    string lSessionPath;
                    // The file is opened read-only; the using block closes the reader and its
                    // stream.
                    lTextReader = new StreamReader(File.Open(lTitleFile, System.IO.FileMode.Open, System.IO.FileAccess.Read));
                    using (lTextReader)
                    {
                        while ((lLine = lTextReader.ReadLine()) != null)
                        {
                            // Case-insensitive prefix test. Only digits and dots are kept, so
                            // "Version: 2.1" yields "2.1".
                            if (lLine.ToUpper().StartsWith("VERSION"))
                            {
                                aMenu.Version = smiStringUtils.GetOnlySpecificCharactersFromString(lLine, new smiStringUtils.CharacterTestDelegate(smiStringUtils.CheckIsDigitOrDot));
                            }
                            else
                            {
                                // Splits on every "=" and rejoins the rest, so "intro=Start=Here"
                                // gives folder "intro" and title "Start=Here". Lines without "="
                                // are ignored.
                                lSplitDescription = lLine.Split(lSeperators);
                                if (lSplitDescription.Length >= 2)
                                {
                                    lDir = lSplitDescription[0];
                                    lPath = Path.Combine(lNotesDir, lDir);
                                    if (Directory.Exists(lPath))
                                    {
                                        lTitle = string.Join("=", lSplitDescription, 1, lSplitDescription.Length - 1);
                                        lPages = new tmdMenuUserDisplay(lTitle, aMenu.HeaderBounds, aMenu.HeaderBackColor, aMenu.HeaderForeColor);
                                        lPages.DoEnterMenu = new DoEnterMenuDelegate(this.DoEnterUserDisplayMenu);
                                        lPages.DoExitMenu = new DoExitMenuDelegate(this.DoExitMenuUserDisplayMenu);
                                        // Uses a culture subfolder inside the page folder when one
                                        // exists.
                                        lSessionPath = Path.Combine(lPath, Program.CultureName);
                                        if (Directory.Exists(lSessionPath))
                                        {
                                            lPages.Directory = lSessionPath;
                                        }
                                        else
                                        {
                                            lPages.Directory = lPath;
                                        }

                                        aMenu.Items.Add(lPages);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            aMenu.Items.Add(new tmdMenuDisplayExit());
        }
        /// <summary>
        /// Entry hook for notes lists. A menu of another type becomes null, and
        /// GetUserPagesInfoFromFile then returns at once.
        /// </summary>
        private void DoMenuEnterUserPages(tmdMenuBase aMenu)
        {
            tmdMenuListNotesUserPages lList = aMenu as tmdMenuListNotesUserPages;
            GetUserPagesInfoFromFile(lList);
        }
        /// <summary>
        /// Recursively releases user page content. For a page display, each page's elements,
        /// brushes and fonts are cleared or disposed, and the page list is emptied. Then every
        /// child is processed, the items are cleared and the index reset to 0, so emptied lists are
        /// rebuilt from disk on the next entry.
        /// </summary>
        private void ClearUserDisplayPages(tmdMenuBase aMenu)
        {
            if (null == aMenu)
            {
                return;
            }
            if (aMenu is tmdMenuUserDisplay)
            {
                tmdMenuUserDisplay lDisplay = aMenu as tmdMenuUserDisplay;
                tmdUserPages lPages = lDisplay.PageCollection;
                if (lPages != null)
                {
                    tmdUserPage lPageSet;
                    for (int lPageIndex = 0; lPageIndex < lPages.Count; lPageIndex++)
                    {
                        lPageSet = lPages.Pages[lPageIndex];
                        if (!object.ReferenceEquals(null, lPageSet))
                        {
                            smiDisplayPage lPage = lPageSet.DisplayPage;
                            if (!object.ReferenceEquals(null, lPage))
                            {
                                lPage.ClearElements();
                                for (int lBrushIndex = 0; lBrushIndex < lPage.Brushes.Count; lBrushIndex++)
                                {
                                    lPage.Brushes[lBrushIndex].Dispose();
                                }
                                lPage.Brushes.Clear();
                                for (int lFontIndex = 0; lFontIndex < lPage.Fonts.Count; lFontIndex++)
                                {
                                    lPage.Fonts[lFontIndex].Dispose();
                                }
                                lPage.Fonts.Clear();
                            }
                            lPageSet.DisplayPage = null;
                        }
                    }
                    lPages.Pages.Clear();
                }
            }
            for (int lIndex = 0; lIndex < aMenu.Items.Count; lIndex++)
            {
                ClearUserDisplayPages(aMenu.Items[lIndex]);
            }
            aMenu.Items.Clear();
            aMenu.CurrentIndex = 0;
        }
        /// <summary>
        /// Releases the loaded content of each e-library child; the library's own fixed items stay.
        /// </summary>
        private void ClearELibrary()
        {
            for (int lIndex = 0; lIndex < FELibraryMenu.Items.Count; lIndex++)
            {
                ClearUserDisplayPages(FELibraryMenu.Items[lIndex]);
            }
        }
        /// <summary>
        /// Releases the library only when leaving to no menu or to an exit item, not when opening
        /// one of its children.
        /// </summary>
        private void DoExitMenuELibrary(tmdMenuBase aMenu, tmdMenuBase aNextMenu)
        {
            if (object.ReferenceEquals(null, aNextMenu) || aNextMenu is tmdMenuDisplayExit)
            {
                ClearELibrary();
            }
        }
        #endregion
        #region Monitor Setup
        /// <summary>
        /// Remembers the language in effect before the user scrolls through the choices.
        /// </summary>
        private void DoMenuEnterLanguage(tmdMenuBase aMenu)
        {
            FCurrentLanguage = Program.FAppSettings.FLanguage.CurrentIndex;
        }

        /// <summary>
        /// Yes saves the settings and the language, waits 1000 ms and calls EndProgram(true). Any
        /// other answer restores the remembered language and returns to the parent menu.
        /// </summary>
        private void DoOnSelectLanguageRestart(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Program.SaveSettings();
                Program.SaveLanguageInRegistry();
                Program.DelayWait(1000);
                Program.EndProgram(true);
            }
            else
            {
                Program.FAppSettings.FLanguage.CurrentIndex = FCurrentLanguage;
                this.CurrentMenu = PopMenu();
            }
        }

        /// <summary>
        /// After a language is picked, the restart question appears only if the index changed;
        /// otherwise the menu returns to the parent.
        /// </summary>
        private void DoOnMenuSelectLanguage(tmdDisplayMenuSetting aMenu)
        {
            if (FCurrentLanguage != Program.FAppSettings.FLanguage.CurrentIndex)
            {
                this.CurrentMenu = FLanguageExitQuestionAction;
            }
            else
            {
                this.CurrentMenu = PopMenu();
            }
        }

        /// <summary>
        /// Clears and rebuilds the monitor setup items; aIndex decides whether the custom stress
        /// protocol and trigger items are included. It also recreates the language question,
        /// date/time submenu, brightness, sleep, warning, e-library and system info entries, so the
        /// objects held in fields are replaced on each call.
        /// </summary>
        public void UpdateMonitorSetupMenu(int aIndex)
        {
            // Header area for the user page lists: 800 pixels wide, down to the bottom of
            // lblUserDisplayPressMenuToExit.
            System.Drawing.Rectangle lSystemInfoHeaderBounds = new Rectangle(0, 0, 800, lblUserDisplayPressMenuToExit.Bottom);
            if (FMonitorSetupSubMenu.Items.Count > 0)
            {
                FMonitorSetupSubMenu.Items.Clear();
            }
            FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuSettingStressSystem(tmdCommonText.MonitorMenuStressSystem, Program.FAppSettings.FStressSystem));
            // Custom protocol items appear only when the chosen stress system is the custom one.
            if (tmdStressSystems.Custom == Program.FAppSettings.FStressSystem.Choices(aIndex))
            {
                FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MonitorMenuCustomStressProtocol, Program.FAppSettings.FCustomProtocol, true));
                FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MonitorMenuCustomEcgTriggerSource, Program.FAppSettings.FEcgTrigger, true));
            }
            tmdDisplayMenuSettingLanguage lDsplySetting = new tmdDisplayMenuSettingLanguage(tmdCommonText.MenuLanguage, Program.FAppSettings.FLanguage);
            lDsplySetting.DoEnterMenu = new DoEnterMenuDelegate(this.DoMenuEnterLanguage);
            // OnMenuSelect fires when a language is chosen and may route to the restart question.
            lDsplySetting.OnMenuSelect = new DoSelectionChangeDelegate(this.DoOnMenuSelectLanguage);
            FMonitorSetupSubMenu.Items.Add(lDsplySetting);
            UserMessageMenu lRestartMessage = new UserMessageMenu(tmdCommonText.ProgramRestartedLanguageChange);
            lRestartMessage.Selections.Add(tmdCommonText.No);
            lRestartMessage.Selections.Add(tmdCommonText.Yes);
            FLanguageExitQuestionAction = new tmdDisplayMenuItemAction(tmdCommonText.ChangeLanguage, lRestartMessage);
            FLanguageExitQuestionAction.OnUserMessageSelect = new DoUserMessageSelectDelegate(this.DoOnSelectLanguageRestart);

            //auto text layout
            using (Graphics lGraphics = this.CreateGraphics())
	        {
                // Lays out the restart question text for the selection font size, truncated to
                // whole points.
                lRestartMessage.AdjustTextPlacement(lGraphics, (int)(lblSelectionNormal.Font.Size));
            }
            
            UserMessageMenu lMessageMenu;


            tmdDisplayMenuItemSubSubMenu lSubMenu = new tmdDisplayMenuItemSubSubMenu(tmdCommonText.MenuDateAndTime);
            FMonitorSetupSubMenu.Items.Add(lSubMenu);
            lSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuSetDateFormat, Program.FAppSettings.FDateFormat));
            lSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuSetTimeFormat, Program.FAppSettings.FTimeFormat));
            tmdDisplayMenuItemSubSubMenu lCurrentDateAndTimeSubMenu = new tmdDisplayMenuItemSubSubMenu(tmdCommonText.MenuSetCurrentDateAndTime);
            // The current date and time items read and write the system clock through the Get and
            // Set methods above, not through stored settings; the index offsets match those
            // methods.
            lCurrentDateAndTimeSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuCurrentYear, new tmdSettingIntValue(199, false, 1, 2011, new SetSettingStoreIndexDelegate(SetCurrentYear), new GetSettingStoreIndexDelegate(
                GetCurrentYear))));
            lCurrentDateAndTimeSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuCurrentMonth, new tmdSettingIntValue(12, false, 1, 1, new SetSettingStoreIndexDelegate(SetCurrentMonth), new GetSettingStoreIndexDelegate(
                GetCurrentMonth))));
            lCurrentDateAndTimeSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuCurrentDay, new tmdSettingIntValue(31, false, 1, 1, new SetSettingStoreIndexDelegate(SetCurrentDay), 
                new GetSettingStoreIndexDelegate(GetCurrentDay))));
            lCurrentDateAndTimeSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuCurrentHour, new tmdSettingIntValue(24, false, 1, 0, new SetSettingStoreIndexDelegate(SetCurrentHour), 
                new GetSettingStoreIndexDelegate(GetCurrentHour))));
            lCurrentDateAndTimeSubMenu.Items.Add(new tmdDisplaySubSubMenuSetting(tmdCommonText.MenuCurrentMinute, new tmdSettingIntValue(60, false, 1, 0, new SetSettingStoreIndexDelegate(SetCurrentMinute), 
                new GetSettingStoreIndexDelegate(GetCurrentMinute))));
            lSubMenu.Items.Add(lCurrentDateAndTimeSubMenu);

            // Brightness is applied during adjustment through DoBrightnessChange.
            FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuSettingActiveAdjustment(tmdCommonText.MenuBrightness, Program.FAppSettings.FBrightness, new DoSelectionChangeDelegate(DoBrightnessChange)));
            FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuSetting(tmdCommonText.MenuSleepModeAfter, Program.FAppSettings.FPowerOffInactivityPeriod));

            lMessageMenu = new UserMessageMenu(tmdCommonText.TitleDisplayDKAOscPrompt);
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            // Reset-warning prompt: preselects the answer from the stored flag and writes the new
            // answer back.
            FMonitorSetupSubMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuResetWarningPrompt, lMessageMenu, new DoUserMessageEnterDelegate(DoResetWarningPromptEnter), new DoUserMessageSelectDelegate(DoResetWarningPromptSelect)));


            FELibraryMenu = new tmdMenuListNotes(tmdCommonText.MenuELibrary);
            // Leaving the e-library may release loaded pages; see DoExitMenuELibrary.
            FELibraryMenu.DoExitMenu = new DoExitMenuDelegate(this.DoExitMenuELibrary);
            // Each child list loads its entries from its own directory under the flash data folder
            // on entry.
            tmdMenuList lList = new tmdMenuListNotesUserPages(tmdCommonText.MenuInterfaceNotes, tmdUpdate.cDirectoryNameInterfaceNotes, lSystemInfoHeaderBounds, lblUserDisplayPressMenuToExit.BackColor, lblUserDisplayPressMenuToExit.ForeColor);
            lList.DoEnterMenu = new DoEnterMenuDelegate(this.DoMenuEnterUserPages);
            FELibraryMenu.Items.Add(lList);

            lList = new tmdMenuListNotesUserPages(tmdCommonText.MenuTutorials, tmdUpdate.cDirectoryNameTutorials, lSystemInfoHeaderBounds, lblUserDisplayPressMenuToExit.BackColor, lblUserDisplayPressMenuToExit.ForeColor);
            lList.DoEnterMenu = new DoEnterMenuDelegate(this.DoMenuEnterUserPages);
            FELibraryMenu.Items.Add(lList);

            lList = new tmdMenuListNotesUserPages(tmdCommonText.MenuStatusMessages, tmdUpdate.cDirectoryNameStatusMessages, lSystemInfoHeaderBounds, lblUserDisplayPressMenuToExit.BackColor, lblUserDisplayPressMenuToExit.ForeColor);
            lList.DoEnterMenu = new DoEnterMenuDelegate(this.DoMenuEnterUserPages);
            FELibraryMenu.Items.Add(lList);

            FELibraryMenu.Items.Add(new tmdMenuDisplayExit());
            FMonitorSetupSubMenu.Items.Add(FELibraryMenu);
            // System info is drawn as a fixed table by DoDrawSystemInfo, and its items are rebuilt
            // on each entry.
            tmdSubMenuShowFixedTable lSystemInfoMenu = new tmdSubMenuShowFixedTable(tmdCommonText.MenuSystemInfo, new DrawMenuShowFixedTableEntriesDelegate(this.DoDrawSystemInfo));
            FMenuItemUpdateSoftware = new tmdDisplayMenuItemRetryAction(tmdCommonText.MenuUpdateSoftware, new UserMessageMenuStatus(tmdCommonText.TitleUpdateSoftware),
                new DoUserMessageEnterDelegate(DoUpdateSoftwareEnter), new DoUserMessageSelectDelegate(DoUpdateSoftwareSelect));
            lSystemInfoMenu.Items.Add(FMenuItemUpdateSoftware);
            lSystemInfoMenu.DoEnterMenu = new DoEnterMenuDelegate(this.DoEnterMenuSystemInfo);
            FMonitorSetupSubMenu.Items.Add(lSystemInfoMenu);
        }

        /// <summary>
        /// Converts the chosen text to a number and applies it; a choice of "70" sets brightness
        /// 70. Non-numeric text would throw from Convert.ToInt16.
        /// </summary>
        private void DoBrightnessChange(tmdDisplayMenuSetting aMenu)
        {
            int lBrightness = Convert.ToInt16(aMenu.Setting.Choices(aMenu.CurrentIndex));
            Program.FMainForm.SetBrightness(lBrightness);
        }

        /// <summary>
        /// Preselects Yes or No to match the stored prompt flag.
        /// </summary>
        private void DoResetWarningPromptEnter(UserMessage aUserMessage)
        {
            if (Program.FAppSettings.FIsDisplayAuscultToOscPrompt.GetCurrentBooleanValue())
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Yes);
            }
            else
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
        }

        /// <summary>
        /// Stores whether Yes was chosen.
        /// </summary>
        private void DoResetWarningPromptSelect(UserMessage aUserMessage)
        {
            bool lIsDisplayPrompt = tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex];
            Program.FAppSettings.FIsDisplayAuscultToOscPrompt.SetCurrentBooleanValue(lIsDisplayPrompt);
        }
        #endregion

        /// <summary>
        /// Switches the root to diagnostics without clearing the stack; MenuForm_Activated resets
        /// the stack.
        /// </summary>
        public void SetDiagnosticMenu()
        {
            SetMainMenu(FDiagnosticMenu);
        }

        public void SetConfigurationMenu()
        {
            SetMainMenu(FConfigurationMenu);
        }

        /// <summary>
        /// The manual deflate rate applies only in DKA mode with the full-BP technique; otherwise
        /// the menu item edits the auto deflate setting. The test reads the stored DKA technique
        /// text, not the menu item.
        /// </summary>
        private void SetDeflateMenuBpMode()
        {
            if (FIsDkaMode && tmdCommonText.NormalBpFullBp == Program.FAppSettings.FBpTechniqueAus.CurrentValueText)  
            {
                FDeflateRateSetting.SetSetting(Program.FAppSettings.FDeflateRate);
            }
            else
            {
                FDeflateRateSetting.SetSetting(Program.FAppSettings.FDeflateRateAuto);
            }
        }
        
        /// <summary>
        /// Rebinds the shared setting items to the DKA or OSC stores; in OSC mode the measurement
        /// and stat mode items both edit FBpTechniqueOsc. SetIntervalBounds runs after the
        /// rebinding because it reads the measurement item's current setting.
        /// </summary>
        private void SetMenuForBpMode(bool aIsDkaMode)
        {
            if (aIsDkaMode)
            {
                FMeasurementModeSetting.SetSetting(Program.FAppSettings.FBpTechniqueAus);
                FStatModeSetting.SetSetting(Program.FAppSettings.FStatBpTechniqueAus);
                FInitialInflateSetting.SetSetting(Program.FAppSettings.FInitialInflateAus);
                FMaxInflateSetting.SetSetting(Program.FAppSettings.FMaxInflate);
                FWaveformDisplaySetting.SetSetting(Program.FAppSettings.FWaveformDisplay);
            }
            else
            {
                FMeasurementModeSetting.SetSetting(Program.FAppSettings.FBpTechniqueOsc);
                FStatModeSetting.SetSetting(Program.FAppSettings.FBpTechniqueOsc);
                FInitialInflateSetting.SetSetting(Program.FAppSettings.FInitialInflateOsc);
                FMaxInflateSetting.SetSetting(Program.FAppSettings.FMaxInflateOsc);
                FWaveformDisplaySetting.SetSetting(Program.FAppSettings.FWaveformDisplayOsc);
            }
            SetIntervalBounds();
            SetDeflateMenuBpMode();
        }

        // Change the normal main menu to reflect whether this is (Kadenz) DKA or OSC
        public void SetNormalMenu(bool aIsDkaMode)
        {
            // Stores the mode, rebinds the settings, refreshes the table items and makes the
            // normal menu the root.
            FIsDkaMode = aIsDkaMode;
            SetMenuForBpMode(aIsDkaMode);
            SetMeasurementTableMenuItems(Program.FBpHistory != null && Program.FBpHistory.Count > 0);
            SetMainMenu(FNormalMainMenu);
        }

        #region Diagnostics Hardware Test Menu
        /// <summary>
        /// Applies the hardware test flags when the test submenu is entered. The first entry after
        /// leaving resets them. The flags are then packed into a pneumatics command, and the beeper
        /// is started or stopped.
        /// </summary>
        private void DoOnEnterTestHardware(tmdMenuBase aMenu)
        {
            bool lFlags;
            byte lStep = 0;
            byte lControl = 0;
            byte lDump = 0;
            byte lPump = 0;

            if (FIsNewTestHardware)
            {
                FIsNewTestHardware = false;
                Program.DiagnosticTestHardware.Reset();
            }
            if (Program.DiagnosticTestHardware.FPump)
            {
                lPump = 2;
            }
            if (Program.DiagnosticTestHardware.FAdultValve)
            {
                lStep = 1;
            }
            if (Program.DiagnosticTestHardware.FDumpValve)
            {
                lControl = 1;
            }
            if (Program.DiagnosticTestHardware.FStepValve)
            {
                lDump = 1;
            }
            lFlags = false;
            // A refused command is retried once after a 250 ms busy-wait on the UI thread; the
            // second result is not checked.
            if (!Program.FMainForm.BpControl.SetForegroundCommand(lFlags, smiCommandConstants.GetOperatePneumaticsCommand(lPump, lStep, lControl, lDump)))
            {
                DateTime lNow = DateTime.Now;
                DateTime lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(lFlags, smiCommandConstants.GetOperatePneumaticsCommand(lPump, lStep, lControl, lDump));
            }
            if (Program.DiagnosticTestHardware.FBeeper)
            {
                TangoHwSupport.BeeperStart();
            }
            else
            {
                TangoHwSupport.BeeperStop();
            }
        }

        /// <summary>
        /// Switches all test hardware off: flags reset, beeper stopped, and a pneumatics command
        /// with all four arguments 0 sent with the same single retry. It also re-arms the reset for
        /// the next entry.
        /// </summary>
        private void DoOnExitTestHardware(tmdMenuBase aMenu, tmdMenuBase aNextMenu)
        {
            byte lStep = 0;
            byte lControl = 0;
            byte lDump = 0;
            byte lPump = 0;

            FIsNewTestHardware = true;
            Program.DiagnosticTestHardware.Reset();
            TangoHwSupport.BeeperStop();
            if (!Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(lPump, lStep, lControl, lDump)))
            {
                DateTime lNow = DateTime.Now;
                DateTime lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(lPump, lStep, lControl, lDump));
            }
        }
        #endregion
        #region Main Menu.Measurement Setup

        /// <summary>
        /// When the measurement mode shows the sys-only technique, the interval choices are limited
        /// to those allowed for it.
        /// </summary>
        private void SetIntervalBounds()
        {
            Program.FAppSettings.LimitIntervalToSysOnlyChoices(tmdCommonText.NormalBpSysOnly == FMeasurementModeSetting.CurrentSetting);
        }

        /// <summary>
        /// Runs when leaving the measurement mode setting, so the interval limits and the deflate
        /// binding follow the new mode.
        /// </summary>
        private void DoMeasurementModeExit(tmdMenuBase aMenu, tmdMenuBase aNextMenu)
        {
            SetIntervalBounds();
            SetDeflateMenuBpMode();
        }

        /// <summary>
        /// Each enter/select pair here mirrors a production flag as a Yes/No choice. Enter
        /// preselects the current value, and select writes the answer only when it differs.
        /// </summary>
        private void DoDiagnosticSetMapEnterAction(UserMessage aUserMessage)
        {
            bool lIsMapAllowed = tmdProductionParameters.IsMapAllowed;
            if (lIsMapAllowed)
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Yes);
            }
            else
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
        }
        private void DoDiagnosticSetMapSelectAction(UserMessage aUserMessage)
        {
            bool lNewValue = aUserMessage.Selections[aUserMessage.CurrentIndex] == tmdCommonText.Yes;
            bool lCurrentValue = tmdProductionParameters.IsMapAllowed;
            if (lNewValue != lCurrentValue)
            {
                tmdProductionParameters.IsMapAllowed = lNewValue;
            }
        }

        private void DoDiagnosticSetSpO2EnterAction(UserMessage aUserMessage)
        {
            bool lIsDkaAllowed = tmdProductionParameters.IsSpO2Allowed;
            if (lIsDkaAllowed)
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Yes);
            }
            else
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
        }

        private void DoDiagnosticSetSpO2SelectAction(UserMessage aUserMessage)
        {
            bool lNewValue = aUserMessage.Selections[aUserMessage.CurrentIndex] == tmdCommonText.Yes;
            bool lCurrentValue = tmdProductionParameters.IsSpO2Allowed;
            if (lNewValue != lCurrentValue)
            {
                tmdProductionParameters.IsSpO2Allowed = lNewValue;
            }
        }

        /// <summary>
        /// Same pattern for the exclude-SpO2 flag, where Yes means excluded.
        /// </summary>
        private void DoDiagnosticSetBelrilixEnterAction(UserMessage aUserMessage)
        {
            bool lIsSpO2Excluded = tmdProductionParameters.IsExcludeSpO2;
            if (lIsSpO2Excluded)
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Yes);
            }
            else
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
        }

        private void DoDiagnosticSetBelrilixSelectAction(UserMessage aUserMessage)
        {
            bool lNewValue = aUserMessage.Selections[aUserMessage.CurrentIndex] == tmdCommonText.Yes;
            bool lCurrentValue = tmdProductionParameters.IsExcludeSpO2;
            if (lNewValue != lCurrentValue)
            {
                tmdProductionParameters.IsExcludeSpO2 = lNewValue;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Entry re-checks the history, so the table offers view and download only when readings
        /// exist.
        /// </summary>
        private void DoMeasurementTableEnter(tmdMenuBase aMenu)
        {
            SetMeasurementTableMenuItems(Program.FBpHistory != null && Program.FBpHistory.Count > 0);
        }

        /// <summary>
        /// Rebuilds the table submenu items after copying the message's selection into the exit
        /// question. With readings, the exit asks whether to clear the table. Without readings, the
        /// default exit is used and the submenu has no items.
        /// </summary>
        private void SetMeasurementTableMenuItems(bool aHasReadings)
        {
            FMenuItemExitQuestionMeasurementTable.CurrentIndex = FUserMessageEraseMeasurementTable.CurrentIndex;
            FMenuItemMeasurementTable.Items.Clear();
            if (aHasReadings)
            {
                FMenuItemMeasurementTable.CustomExitMenu = FMenuItemExitQuestionMeasurementTable;
                FMenuItemMeasurementTable.Items.Add(FMenuItemMeasurementTableViewAll);
                FMenuItemMeasurementTable.Items.Add(FMenuItemDownloadData);
            }
            else
            {
                FMenuItemMeasurementTable.CustomExitMenu = null;
            }
        }

        /// <summary>
        /// Yes clears all stored readings. The selection is then reset to No, so the next prompt
        /// starts on No.
        /// </summary>
        private void DoOnClearMeasurementTableUserMessage(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Program.FBpHistory.Clear();
            }
            aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
        }

        /// <summary>
        /// Preselects No; shared by the end-test, transparent mode and sleep actions.
        /// </summary>
        private void DoEndTestEnterAction(UserMessage aUserMessage)
        {
            aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
        }

        /// <summary>
        /// Yes ends the test through the main form and moves the highlight to the last item.
        /// </summary>
        private void DoEndTestSelectAction(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Program.FMainForm.EndTest(true);
                CurrentMenu.CurrentIndex = CurrentMenu.Count() - 1;
            }
        }

        /// <summary>
        /// Preselects USB or serial from the registry; the mass storage choice is never
        /// preselected.
        /// </summary>
        private void DoDiagnosticEnterActionStressSystemPort(UserMessage aUserMessage)
        {
            if (Program.GetRegistryStressSystemPortIsUsb())
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.StressPortUsb);
            }
            else
            {
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.StressPortSerial);
            }
        }
        // Get user responses to changes in comm setup for stress system
        private unsafe void DoDiagnosticSelectActionStressSystemPort(UserMessage aUserMessage)
        {
            // response - new USB
            if (tmdCommonText.StressPortUsb == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                // USB: stores the choice in the registry and falls through to the restart notice
                // at the end.
                Program.SetRegistryStressSystemUsbPort(true, false);
            }                
            // response - new Serial
            else
            {
                // Serial and mass storage: the stress system is linked to the COM1 port, the USB
                // serial port is dropped and the USB function client class is switched. A
                // successful switch ends the menus. Either way the method returns without the
                // restart notice.
                IntPtr lPtr = TangoHwSupport.UsbGetUfnController();
                string lNewClassAsString = Program.STR_RegValueMassStorageClass;
                Program.SetStressSystemCommLink(Program.FCom1SerialPort, true);

                Program.FUsbSerialPort = null;
                if (tmdCommonText.StressMassStorage == aUserMessage.Selections[aUserMessage.CurrentIndex])
                {
                    // The class name gets an explicit terminating NUL for the native call.
                    lNewClassAsString = Program.STR_RegValueMassStorageClass + '\0';
                }
                else
                {
                    lNewClassAsString = Program.STR_RegValueSerialClass + '\0';
                }
                // fixed pins the string so its characters can be passed as a pointer.
                fixed (char* lClassName = lNewClassAsString)
                {
                    if (TangoHwSupport.FALSE != TangoHwSupport.UsbChangeClient(lPtr, lClassName))
                    {
                        Program.EndMenus();
                    }
                }
                return;
            }   

            // Inform user of restart
            aUserMessage.FMessage = tmdCommonText.TitleUnitMustBeRestartStressSystem;
            // Only the USB branch reaches this point: the message becomes the restart notice with
            // no choices.
            aUserMessage.Selections.Clear();
        }

        /// <summary>
        /// Resets the choices to Yes, No with No preselected on each entry.
        /// </summary>
        private void DoYesNoMessageEnter(UserMessage aUserMessage)
        {
            aUserMessage.Selections.Clear();
            aUserMessage.Selections.Add(tmdCommonText.Yes);
            aUserMessage.Selections.Add(tmdCommonText.No);
            aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
        }

        /// <summary>
        /// Stores the answer as the registry flag that allows the sync connection.
        /// </summary>
        private void DoEnableActiveSyncSelect(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Program.SetRegistryAllowActiveSyncConnection(true);
            }
            else
            {
                Program.SetRegistryAllowActiveSyncConnection(false);
            }
        }

        /// <summary>
        /// Yes sets the USB auto-copy registry flag and calls RebootUnit; No clears the flag.
        /// </summary>
        private void DoReleaseUsbDriveSelect(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Program.SetRegistryAllowUsbAutoCopyRun(true);
                TangoHwSupport.RebootUnit(TangoHwSupport.FALSE);
            }
            else
            {
                Program.SetRegistryAllowUsbAutoCopyRun(false);
            }
        }
        /// <summary>
        /// Yes starts explorer.exe and ends this program with EndProgram(false).
        /// </summary>
        private void DoStartWindowsSelect(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                Process.Start("explorer.exe", string.Empty);
                Program.EndProgram(false);
            }
        }

        /// <summary>
        /// Any unit other than kPa counts as mmHg.
        /// </summary>
        private void DoOnMenuExitPressureUnit(tmdMenuBase aMenu, tmdMenuBase aNextMenu)
        {
            smiPressureSupport.IsPressureMmHg = Program.FAppSettings.FBpPressureUnits.CurrentValueText != tmdCommonText.PressureUnitsKPa;
        }

        #region MenuViewAll
        /// <summary>
        /// If the history is not loaded yet, the menus stay visible and a loading message with
        /// Cancel is painted at once and published as Program.FMenuMessage. The load then runs on
        /// the thread pool. Once loaded, the table takes the full screen.
        /// </summary>
        private void DoEnterMenuMeasurementTableViewAll(tmdMenuBase aMenu)
        {
            // Clears any earlier cancel request before a new load.
            Program.WantCancelBpHistoryLoad = false;
            if (!Program.FIsBpHistoryLoaded)
            {
                aMenu.IsDisplayMainMenu = true;
                aMenu.IsDisplaySubMenu = true;
                UserMessageMenu lMessage = new UserMessageMenu(tmdCommonText.TitleLoadingReadings);
                lMessage.Selections.Add(tmdCommonText.Cancel);
                ForceMessageRedraw(lMessage);
                Program.FMenuMessage = lMessage;
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Program.DoLoadBpHistory));
            }
            else
            {
                aMenu.IsDisplayMainMenu = false;
                aMenu.IsDisplaySubMenu = false;
            }
        }
        #endregion

        #region Download Data
        /// <summary>
        /// Raw values of 0 or below are written as "0" instead of the reading's own text.
        /// </summary>
        private string GetReadingValueText(smiReadingValue aReadingValue)
        {
            if (0 < aReadingValue.RawValue)
            {
                return aReadingValue.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Thread-pool worker that writes the history as CSV to a new file under the USB results
        /// folder, named by the current time. Returns silently when there is no history or no
        /// drive. Loads the history first if needed and stops when the cancel flag is set. Finishes
        /// by updating the message and asking the UI thread to repaint.
        /// </summary>
        private void DoDownloadDataToUsb(object aUserMessage)
        {
            DateTime lNow = DateTime.Now;
            string lResultsDirectory = "\\USB HD\\Results";
            // The name follows the pattern yyyyMMddTHHmmss with no extension, so a second download
            // within the same second appends to the same file.
            string lFileName = lResultsDirectory + "\\" + lNow.ToString("yyyyMMddTHHmmss");
            smiBpCycleHistory lHistory = Program.FBpHistory;
            UserMessage lUserMessage = aUserMessage as UserMessage;
            if (lHistory == null)
            {
                return;
            }
            if (lHistory.Count <= 0)
            {
                return;
            }
            try
            {
                if (!Directory.Exists("\\USB HD"))
                {
                    return;
                }
                if (!Directory.Exists(lResultsDirectory))
                {
                    Directory.CreateDirectory(lResultsDirectory);
                }
                // Creates the file empty; rows are added through AppendText below.
                if (!File.Exists(lFileName))
                {
                    FileStream lStream = File.Create(lFileName);
                    if (lStream != null)
                    {
                        lStream.Close();
                    }
                }
                // Loads the history synchronously on this worker; a failed or cancelled load ends
                // the download.
                if (!Program.FIsBpHistoryLoaded)
                {
                    if (!BpHistoryPersistence.Load(ref Program.FBpHistory, false, ref Program.FWantCancelBpHistoryLoad))
                    {
                        return;
                    }
                    Program.FIsBpHistoryLoaded = true;
                    lHistory = Program.FBpHistory;
                }
                if (Program.WantCancelBpHistoryLoad)
                {
                    return;
                }
                using (TextWriter lWriter = File.AppendText(lFileName))
                {
                    if (lWriter == null)
                    {
                        return;
                    }
                    // Argument order: 0 number, 1 date, 2 time, 3 sys, 4 dia, 5 HR, 6 MAP, 7 error
                    // code, 8 BP type, 9 error text, 10 unsure text. Good rows stop at 8, unsure
                    // rows add "*" plus the unsure text, and error rows add the error text.
                    string lHeaderFormat = "{0},{1},{2},{3},{4},{5},{6},{7},\"{8}\"";
                    string lGoodFormat = "{0},{1},{2},{3},{4},{5},{6},{7},\"{8}\"";
                    string lUnsureFormat = "{0},{1},{2},{3},{4},{5},{6},{7},\"{8}\", \"*{10}\"";
                    string lBadFormat = "{0},{1},{2},{3},{4},{5},{6},{7},\"{8}\", \"{9}\"";
                    // When MAP is not allowed, column 6 is left out of every format.
                    if (!Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue())
                    {
                        lHeaderFormat = "{0},{1},{2},{3},{4},{5},{7},\"{8}\"";
                        lGoodFormat = "{0},{1},{2},{3},{4},{5},{7},\"{8}\"";
                        lUnsureFormat = "{0},{1},{2},{3},{4},{5},{7},\"{8}\", \"*{10}\"";
                        lBadFormat = "{0},{1},{2},{3},{4},{5},{7},\"{8}\", \"{9}\"";
                    }
                    // Header row; argument 9 has no placeholder in the header format, so the
                    // header has no text column.
                    lWriter.WriteLine(string.Format(lHeaderFormat, tmdCommonText.BpHistoryHeaderReadingNumber, tmdCommonText.BpHistoryHeaderDate, tmdCommonText.BpHistoryHeaderTime,
                        tmdCommonText.BpHistoryHeaderSystolic, tmdCommonText.BpHistoryHeaderDiastolic, tmdCommonText.BpHistoryHeaderHeartRate, tmdCommonText.BpHistoryHeaderMap,
                        tmdCommonText.BpHistoryHeaderErrorCode, tmdCommonText.BpHistoryHeaderBpType, tmdCommonText.BpHistoryHeaderErrorCodeText));
                    string lFormatToUse;
                    for (int lIndex = 0; lIndex < lHistory.Count; lIndex++)
                    {
                        // Checked for each row, so Cancel stops the write between rows.
                        if (Program.WantCancelBpHistoryLoad)
                        {
                            return;
                        }
                        smiBpReading lReading = lHistory.Readings(lIndex);
                        // A row with error code 0 and no unsure value is good, error 0 with an
                        // unsure value is unsure, and any other error code gives an error row.
                        if (lReading.ErrorCode == 0)
                        {
                            if (lReading.Unsure == 0)
                            {
                                lFormatToUse = lGoodFormat;
                            }
                            else
                            {
                                lFormatToUse = lUnsureFormat;
                            }
                        }
                        else
                        {
                            lFormatToUse = lBadFormat;
                        }
                        lWriter.WriteLine(string.Format(lFormatToUse, lReading.ReadingNumber, Program.DateToString(lReading.DateTime, Program.FDateDisplayFormat),
                            lReading.DateTime.ToString(Program.FTimeDisplayFormat), GetReadingValueText(lReading.SystolicReading), GetReadingValueText(lReading.DiastolicReading),
                            GetReadingValueText(lReading.HeartRateReading), GetReadingValueText(lReading.MapReading), lReading.ErrorCode, lReading.BpType,
                            GetBpErrorCodeText(lReading.ErrorCode, lReading.IsDka), GetBpErrorCodeText(lReading.Unsure, lReading.IsDka)));
                    }
                    if (lUserMessage == null)
                    {
                        return;
                    }
                    lUserMessage.Selections.Clear();
                    lUserMessage.FMessage = tmdCommonText.TitleDownloadComplete;
                    lUserMessage.Selections.Add(tmdCommonText.Exit);
                    // This runs on a worker thread, so the repaint is marshalled to the UI thread.
                    this.Invoke(new MethodInvoker(this.Invalidate));
                }
            }
            catch
            {
                // On any exception the message reports the download problem and offers only Exit.
                lUserMessage.Selections.Clear();
                lUserMessage.FMessage = tmdCommonText.TitleProblemWithDownload;
                lUserMessage.Selections.Add(tmdCommonText.Exit);
                this.Invoke(new MethodInvoker(this.Invalidate));
            }
        }

        /// <summary>
        /// Passes the message as state so the worker can report completion.
        /// </summary>
        private void StartDataDownload(UserMessage aUserMessage)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DoDownloadDataToUsb), aUserMessage);
        }

        /// <summary>
        /// Starts a download on each entry. Without a USB drive it offers Cancel/Retry. Otherwise
        /// it clears the cancel flag, shows progress with Cancel and starts the worker.
        /// </summary>
        private void DoDownloadDataEnter(UserMessage aUserMessage)
        {
            UserMessageMenu lMessageMenu = aUserMessage as UserMessageMenu;
            if (lMessageMenu == null)
            {
                return;
            }
            FDownloadDataSelectProcessed = false;
            lMessageMenu.Selections.Clear();
            if (!Directory.Exists("\\USB HD"))
            {
                lMessageMenu.FMessage = tmdCommonText.TitleDownloadNoUsbDriveFound;
                lMessageMenu.Selections.Add(tmdCommonText.Cancel);
                lMessageMenu.Selections.Add(tmdCommonText.Retry);
                return;
            }
            Program.WantCancelBpHistoryLoad = false;
            lMessageMenu.FMessage = tmdCommonText.TitleDownloadInProgress;
            lMessageMenu.Selections.Add(tmdCommonText.Cancel);
            StartDataDownload(aUserMessage);
        }

        /// <summary>
        /// Retry repaints and re-enters. Any other choice sets the cancel flag, which stops a
        /// running worker, and returns to the parent. Only the first such select after an entry
        /// moves the highlight to the last item.
        /// </summary>
        private void DoDownloadDataSelect(UserMessage aUserMessage)
        {
            if (tmdCommonText.Retry == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                InvalidateAll();
                DoDownloadDataEnter(aUserMessage);
                return;
            }
            Program.WantCancelBpHistoryLoad = true;
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
            if (!FDownloadDataSelectProcessed)
            {
                CurrentMenu.CurrentIndex = CurrentMenu.Count() - 1;
            }
            FDownloadDataSelectProcessed = true;
        }
        #endregion
        #endregion
        #region Diagnostic Menu Code
        /// <summary>
        /// Yes removes the choices and shows the reset notice. Refresh paints it synchronously
        /// before transparent mode starts.
        /// </summary>
        private void DoDiagnosticTransparentModeSelectAction(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                aUserMessage.Selections.Clear();
                aUserMessage.FMessage = tmdCommonText.TitleTransparentModeResetToExit;
                this.Refresh();
                Program.FMainForm.StartTransparentMode();
            }
        }

        /// <summary>
        /// Chooses the prompt. With no log file it offers Cancel only. With a log but no USB drive
        /// it offers Cancel/Retry with Cancel preselected. With both present it offers Yes/No with
        /// No preselected.
        /// </summary>
        private void DoDiagnosticEnterActionDebugFileToUsb(UserMessage aUserMessage)
        {
            if (!File.Exists("\\FlashDisk\\ElsaFen\\TangoUI.Log")
                && !File.Exists("\\TangoUI.Log"))
            {
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.Cancel);
                aUserMessage.FMessage = "No debug file available";
            }
            else if (!Directory.Exists("\\USB HD"))
            {
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.Cancel);
                aUserMessage.Selections.Add(tmdCommonText.Retry);
                aUserMessage.FMessage = "No USB drive detected";
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
            }
            else
            {
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.Yes);
                aUserMessage.Selections.Add(tmdCommonText.No);
                aUserMessage.FMessage = "Copy debug file\nto USB drive";
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
        }
        /// <summary>
        /// Yes copies each log file that exists to the USB root under a time-stamped name. While
        /// the yellow key is held the originals are then deleted, ignoring delete errors one file
        /// at a time. Any copy error turns the message into a Cancel/Retry prompt.
        /// </summary>
        private void DoDiagnosticSelectActionDebugFileToUsb(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                try
                {
                    if (File.Exists("\\FlashDisk\\ElsaFen\\TangoUI.Log"))
                    {
                        File.Copy("\\FlashDisk\\ElsaFen\\TangoUI.Log", Path.Combine("\\USB HD", DateTime.Now.ToString(@"""TangoUI_FLog_""yyyyMMdd""T""HHmmsss"".txt""")));
                    }
                    if (File.Exists("\\TangoUI.Log"))
                    {
                        File.Copy("\\TangoUI.Log", Path.Combine("\\USB HD", DateTime.Now.ToString(@"""TangoUI_Log_""yyyyMMdd""T""HHmmsss"".txt""")));
                    }
                    if (Program.IsKeyPressed(KeypadKey.yellow))
                    {
                        try
                        {
                            if (File.Exists("\\FlashDisk\\ElsaFen\\TangoUI.Log"))
                            {
                                File.Delete("\\FlashDisk\\ElsaFen\\TangoUI.Log");
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (File.Exists("\\TangoUI.Log"))
                            {
                                File.Delete("\\TangoUI.Log");
                            }
                        }
                        catch
                        {
                        }
                    }
                    aUserMessage.Selections.Clear();
                    aUserMessage.Selections.Add(tmdCommonText.Exit);
                    aUserMessage.FMessage = "Download complete";
                }
                catch
                {
                    aUserMessage.Selections.Clear();
                    aUserMessage.Selections.Add(tmdCommonText.Cancel);
                    aUserMessage.Selections.Add(tmdCommonText.Retry);
                    aUserMessage.FMessage = "Problem copying\nfile(s) to USB";
                    aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
                }
            }
            else
            {
                // Retry repaints and repeats the checks; No, Cancel or Exit return to the parent
                // menu.
                if (tmdCommonText.Retry == aUserMessage.Selections[aUserMessage.CurrentIndex])
                {
                    this.Invalidate();
                    DoDiagnosticEnterActionDebugFileToUsb(aUserMessage);
                }
                else
                {
                    Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
                }
            }
        }

        /// <summary>
        /// Offers Yes/No, with No preselected, only while the yellow key is held and scroll_on is
        /// not; otherwise it offers just OK.
        /// </summary>
        private void DoDiagnosticEnterActionServiceMenu(UserMessage aUserMessage)
        {
            bool lIsAccessDenied = Program.IsKeyPressed(KeypadKey.yellow);
            if (Program.IsKeyPressed(KeypadKey.scroll_on))
            {
                lIsAccessDenied = false;
            }
            aUserMessage.Selections.Clear();
            if (lIsAccessDenied)
            {
                aUserMessage.Selections.Add(tmdCommonText.Yes);
                aUserMessage.Selections.Add(tmdCommonText.No);
                aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.No);
            }
            else
            {
                aUserMessage.Selections.Add(tmdCommonText.OK);
                aUserMessage.CurrentIndex = 0;
            }
        }

        /// <summary>
        /// Hex dump helper that writes each byte as [XX], so {0x05, 0xA0} becomes "[05][A0]".
        /// </summary>
        private static string ByteArrayToString(ref byte[] aBytes)
        {
            System.Globalization.CultureInfo lCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Text.StringBuilder lBuilder = new System.Text.StringBuilder();
            for (int lIndex = 0; lIndex < aBytes.Length; lIndex++)
            {
                lBuilder.AppendFormat(lCulture, "[{0:X2}]", aBytes[lIndex]);
            }
            return lBuilder.ToString();
        }

        /// <summary>
        /// Reads 20 register bytes from a device on the I2C bus under the shared lock, once and
        /// then three more times, logging each result. The message shows the last result. The lock
        /// is released only if it was taken, and the bus is always deinitialized.
        /// </summary>
        private void DoDiagnosticMenuEnterGetRtc(UserMessage aUserMessage)
        {
            aUserMessage.Selections.Clear();
            aUserMessage.Selections.Add(tmdCommonText.OK);
            TangoHwSupport.I2CInit();
            TangoHwSupport.CreateI2CMutex();
            if (TangoHwSupport.FALSE != TangoHwSupport.GetI2CLock((uint)1000))
            {
                try
                {
                    byte lAddrByte = 0x68;
                    byte lStartByte = 0x00;
                    byte[] lDataBuffer = new byte[20];
                    uint lBytesToRead = 20;
                    if (TangoHwSupport.FALSE != TangoHwSupport.I2CBurstRead(lAddrByte, lDataBuffer, lStartByte, lBytesToRead))
                    {
                        aUserMessage.FMessage = "RTC Registers\n" + ByteArrayToString(ref lDataBuffer);
                    }
                    else
                    {
                        aUserMessage.FMessage = "RTC Registers read failed";
                    }
                    Program.LogException(0, aUserMessage.FMessage);
                    lStartByte = 0;
                    lBytesToRead = 20;
                    // Each repeat overwrites the message; only the log keeps every read.
                    for (int lCount = 0; lCount < 3; lCount++)
                    {
                        if (TangoHwSupport.FALSE != TangoHwSupport.I2CBurstRead(lAddrByte, lDataBuffer, lStartByte, lBytesToRead))
                        {
                            aUserMessage.FMessage = "RTC Registers\n" + ByteArrayToString(ref lDataBuffer);
                        }
                        else
                        {
                            aUserMessage.FMessage = "RTC Registers read failed";
                        }
                        Program.LogException(0, aUserMessage.FMessage);
                    }
                }
                catch (Exception ex)
                {
                    aUserMessage.FMessage = "Problem\n" + ex.Message;
                    Program.LogException(0, aUserMessage.FMessage);
                }
                TangoHwSupport.ReleaseI2CLock();
            }
            else
            {
                aUserMessage.FMessage = "RTC lock not acquired";
            }
            TangoHwSupport.I2CDeInit();
        }

        private void DoDiagnosticSelectSetSpeakerToMicrophoneMixer(UserMessage aUserMessage)
        {
            if (tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                TangoHwSupport.SetSpeakerSource(TangoHwSupport.TRUE);
            }
            else
            {
                TangoHwSupport.SetSpeakerSource(TangoHwSupport.FALSE);
            }
        }
        /// <summary>
        /// Builds the service tree on first granted access: setup actions (sync connection, USB
        /// drive release, start shell, stress system port), an RTC register read and a speaker
        /// source switch.
        /// </summary>
        private void CreateServiceMenu()
        {
            UserMessageMenu lMessageMenu = null;

            FServiceMenu = new tmdMainMenu("Service Menu");
            tmdSubMenu lSubMenu = new tmdSubMenu(tmdCommonText.MenuDiaSetup);
            FServiceMenu.Menus.Add(lSubMenu);
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuDiaActiveSync, new UserMessageMenu(tmdCommonText.TitleDiaEnableActiveSync),
                new DoUserMessageEnterDelegate(DoYesNoMessageEnter), new DoUserMessageSelectDelegate(DoEnableActiveSyncSelect)));
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuDiaReleaseFlashDrive, new UserMessageMenu(tmdCommonText.TitleDiaReleaseFlashDrive),
                new DoUserMessageEnterDelegate(DoYesNoMessageEnter), new DoUserMessageSelectDelegate(DoReleaseUsbDriveSelect)));
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuDiaStartWindows, new UserMessageMenu(tmdCommonText.TitleDiaEndProgramAndStartWindows),
                new DoUserMessageEnterDelegate(DoYesNoMessageEnter), new DoUserMessageSelectDelegate(DoStartWindowsSelect)));
            lMessageMenu = new UserMessageMenu(tmdCommonText.TitleDiaStressSystemNconnectionVia);
            lMessageMenu.Selections.Add(tmdCommonText.StressPortSerial);
            lMessageMenu.Selections.Add(tmdCommonText.StressPortUsb);
            lMessageMenu.Selections.Add(tmdCommonText.StressMassStorage);
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction(tmdCommonText.MenuDiaStressSystemPort, lMessageMenu, new DoUserMessageEnterDelegate(DoDiagnosticEnterActionStressSystemPort),
                new DoUserMessageSelectDelegate(DoDiagnosticSelectActionStressSystemPort)));

            lSubMenu = new tmdSubMenu("RTC");
            FServiceMenu.Menus.Add(lSubMenu);
            // The select handler is null, so this action only shows what its enter hook read.
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction("Get RTC registers", new UserMessageMenu("RTC"), new DoUserMessageEnterDelegate(DoDiagnosticMenuEnterGetRtc),
                null));

            lSubMenu = new tmdSubMenu("Speaker source");
            FServiceMenu.Menus.Add(lSubMenu);
            lMessageMenu = new UserMessageMenu("Speaker from microphone mixer?");
            lMessageMenu.Selections.Add(tmdCommonText.Yes);
            lMessageMenu.Selections.Add(tmdCommonText.No);
            lSubMenu.Items.Add(new tmdDisplayMenuItemAction("Speaker source", lMessageMenu, null, new DoUserMessageSelectDelegate(DoDiagnosticSelectSetSpeakerToMicrophoneMixer)));
            FServiceMenu.Menus.Add(new tmdMainMenuExit());
        }
        /// <summary>
        /// Grants access only while the blue key is held and num_lock is not, and only when Yes is
        /// chosen; the service tree then becomes the root. Otherwise the menu returns to the
        /// parent.
        /// </summary>
        private void DoDiagnosticSelectActionServiceMenu(UserMessage aUserMessage)
        {
            bool lIsAccessGranted = Program.IsKeyPressed(KeypadKey.blue);
            if (Program.IsKeyPressed(KeypadKey.num_lock))
            {
                lIsAccessGranted = false;
            }
            if (lIsAccessGranted && tmdCommonText.Yes == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                if (FServiceMenu == null)
                {
                    CreateServiceMenu();
                }
                SetMainMenu(FServiceMenu);
            }
            else
            {
                Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
            }
        }

        /// <summary>
        /// Starts the two-step calibration. It clears the progress flags, prompts for zero pressure
        /// with Cancel preselected, and sends the non-test valve command through CloseBpValves.
        /// </summary>
        private void DoDiaCalibrateEnterAction(UserMessage aUserMessage)
        {
            IsCalibratedAt0 = false;
            IsCalibratedAt250 = false;
            aUserMessage.FMessage = "Pressure to 0 and\nthen select OK";
            aUserMessage.Selections.Clear();
            aUserMessage.Selections.Add(tmdCommonText.Cancel);
            aUserMessage.Selections.Add(tmdCommonText.OK);
            aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
            this.CloseBpValves(false);
        }

        /// <summary>
        /// Shows a text with only Cancel and repaints. It is also used for progress and success
        /// texts. Invoke called from the UI thread runs the repaint directly.
        /// </summary>
        private void SetCalibrationError(UserMessage aUserMessage, string aText)
        {
            aUserMessage.FMessage = aText;
            aUserMessage.Selections.Clear();
            aUserMessage.Selections.Add(tmdCommonText.Cancel);
            this.Invoke(new MethodInvoker(this.Invalidate));
        }

        /// <summary>
        /// Clears the completion flag so later polling sees only this command, then sends it. A
        /// refused send is retried once after a 250 ms busy-wait. Returns false if both attempts
        /// are refused.
        /// </summary>
        private bool MenuSetForegroundCommand(smiBpControl aBpControl, byte[] aCommand)
        {
            aBpControl.IsForegroundCommandComplete = false;
            if (!aBpControl.SetForegroundCommand(false, aCommand))
            {
                DateTime lNow = DateTime.Now;
                DateTime lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                if (!aBpControl.SetForegroundCommand(false, aCommand))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sleep action; No returns at once. Every status text below leaves Cancel as the only
        /// choice, so picking Cancel turns the message into a "Send sleep immediate?" Yes/No
        /// prompt, and Yes runs the sequence again. The sequence resets the sleep state and waits
        /// up to 500 ms for a running command to end. It then sends the sleep command, waits up to
        /// 1500 ms for it to start and up to 1500 ms for the module to report sleep.
        /// </summary>
        private void DoPutKadenzDkaToSleep(UserMessage aUserMessage)
        {
            DateTime lTimeOut;
            byte[] lCommand;
            if (tmdCommonText.No == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                return;
            }
            if (tmdCommonText.Cancel == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                aUserMessage.FMessage = "Send sleep immediate?";
                aUserMessage.Selections.Clear();
                aUserMessage.Selections.Add(tmdCommonText.Yes);
                aUserMessage.Selections.Add(tmdCommonText.No);
                return;
            }
            smiBpControl lBpControl = Program.FMainForm.BpControl;
            if (lBpControl == null)
            {
                return;
            }
            // Progress is shown before the busy-waits, which block the UI thread.
            SetCalibrationError(aUserMessage, "Sending sleep to KadenzDKA");

            lBpControl.ResetBpSleep();

            {
                // Wait for any command in progress to complete
                lTimeOut = DateTime.Now.AddMilliseconds(500);
                while (lBpControl.IsForegroundCommandInProgress)
                {
                    if (0 < DateTime.Now.CompareTo(lTimeOut))
                    {
                        this.SetCalibrationError(aUserMessage, "Timeout waiting for previous\ncommand to complete");
                        return;
                    }
                }
            }
            // After each step the control is told that processing is needed, and the thread yields
            // for 1 ms.
            lBpControl.SignalProcessingNeeded();
            Thread.Sleep(1);

            // Send sleep immediate command
            lCommand = smiCommandConstants.cCommandSleepImmediate;
            if (!this.MenuSetForegroundCommand(lBpControl, lCommand))
            {
                this.SetCalibrationError(aUserMessage, "Could not set Sleep immediate to send");
                return;
            }
            lBpControl.SignalProcessingNeeded();
            Thread.Sleep(1);

            // Wait for the command to be processed
            {
                lTimeOut = DateTime.Now.AddMilliseconds(1500);
                while (!lBpControl.IsForegroundCommandInProgress)
                {
                    if (0 < DateTime.Now.CompareTo(lTimeOut))
                    {
                        this.SetCalibrationError(aUserMessage, "Timeout waiting for \nsleep immediate to\ncomplete");
                        return;
                    }
                }
            }
            lBpControl.SignalProcessingNeeded();
            Thread.Sleep(1);


            // Wait for the command to be completed.
            {
                lTimeOut = DateTime.Now.AddMilliseconds(1500);
                while (!lBpControl.IsBpAsleep())
                {
                    if (0 < DateTime.Now.CompareTo(lTimeOut))
                    {
                        this.SetCalibrationError(aUserMessage, "Timeout waiting for \nsleep response to\ncomplete");
                        return;
                    }
                }
            }
            lBpControl.SignalProcessingNeeded();
            Thread.Sleep(1);

            if (lBpControl.IsBpAsleep())
            {
                this.SetCalibrationError(aUserMessage, "KadenzDKA is asleep");
            }
        }

        /// <summary>
        /// Calibrates one point: aIsReferencePressure is false for zero and true for the reference
        /// step. It waits up to 500 ms for idle, sends the set-point command, and waits up to 1500
        /// ms for it to start and 5000 ms to complete. It then waits up to 500 ms for the buffer to
        /// clear and requests and checks the calibration response. Returns true on success; each
        /// failure shows a message and returns false.
        /// </summary>
        private bool DoCalibrateBpPressure(UserMessage aUserMessage, bool aIsReferencePressure)
        {
            DateTime lTimeOut;
            byte[] lCommand;

            smiBpControl lBpControl = Program.FMainForm.BpControl;
            if (lBpControl == null)
            {
                return false;
            }

            {
                // Wait for any command in progress to complete
                lTimeOut = DateTime.Now.AddMilliseconds(500);
                while (lBpControl.IsForegroundCommandInProgress)
                {
                    if (0 < DateTime.Now.CompareTo(lTimeOut))
                    {
                        this.SetCalibrationError(aUserMessage, "Timeout waiting for previous\ncommand to complete");
                        return false;
                    }
                }
            }

            // Send set calibration command
            lCommand = smiCommandConstants.GetSetCalibrationPointCommand(aIsReferencePressure);
   
            if (!this.MenuSetForegroundCommand(lBpControl, lCommand))
            {
                this.SetCalibrationError(aUserMessage, "Could not set calibration\ncommand to send");
                return false;
            }

            // Wait for the command to be processed
            {
                lTimeOut = DateTime.Now.AddMilliseconds(1500);
                while (!lBpControl.IsForegroundCommandInProgress)
                {
                    if (0 < DateTime.Now.CompareTo(lTimeOut))
                    {
                        this.SetCalibrationError(aUserMessage, "Timeout waiting for set\ncalibration command to\ncomplete");
                        return false;
                    }
                }
                lBpControl.SignalProcessingNeeded();
                Thread.Sleep(1);

                // Polls for completion for up to 5000 ms; the result is checked again after the
                // loop.
                lTimeOut = DateTime.Now.AddMilliseconds(5000);

                while (0 >= DateTime.Now.CompareTo(lTimeOut))
                {
                    if (lBpControl.GetIsForegroundCommandComplete())
                    {
                        break;
                    }
                }
                lBpControl.SignalProcessingNeeded();
                Thread.Sleep(1);

                if (!lBpControl.GetIsForegroundCommandComplete())
                {
                    this.SetCalibrationError(aUserMessage, "Set calibration command\ndid not complete");
                    return false;
                }

                {
                    // Wait for command buffer to clear
                    lTimeOut = DateTime.Now.AddMilliseconds(500);
                    while (lBpControl.IsForegroundCommandInProgress)
                    {
                        if (0 < DateTime.Now.CompareTo(lTimeOut))
                        {
                            this.SetCalibrationError(aUserMessage, "Timeout waiting for calibration\ncommand buffer to clear");
                            return false;
                        }
                        Thread.Sleep(1);
                    }
                }

                // The buffer is cleared so the wait below can detect the new response.
                lBpControl.ClearCalibationBuffer();
                // Send get calibration response command
                if (!this.MenuSetForegroundCommand(lBpControl, smiCommandConstants.cCommandGetCalibrateResponse))
                {
                    this.SetCalibrationError(aUserMessage, "Could not set command\nto get calibration\nresponse");
                    return false;
                }


                // Wait for the response
                lBpControl.SignalProcessingNeeded();
                Thread.Sleep(1);


                {
                    lTimeOut = DateTime.Now.AddMilliseconds(1500);

                    // The first buffer byte turning nonzero marks the response's arrival, waited
                    // for up to 1500 ms.
                    while (lBpControl.FCalibrationBuffer[0] == 0)
                    {
                        if (0 < DateTime.Now.CompareTo(lTimeOut))
                        {
                            this.SetCalibrationError(aUserMessage, "Timeout waiting for\ncalibration response");
                            return false;
                        }
                    }

                    // One pattern of the three data bytes is reported as a calibration inhibit
                    // before the individual checks.
                    if (0x01 != lBpControl.FCalibrationBuffer[lBpControl.FCalibrationData0Index] &&
                        0x01 == lBpControl.FCalibrationBuffer[lBpControl.FCalibrationData0Index + 1] &&
                        0x01 == lBpControl.FCalibrationBuffer[lBpControl.FCalibrationData0Index + 2])
                    {
                        this.SetCalibrationError(aUserMessage, "Calibration inhibit detected");
                        return false;
                    }

                    // The first data byte must be 0x01 and the second 0x00. Otherwise a failure
                    // line is added at the front once, unless the text already starts with "F".
                    // Cancel is then preselected and mirrored into the current menu.
                    if (0x01 != lBpControl.FCalibrationBuffer[lBpControl.FCalibrationData0Index])
                    {
                        if (aUserMessage.FMessage[0] != 'F')
                        {
                            aUserMessage.FMessage = "Failed:Test save calibration!!\n" + aUserMessage.FMessage;
                        }
                        aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
                        this.FCurrentMenu.CurrentIndex = aUserMessage.CurrentIndex;
                        return false;
                    }

                    if (0x00 != lBpControl.FCalibrationBuffer[lBpControl.FCalibrationData0Index + 1])
                    {
                        if (aUserMessage.FMessage[0] != 'F')
                        {
                            aUserMessage.FMessage = "Failed:Pressure calibration!!\n" + aUserMessage.FMessage;
                        }
                        aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
                        this.FCurrentMenu.CurrentIndex = aUserMessage.CurrentIndex;
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Sends the pneumatics command with all four arguments 0 twice, 250 ms apart, each with
        /// one retry after 250 ms.
        /// </summary>
        private void OpenBpValves()
        {
            DateTime lNow;
            DateTime lEnd;

            if (!Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(0, 0, 0, 0)))
            {
                lNow = DateTime.Now;
                lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(0, 0, 0, 0));
            }

            lNow = DateTime.Now;
            lEnd = lNow.AddMilliseconds(250);
            while (0 > DateTime.Now.CompareTo(lEnd)) ;
            if (!Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(0, 0, 0, 0)))
            {
                lNow = DateTime.Now;
                lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(false, smiCommandConstants.GetOperatePneumaticsCommand(0, 0, 0, 0));
            }
        }

        /// <summary>
        /// Same double-send pattern as OpenBpValves, using either the test-mode pneumatics command
        /// or arguments (0, 1, 1, 1).
        /// </summary>
        private void CloseBpValves(bool aIsTestMode)
        {
            byte[] lCommand;
            DateTime lNow;
            DateTime lEnd;

            if (aIsTestMode)
            {
                lCommand = smiCommandConstants.cCommandTestModePneumatics;
            }
            else
            {
                lCommand = smiCommandConstants.GetOperatePneumaticsCommand(0, 1, 1, 1);
            }
            if (!Program.FMainForm.BpControl.SetForegroundCommand(false, lCommand))
            {
                lNow = DateTime.Now;
                lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(false, lCommand);
            }

            lNow = DateTime.Now;
            lEnd = lNow.AddMilliseconds(250);
            while (0 > DateTime.Now.CompareTo(lEnd)) ;
            if (!Program.FMainForm.BpControl.SetForegroundCommand(false, lCommand))
            {
                lNow = DateTime.Now;
                lEnd = lNow.AddMilliseconds(250);
                while (0 > DateTime.Now.CompareTo(lEnd)) ;
                Program.FMainForm.BpControl.SetForegroundCommand(false, lCommand);
            }
        }

        /// <summary>
        /// Drives the two calibration steps. The first OK runs the zero step; on success the flag
        /// is set and the prompt asks for 250 with Cancel preselected. The next OK runs the
        /// reference step; on success only Exit remains. Any other choice sends the all-zero
        /// pneumatics command and returns to the parent. A failed step keeps the message set by
        /// DoCalibrateBpPressure.
        /// </summary>
        private void DoDiaCalibrateSelectAction(UserMessage aUserMessage)
        {
            if (tmdCommonText.OK == aUserMessage.Selections[aUserMessage.CurrentIndex])
            {
                if (this.IsCalibratedAt0)
                {
                    if (this.DoCalibrateBpPressure(aUserMessage, true))
                    {
                        aUserMessage.FMessage = "Pressure calibrated";
                        aUserMessage.Selections.Clear();
                        aUserMessage.Selections.Add(tmdCommonText.Exit);
                    }
                }
                else
                {
                    if (this.DoCalibrateBpPressure(aUserMessage, false))
                    {
                        this.IsCalibratedAt0 = true;
                        aUserMessage.FMessage = "Pressure to 250 and\nthen select OK";
                        aUserMessage.CurrentIndex = aUserMessage.Selections.IndexOf(tmdCommonText.Cancel);
                        FCurrentMenu.CurrentIndex = aUserMessage.CurrentIndex;
                    }
                }
            }
            else
            {
                OpenBpValves();
                Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
            }
            this.Invoke(new MethodInvoker(this.Invalidate));
        }
        #endregion
        #region Verify Calibration
        /// <summary>
        /// Runs on the UI thread via Invoke and skips unchanged values. Otherwise it has the
        /// offscreen helper refresh the background of the value box, then draws the units text and
        /// the value directly on the screen, outside the normal paint.
        /// </summary>
        private void DoShowPressureUpdate(object aBpControl)
        {
            smiBpControl lBpControl = aBpControl as smiBpControl;
            if (lBpControl == null)
            {
                return;
            }
            int lCuffPressure = lBpControl.CuffPressure;
            if (FCurrentlyDisplayedCuffPressure == lCuffPressure)
            {
                return;
            }
            Label lValueLabel = lblMainMenuCaption;
            Label lUnitsLabel = lblItemSetting;
            Program.FOffscreen.RefreshBackground(FCuffPressureBounds);
            using (Graphics lGraphics = this.CreateGraphics())
            {
                Brush lBrush = tmdDrawingSupport.GetBrushFromColor(lUnitsLabel.ForeColor);
                lGraphics.DrawString(FCuffPressureUnitsText, lUnitsLabel.Font, lBrush, FCuffPressureLabelPosition.X, FCuffPressureLabelPosition.Y);
                lGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(Color.Black), FCuffPressureBounds);
                lGraphics.DrawString(smiPressureSupport.PressureValueToString(lCuffPressure), lValueLabel.Font, lBrush, (RectangleF)FCuffPressureBounds);
                tmdDrawingSupport.ReleaseBrush(ref lBrush);
            }
            FCurrentlyDisplayedCuffPressure = lCuffPressure;
        }

        /// <summary>
        /// The event may be raised on another thread. Invoke runs the redraw on the UI thread and
        /// waits for it.
        /// </summary>
        private void DoOnCuffPressureUpdate(object sender, EventArgs e)
        {
            this.Invoke(DelegateDoShowPressureUpdate, new object[] { sender });
        }

        /// <summary>
        /// Opens the cuff pressure screen. It sends the valve command for the current mode and
        /// refreshes the pressure unit flag if the units changed. It lays out the units text and
        /// value box centered on the message, then subscribes to pressure updates and starts the
        /// timer.
        /// </summary>
        private void DoVerifyCalibrationEnter(UserMessage aUserMessage)
        {
            CloseBpValves(FIsTestModeCalibrationCheck);
            int lCenterX = aUserMessage.FBounds.X + aUserMessage.FBounds.Width / 2;
            Label lValueLabel = lblMainMenuCaption;
            Label lUnitsLabel = lblItemSetting;
            // A value no real pressure matches, so the first update is drawn.
            FCurrentlyDisplayedCuffPressure = -99;
            if (Program.FAppSettings.FBpPressureUnits.IsChanged)
            {
                smiPressureSupport.IsPressureMmHg = tmdCommonText.PressureUnitsKPa != Program.FAppSettings.FBpPressureUnits.CurrentValueText;
            }
            FCuffPressureUnitsText = string.Format(tmdCommonText.CalibrationCheckCuffPressureFormat, tmdCommonText.CalibrationCheckCuffPressureLabel, smiPressureSupport.PressureUnitText);
            using (Graphics lGraphics = this.CreateGraphics())
            {
                SizeF lUnitsSize = lGraphics.MeasureString(FCuffPressureUnitsText, lUnitsLabel.Font);
                // The sample "99.9" sets the width reserved for the value.
                SizeF lValueSize = lGraphics.MeasureString("99.9", lValueLabel.Font);
                float lTotalWidth = lValueSize.Width + lUnitsSize.Width;
                float lHalfWidth = lTotalWidth / 2f;
                // Example: with center 400, units width 150 and value width 60, the total is 210,
                // so the label x is 400 - 105 = 295 and the value box starts at x 445 with width
                // 60.
                FCuffPressureLabelPosition.X = Convert.ToInt32(lCenterX - lHalfWidth);
                FCuffPressureBounds.X = FCuffPressureLabelPosition.X + Convert.ToInt32(lUnitsSize.Width);
                FCuffPressureBounds.Width = Convert.ToInt32(lValueSize.Width);
                // The value box top is 12 pixels above mid-height, and the units text is
                // bottom-aligned with it.
                FCuffPressureBounds.Y = this.Height / 2 - 12;
                FCuffPressureBounds.Height = Convert.ToInt32(lValueSize.Height);
                FCuffPressureLabelPosition.Y = FCuffPressureBounds.Bottom - Convert.ToInt32(lUnitsSize.Height);
            }
            DelegateDoShowPressureUpdate = new DoShowPressureUpdateDelegate(DoShowPressureUpdate);
            // Subscribed on each entry. DoVerifyCalibrationSelect removes it with an equal
            // delegate, since delegates match by target and method.
            Program.FMainForm.BpControl.OnCuffPressure += new EventHandler(DoOnCuffPressureUpdate);
            tmrVerifyCalibration.Enabled = true;
        }

        /// <summary>
        /// Diagnostics path: sets test mode before the shared entry code runs.
        /// </summary>
        private void DoVerifyCalibrationEnterDiagnostics(UserMessage aUserMessage)
        {
            FIsTestModeCalibrationCheck = true;
            DoVerifyCalibrationEnter(aUserMessage);
        }

        /// <summary>
        /// Normal path: clears test mode before the shared entry code runs.
        /// </summary>
        private void DoVerifyCalibrationEnterNormal(UserMessage aUserMessage)
        {
            FIsTestModeCalibrationCheck = false;
            DoVerifyCalibrationEnter(aUserMessage);
        }

        /// <summary>
        /// Any choice stops the timer, sends the all-zero pneumatics command and unsubscribes from
        /// pressure updates.
        /// </summary>
        private void DoVerifyCalibrationSelect(UserMessage aUserMessage)
        {
            tmrVerifyCalibration.Enabled = false;
            OpenBpValves();
            Program.FMainForm.BpControl.OnCuffPressure -= new EventHandler(DoOnCuffPressureUpdate);
        }
        #endregion
        #region Menu stack and drawing
        /// <summary>
        /// Pushes a parent menu; PopMenu and PeekMenu read the same stack.
        /// </summary>
        public void PushMenu(tmdMenuList aMenu)
        {
            FMenuQueue.Push(aMenu);
        }

        /// <summary>
        /// Returns null on an empty stack, which is the stop condition of the unwind loop in
        /// DoButtonActivity.
        /// </summary>
        public tmdMenuBase PopMenu()
        {
            if (FMenuQueue.Count <= 0)
            {
                return null;
            }
            return (FMenuQueue.Pop());
        }

        /// <summary>
        /// Null when the stack is empty; the drawing methods then skip their work.
        /// </summary>
        public tmdMenuBase PeekMenu()
        {
            if (FMenuQueue.Count <= 0)
            {
                return null;
            }
            return (FMenuQueue.Peek());
        }

        public void ClearMenuQueue()
        {
            FMenuQueue.Clear();
        }

        private void InvalidateAll()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Makes aMenu both root and current by writing the fields directly, so no Exit or Enter
        /// hook runs. It then fits the caption font the way the constructor does and repaints.
        /// </summary>
        private void SetMainMenu(tmdMainMenu aMenu)
        {
            FMainMenu = aMenu;
            FCurrentMenu = aMenu;
            SizeF lTextSize = Program.FOffscreen.FBufferGraphics.MeasureString(FMainMenu.Text, lblMainMenuCaption.Font);
            if (lTextSize.Width > lblMainMenuCaption.Width)
            {
                float lNewSize = tmdDrawingSupport.CalcNewSize(lblMainMenuCaption.Font.Size, lTextSize.Width, lblMainMenuCaption.Width);
                if (lNewSize > 5)
                {
                    Font lFont = new Font(lblMainMenuCaption.Font.Name, lNewSize, lblMainMenuCaption.Font.Style);
                    if (!object.ReferenceEquals(lFont, null))
                    {
                        lblMainMenuCaption.Font = lFont;
                    }
                }
            }

            InvalidateAll();
        }
        /// <summary>
        /// Highlighted choice: the box widens to fit the text, so a 180-pixel text in a 120-pixel
        /// column gets a 180-pixel box. The text is drawn unclipped.
        /// </summary>
        private void DrawCurrentSelection(Graphics aGraphics, string aSelectionText, int aTop, Label aLabel)
        {
            SizeF lBoundOfText = aGraphics.MeasureString(aSelectionText, aLabel.Font);
            int lSelectionWidth = lblItemSetting.Width;
            if (lBoundOfText.Width > lSelectionWidth)
            {
                lSelectionWidth = (int)lBoundOfText.Width;
            }
            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), lblItemSetting.Left, aTop, lSelectionWidth, lblItemSetting.Height);
            aGraphics.DrawString(aSelectionText, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblItemSetting.Left, aTop); // draw wit constant font
        }

        /// <summary>
        /// Unselected choice: a fixed-width box, with the text clipped and kept on one line by
        /// FBoundsDrawSelection and FSelectionDrawFormat.
        /// </summary>
        private void DrawSelection(Graphics aGraphics, string aSelectionText, int aTop, Label aLabel)
        {
            FBoundsDrawSelection.Y = aTop;
            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), lblItemSetting.Left, aTop, lblItemSetting.Width, lblItemSetting.Height);
            aGraphics.DrawString(aSelectionText, aLabel.Font, new SolidBrush(aLabel.ForeColor), FBoundsDrawSelection, FSelectionDrawFormat); // draw wit constant font
        }

        private int GetCycleHistoryCount()
        {
            return Program.FBpHistory.Count;
        }

        /// <summary>
        /// Returns null for any index outside 0..Count-1.
        /// </summary>
        private smiBpReading GetCycleHistoryReading(int aIndex)
        {
            if (0 > aIndex || aIndex >= Program.FBpHistory.Count)
            {
                return null;
            }
            return Program.FBpHistory.Readings(aIndex);
        }

        /// <summary>
        /// Returns the main form's text in sentence case, keeping the first character and
        /// lower-casing the rest, so "CUFF LEAK" becomes "Cuff leak". Returns empty when there is
        /// no main form.
        /// </summary>
        public string GetBpErrorCodeText(int aErrorCode, bool aIsDka)
        {
            if (Program.FMainForm == null)
            {
                return string.Empty;
            }
            string lErrorText =  Program.FMainForm.GetBpErrorCodeText(aErrorCode, aIsDka);

            string firstChar = lErrorText.Substring(0,1);
            string remainder = lErrorText.Substring(1).ToLower();
            lErrorText = firstChar + remainder;

            return lErrorText;
        }

        /// <summary>
        /// Table row formats. Arguments are 0 number, 1 date, 2 time, 3 sys, 4 dia, 5 HR, 6 MAP, 7
        /// error text, 8 unsure text, and negative widths left-align. The short error format keeps
        /// only number, date, time and error.
        /// </summary>
        private readonly string gCycleHistoryFormatBadShort = "{0,2} {1,-10} {2,-5} {7}";
        private readonly string FCycleHistoryFormatBadLong = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5} {6,-5} {7}";
        private readonly string FCycleHistoryFormatGood = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5} {6,-5}";
        private readonly string FCycleHistoryFormatUnsure = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5} {6,-5} *{8}";

        /// <summary>
        /// Same layouts without the MAP column.
        /// </summary>
        private readonly string FCycleHistoryFormatBadLongNoMap = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5} {7}";
        private readonly string FCycleHistoryFormatGoodNoMap = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5}";
        private readonly string FCycleHistoryFormatUnsureNoMap = "{0,2} {1,-10} {2,-5} {3,-5} {4,-5} {5,-5} *{8}";

        /// <summary>
        /// Sys-only rows fill the diastolic and MAP columns with spaces, so the HR column stays
        /// aligned.
        /// </summary>
        private readonly string gCycleHistoryFormatGoodSysOnly = "{0,2} {1,-10} {2,-5} {3,-5}       {5,-5}      ";


        /// <summary>
        /// Draws one table row: background, top line, then text from a format picked by the
        /// reading's state. Good or unsure formats are the default, with NoMap variants when MAP is
        /// off. Error 3 on a sys-only reading uses the sys-only format. Other nonzero errors use
        /// the long format when wider than 600 pixels, else the short one.
        /// </summary>
        private void DrawCycleHistoryReading(Graphics aGraphics, int aReadingNumber, smiBpReading aBpReading, Rectangle aBounds, Label aLabel)
        {
            Brush lBrush = tmdDrawingSupport.GetBrushFromColor(aLabel.BackColor);
            aGraphics.FillRectangle(lBrush, aBounds);
            tmdDrawingSupport.ReleaseBrush(ref lBrush);
            
            Pen lPen = new Pen(aLabel.ForeColor);
            aGraphics.DrawLine(lPen, aBounds.Left, aBounds.Top, aBounds.Right, aBounds.Top);
            lPen.Dispose();
            lBrush = tmdDrawingSupport.GetBrushFromColor(aLabel.ForeColor);
            string lFormatToUse;
            string lReading;
            string lLongFormat = FCycleHistoryFormatBadLong;
            if (0 == aBpReading.Unsure)
            {
                lFormatToUse = FCycleHistoryFormatGood;
            }
            else
            {
                lFormatToUse = FCycleHistoryFormatUnsure;
            }
            if (!Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue())
            {
                lLongFormat = FCycleHistoryFormatBadLongNoMap;
                if (0 == aBpReading.Unsure)
                {
                    lFormatToUse = FCycleHistoryFormatGoodNoMap;
                }
                else
                {
                    lFormatToUse = FCycleHistoryFormatUnsureNoMap;
                }
            }        
            // Error code 3 without sys-only keeps the good or unsure format.
            if (aBpReading.ErrorCode == 3)
            {
                if (aBpReading.IsSysOnly)
                {
                    lFormatToUse = gCycleHistoryFormatGoodSysOnly;
                }
            }
            else if (aBpReading.ErrorCode != 0)
            {
                // too many readings to have two lines at this resolution
                if (aBounds.Width > 600)
                {
                    lFormatToUse = lLongFormat;
                }
                else
                {
                    lFormatToUse = gCycleHistoryFormatBadShort;
                }
            }
            // New-patient readings show a marker in place of their number.
            if (aBpReading.IsNewPatent)
            {
                lReading = string.Format(lFormatToUse, tmdCommonText.HistoryNewPatientNumber, Program.DateToString(aBpReading.DateTime, "dd-MMM-yy"),
                    aBpReading.DateTime.ToString(@"HH:mm"), aBpReading.SystolicReading.ToString(), aBpReading.DiastolicReading.ToString(), aBpReading.HeartRateReading.ToString(),
                    aBpReading.MapReading.ToString(), GetBpErrorCodeText(aBpReading.ErrorCode, aBpReading.IsDka), GetBpErrorCodeText(aBpReading.Unsure, aBpReading.IsDka));
            }
            else
            {
                lReading = string.Format(lFormatToUse, aBpReading.ReadingNumber.ToString(), Program.DateToString(aBpReading.DateTime, "dd-MMM-yy"),
                    aBpReading.DateTime.ToString(@"HH:mm"), aBpReading.SystolicReading.ToString(), aBpReading.DiastolicReading.ToString(), aBpReading.HeartRateReading.ToString(),
                    aBpReading.MapReading.ToString(), GetBpErrorCodeText(aBpReading.ErrorCode, aBpReading.IsDka), GetBpErrorCodeText(aBpReading.Unsure, aBpReading.IsDka));
            }

            aGraphics.DrawString(lReading, aLabel.Font, lBrush, aBounds.Left + lblTableHeader.Left, aBounds.Top);
            tmdDrawingSupport.ReleaseBrush(ref lBrush);
        }

        /// <summary>
        /// The header row uses the good format, so its columns line up with good rows and it has no
        /// error text column.
        /// </summary>
        private void DrawCycleHistoryHeader(Graphics aGraphics, Rectangle aBounds, Label aLabel)
        {
            Brush lBrush = tmdDrawingSupport.GetBrushFromColor(aLabel.ForeColor);
            Pen lPen = new Pen(aLabel.ForeColor);
            aGraphics.DrawLine(lPen, aBounds.Left, aBounds.Top, aBounds.Right, aBounds.Top);
            lPen.Dispose();

            string lFormatToUse = FCycleHistoryFormatGood;
            if (!Program.FDebugSettings.FIsMapAllowed.GetCurrentBooleanValue())
            {
                lFormatToUse = FCycleHistoryFormatGoodNoMap;
            }
            // No line wrap
            string lReading = string.Format(lFormatToUse, tmdCommonText.BpHistoryHeaderReadingNumber, tmdCommonText.BpHistoryHeaderDate, tmdCommonText.BpHistoryHeaderTime, tmdCommonText.BpHistoryHeaderSystolic,
                tmdCommonText.BpHistoryHeaderDiastolic, tmdCommonText.BpHistoryHeaderHeartRate, tmdCommonText.BpHistoryHeaderMap, tmdCommonText.BpHistoryHeaderErrorCode, tmdCommonText.BpHistoryHeaderBpType,
                tmdCommonText.BpHistoryHeaderErrorCodeText);
             aGraphics.DrawString(lReading, aLabel.Font, lBrush, aBounds.Left + lblTableHeader.Left, aBounds.Top);

            tmdDrawingSupport.ReleaseBrush(ref lBrush);
        }
        /// <summary>
        /// Draws a small up or down arrow in a square at the right of a row. With label height 24:
        /// offset 6, arrow x = right - 14 and lArrowCenterY = 6, so an up arrow has its base at top
        /// + 18 and its tip at top + 6.
        /// </summary>
        private void DrawMenuArrow(Graphics aGraphics, Label aLabel, Rectangle aBounds, bool aWantUp)
        {
            int lOffSet = aLabel.Height / 4;
            int lArrowCenterX = aBounds.Right - (2 * lOffSet + 1) - 1; // Indent arrow from right edge by 1 pixel
            int lArrowCenterY = (aLabel.Height - 2 * lOffSet) / 2; // calculate shaft for arrow head
            int lArrowCenter;
            using (Pen lPen = new Pen(aLabel.ForeColor, 2))
            {
                if (aWantUp)
                {
                    lArrowCenter = aBounds.Top + aLabel.Height - lArrowCenterY;
                    aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lArrowCenterX - aLabel.Height / 2, aBounds.Top, aLabel.Height, aLabel.Height);
                    aGraphics.DrawLine(lPen, lArrowCenterX - lOffSet, lArrowCenter, lArrowCenterX + lOffSet, lArrowCenter);
                    aGraphics.DrawLine(lPen, lArrowCenterX - lOffSet, lArrowCenter, lArrowCenterX, lArrowCenter - 2 * lOffSet);
                    aGraphics.DrawLine(lPen, lArrowCenterX, lArrowCenter - 2 * lOffSet, lArrowCenterX + lOffSet, lArrowCenter);
                }
                else
                {
                    int lBottom = aBounds.Bottom;
                    lArrowCenter = lBottom - aLabel.Height + lArrowCenterY;
                    aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lArrowCenterX - aLabel.Height / 2, lBottom - aLabel.Height + 2, aLabel.Height, aLabel.Height - 2);
                    aGraphics.DrawLine(lPen, lArrowCenterX - lOffSet, lArrowCenter, lArrowCenterX + lOffSet, lArrowCenter);
                    aGraphics.DrawLine(lPen, lArrowCenterX - lOffSet, lArrowCenter, lArrowCenterX, lArrowCenter + 2 * lOffSet);
                    aGraphics.DrawLine(lPen, lArrowCenterX, lArrowCenter + 2 * lOffSet, lArrowCenterX + lOffSet, lArrowCenter);
                }
            }
        }

        /// <summary>
        /// Fixed-table draw callback for the history. It draws a header row, then as many rows from
        /// aStartIndex as fit with one row's height held back. Arrows mark rows above or below. An
        /// end-of-data row is added when all remaining readings fit with room to spare.
        /// </summary>
        public void DrawMenuBpTableEntries(Graphics aGraphics, Rectangle aBounds, int aStartIndex)
        {
            bool lDisplayUpArrow = false;
            bool lDisplayDownArrow = false;
            bool lDoWantDisplayEndOfData = true;
            int lFinalEntry = 0;
            int lTop;
            int lEntryTop;
            // Calculate workig rectangle as if Table Header
            Rectangle lBounds = new Rectangle(aBounds.Left, aBounds.Top, aBounds.Width, lblTableHeader.Height);
            DrawCycleHistoryHeader(aGraphics, lBounds, lblTableHeader);
            int lStartIndex = aStartIndex;
            if (lStartIndex <= 0)
            {
                lStartIndex = 0;
            }
            lTop = aBounds.Top + lblTableHeader.Height;
            if (GetCycleHistoryCount() != 0)
            {
                lDoWantDisplayEndOfData = false;
                lDisplayUpArrow = lStartIndex > 0;
                lBounds.Height = lblTableNormal.Height;
                // Rows that fit: height 300, header 30 and row 30 give (300 - 30 - 30) / 30 = 8,
                // so the entries shown run from start to start + 7.
                int lLastEntry = lStartIndex + (aBounds.Height - (lTop - aBounds.Top) - lblTableNormal.Height) / lblTableNormal.Height - 1;

                if (lLastEntry < (GetCycleHistoryCount() - 1))
                {
                    lDisplayDownArrow = true;
                }
                else
                {
                    // With 5 readings from index 0, the last entry 7 is greater than 4, so the
                    // end-of-data row follows rows 0 to 4. With exactly 8 readings no end-of-data
                    // row is drawn.
                    lDoWantDisplayEndOfData = lLastEntry > (GetCycleHistoryCount() - 1);
                    lLastEntry = GetCycleHistoryCount() - 1;
                }

                for (lFinalEntry = 0; lFinalEntry + lStartIndex <= lLastEntry; lFinalEntry++)
                {
                    lEntryTop = lTop + lFinalEntry * lblTableNormal.Height;
                    int lReadingIndex = lFinalEntry + lStartIndex;
                    Label lLabel = lblTableNormal;
                    lBounds.Y = lEntryTop;
                    DrawCycleHistoryReading(aGraphics, lReadingIndex + 1, GetCycleHistoryReading(lReadingIndex), lBounds, lLabel);
                    if (lFinalEntry == 0)
                    {
                        if (lDisplayUpArrow)
                        {
                            DrawMenuArrow(aGraphics, lblTableNormal, lBounds, true);
                        }
                    }
                }
                if (lDisplayDownArrow)
                {
                    // Drawn inside the bounds of the last row drawn.
                    DrawMenuArrow(aGraphics, lblTableNormal, lBounds, false);
                }
            }
            // Also reached with an empty history; the end-of-data row then sits directly below the
            // header.
            if (lDoWantDisplayEndOfData)
            {
                // Get string indicating end of data
                lEntryTop = lTop + lFinalEntry * lblTableNormal.Height;
                lBounds.Y = lEntryTop;
                lBounds.Height = lblTableNormal.Height;
                Brush lBrush = tmdDrawingSupport.GetBrushFromColor(lblTableNormal.BackColor);
                aGraphics.FillRectangle(lBrush, lBounds);
                tmdDrawingSupport.ReleaseBrush(ref lBrush);
                Pen lPen = new Pen(lblTableNormal.ForeColor);
                aGraphics.DrawLine(lPen, lBounds.Left, lBounds.Top, lBounds.Right, lBounds.Top);
                lPen.Dispose();
                lBrush = tmdDrawingSupport.GetBrushFromColor(lblTableNormal.ForeColor);
                string lReading = tmdCommonText.TableEndOfData;
                aGraphics.DrawString(lReading, lblTableNormal.Font, lBrush, lBounds.Left + lblTableHeader.Left, lBounds.Top);
                tmdDrawingSupport.ReleaseBrush(ref lBrush);
            }
        }

        /// <param name="aItemCount"></param>
        public void CalculateMenuTop(int aItemCount)
        {
            // Centers the rows vertically: height 480, rows of 40 and 5 items give a top of 140.
            FMenuTop = (this.Height - lblMenuItemNormalActive.Height * aItemCount) / 2;
        }

        /// <param name="aIndex"></param>
        public int GetMenuItemTop(int aIndex)
        {
            // With top 140 and rows of 40, item 2 starts at 220.
            return FMenuTop + aIndex * lblMenuItemNormalActive.Height;
        }

        /// <summary>
        /// Draws an open setting's choices in the setting column, lined up so the current choice
        /// sits on its parent row. The parent row is found in PeekMenu(); without it nothing is
        /// drawn. Overflow above or below reserves 20 or 40 pixels for scroll arrows.
        /// </summary>
        public void DrawSubMenuSettings(Graphics aGraphics, tmdDisplayMenuSetting aMenuItem)
        {
            bool lWantsScrollUp = false;
            bool lWantsScrollDown = false;
            int lSelectionsTop;
            Pen lArrowPen = null;
            int lMidPoint = lblItemSetting.Left + lblItemSetting.Width / 2;

            if (null == aMenuItem)
            {
                return;
            }
            tmdMenuBase lMenu = PeekMenu();
            if (null == lMenu)
            {
                return;
            }
            int lParentMenuIndex = lMenu.IndexOfMenu(aMenuItem);
            if (0 > lParentMenuIndex)
            {
                return;
            }

            if (null == aMenuItem)
            {
                return;
            }

            if (0 >= aMenuItem.Count())
            {
                return;
            }

            int lTop = GetMenuItemTop(lParentMenuIndex);
            lTop += (lblMenuItemNormalActive.Height - lblItemSetting.Height) / 2;
            // Example: parent row top 200, row 25. For current 3, 3 - 8 < 0, so start is 0 and the
            // list top is 200 - 75 = 125. For current 12, 12 - 8 = 4 > 0, so the list scrolls up:
            // start = 12 - 180/25 = 5 and list top = 200 - 7 * 25 = 25.
            int lStartIndex = aMenuItem.CurrentIndex - lTop / lblItemSetting.Height;

            if (0 >= lStartIndex)
            {
                lStartIndex = 0;
            }
            else
            {
                lWantsScrollUp = true;
                lStartIndex = aMenuItem.CurrentIndex - (lTop - 20) / lblItemSetting.Height;
            }
            lSelectionsTop = lTop - (aMenuItem.CurrentIndex - lStartIndex) * lblItemSetting.Height;
            if (lWantsScrollUp)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, 0, lblItemSetting.Width, lSelectionsTop - 1);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint + 4, lSelectionsTop - 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint, lSelectionsTop - 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lSelectionsTop - 13, lMidPoint + 4, lSelectionsTop - 5);
            }
            // Last row that fits: height 480 and list top 125 give 0 + 355/25 - 1 = 13. If that is
            // below Count, the list is cut 40 pixels higher and a down arrow is drawn; otherwise
            // the last choice ends the list.
            int lFinalIndex = lStartIndex + (this.Height - lSelectionsTop) / lblItemSetting.Height - 1;

            if (lFinalIndex < aMenuItem.Count())
            {
                lFinalIndex = lStartIndex + (this.Height - 40 - lSelectionsTop) / lblItemSetting.Height - 1;
                lWantsScrollDown = true;
            }
            else
            {
                lFinalIndex = aMenuItem.Count() - 1;
            }

            for (int lReadingIndex = 0; lReadingIndex + lStartIndex <= lFinalIndex; lReadingIndex++)
            {
                int lTopY = lSelectionsTop + lReadingIndex * lblItemSetting.Height;
                int lTopIndex = lReadingIndex + lStartIndex;
                Label lLabel;
                if (aMenuItem.CurrentIndex == lTopIndex)
                {
                    lLabel = lblSelectionSelected;

                    // The current choice uses the widening highlight box; the others are clipped.
                    DrawCurrentSelection(aGraphics, aMenuItem.AvailableChoice(lTopIndex), lTopY, lLabel);
                }
                else
                {
                    lLabel = lblSelectionNormal;
                    DrawSelection(aGraphics, aMenuItem.AvailableChoice(lTopIndex), lTopY, lLabel);
                }
            }

            if (lWantsScrollDown)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                // The arrow area starts right below the last choice drawn.
                int lPenTop = lSelectionsTop + (lFinalIndex - lStartIndex + 1) * lblItemSetting.Height;
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, lPenTop, lblItemSetting.Width, (this.Height - 1));
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint + 4, lPenTop + 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint, lPenTop + 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lPenTop + 13, lMidPoint + 4, lPenTop + 5);
            }
        }

        /// <summary>
        /// Same layout as DrawSubMenuSettings, but each choice is drawn with the label of its
        /// language's font family.
        /// </summary>
        public void DrawSubMenuSettingsLanguage(Graphics aGraphics, tmdDisplayMenuSetting aMenuItem)
        {
            bool lWantsScrollUp = false;
            bool lWantsScrollDown = false;
            int lSelectionsTop;
            Pen lArrowPen = null;
            int lMidPoint = lblItemSetting.Left + lblItemSetting.Width / 2;

            if (null == aMenuItem)
            {
                return;
            }
            tmdMenuBase lMenu = this.PeekMenu();
            if (null == lMenu)
            {
                return;
            }
            int lParentMenuIndex = lMenu.IndexOfMenu(aMenuItem);
            if (0 > lParentMenuIndex)
            {
                return;
            }

            if (null == aMenuItem)
            {
                return;
            }
            if (0 >= aMenuItem.Count())
            {
                return;
            }

            int lTop = GetMenuItemTop(lParentMenuIndex);

            lTop += (lblMenuItemNormalActive.Height - lblItemSetting.Height) / 2;
            int lStartIndex = aMenuItem.CurrentIndex - lTop / lblItemSetting.Height;

            if (0 >= lStartIndex)
            {
                lStartIndex = 0;
            }
            else
            {
                lWantsScrollUp = true;
                lStartIndex = aMenuItem.CurrentIndex - (lTop - 20) / lblItemSetting.Height;
            }
            lSelectionsTop = lTop - (aMenuItem.CurrentIndex - lStartIndex) * lblItemSetting.Height;
            if (lWantsScrollUp)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, 0, lblItemSetting.Width, lSelectionsTop - 1);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint + 4, lSelectionsTop - 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint, lSelectionsTop - 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lSelectionsTop - 13, lMidPoint + 4, lSelectionsTop - 5);
            }
            int lFinalIndex = lStartIndex + (this.Height - lSelectionsTop) / lblItemSetting.Height - 1;

            if (lFinalIndex < aMenuItem.Count())
            {
                lFinalIndex = lStartIndex + (this.Height - 40 - lSelectionsTop) / lblItemSetting.Height - 1;
                lWantsScrollDown = true;
            }
            else
            {
                lFinalIndex = aMenuItem.Count() - 1;
            }

            for (int lReadingIndex = 0; lReadingIndex + lStartIndex <= lFinalIndex; lReadingIndex++)
            {
                int lTopY = lSelectionsTop + lReadingIndex * lblItemSetting.Height;
                int lTopIndex = lReadingIndex + lStartIndex;
                Label lLabel;
                if (aMenuItem.CurrentIndex == lTopIndex)
                {
                    // Indexes beyond the language table fall back to the western labels.
                    if (lTopIndex < TangoMdSettings.Languages.Count)
                    {
                        switch (TangoMdSettings.Languages[lTopIndex].LanguageFonts)
                        {
                            case tmdLanguageType.useEasternFont:
                                lLabel = lblEasternSelected;
                                break;
                            case tmdLanguageType.useCyrillicFont:
                                lLabel = lblCyrillicSelected;
                                break;
                            default:
                                lLabel = lblWesternSelected;
                                break;
                        }
                    }
                    else
                    {
                        lLabel = lblWesternSelected;
                    }

                    DrawCurrentSelection(aGraphics, aMenuItem.AvailableChoice(lTopIndex), lTopY, lLabel);
                }
                else
                {
                    if (lTopIndex < TangoMdSettings.Languages.Count)
                    {
                        switch (TangoMdSettings.Languages[lTopIndex].LanguageFonts)
                        {
                            case tmdLanguageType.useEasternFont:
                                lLabel = lblEasternNormal;
                                break;
                            case tmdLanguageType.useCyrillicFont:
                                lLabel = lblCyrillicNormal;
                                break;
                            default:
                                lLabel = lblWesternNormal;
                                break;
                        }
                    }
                    else
                    {
                        lLabel = lblWesternNormal;
                    }

                    DrawSelection(aGraphics, aMenuItem.AvailableChoice(lTopIndex), lTopY, lLabel);
                }
            }

            if (lWantsScrollDown)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                int lPenTop = lSelectionsTop + (lFinalIndex - lStartIndex + 1) * lblItemSetting.Height;
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, lPenTop, lblItemSetting.Width, (this.Height - 1));
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint + 4, lPenTop + 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint, lPenTop + 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lPenTop + 13, lMidPoint + 4, lPenTop + 5);
            }
        }

        /// <summary>
        /// Same layout for a list item's selections; every row, the current one included, uses the
        /// fixed-width DrawSelection.
        /// </summary>
        public void DrawSubMenuListSelections(Graphics aGraphics, tmdMenuBase aMenuItem)
        {
            bool lWantsScrollUp = false;
            bool lWantsScrollDown = false;
            int lSelectionsTop;
            Pen lArrowPen = null;
            int lMidPoint = lblItemSetting.Left + lblItemSetting.Width / 2;

            if (null == aMenuItem)
            {
                return;
            }
            tmdMenuBase lMenu = this.PeekMenu();
            if (null == lMenu)
            {
                return;
            }
            int lParentMenuIndex = lMenu.IndexOfMenu(aMenuItem);
            if (0 > lParentMenuIndex)
            {
                return;
            }

            tmdDisplayMenuItemList lList = aMenuItem as tmdDisplayMenuItemList;
            if (null == lList)
            {
                return;
            }

            if (lList.Selections == null)
            {
                return;
            }

            int lTop = GetMenuItemTop(lParentMenuIndex);

            lTop += (lblMenuItemNormalActive.Height - lblItemSetting.Height) / 2;
            int lStartIndex = lList.CurrentIndex - lTop / lblItemSetting.Height;

            if (0 >= lStartIndex)
            {
                lStartIndex = 0;
            }
            else
            {
                lWantsScrollUp = true;
                lStartIndex = lList.CurrentIndex - (lTop - 20) / lblItemSetting.Height;
            }
            lSelectionsTop = lTop - (lList.CurrentIndex - lStartIndex) * lblItemSetting.Height;
            if (lWantsScrollUp)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, 0, lblItemSetting.Width, lSelectionsTop - 1);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint + 4, lSelectionsTop - 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lSelectionsTop - 5, lMidPoint, lSelectionsTop - 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lSelectionsTop - 13, lMidPoint + 4, lSelectionsTop - 5);
            }
            int lFinalIndex = lStartIndex + (this.Height - lSelectionsTop) / lblItemSetting.Height - 1;

            if (lFinalIndex < lList.Selections.SelectionCount)
            {
                lFinalIndex = lStartIndex + (this.Height - 40 - lSelectionsTop) / lblItemSetting.Height - 1;
                lWantsScrollDown = true;
            }
            else
            {
                lFinalIndex = lList.Selections.SelectionCount - 1;
            }

            for (int lReadingIndex = 0; lReadingIndex + lStartIndex <= lFinalIndex; lReadingIndex++)
            {
                int lTopY = lSelectionsTop + lReadingIndex * lblItemSetting.Height;
                int lTopIndex = lReadingIndex + lStartIndex;
                Label lLabel;
                if (lList.CurrentIndex == lTopIndex)
                {
                    lLabel = lblSelectionSelected;
                }
                else
                {
                    lLabel = lblSelectionNormal;
                }

                DrawSelection(aGraphics, lList.Selections.GetItem(lTopIndex).Text, lTopY, lLabel);

            }

            if (lWantsScrollDown)
            {
                if (null == lArrowPen)
                {
                    lArrowPen = new Pen(lblSelectionNormal.ForeColor, 2);
                }
                int lPenTop = lSelectionsTop + (lFinalIndex - lStartIndex + 1) * lblItemSetting.Height;
                aGraphics.FillRectangle(new SolidBrush(lblDivisions.ForeColor), lblItemSetting.Left, lPenTop, lblItemSetting.Width, (this.Height - 1));
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint + 4, lPenTop + 5);
                aGraphics.DrawLine(lArrowPen, lMidPoint - 4, lPenTop + 5, lMidPoint, lPenTop + 13);
                aGraphics.DrawLine(lArrowPen, lMidPoint, lPenTop + 13, lMidPoint + 4, lPenTop + 5);
            }
        }

        /// <summary>
        /// Draws one submenu row across the area right of the left column: background, separator
        /// line, text, and the current setting in the setting column when requested and non-empty.
        /// </summary>
        private void ShowSubMenuItem(Graphics aGraphics, tmdMenuBase aMenuItem, int aDisplayIndex, int aMenuIndex, Label aLabel, bool aShowValue)
        {
            int lTop = GetMenuItemTop(aDisplayIndex);

            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), pnlMainMenu.Right, lTop, this.Width - (pnlMainMenu.Right), lblMenuItemNormalActive.Height);
            aGraphics.DrawLine(new Pen(lblDivisions.BackColor), pnlMainMenu.Right, lTop, this.Width, lTop);
            aGraphics.DrawString(aMenuItem.Items[aMenuIndex].Text, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblMenuItemNormalActive.Left, lTop);
            if ((aShowValue) && (string.Empty != aMenuItem.Items[aMenuIndex].CurrentSetting))
            {
                aGraphics.DrawString(aMenuItem.Items[aMenuIndex].CurrentSetting, lblItemSetting.Font, new SolidBrush(aLabel.ForeColor), lblItemSetting.Left, lTop);
            }
        }

        /// <summary>
        /// Tertiary row: indented text with a connector. The line runs from the row top, or from
        /// the previous row's top when that row is also tertiary, down to mid-row, then across half
        /// the gap to the text. With tertiary left 60 and normal left 20, the vertical line is at x
        /// 40 and the horizontal line ends at x 50.
        /// </summary>
        private void ShowSubMenuTertiaryItem(Graphics aGraphics, tmdMenuBase aMenuItem, int aSubItemNdx, Label aLabel, bool aShowValue)
        {
            int lTop = GetMenuItemTop(aSubItemNdx);
            int lTopLine = lTop;

            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), pnlMainMenu.Right, lTop, this.Width - (pnlMainMenu.Right), lblMenuItemNormalActive.Height);
            aGraphics.DrawLine(new Pen(lblDivisions.BackColor), pnlMainMenu.Right, lTop, this.Width, lTop);
            aGraphics.DrawString(aMenuItem.Items[aSubItemNdx].Text, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblMenuItemTertiary.Left, lTop);
            int lLineX = (lblMenuItemTertiary.Left + lblMenuItemNormalActive.Left) / 2;
            int lLineY = lTop + ((lblMenuItemNormalActive.Height / 2));
            if (aSubItemNdx > 0)
            {
                tmdDisplayMenuItemList lList = aMenuItem.Items[aSubItemNdx - 1] as tmdDisplayMenuItemList;
                if ((lList != null) && (lList.IsTertiary))
                {
                    lTopLine -= lblMenuItemNormalActive.Height;
                }
            }
            using (Pen lPen = new Pen(lblMenuItemTertiary.ForeColor))
            {
                aGraphics.DrawLine(lPen, lLineX, lTopLine, lLineX, lLineY);
                aGraphics.DrawLine(lPen, lLineX, lLineY, ((lblMenuItemTertiary.Left + lLineX) / 2), lLineY);
            }
            if ((aShowValue) && (string.Empty != aMenuItem.Items[aSubItemNdx].CurrentSetting))
            {
                aGraphics.DrawString(aMenuItem.Items[aSubItemNdx].CurrentSetting, lblItemSetting.Font, new SolidBrush(aLabel.ForeColor), lblItemSetting.Left, lTop);
            }
        }

        /// <summary>
        /// Simple submenu
        /// </summary>
        public void DrawSubMenu(Graphics aGraphics, tmdMenuBase aMenu, bool aIsFocused, bool aShowValues)
        {
            // While the root is current, the submenu rows are a preview: normal rows are drawn
            // inactive and tertiary rows in their own style. Otherwise the current row is
            // highlighted, active when aIsFocused is set.
            Label lMenuItem;
            bool lIsMainMenu = this.FCurrentMenu == this.FMainMenu;

            for (int lIndex = 0; lIndex < aMenu.Items.Count; lIndex++)
            {
                if (aMenu.Items[lIndex].IsTertiary)
                {
                    if (lIsMainMenu)
                    {
                        lMenuItem = lblMenuItemTertiary;
                    }
                    else
                    {
                        lMenuItem = lblMenuItemTertiary;
                        if (lIndex == aMenu.CurrentIndex)
                        {
                            if (aIsFocused)
                            {
                                lMenuItem = lblMenuItemSelectedActive;
                            }
                            else
                            {
                                lMenuItem = lblMenuItemSelectedInactive;
                            }
                        }
                    }
                    ShowSubMenuTertiaryItem(aGraphics, aMenu, lIndex, lMenuItem, aShowValues);
                }
                else
                {
                    if (lIsMainMenu)
                    {
                        lMenuItem = lblMenuItemNormalInactive;
                    }
                    else
                    {
                        lMenuItem = lblMenuItemNormalActive;
                        if (lIndex == aMenu.CurrentIndex)
                        {
                            if (aIsFocused)
                            {
                                lMenuItem = lblMenuItemSelectedActive;
                            }
                            else
                            {
                                lMenuItem = lblMenuItemSelectedInactive;
                            }
                        }
                    }
                    ShowSubMenuItem(aGraphics, aMenu, lIndex, lIndex, lMenuItem, aShowValues);
                }
            }
        }

        /// <summary>
        /// Arrow choice for a notes row: none, or up/down when more entries lie beyond the window.
        /// </summary>
        private enum DisplayArrowType
        {
            None = 0,
            Up,
            Down,
        }

        /// <summary>
        /// Notes row with an optional up or down arrow at its right.
        /// </summary>
        private void ShowNotesMenuItem(Graphics aGraphics, tmdMenuBase aMenuItem, int aDisplayIndex, int aMenuIndex, Label aLabel, DisplayArrowType aArrowType)
        {
            int lTop = GetMenuItemTop(aDisplayIndex);
            Rectangle lBounds = new Rectangle(pnlMainMenu.Right, lTop, this.Width - (pnlMainMenu.Right), lblMenuItemNormalActive.Height);
            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), lBounds);
            aGraphics.DrawLine(new Pen(lblDivisions.BackColor), pnlMainMenu.Right, lTop, this.Width, lTop);
            aGraphics.DrawString(aMenuItem.Items[aMenuIndex].Text, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblMenuItemNormalActive.Left, lTop);
            if (DisplayArrowType.None != aArrowType)
            {
                DrawMenuArrow(aGraphics, aLabel, lBounds, DisplayArrowType.Up == aArrowType);
            }
        }

        /// <summary>
        /// Scrolling list: a window of up to 12 rows starting 6 before the current entry, pulled
        /// back when it would pass the end. With 20 items and current 15: start 9, end 20 clamped
        /// to 19, start 8; the first row gets an up arrow and there is no down arrow.
        /// </summary>
        public void DrawNotesMenu(Graphics aGraphics, tmdMenuBase aMenu, bool aIsFocused)
        {
            Label lMenuItem;
            bool lIsMainMenu = this.FCurrentMenu == this.FMainMenu;

            // Calculate number of items
            int lStartIndex = aMenu.CurrentIndex - 6;
            if (0 > lStartIndex)
            {
                lStartIndex = 0;
            }
            int lEndIndex = lStartIndex + cMaxDisplayedSubMenuCount - 1;
            if (lEndIndex >= aMenu.Items.Count)
            {
                lEndIndex = aMenu.Items.Count - 1;
                lStartIndex = lEndIndex - cMaxDisplayedSubMenuCount + 1;
                if (0 > lStartIndex)
                {
                    lStartIndex = 0;
                }
            }

            int lIndexCount = lEndIndex - lStartIndex + 1;
            for (int lDisplayIndex = 0; lDisplayIndex < lIndexCount; lDisplayIndex++)
            {
                int lMenuIndex = lDisplayIndex + lStartIndex;
                if (lIsMainMenu)
                {
                    lMenuItem = lblMenuItemNormalInactive;
                }
                else
                {
                    lMenuItem = lblMenuItemNormalActive;
                    if (lMenuIndex == aMenu.CurrentIndex)
                    {
                        if (aIsFocused)
                        {
                            lMenuItem = lblMenuItemSelectedActive;
                        }
                        else
                        {
                            lMenuItem = lblMenuItemSelectedInactive;
                        }
                    }
                }
                DisplayArrowType lArrowType = DisplayArrowType.None;
                if (0 == lDisplayIndex)
                {
                    if (0 < lStartIndex)
                    {
                        lArrowType = DisplayArrowType.Up;
                    }
                }
                else if (lIndexCount - 1 == lDisplayIndex) // last
                {
                    // A down arrow appears only when items lie after the window's end.
                    if (aMenu.Items.Count -1 > lEndIndex)
                    {
                        lArrowType = DisplayArrowType.Down;
                    }
                }
                ShowNotesMenuItem(aGraphics, aMenu, lDisplayIndex, lMenuIndex, lMenuItem, lArrowType);
            }
        }

        /// <summary>
        /// Fills the left column, sets and draws the caption, then draws each root entry; focused
        /// colors apply when the root itself is current.
        /// </summary>
        private void DrawMainMenu(Graphics aGraphics, tmdMainMenu aMainMenu, bool aIsFocused)
        {
            aGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(pnlMainMenu.BackColor), pnlMainMenu.Bounds);
            lblMainMenuCaption.Text = aMainMenu.Text;
            tmdDrawingSupport.DrawLabel(lblMainMenuCaption);
            Label lMenuItem;

            for (int lIndex = 0; lIndex < aMainMenu.Menus.Count; lIndex++)
            {
                if (aIsFocused)
                {
                    lMenuItem = lblMainItemNormalActive;
                }
                else
                {
                    lMenuItem = lblMainItemNormalInactive;
                }
                if (lIndex == FMainMenu.CurrentIndex)
                {
                    if (aIsFocused)
                    {
                        lMenuItem = lblMainItemSelectedActive;
                    }
                    else
                    {
                        lMenuItem = lblMainItemSelectedInactive;
                    }
                }
                SetMenuItem(aGraphics, FMainMenu, lIndex, lMenuItem);
            }
        }

        private void SetPageTitle(Graphics aGraphics, tmdUserPages aPages, int aIndex, Label aLabel)
        {
            int lTop = lblMainItemNormalActive.Top + aIndex * lblMainItemNormalActive.Height;
            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), pnlMainMenu.Left, lTop, pnlMainMenu.Width, lblMainItemNormalActive.Height);
            aGraphics.DrawString(aPages.Pages[aIndex].Title, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblMainItemNormalActive.Left, lTop);
        }
        /// <summary>
        /// Replaces the left column with a user display's page titles and highlights its current
        /// page; does nothing without a page collection.
        /// </summary>
        public void DrawPageTitles(Graphics aGraphics, tmdMenuUserDisplay aMenu)
        {
            Label lMenuItem;
            tmdUserPages lPages = aMenu.PageCollection;
            if (lPages == null)
            {
                return;
            }
            aGraphics.FillRectangle(tmdDrawingSupport.GetBrushFromColor(pnlMainMenu.BackColor), pnlMainMenu.Bounds);
            lblMainMenuCaption.Text = lPages.Title;
            tmdDrawingSupport.DrawLabel(lblMainMenuCaption);

            for (int lIndex = 0; lIndex < lPages.Count; lIndex++)
            {
                lMenuItem = lblMainItemNormalActive;
                // must have focus 
                if (lIndex == aMenu.CurrentIndex)
                {
                    lMenuItem = lblMainItemSelectedActive;
                }
                SetPageTitle(aGraphics, lPages, lIndex, lMenuItem);
            }
        }

        /// <summary>
        /// Paints one root entry in the left column at the row for aIndex.
        /// </summary>
        private void SetMenuItem(Graphics aGraphics, tmdMainMenu aMenu, int aIndex, Label aLabel)
        {
            int lTop = lblMainItemNormalActive.Top + aIndex * lblMainItemNormalActive.Height;
            aGraphics.FillRectangle(new SolidBrush(aLabel.BackColor), pnlMainMenu.Left, lTop, pnlMainMenu.Width, lblMainItemNormalActive.Height);
            aGraphics.DrawString(aMenu.Menus[aIndex].Text, aLabel.Font, new SolidBrush(aLabel.ForeColor), lblMainItemNormalActive.Left, lTop);
        }
        #endregion
        #region Base Class
        public override void DoRetryStartBp(int aData)
        {
        }

        /// <param name="aButtonValue"></param>
        public override void DoButtonActivity(int aButtonValue)
        {
            // The low byte holds the key bits: 0x02 exits, 0x01 selects, 0x20 moves to the
            // previous item and 0x08 to the next. Several bits may be set; they are handled in
            // that order.
            byte lActivity = (byte)(0xFF & aButtonValue);

            // On the cuff pressure screen, key events without the select or exit bit are ignored.
            if (FVerifyCalibrationMenu == FCurrentMenu || FDiagnosticsVerifyCalibrationMenu == FCurrentMenu)
            {
                if (0 == (lActivity & 0x03))
                {
                    return;
                }
            }
            if (0 != (lActivity & 0x02))
            {
                bool lWantsExitMessage = true;
                // Exit during history loading cancels the load.
                if (Program.FMenuMessage != null)
                {
                    if (Program.FMenuMessage.FMessage == tmdCommonText.TitleLoadingReadings)
                    {
                        Program.CancelBpHistoryLoad();
                    }
                }
                // With an empty stack, exit always unwinds. With parents on the stack, exit
                // unwinds from submenus, exit questions, notes lists and user displays, but not
                // from an action with a status message or from other menu types. Actions and exit
                // questions get Select first.
                if (FMenuQueue.Count > 0)
                {
                    if (FCurrentMenu is tmdSubMenu)
                    {
                        tmdDisplayMenuItemAction lDoAction = FCurrentMenu as tmdDisplayMenuItemAction;
                        if (lDoAction != null)
                        {
                            if (lDoAction.FUserMessage != null && lDoAction.FUserMessage is UserMessageMenuStatus)
                            {
                                lWantsExitMessage = false;
                            }
                            else
                            {
                                FCurrentMenu.Select();
                            }
                        }
                    }
                    else if (FCurrentMenu is tmdMenuDisplayExitQuestion)
                    {
                        FCurrentMenu.Select();
                    }
                    else if (!(FCurrentMenu is tmdMenuListNotes || FCurrentMenu is tmdMenuUserDisplay))
                    {
                        lWantsExitMessage = false;
                    }
                }
                // Unwinds every level. Each menu becomes current in turn and loses its exit item,
                // and a test hardware submenu has its hardware switched off. Then all menus end,
                // and the remaining bits are ignored.
                if (lWantsExitMessage)
                {
                    tmdMenuBase lMenu = FCurrentMenu;
                    while (lMenu != null)
                    {
                        FCurrentMenu = lMenu;
                        tmdSubMenu lSubMenu = lMenu as tmdSubMenu;
                        if (lSubMenu != null)
                        {
                            lSubMenu.RemoveExit();
                        }
                        lMenu = PopMenu();
                        if (lSubMenu != null)
                        {
                            lSubMenu.RemoveExit(); // turn off exit if was on
                            if (lSubMenu.CustomExitMenu != null)
                            {
                                // Delegates compare equal when target and method match, so this
                                // identifies the test hardware exit handler.
                                if (new DoExitMenuDelegate(DoOnExitTestHardware) == lSubMenu.CustomExitMenu.DoExitMenu)
                                {
                                    DoOnExitTestHardware(lSubMenu, lMenu);
                                }
                            }
                        }
                    }
                    Program.EndMenus();
                    return;
                }
            }

            // Select, previous and next each act on the current menu and repaint.
            if (0 != (lActivity & 0x01))
            {
                FCurrentMenu.Select();
                this.InvalidateAll();
            }
            if (0 != (lActivity & 0x20))
            {
                FCurrentMenu.Previous();
                this.InvalidateAll();
            }
            if (0 != (lActivity & 0x08))
            {
                FCurrentMenu.Next();
                this.InvalidateAll();
            }
        }
        #endregion Menu stack and drawing
        #endregion
        #region Event Handlers

        /// <summary>
        /// Unless closing is cancelled, hands the screen back to the main form and restarts its
        /// real-time data.
        /// </summary>
        private void MenuForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                Program.FMainForm.RestoreMainBackground();
                Program.FCurrentForm = Program.FMainForm;
                Program.FMenuForm = null;
                Program.FMainForm.ClearRealTimeData();
                Program.FMainForm.StartRealTimeData();
            }
        }

        /// <summary>
        /// Each activation starts from the root. It clears the parents, highlights the root's last
        /// entry, and makes the root current through the property so its Enter runs.
        /// </summary>
        private void MenuForm_Activated(object sender, EventArgs e)
        {
            ClearMenuQueue();
            FMainMenu.CurrentIndex = FMainMenu.Count() - 1;
            CurrentMenu = FMainMenu;
            this.Invalidate();
        }

        private void lblMainMenuCaption_ParentChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Panel paints use the same drawing as the form, focused when the root is current.
        /// </summary>
        private void pnlMainMenu_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            this.DrawMainMenu(e.Graphics, this.FMainMenu, this.FMainMenu == this.FCurrentMenu);
        }


        /// <summary>
        /// Left empty so no background erase happens; MenuForm_Paint fills the clip rectangle
        /// itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Composes layers in the offscreen buffer: black clip, root column, the submenu under the
        /// highlighted root entry, the current menu's own drawing, and any pending message on top.
        /// It then copies the clip rectangle to the screen.
        /// </summary>
        private void MenuForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Program.FOffscreen.FBufferGraphics.FillRectangle(new SolidBrush(Color.Black), e.ClipRectangle);
            if (null == this.FCurrentMenu)
            {
                return;
            }
            Graphics lGraphics = Program.FOffscreen.FBufferGraphics;

            if (FCurrentMenu.IsDisplayMainMenu)
            {
                this.DrawMainMenu(lGraphics, FMainMenu, FMainMenu == FCurrentMenu);
            }
            if (FCurrentMenu.IsDisplaySubMenu)
            {
                tmdSubMenu lSubMenu = null;
                // The open submenu may supply its own drawing. Otherwise its rows are laid out
                // from its item count and drawn focused when it sits directly below the root.
                lSubMenu = this.FMainMenu.Menus[FMainMenu.CurrentIndex] as tmdSubMenu;
                if (null != lSubMenu)
                {
                    if (null != lSubMenu.DoDrawAsSubMenu)
                    {
                        lSubMenu.DoDrawAsSubMenu(lGraphics, lSubMenu);
                    }
                    else
                    {
                        CalculateMenuTop(this.FMainMenu.Menus[FMainMenu.CurrentIndex].Items.Count);
                        DrawSubMenu(lGraphics, this.FMainMenu.Menus[FMainMenu.CurrentIndex], this.PeekMenu() == this.FMainMenu, FCurrentMenu.IsDisplaySubMenuValues);
                    }
                }
                else
                {
                    CalculateMenuTop(this.FMainMenu.Menus[FMainMenu.CurrentIndex].Items.Count);
                    DrawSubMenu(lGraphics, this.FMainMenu.Menus[FMainMenu.CurrentIndex], this.PeekMenu() == this.FMainMenu, FCurrentMenu.IsDisplaySubMenuValues);
                }
            }
            if (null != FCurrentMenu.DoDrawSelf)
            {
                FCurrentMenu.DoDrawSelf(lGraphics, FCurrentMenu);
            }
            if (null != Program.FMenuMessage)
            {
                Program.FMenuMessage.Draw(lGraphics);
            }
            e.Graphics.DrawImage(Program.FOffscreen.FBufferBitmap, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
        }
        #endregion Event Handlers
        #region Properties
        /// <summary>
        /// The setter order matters: the old menu's Exit receives the new menu so exit hooks can
        /// tell where navigation goes, then the new menu's Enter runs, then the form repaints. Null
        /// is accepted on both sides.
        /// </summary>
        public tmdMenuBase CurrentMenu
        {
            get
            {
                return FCurrentMenu;
            }
            set
            {
                if (null != FCurrentMenu)
                {
                    FCurrentMenu.Exit(value);
                }
                FCurrentMenu = value;
                if (null != FCurrentMenu)
                {
                    FCurrentMenu.Enter();
                }
                this.InvalidateAll();
            }
        }

        /// <summary>
        /// Plain setter with no hooks and no repaint, unlike SetMainMenu.
        /// </summary>
        public tmdMainMenu MainMenu
        {
            get
            {
                return FMainMenu;
            }
            set
            {
                FMainMenu = value;
            }
        }

        public int MenuTop
        {
            get
            {
                return FMenuTop;
            }
            set
            {
                FMenuTop = value;
            }
        }
        #endregion
    }
}
