/*
 * Tests main-screen rules on MainForm and tmdBackground objects made without running their
 * constructors, so no window is created. Call and Get reach private members by reflection.
 * WithSettings swaps Program.FAppSettings for settings built from a given store and restores the
 * old ones afterwards. Store fields hold indexes into each setting's choices, as the comments
 * beside the stores give. Readings come from StressProtocolTests.Reading with systolic, diastolic
 * and heart rate first.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using ElsaFen;
using ElsaFen.BpControl;
using Xunit;

namespace TangoUI.Tests
{
    /// <summary>
    /// Main-screen rules run on a main form (and screen) whose constructor never ran, with the
    /// settings the program builds from its store.
    /// </summary>
    [Collection("device files")] // with the other tests that use Program's static state
    public class MainScreenTests
    {
        private static object Call(object aObject, string aName, params object[] aArgs)
        {
            // Finds public or non-public instance methods, so private ones such as
            // CheckReadingForAlarms can be run. An unknown name gives null, and the Invoke then
            // throws NullReferenceException.
            return aObject.GetType().GetMethod(aName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(aObject, aArgs);
        }

        private static object Get(object aObject, string aName)
        {
            // Only non-public instance fields declared or visible on the runtime type are found. A
            // private field of a base class is not returned for a derived type.
            return aObject.GetType().GetField(aName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aObject);
        }

        private static T Bare<T>()
        {
            // Allocates the object without running any constructor, so every field holds its
            // default value.
            T lObject = (T)FormatterServices.GetUninitializedObject(typeof(T));
            // Keeps the garbage collector from later running a finalizer on an object that was
            // never constructed.
            GC.SuppressFinalize(lObject);
            return lObject;
        }

        /// <summary>Runs aAction on a bare main form with settings made from aStore.</summary>
        private static void WithSettings(TangoMdSettingsStore aStore, Action<MainForm> aAction)
        {
            TangoMdSettings lOld = Program.FAppSettings;
            // The store's indexes are turned into settings here, and the old settings go back in
            // finally even when the action throws.
            Program.FAppSettings = new TangoMdSettings(aStore, new tmdCurrentAppSettings());
            try { aAction(Bare<MainForm>()); }
            finally { Program.FAppSettings = lOld; }
        }

        [Fact]
        public void DoubleProductIsShownPerThousandInMmHgAndPerHundredInKPa()
        {
            tmdBackground lScreen = Bare<tmdBackground>();
            try
            {
                // 150 systolic times 120 heart rate is 18000, shown per thousand as 18.0.
                Assert.Equal("18.0", lScreen.GetDoubleProductTextFromBpReading(StressProtocolTests.Reading(150, 80, 120, 1)));
                // A heart rate of 250 gives "---" instead of a product.
                Assert.Equal("---", lScreen.GetDoubleProductTextFromBpReading(StressProtocolTests.Reading(150, 80, 250, 1)));
                smiPressureSupport.IsPressureMmHg = false;
                // 150 mmHg is 20.0 kPa, and 20.0 times 120 is 2400, shown per hundred as 24.0.
                Assert.Equal("24.0", lScreen.GetDoubleProductTextFromBpReading(StressProtocolTests.Reading(150, 80, 120, 1)));
            }
            finally
            {
                // The unit is static, so it is set back to mmHg for the other tests.
                smiPressureSupport.IsPressureMmHg = true;
            }
        }

        [Fact]
        public void ValuesBeyondTheMeasurableRangeAreShownAsTheLimit()
        {
            smiBpReading lBp = StressProtocolTests.Reading(280, 80, 30, 1);
            // Systolic 280 is above 270 and shows as ">270", while heart rate 30 is below 40 and
            // shows as "<40".
            Assert.Equal(">270", lBp.SystolicReading.ToString());
            Assert.Equal("<40", lBp.HeartRateReading.ToString());
            Assert.True(lBp.SystolicReading.IsOutOfRange && lBp.HeartRateReading.IsOutOfRange && !lBp.DiastolicReading.IsOutOfRange);
        }

        [Fact]
        public void ReadingsBeyondTheAlarmLimitsAreAlarmed()
        {
            // Systolic high 200 (index 8), heart rate low 50 (index 4), systolic drop 50 (index 2)
            WithSettings(new TangoMdSettingsStore { FAlarmSystolicHigh = 8, FAlarmHeartRateLow = 4, FAlarmSystolicDrop = 2 }, f =>
            {
                // Systolic 210 is over the high limit of 200 and heart rate 45 is under the low
                // limit of 50. No diastolic limit is set in this store.
                smiBpReading lBp = StressProtocolTests.Reading(210, 80, 45, 1);
                Call(f, "CheckReadingForAlarms", lBp, 0, false);
                Assert.True(lBp.SystolicReading.IsAlarmed && lBp.HeartRateReading.IsAlarmedLow && !lBp.DiastolicReading.IsAlarmed);

                lBp = StressProtocolTests.Reading(125, 80, 70, 2);
                // Here systolic is 125 against the 180 passed in, a fall of 55 that is beyond the
                // 50 drop limit. 125 stays below the high limit, so only the drop alarm is set.
                Call(f, "CheckReadingForAlarms", lBp, 180, false);
                Assert.True(lBp.IsAlarmSystolicDrop && !lBp.SystolicReading.IsAlarmed);
            });
        }

        [Fact]
        public void IntervalAndStatTimersRunTheirPeriods()
        {
            // Interval 60 s (index 1): the timer runs a second short; stat waits 10 s, sys-only 2 s.
            WithSettings(new TangoMdSettingsStore { FInterval = 1 }, f =>
            {
                // Interval index 1 is 60 seconds, and the timer is given 59000 ms, one second
                // short.
                Assert.Equal(59000u, f.GetIntervalTickCount(Program.FAppSettings.FInterval.CurrentIntValue));
                // The field is given a 60-second timer first, and reading it after each restart
                // shows the period RestartStatModeTimer set.
                StressProtocolTests.SetField(f, "FTimerBpInterval", new smiTickCountTimer(60000, TickCountTimerStatus.NeverExpire));
                Call(f, "RestartStatModeTimer");
                // Stat mode waits 10 seconds, set as 10050 ms, and with FIsSysOnly set it waits 2
                // seconds, set as 2050 ms.
                Assert.Equal(10050u, ((smiTickCountTimer)Get(f, "FTimerBpInterval")).TimeoutPeriod);
                StressProtocolTests.SetField(f, "FIsSysOnly", true);
                Call(f, "RestartStatModeTimer");
                Assert.Equal(2050u, ((smiTickCountTimer)Get(f, "FTimerBpInterval")).TimeoutPeriod);
            });
        }

        [Fact]
        public void SysOnlyFollowsTheTechniqueOfTheCurrentModeInDkaOnly()
        {
            // Normal technique full BP, stat technique systolic only
            WithSettings(new TangoMdSettingsStore { FBpTechniqueAus = 0, FIsStatMode = 1 }, f =>
            {
                StressProtocolTests.SetField(f, "FIsDkaMode", true);
                // In DKA mode the normal technique, full BP, gives false, and in stat mode the
                // stat technique, systolic only, gives true. Outside DKA mode the result is false
                // whatever the technique.
                Call(f, "CheckForSysOnly", Program.FAppSettings);
                Assert.False((bool)Get(f, "FIsSysOnly"));
                StressProtocolTests.SetField(f, "FIsStatMode", true);
                Call(f, "CheckForSysOnly", Program.FAppSettings);
                Assert.True((bool)Get(f, "FIsSysOnly"));
                StressProtocolTests.SetField(f, "FIsDkaMode", false);
                Call(f, "CheckForSysOnly", Program.FAppSettings);
                Assert.False((bool)Get(f, "FIsSysOnly"));
            });
        }

        [Fact]
        public void GraphWindowKeepsTheSelectedReadingNearItsIdealSlot()
        {
            tmdBackground lScreen = Bare<tmdBackground>();
            // Ideal slot 7 and last slot 10, the values the expected bases below are worked from.
            StressProtocolTests.SetField(lScreen, "cIdealSelectedDisplayIndex", 7);
            StressProtocolTests.SetField(lScreen, "cMaxSelectedDisplayIndex", 10);
            // 20 readings on 11 slots: start of the list, the middle, the end
            Assert.Equal(1, lScreen.GetDisplayBaseReadingNumber(5, 20, 11));
            Assert.Equal(3, lScreen.GetDisplayBaseReadingNumber(10, 20, 11));
            Assert.Equal(10, lScreen.GetDisplayBaseReadingNumber(19, 20, 11));
        }
    }
}
