/*
 * Holds the on/off or open/closed state of a pump, a beeper and three valves as plain booleans,
 * and exposes each one to the settings interface as a two-choice tmdSettingList. Each list is
 * built with a byte setter and getter pair, so the list's choice index is turned into the boolean
 * and back. Reset returns all five states to false, which means off for the pump and beeper and
 * open for the valves.
 */
namespace TangoUI
{
    public class smiHardwareControl
    {
        /// <summary>
        /// Off and Open share the value false, and On and Closed share true, so a zero index means
        /// off for the pump and beeper and open for a valve.
        /// </summary>
        const bool Off = false;
        const bool On = true;

        const bool Open = false;
        const bool Closed = true;

        /// <summary>
        /// Internal, so other code in the assembly can read or write a state directly without going
        /// through the setting lists.
        /// </summary>
        internal bool FAdultValve;
        internal bool FBeeper;
        internal bool FDumpValve;
        internal bool FPump;
        internal bool FStepValve;

        public tmdSettingList Pump;
        public tmdSettingList Beeper;
        public tmdSettingList AdultValve;
        public tmdSettingList DumpValve;
        public tmdSettingList StepValve;



        /// <summary>
        /// Any nonzero byte counts as true, so 2 sets the pump on and GetPump then returns 1; a
        /// write followed by a read always comes back as 0 or 1.
        /// </summary>
        internal void SetPump(byte aIsClosed)
        {
            this.FPump = aIsClosed != 0;
        }
        /// <summary>
        /// Returns only 0 or 1, matching the two choices added in the constructor.
        /// </summary>
        internal byte GetPump()
        {
            if (this.FPump)
                return 1;
            else
                return 0;

        }

        /// <summary>
        /// Same mapping as the pump: 0 means Open and any other value means Closed.
        /// </summary>
        internal void SetAdultValve(byte aIsClosed)
        {
            this.FAdultValve = aIsClosed != 0;
        }
        internal byte GetAdultValve()
        {
            if (this.FAdultValve)
                return 1;
            else
                return 0;

        }


        internal void SetDumpValve(byte aIsClosed)
        {
            this.FDumpValve = aIsClosed != 0;
        }
        internal byte GetDumpValve()
        {
            if (this.FDumpValve)
                return 1;
            else
                return 0;
        }

        internal void SetStepValve(byte aIsClosed)
        {
            this.FStepValve = aIsClosed != 0;
        }
        internal byte GetStepValve()
        {
            if (this.FStepValve)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Nonzero turns the beeper on and 0 turns it off.
        /// </summary>
        internal void SetBeeper(byte aIsOn)
        {
            this.FBeeper = aIsOn != 0;
        }
        internal byte GetBeeper()
        {
            if (this.FBeeper)
                return 1;
            else
                return 0;
        }


        public smiHardwareControl()
        {
            // The order of the AddChoice calls matters: the getters return only 0 for false and 1
            // for true, so the off or open text is added first and the on or closed text second.
            Pump = new tmdSettingList(new SetSettingStoreIndexDelegate(SetPump),new GetSettingStoreIndexDelegate(GetPump));
            Pump.AddChoice(tmdCommonText.PumpOff);
            Pump.AddChoice(tmdCommonText.PumpOn);

            Beeper = new tmdSettingList(new SetSettingStoreIndexDelegate(SetBeeper), new GetSettingStoreIndexDelegate(GetBeeper));
            Beeper.AddChoice(tmdCommonText.BeeperOff);
            Beeper.AddChoice(tmdCommonText.BeeperOn);

            AdultValve = new tmdSettingList(new SetSettingStoreIndexDelegate(SetAdultValve), new GetSettingStoreIndexDelegate(GetAdultValve));
            // Every valve list uses the same open-then-closed order, matching Open = false and
            // Closed = true.
            AdultValve.AddChoice(tmdCommonText.ValveOpen);
            AdultValve.AddChoice(tmdCommonText.ValveClosed);

            DumpValve = new tmdSettingList(new SetSettingStoreIndexDelegate(SetDumpValve), new GetSettingStoreIndexDelegate(GetDumpValve));
            DumpValve.AddChoice(tmdCommonText.ValveOpen);
            DumpValve.AddChoice(tmdCommonText.ValveClosed);

            StepValve = new tmdSettingList(new SetSettingStoreIndexDelegate(SetStepValve), new GetSettingStoreIndexDelegate(GetStepValve));
            StepValve.AddChoice(tmdCommonText.ValveOpen);
            StepValve.AddChoice(tmdCommonText.ValveClosed);
        }

        /// <summary>
        /// Writes the fields directly rather than going through the setting lists, so no list
        /// setter runs during a reset.
        /// </summary>
        public void Reset()
        {
            FBeeper = Off;
            FPump = Off;
            FAdultValve = Open;
            FDumpValve = Open;
            FStepValve = Open; 
        }
    }


}
