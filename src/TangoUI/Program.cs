/*
 * Holds the program's shared state: the open forms, the current settings stores, the serial links,
 * the blood-pressure history and the mode flags. It also provides the static helpers that the rest
 * of the program calls. Main initialises the hardware, runs MainForm and, on any exit, stops the
 * beeper and shows the taskbar again. Hardware key changes arrive through DoKeyChangedProcedure.
 * While no form is current, the keys are matched against the start-up sequences that set the mode
 * flags; after that, they are posted to the current form. The registry helpers choose the USB
 * function client driver and the language, and the background history load and CancelBpHistoryLoad
 * coordinate through a shared cancel flag.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ElsaFen;
using ElsaFen.BpControl;
using ElsaFen.Tango;
using ElsaFen.Tango.Screen;
using NativeCode;


//
// Global application data and methods used by the Tango program
//

namespace TangoUI
{
    /// <summary>
    /// Static and never instantiated, so every field here is process-wide and is shared by the UI
    /// thread and any background worker that touches it.
    /// </summary>
    internal static class Program
    {
        //
        // Data for application startup
        //

        public const string cDirectoryNameUsb = @"\USB HD";
        /// <summary>
        /// Root of the internal flash storage; sErrorLogFileDirectory and sErrorLogFilenameFlash
        /// below are built on this same path.
        /// </summary>
        public const string cDirectoryNameFlash = @"\FlashDisk";

        /// <summary>
        /// LogException uses the existence of this directory to choose between the flash log file
        /// and the root log file.
        /// </summary>
        public const string sErrorLogFileDirectory = @"\FlashDisk\ElsaFen";

        /// <summary>
        /// Directory and file pattern for the stored reading history; the extension and the search
        /// pattern must stay in step.
        /// </summary>
        public const string cBpHistoryDirectoryName = @"\Results";
        public const string cBpHistoryFileExtention = ".SBP";
        public const string cBpHistoryFindAllFiles = "*.SBP";

        /// <summary>
        /// Fallback log path, used by LogException only when the flash log directory is missing.
        /// </summary>
        public const string sErrorLogFilenameRoot = @"\TangoUI.Log";
        public const string sErrorLogFilenameFlash = @"\FlashDisk\ElsaFen\TangoUI.Log";
        public const string sExtraExeFilename = @"\TangoMD.exe";
        /// <summary>
        /// Executable started by the run-extra start-up key sequence, and only when this file
        /// exists.
        /// </summary>
        public const string sExtraStartupExeFilename = @"\USB HD\TangoMD.exe";

        // Usb driver names
        internal static string FDefaultUsbDriverName = string.Empty;

        /// <summary>
        /// Registry key whose DefaultClientDriver value selects the USB function client driver; it
        /// is read by GetRegistryStressSystemPortIsUsb and written by
        /// SetRegistryStressSystemUsbPort.
        /// </summary>
        private const string STR_RegKeyDriversUsbFunctionDrivers = @"Drivers\USB\FunctionDrivers";
        private const string STR_RegKeyDriversUsbFunctionDriversUsbSerClass =
            @"Drivers\USB\FunctionDrivers\USBSER_Class";

        /// <summary>
        /// Value name under the function-drivers key; it holds one of the three class strings
        /// below.
        /// </summary>
        private const string STR_RegEntryDriversUsbFunctionDriverDefaultClientDriver =
            @"DefaultClientDriver";

        /// <summary>
        /// The only value for which GetRegistryStressSystemPortIsUsb returns true.
        /// </summary>
        public const string STR_RegValueUsbSerClass = @"USBSER_Class";
        public const string STR_RegValueSerialClass = @"Serial_Class";
        public const string STR_RegValueMassStorageClass = @"Mass_Storage_Class";

        public const string STR_FileExtentionUserPage = ".Pge";

        /// <summary>
        /// Error number passed to LogException for exceptions raised on a background path.
        /// </summary>
        public const int cErrorNumberBackgroundException = -1000;

        //
        // Application parameters
        //

        public static string ProgramDirectory = "";

        //
        // Global data
        //

        public static int FStartupStatus = 0;

        /// <summary>
        /// Form that receives key-change messages; while it is null, DoKeyChangedProcedure treats
        /// key changes as start-up sequence input instead.
        /// </summary>
        public static TangoMdBase FCurrentForm = null;
        /// <summary>
        /// Last key state seen by CheckKeySequence, so that only changes advance the start-up
        /// sequences.
        /// </summary>
        private static byte FLastSequenceKeys = 0;
        /// <summary>
        /// Decoded key bitmask (low six bits) saved on every key change; IsKeyPressed and
        /// CurrentKeys read it.
        /// </summary>
        private static byte FCurrentKeys;

        public static MainForm FMainForm = null;
        public static MenuForm FMenuForm = null;
        public static UserQuery FUserQueryForm = null;
        public static tmdOffscreenBuffer FOffscreen = null;
        public static UserMessageMain FUserMessage = null;
        public static UserMessageMenu FMenuMessage = null;

        //
        // Bp History
        //
        public static int FBpHistoryMaxCount = 300;
        /// <summary>
        /// Static initialisers run in textual order, so FBpHistoryMaxCount is already 300 here;
        /// changing that field later does not resize this history.
        /// </summary>
        public static smiBpCycleHistory FBpHistory = new smiBpCycleHistory(FBpHistoryMaxCount);
        /// <summary>
        /// Created at type load, unlike the settings store and settings objects below, which stay
        /// null until assigned elsewhere.
        /// </summary>
        public static tmdCurrentAppSettings FAppCurrentSettings = new tmdCurrentAppSettings();
        public static TangoMdSettingsStore FAppSettingStore = null;
        public static TangoMdSettings FAppSettings = null;

        public static tmdDebugSettingsStore FDebugSettingsStore = null;
        public static TangoMdDebugSettings FDebugSettings = null;

        //
        // Status data
        //

        public static smiBpReading FZeroedBp = new smiBpReading();
        /// <summary>
        /// When a stress system exists, SetStressSystemCommLink keeps its link equal to
        /// FStressSerialPort.
        /// </summary>
        public static tmdProtocolBase FStressSystem = null;
        public static smiSerialCommLink FStressSerialPort = null;
        public static smiSerialCommLink FUsbSerialPort = null;
        public static smiSerialCommLink FCom1SerialPort = null;

        /// <summary>
        /// Starts false and is never changed in this class.
        /// </summary>
        public static bool FIsKdkaInterfaceVoltageSet = false;

        // For publishing the assembly version number.
        private static System.Version FApplicationVersion;

        /// <summary>
        /// Stores the version reported by ApplicationVersion and GetApplicationVersionString; until
        /// this is called, both see null.
        /// </summary>
        public static void SetApplicationVersion(System.Version aVersion)
        {
            FApplicationVersion = (System.Version)aVersion;
        }

        /// <summary>
        /// Returns null until SetApplicationVersion has been called.
        /// </summary>
        public static System.Version ApplicationVersion
        {
            get { return FApplicationVersion; }
        }

        //
        // Parameters
        //

        private static string FCultureName = "";
        /// <summary>
        /// Default date and time patterns; a pattern containing MMM can go through DateToString to
        /// get the program's own month abbreviation.
        /// </summary>
        public static string FDateDisplayFormat = "dd/MM/yyyy";
        public static string FTimeDisplayFormat = "HH:mm";

        //
        // Methods to wrap the version in strings the way this program wants them.
        //
        public static string GetApplicationVersionString()
        {
            // Before SetApplicationVersion has run, a fixed placeholder is returned instead of
            // throwing on the null version.
            if (FApplicationVersion == null)
            {
                return "?.???";
            }

            // The production variant text is appended directly after the dotted version, with no
            // separator.
            return string.Format("{0}{1}",
                                 FApplicationVersion.ToString(),
                                 tmdProductionParameters.TangoVariant);
        }

        /// <summary>
        /// Maps 1 to 12 onto the localised abbreviations in tmdCommonText; any other number,
        /// including 0 or 13, falls through to "???".
        /// </summary>
        public static string GetMonthAbbreviation(int aMonthNumber)
        {
            switch (aMonthNumber)
            {
                case 1:
                    return tmdCommonText.MonthJan;
                case 2:
                    return tmdCommonText.MonthFeb;
                case 3:
                    return tmdCommonText.MonthMar;
                case 4:
                    return tmdCommonText.MonthApr;
                case 5:
                    return tmdCommonText.MonthMay;
                case 6:
                    return tmdCommonText.MonthJun;
                case 7:
                    return tmdCommonText.MonthJul;
                case 8:
                    return tmdCommonText.MonthAug;
                case 9:
                    return tmdCommonText.MonthSep;
                case 10:
                    return tmdCommonText.MonthOct;
                case 11:
                    return tmdCommonText.MonthNov;
                case 12:
                    return tmdCommonText.MonthDec;
                default:
                    break;
            }
            return "???";
        }

        public static string DateToString(System.DateTime aDate, string aFormat)
        {
            // Only the first form of the token is handled: each MMM is replaced before formatting,
            // so the month text is the program's own, not the culture's.
            if (0 <= aFormat.IndexOf("MMM"))
            {
                // The abbreviation is wrapped in double quotes so DateTime.ToString copies it
                // literally. For example, "dd MMM yyyy" for month 3 becomes dd "<MonthMar text>"
                // yyyy, and letters in the abbreviation are not read as format codes.
                aFormat = aFormat.Replace("MMM",
                                          "\"" + GetMonthAbbreviation(aDate.Month) + "\"");
            }
            return aDate.ToString(aFormat);
        }

        //
        // Culture name on a global basis; falls back to the current UI culture.
        //
        public static string CultureName
        {
            // Setting an empty or null name makes the next read fall back to the current UI
            // culture again.
            set { FCultureName = value; }
            get
            {
                // The fallback is cached on first read, so a later change of the UI culture is not
                // seen until the property is set.
                if (string.IsNullOrEmpty(FCultureName))
                {
                    FCultureName = System.Globalization.CultureInfo.CurrentUICulture.Name;
                }
                return FCultureName;
            }
        }

        /// <summary>
        /// Turns a language index from the settings into a language identifier; an index past the
        /// end of Languages falls back to the first entry of LanguageIds instead of throwing.
        /// </summary>
        private static ulong GetLanguageIdentifier(byte aLanguage)
        {
            if (TangoMdSettings.Languages.Count > aLanguage)
            {
                return TangoMdSettings.Languages[aLanguage].LanguageId;
            }
            return TangoMdSettings.LanguageIds[0];
        }

        //
        // Set the UI language and LCID for the entire program and broadcast the change.
        //
        public static void SetCurrentLanguage()
        {
            // The identifier is taken from the current language setting; FAppSettings must already
            // be loaded or this throws.
            ulong language_id = GetLanguageIdentifier(FAppSettings.FLanguage.CurrentIndex);

            // The identifier is narrowed to 16 bits for the UI language and to 32 bits for the
            // locale ID; both calls get the same value.
            Win32NLS.SetUserDefaultUILanguage((ushort)language_id);
            // After both defaults are set, WM_WININICHANGE is posted to all top-level windows with
            // the international-settings flag, so they can refresh their locale-dependent text.
            Win32NLS.SetUserDefaultLCID((uint)language_id);
            // Broadcast a message.
            Win32.PostMessage(Win32NLS.HWND_BROADCAST,
                              Win32NLS.WM_WININICHANGE,
                              (IntPtr)0,
                              Win32NLS.INI_INTL);
        }

        //
        // Support for background reading BP History
        //
        public static bool WantCancelBpHistoryLoad
        {
            // Exposes the cancel flag that BpHistoryPersistence.Load receives by reference during
            // DoLoadBpHistory.
            get { return FWantCancelBpHistoryLoad; }
            set { FWantCancelBpHistoryLoad = value; }
        }

        /// <summary>
        /// Requests that a running history load stop. If the menu is showing the loading message,
        /// its text is switched to the cancel text and redrawn at once.
        /// </summary>
        internal static void CancelBpHistoryLoad()
        {
            // The flag is set first, so the load can see the request even when no message needs
            // updating.
            FWantCancelBpHistoryLoad = true;

            if (FMenuForm != null)
            {
                // Copied to a local because DoLoadBpHistory sets FMenuMessage to null on its own
                // thread; the local keeps the following checks and the redraw on one object.
                UserMessageMenu lMessage = FMenuMessage;
                if (lMessage != null)
                {
                    // Only the loading message is replaced; any other message showing in the menu
                    // is left alone.
                    if (lMessage.FMessage == tmdCommonText.TitleLoadingReadings)
                    {
                        lMessage.FMessage = tmdCommonText.Cancel;
                        lMessage.Selections.Clear();
                        FMenuForm.ForceMessageRedraw(lMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the reading history into FBpHistory while the UI stays responsive. The object
        /// parameter is unused. UI work is marshalled with Invoke on FCurrentForm, so this can run
        /// off the UI thread.
        /// </summary>
        public static void DoLoadBpHistory(object state)
        {
            tmdDisplayMenuItemTable lLoadingTable = null;

            // Both the first and the final redraw are skipped when no form is current.
            if (FCurrentForm != null)
            {
                // Redisplay the message dialog.
                FCurrentForm.Invoke(new MethodInvoker(FCurrentForm.Invalidate));

                // If current form is MenuForm and CurrentMenu is a table, get it.
                if ((FCurrentForm is MenuForm) && (((MenuForm)FCurrentForm).CurrentMenu is tmdDisplayMenuItemTable))
                {
                    // The table that was current when the load started is remembered, so its
                    // display flags can be cleared after the load.
                    lLoadingTable = (tmdDisplayMenuItemTable)((MenuForm)FCurrentForm).CurrentMenu;
                }
            }

            // The thread quantum is set to 25 for the duration of the load and restored
            // afterwards; the previous value is saved so the restore puts back exactly what was
            // there.
            IntPtr lThisThread = Win32.GetCurrentThread();
            uint lPreviousQuanta = Win32.CeGetThreadQuantum(lThisThread);
            Win32.CeSetThreadQuantum(lThisThread, 25);

            // Cleared just before the load, so a cancel requested before this point is lost; only
            // CancelBpHistoryLoad calls made during the load stop it.
            FWantCancelBpHistoryLoad = false;

            // The flag is passed by reference, so a CancelBpHistoryLoad call on another thread
            // changes the value Load sees. FIsBpHistoryLoaded becomes true only when Load reports
            // success, and it is never reset here.
            if (BpHistoryPersistence.Load(ref FBpHistory, true, ref FWantCancelBpHistoryLoad))
            {
                FIsBpHistoryLoaded = true;
            }

            // Dropping the message reference also stops CancelBpHistoryLoad from rewriting a
            // message after the load has finished.
            FMenuMessage = null;

            // Reload target table if any.
            if (lLoadingTable != null)
            {
                // Both display flags of the remembered table are cleared, whether the load
                // succeeded or was cancelled.
                lLoadingTable.IsDisplayMainMenu = false;
                lLoadingTable.IsDisplaySubMenu = false;
            }

            // Restored before the final redraw, so the redraw runs at the thread's normal quantum.
            Win32.CeSetThreadQuantum(lThisThread, lPreviousQuanta);

            // Redisplay the message dialog and/or reload the target table && show complete.
            if (FCurrentForm != null)
            {
                // Invoke blocks until the UI thread has processed the Invalidate, so this method
                // returns only after the redraw has been queued.
                FCurrentForm.Invoke(new MethodInvoker(FCurrentForm.Invalidate));
            }
        }

        /// <summary>
        /// Busy-waits, sleeping 1 ms at a time, until the wall clock passes now plus aMSecs; the
        /// calling thread is blocked for the whole delay.
        /// </summary>
        public static void DelayWait(int aMSecs)
        {
            // Zero or negative delays return at once, without reading the clock.
            if (0 >= aMSecs) return;

            System.DateTime lEndTime = System.DateTime.Now.AddMilliseconds(aMSecs);
            // The loop compares against DateTime.Now, so a change of the system clock during the
            // wait lengthens or shortens it.
            while (0 > System.DateTime.Now.CompareTo(lEndTime))
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        //
        // Hardware Diagnostic Tests
        //
        private static smiHardwareControl FDiagnosticTestHardware = null;

        /// <summary>
        /// Created on first access and reused after that; every caller gets the same hardware
        /// control object.
        /// </summary>
        public static smiHardwareControl DiagnosticTestHardware
        {
            get
            {
                if (FDiagnosticTestHardware == null)
                {
                    FDiagnosticTestHardware = new smiHardwareControl();
                }
                return FDiagnosticTestHardware;
            }
        }

        //
        // Store the persistence in files saved locally in the program.
        //
        public static void SaveSettings()
        {
            // The check value is computed from the store's current contents just before the save,
            // so it must be refreshed after any change to the store. FAppSettingStore must be
            // non-null.
            FAppSettingStore.FCheckValue = TangoMdSettingsCheck.CreateCheckValue(FAppSettingStore);
            smiConfigStore.SaveConfiguration<TangoMdSettingsStore>(FAppSettingStore,
                                                               TangoPersistence.PersistenceDirectoryName,
                                                               string.Empty,
                                                               true);
            // The debug settings are saved on every settings save as well, into the same
            // persistence directory.
            SaveDebugSettings();
        }

        public static void SaveDebugSettings()
        {
            // Writes only the debug store. SaveSettings calls this too, so callers that change
            // just debug values can avoid rewriting the main settings.
            smiConfigStore.SaveConfiguration<tmdDebugSettingsStore>(FDebugSettingsStore,
                                                                TangoPersistence.PersistenceDirectoryName,
                                                                string.Empty,
                                                                true);
        }

        //
        // Allow the ActiveSync connection to be made or broken.
        //
        public static void SetRegistryAllowActiveSyncConnection(bool aWantAllowConnection)
        {
            // Set an entry on the CE system.
            RegistryKey key1 = Registry.CurrentUser;
            // The AutoCnct DWORD under CurrentUser\ControlPanel\Comm is set to 1 or 0. If the key
            // does not exist, nothing is written, because OpenSubKey does not create it.
            if (null == key1) return;

            using (RegistryKey key2 = key1.OpenSubKey(@"ControlPanel\Comm", true))
            {
                if (key2 == null) return;

                if (aWantAllowConnection)
                {
                    key2.SetValue("AutoCnct", 1,
                        RegistryValueKind.DWord);
                }
                else
                {
                    key2.SetValue("AutoCnct", 0,
                        RegistryValueKind.DWord);
                }
            }
        } // SetRegistryAllowActiveSyncConnection

        //
        // Remove the launcher exclusion list so that AutoRun from the USB is allowed.
        //
        public static void SetRegistryAllowUsbAutoCopyRun(bool aWantAllow)
        {
            // Set an entry on the CE system.
            RegistryKey key1 = Registry.LocalMachine;
            // CreateSubKey opens the launcher key or creates it when missing, unlike the other
            // helpers here, which give up on a missing key.
            if (null == key1) return;

            using (RegistryKey key2 = key1.CreateSubKey(@"Software\Toradex\Launcher"))
            {
                if (key2 == null) return;

                // Passing false changes nothing; the exclusion list is never restored here.
                if (aWantAllow)
                {
                    // The false argument means a value that is already absent does not cause an
                    // exception.
                    key2.DeleteValue( @"ExclusionList", false);
                }
            }
        } // SetRegistryAllowUsbAutoCopyRun

        /// <summary>
        /// Reads the default USB function client driver and reports whether it is the USB serial
        /// class. As a side effect, the name read is cached in FDefaultUsbDriverName.
        /// </summary>
        public static bool GetRegistryStressSystemPortIsUsb()
        {
            RegistryKey key1 = Registry.LocalMachine;
            if (null == key1) return false;

            RegistryKey key2 = key1.OpenSubKey(STR_RegKeyDriversUsbFunctionDrivers);
            if (null == key2) return false;

            // A missing value converts to an empty string rather than null, so the comparison
            // below simply returns false.
            FDefaultUsbDriverName = Convert.ToString(key2.GetValue(
                STR_RegEntryDriversUsbFunctionDriverDefaultClientDriver));

            return FDefaultUsbDriverName == STR_RegValueUsbSerClass;
        }

        /// <summary>
        /// Builds the COM port name of the USB serial driver from the registry. Index is preferred,
        /// DeviceArrayIndex is its fallback, and 1 is the last resort. For example, with no Index
        /// and a DeviceArrayIndex of 3, the result is COM3; with the key missing, it is COM1.
        /// </summary>
        public static string GetUsbComPortName()
        {  // This entry is only present if the usb_serial driver is used.
            // Windows Standard: "It is recommended that this key not be modified by application installation programs."
            RegistryKey key1 = Registry.LocalMachine;
            if (null == key1) return "COM1";

            RegistryKey key2 = key1.OpenSubKey(STR_RegKeyDriversUsbFunctionDriversUsbSerClass);
            if (null == key2) return "COM1";

            int lIndex1 = Convert.ToInt32(key2.GetValue("DeviceArrayIndex", 1));
            int lIndex2 = Convert.ToInt32(key2.GetValue("Index", lIndex1));
            return "COM" + lIndex2.ToString();
        }

        //
        // Select the default USB function client driver.
        //
        public static void SetRegistryStressSystemUsbPort(bool aWantUsb, bool aWantMassStorage)
        {
            // Set an entry on the CE system.
            RegistryKey key1 = Registry.LocalMachine;
            // The choice is written only if the function-drivers key already exists. aWantUsb
            // takes precedence over aWantMassStorage, and with neither set, the serial class is
            // written.
            if (null == key1) return;

            using (RegistryKey key2 = key1.OpenSubKey(STR_RegKeyDriversUsbFunctionDrivers, true))
            {
                if (key2 == null) return;

                if (aWantUsb)
                {
                    key2.SetValue(
                        STR_RegEntryDriversUsbFunctionDriverDefaultClientDriver,
                        STR_RegValueUsbSerClass,
                        RegistryValueKind.String);
                }
                else if (aWantMassStorage)
                {
                    key2.SetValue(
                        STR_RegEntryDriversUsbFunctionDriverDefaultClientDriver,
                        STR_RegValueMassStorageClass,
                        RegistryValueKind.String);
                }
                else
                {
                    key2.SetValue(
                        STR_RegEntryDriversUsbFunctionDriverDefaultClientDriver,
                        STR_RegValueSerialClass,
                        RegistryValueKind.String);
                }
                // Flushed so the new driver choice is persisted to the registry without waiting
                // for a later write.
                key2.Flush();
            }
        } // SetRegistryStressSystemUsbPort

        public static void SaveLanguageInRegistry()
        {
            // The same identifier as in SetCurrentLanguage, written here to both the user and
            // system MUI keys.
            ulong lLanguage = GetLanguageIdentifier(FAppSettings.FLanguage.CurrentIndex);

            //
            // Load user's registry.
            //
            RegistryKey lUserKey = Registry.CurrentUser;
            // The user and system keys are handled independently, so a missing MUI key in one does
            // not stop the write to the other.
            if (null != lUserKey)
            {
                using (RegistryKey lUserMuiLangKey = lUserKey.OpenSubKey(@"MUI", true))
                {
                    if (lUserMuiLangKey != null)
                    {
                        lUserMuiLangKey.SetValue(@"Curlang", lLanguage, RegistryValueKind.DWord);
                        lUserMuiLangKey.Flush();
                    } // if MUI key
                } // use
            } // if null key

            //
            // Load system registry.
            //
            RegistryKey lSystemKey = Registry.LocalMachine;
            if (null != lSystemKey)
            {
                using (RegistryKey lSysLangKey = lSystemKey.OpenSubKey(@"MUI", true))
                {
                    if (lSysLangKey != null)
                    {
                        // Multilingual UI support is enabled before the system language is set, in
                        // the same key, and both are flushed together.
                        lSysLangKey.SetValue(@"Enable", 1, RegistryValueKind.DWord);
                        lSysLangKey.SetValue(@"Syslang", lLanguage, RegistryValueKind.DWord);
                        lSysLangKey.Flush();
                    }
                } // use
            } // if null key
        } // SaveLanguageInRegistry

        //
        // Easy decoding the five key buttons
        //
        public static bool IsKeyPressed(int aKeys)
        {
            // True if any bit of the mask is set in the last saved key state; for example, with a
            // mask of 0x02 it tests only that key.
            return 0 != (aKeys & FCurrentKeys);
        }

        /// <summary>
        /// True while any key bit is set.
        /// </summary>
        public static bool IsKeyPressed()
        {
            return 0 != FCurrentKeys;
        }

        public static byte CurrentKeys
        {
            get { return FCurrentKeys; }
        }

        //
        // Perform the startup key sequences.
        //
        private static int FFactoryDefaultIndex = 0;
        /// <summary>
        /// Each start-up sequence is a table of key states paired with its own progress index.
        /// CheckSequence advances the index on a matching change and completes the sequence when
        /// the last entry matches.
        /// </summary>
        private static byte[] FFactoryDefaultSequence = new byte[]
            {
                0x10, 0x30, 0x10, 0x30,
                0x10, 0x18, 0x10, 0x00
            };

        /// <summary>
        /// The indices are static and keep their progress between calls, so a partly entered
        /// sequence survives until a non-matching change resets it.
        /// </summary>
        private static int FTransparentModeIndex = 0;
        private static byte[] FTransparentModeSequence = new byte[]
            {
                0x10, 0x11, 0x10, 0x18,
                0x10, 0x30, 0x10, 0x12,
                0x10, 0x00
            };

        private static int FMaintenanceModeIndex = 0;
        private static byte[] FMaintenanceModeSequence = new byte[]
            {
                0x10, 0x11, 0x10, 0x12,
                0x10, 0x00
            };

        private static int FDemoModeIndex = 0;
        private static byte[] FDemoModeSequence = new byte[]
            {
                0x10, 0x11, 0x10, 0x12,
                0x10, 0x00
            };
        private static int FSerialAnalyzerModeIndex = 0;
        private static byte[] FSerialAnalyzerModeSequence = new byte[]
            {
                0x10, 0x11, 0x10, 0x11,
                0x10, 0x11, 0x10, 0x00
            };
        private static int FRunExtraFileIndex = 0;
        private static byte[] FRunExtraFileSequence = new byte[]
            {
                0x10, 0x12, 0x10, 0x12,
                0x10, 0x12, 0x10, 0x00
            };

        /// <summary>
        /// Advances one sequence by one step. A matching key state moves the index forward and
        /// flags progress; matching the final entry resets the index to 0 and returns true; any
        /// other state resets the index to 0.
        /// </summary>
        private static bool CheckSequence(
            byte aCurrentKeys,
            ref bool aIsSequenceInProgress,
            ref int aSequenceIndex,
            ref byte[] aSequence)
        {
            // On a mismatch, the current state is not tried again as the first entry, so a
            // sequence can restart only on the next key change.
            if (aCurrentKeys == aSequence[aSequenceIndex])
            {
                aSequenceIndex++;
                // For an 8-entry table, the 8th matching change makes the index 8, equal to the
                // length, so the sequence completes and is ready to start over.
                if (aSequence.Length == aSequenceIndex)
                {
                    aSequenceIndex = 0;
                    return true;
                }
                // Completion does not set the in-progress flag; only an intermediate match does,
                // so a finished sequence no longer blocks the wake-up in DoKeyChangedProcedure.
                aIsSequenceInProgress = true;
            }
            else
            {
                // Reset on any mismatch, which means a sequence has to be entered without any
                // other key change in between.
                aSequenceIndex = 0;
            }
            return false;
        }

        /// <summary>
        /// Before we start the program we need to check for special logins, that
        /// might lead to factory defaults, maintenance, demo mode, or similar.
        /// </summary>
        /// <param name="aCurrentKeys">The key-press from the one-time splash screen navigation switches</param>
        private static bool CheckKeySequence(byte aCurrentKeys)
        {
            // Every sequence is tested on each change, so one key state can advance several
            // sequences at once; the result is true if any of them is part-way through.
            bool lIsSequenceInProgress = false;

            // Don't do anything if keys pressed don't change.
            if (aCurrentKeys == FLastSequenceKeys) return lIsSequenceInProgress;

            // Recorded before the sequences are tested, so a repeat of the same state is ignored
            // on the next call even if the tests below throw.
            FLastSequenceKeys = aCurrentKeys;

            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FFactoryDefaultIndex, ref FFactoryDefaultSequence))
            {
                // Both stores are overwritten at once with freshly constructed defaults in the
                // persistence directory; the flag tells the rest of start-up that this happened.
                FWantFactoryDefaults = true;

                smiConfigStore.SaveConfiguration<TangoMdSettingsStore>(
                    new TangoMdSettingsStore(),
                    TangoPersistence.PersistenceDirectoryName,
                    string.Empty,
                    true);
                smiConfigStore.SaveConfiguration<tmdDebugSettingsStore>(
                    new tmdDebugSettingsStore(),
                    TangoPersistence.PersistenceDirectoryName,
                    string.Empty,
                    true);
            }
            // Transparent mode runs immediately, from inside this key handler, after the splash
            // screen progress is updated.
            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FTransparentModeIndex, ref FTransparentModeSequence))
            {
                if (MainForm.FSplashScreen != null)
                {
                    int lProgress = 30;
                    MainForm.FSplashScreen.ProgressText =
                        tmdNotificationText.TransparentModePromptTitle +
                        " " +
                        tmdNotificationText.TransparentModeResetMessage;
                    MainForm.FSplashScreen.ShowProgress(lProgress);
                }
                TangoHwSupport.DoTransparentMode();
            }
            // Set a flag bit for the program.
            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FDemoModeIndex, ref FDemoModeSequence))
            {
                // Only flags and splash-screen text are set for demo mode; the mode itself takes
                // effect wherever FIsDemoMode is read.
                FIsDemoMode = true;
                if (MainForm.FSplashScreen != null)
                {
                    int lProgress = 50;
                    MainForm.FSplashScreen.ProgressText = tmdCommonText.DemoText;
                    MainForm.FSplashScreen.ShowProgress(lProgress);
                }
            }
            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FMaintenanceModeIndex, ref FMaintenanceModeSequence))
            {
                // Sets only the flag, without any splash-screen feedback.
                FIsForceMaintenanceMode = true;
            }
            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FSerialAnalyzerModeIndex, ref FSerialAnalyzerModeSequence))
            {
                FIsSerialAnalyzerMode = true;
                if (MainForm.FSplashScreen != null)
                {
                    int lProgress = 70;
                    MainForm.FSplashScreen.ProgressText = tmdCommonText.StressPortSerial;
                    MainForm.FSplashScreen.ShowProgress(lProgress);
                }
            }

            // Completing the run-extra sequence shows progress even when the executable is absent,
            // so the two progress texts tell the two cases apart.
            if (CheckSequence(aCurrentKeys, ref lIsSequenceInProgress,
                ref FRunExtraFileIndex, ref FRunExtraFileSequence))
            {
                int lProgress = 80;
                if (MainForm.FSplashScreen != null)
                {
                    MainForm.FSplashScreen.ProgressText = "Run";
                    MainForm.FSplashScreen.ShowProgress(lProgress);
                }

                // Run the extra program from the USB drive if it is present.
                if (System.IO.File.Exists(sExtraStartupExeFilename))
                {
                    lProgress = 90;
                    if (MainForm.FSplashScreen != null)
                    {
                        MainForm.FSplashScreen.ProgressText = "Run, Run";
                        MainForm.FSplashScreen.ShowProgress(lProgress);
                    }

                    try
                    {
                        // Any failure to start the process is swallowed, so start-up continues as
                        // if the file had not been there.
                        System.Diagnostics.Process.Start(sExtraStartupExeFilename, "");
                    }
                    catch (Exception) { }
                }
            }
            // Reports whether any sequence is part-way through, so the caller can hold back the
            // power-down wake-up.
            return lIsSequenceInProgress;
        }


        /// <summary>
        /// Send all key-changes to the current form, with exceptions below.
        ///   Save the key data so the menu and MainForm can get the current values independently.
        ///   Without a current form the keys are checked for the special startup sequences,
        ///   and otherwise a powered-down MainForm is woken up.
        /// </summary>
        /// <param name="aCurrentKeys">Current keypress state (numerical data.)</param>
        public static void DoKeyChangedProcedure(uint aCurrentKeys)
        {
            // The raw key word is active-low, so it is inverted and masked to six bits. For
            // example, a raw 0xFFFFFFEF becomes 0x10 and a raw word with all low bits set becomes
            // 0, meaning no key.
            byte lCurrentKeys = (byte)((~aCurrentKeys) & 0x3f); // hard key default interpretation.

            // A null current form means start-up or no form shown yet, and in that case the keys
            // drive the start-up sequences instead of a form.
            if (null == FCurrentForm)
            {
                // The sequence acts before the keys are saved, so the start-up loop that waits for
                // the release sees it only after the sequence's flags and stores are set.
                bool lIsSequenceInProgress = CheckKeySequence(lCurrentKeys);
                FCurrentKeys = lCurrentKeys;
                // A powered-down MainForm is woken only when no sequence is part-way through, so
                // entering a sequence does not wake the unit in the middle of it.
                if (!lIsSequenceInProgress
                    &&
                    (null != FMainForm)
                    &&
                    FMainForm.IsPoweredDown)
                {
                    // The method returns here without posting, so no form receives key messages
                    // while FCurrentForm is null.
                    FMainForm.WakeUp(true);
                    FMainForm.SignalUserActivity();
                }
                return;
            }

            // Save the keys.  Send the notification to the form.
            FCurrentKeys = lCurrentKeys;

            // Let MainForm know that the user is doing something.
            if (null != FMainForm)
            {
                // Reported on every key change once a form is current, including releases, which
                // resets whatever activity timing MainForm keeps.
                FMainForm.SignalUserActivity();
            }

            // Feature: if ON/OFF is pressed and the bp cycle is running go to abort status.
            if ((FCurrentForm == FMainForm) &&
                ((FCurrentKeys & 0x02) != 0) && // ON/OFF key
                (FMainForm.BpControl != null) &&
                (FMainForm.BpControl.IsStartBpCommand))
            {
                // The abort is requested only when the main screen is current and a start command
                // is active; the key change is still posted to the form afterwards.
                FMainForm.BpControl.SetAbortCommand();
            }

            // Send the current form a key change.
            Win32.PostMessage(
                FCurrentForm.FMessageWindow.Hwnd,
                TangoMdBase.cMessageKeyChange, // hard key message
                System.IntPtr.Zero,
                (IntPtr)FCurrentKeys);
        }

        //==================================================
        // Graphics Development
        //==================================================

        // Fonts for most of the screens.
        public static string cFontNameMessageBoxNormal = "Tahoma";
        /// <summary>
        /// Font family names and file paths are fixed paths on the device; SetDemoModeText uses
        /// cFontNameOscModeText.
        /// </summary>
        public static string cFontNameOscModeText = "Tahoma";

        // Fonts for the oscillometric graphing.
        public static string cFontFileNameHebarCondBold = @"\Windows\Fonts\HBCB.TTF";
        /// <summary>
        /// The font file paths are absolute device paths; moving the fonts requires changing these
        /// strings.
        /// </summary>
        public static string cFontFileNameHebarCondNormal = @"\Windows\Fonts\HBCN.TTF";
        public static string cFontFileNameFuturaBold = @"\Windows\Fonts\FUTURAB.TTF";
        public static string cFontFileNameFuturaNormal = @"\Windows\Fonts\FUTURAM.TTF";

        /// <summary>
        /// Mode flags set by the start-up key sequences in CheckKeySequence; nothing in this class
        /// clears them.
        /// </summary>
        public static bool FIsDemoMode = false;
        public static bool FIsSerialAnalyzerMode = false;
        public static bool FIsForceMaintenanceMode = false;
        public static bool FIsShowTestCodes = false;
        /// <summary>
        /// Set when the factory-default sequence has already overwritten both settings stores.
        /// </summary>
        public static bool FWantFactoryDefaults = false;
        /// <summary>
        /// Becomes true only after a successful DoLoadBpHistory and stays true.
        /// </summary>
        public static bool FIsBpHistoryLoaded = false;
        /// <summary>
        /// Written by both the loading thread and CancelBpHistoryLoad; it is declared after the
        /// methods that use it, which C# allows for fields.
        /// </summary>
        internal static bool FWantCancelBpHistoryLoad = false;

        /// <summary>
        /// Passes the localised demo text to the offscreen buffer, placed higher when no graph is
        /// shown, at a y offset of -35 instead of -20.
        /// </summary>
        public static void SetDemoModeText(bool aIsGraphDisplay)
        {
            // The text needs to be in different locations at graph/no-graph times.
            int lYOffset = (aIsGraphDisplay)
                               ? -20
                               : -35;

            // A new 145-point bold font and a brush are created on each call and released at the
            // end of this method.
            Font lDemoModeFont = new System.Drawing.Font(cFontNameOscModeText,
                145, /* Font size */
                FontStyle.Bold);
            Brush lDemoModeBrush = tmdDrawingSupport.GetBrushFromColor(tmdColors.Blue90);

            FOffscreen.SetDemoModeText(
                tmdCommonText.DemoText,
                lDemoModeFont,
                lDemoModeBrush,
                new Point(-5, lYOffset)
                );

            // The font is disposed and the brush is released through tmdDrawingSupport right after
            // the offscreen buffer has been given them.
            lDemoModeFont.Dispose();
            tmdDrawingSupport.ReleaseBrush(ref lDemoModeBrush);
        }

        //==================================================
        // Screen navigation
        //==================================================

        // Set up a main screen.
        public static void ShowMainScreen()
        {
            // The background is restored and the whole screen redrawn before FCurrentForm
            // switches, so the first key messages already reach a fully drawn main screen.
            FMainForm.RestoreMainBackground();
            FMainForm.RedrawEntireScreen(true);

            // Sets the main screen's below-pressure detection period to 31 every time the main
            // screen is shown.
            FMainForm.BpControl.FPeriodBelowPressureDetect = 31;

            // From here on, key changes are posted to MainForm.
            FCurrentForm = FMainForm;
            // Old real-time data is cleared before acquisition restarts, so stale values are not
            // shown.
            FMainForm.ClearRealTimeData();
            FMainForm.StartRealTimeData();
        }

        /// <summary>
        /// Menu callback; the menu argument is ignored and the main screen is shown without saving
        /// settings, unlike EndMenus.
        /// </summary>
        public static void DoMenuShowMainScreen(tmdMenuBase aMenu)
        {
            FMenuForm.Hide();
            ShowMainScreen();
        }

        /// <summary>
        /// Leaving the menus persists the settings first and then pushes them into MainForm, so the
        /// main screen runs with what was saved.
        /// </summary>
        public static void EndMenus()
        {
            // The connection status is reset before leaving the menus, so the main screen starts
            // without the stress system marked as having been connected.
            FMainForm.ResetStressSystemHasBeenConnectedStatus();

            FMenuForm.Hide();
            SaveSettings();
            FMainForm.UpdateSettings(FAppSettings);
            ShowMainScreen();
        }

        /// <summary>
        /// Runs MainForm's closing work once and drops the reference, then either reboots the unit
        /// or exits the message loop so Main's finally block runs.
        /// </summary>
        public static void EndProgram(bool aWantReboot)
        {
            if (FMainForm != null)
            {
                FMainForm.DoMainFormCloseItems();
                FMainForm = null;
            }
            if (aWantReboot)
            { // Unit will reboot.
                TangoHwSupport.RebootUnit(TangoHwSupport.TRUE);
            }
            else
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Appends a record to the log: a blank line, then the error number and timestamp on one
        /// line, then the text. Any failure, such as a full or missing drive, is swallowed and the
        /// record is lost.
        /// </summary>
        public static void LogException(int aErrorNumber, string aErrorText)
        {
            // Protect against unknown unexpected failures.
            try
            {
                // Handle missing flash storage on older units.
                StreamWriter log;
                // Units without the flash log directory write to the root log file instead.
                if (Directory.Exists(Program.sErrorLogFileDirectory))
                {
                    log = File.AppendText(Program.sErrorLogFilenameFlash);
                }
                else
                {
                    log = File.AppendText(Program.sErrorLogFilenameRoot);
                }
                log.WriteLine();
                log.Write(aErrorNumber);
                log.Write(" ");
                log.WriteLine(DateTime.Now);
                log.WriteLine(aErrorText);
                log.Flush();
                log.Close();
                log = null;
            }
            catch
            {
                // Absorb exception ignoring the record.
            }
        }

        //
        // Guarantee that all pushed items switch together if communication
        // methods are changed.
        //
        public static void SetStressSystemCommLink(smiSerialCommLink aCommLink, bool aIsForceChange)
        {
            // Is there a change needed?
            if ((aIsForceChange) ||
                (!ReferenceEquals(FStressSerialPort, aCommLink)))
            {
                // Populate.
                FStressSerialPort = aCommLink;

                // Change the stress system if it exists.
                if (FStressSystem != null)
                {
                    // The link is pushed to an existing stress system even when only the force
                    // flag is set, which lets callers reapply the same link.
                    FStressSystem.SetCommLinkToStressSystem(aCommLink);
                }
            }
        }

        // Wrap in case there is need for more special code to
        // be done in the system when doing a top level change.
        public static void PutBpModuleInReset()
        {
            // Thin wrappers, so the module's reset state is changed through one place in the
            // program.
            TangoHwSupport.PutBpModuleInReset();
        }

        public static void ReleaseBpModuleFromReset()
        {
            TangoHwSupport.ReleaseBpModuleFromReset();
        }
        /// <summary>
        /// Entry point. The outer finally stops the beeper and restores the taskbar even if
        /// hardware initialisation throws.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            try
            {
                // The status from hardware initialisation is only stored; start-up continues
                // whatever the value.
                FStartupStatus = TangoHwSupport.TangoInit();

                TangoHwSupport.BeeperStop();

                // The BP module is held in reset and the taskbar hidden before the main form is
                // created.
                PutBpModuleInReset();

                Win32.Win32HideTaskbar();

                // FZeroedBp is set to all-zero values so that other code can use it as an empty
                // reading.
                FZeroedBp.Systolic = 0;
                FZeroedBp.Diastolic = 0;
                FZeroedBp.HeartRate = 0;

                // Exceptions from creating or running MainForm are shown in a message box instead
                // of ending Main abruptly; the outer finally still runs afterwards.
                try
                {
                    Program.FMainForm = new MainForm();
                    Application.Run(Program.FMainForm);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            finally
            {
                // The beeper is forced off here, not just stopped, so no tone keeps sounding after
                // the program ends.
                tmdBeeperControl.ForceStopBeeper();

                // Get back the taskbar in case they are not doing a full system reset.
                Win32.Win32ShowTaskbar();
            }
        }
    }
}
