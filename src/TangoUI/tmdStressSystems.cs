/// This is a standalone module, in that the stress system can be selected by three different settings panels.

using ElsaFen;
using System.Collections.Generic;

namespace TangoUI
{
    /// <summary>
    /// Builds the stress system choices shown in the settings panels and maps each choice index to
    /// a StressSystem value.
    /// </summary>
    static class tmdStressSystems
    {
        #region Stress system strings
        public static string AmedtecEcgPro = "AMEDTEC ECGpro";
        public static string AT10_60 = "AT-10/AT-60";
        public static string CardioCard = "Cardio-Card";
        public static string CardioDirect = "CardioDirect";
        public static string CardioPerfect = "CardioPerfect";
        public static string CardioSys = "CardioSys";
        public static string Case12_15_16 = "Case 12/15/16";
        public static string Case8000 = "Case 8000";
        public static string Centra = "Centra";
        public static string CH2000 = "CH 2000";
        public static string CS200 = "CS-200";
        public static string Custom = "Custom";
        public static string Ecg1550_1560 = "ECG 1550/1560";
        public static string Fcp7541_7542 = "FCP-7541/7542";
        public static string Formula = "Formula/Formul@";
        public static string HearTwaveII = "HearTwave II";
        public static string GECase = "GE Case";
        public static string GECardioSoft = "GE CardioSoft";
        public static string IQmarkEzStress = "IQmark EZ Stress";
        public static string Mac5000 = "Mac 5000/5500";
        public static string MacVuStress = "Mac-VU-Stress";
        public static string Max1 = "Max-1";
        public static string MedilogStress = "Medilog Stress";
        public static string Medset = "Medset";
        public static string ML3600 = "ML-3600";
        public static string ML9000 = "ML-9000";
        public static string Norav = "Norav";
        public static string Q3000_4000 = "Q3000/Q4000";
        public static string Q4500_5000 = "Q4500/Q5000";
        public static string QrsCard = "QRS Card";
        public static string QStress = "Q Stress";
        public static string Quest = "Quest";
        public static string StressVue = "Stress Vue";
        public static string Sts2100 = "STS-2100";
        public static string XScribe = "X-Scribe";
        #endregion

        #region Developer's note on adding stress systems
        //0. make sure that the new stuff is the same in both Tango R and Tango+

        //1. Edit this file; specifically, add the string name environment variable above.

        //2. Edit this file; specifically, add the protocol in SetStressSystemSelections.

        //3. Edit this file; specifically, add the protocol to FStressSystemList.
            // THIS LIST SHOULD BE IN THE SAME ORDER AS ADDED TO THE CHOICES IN STEP 2!!!

        //4. Edit Settings_Setup.cs; specifically, add the protocol to the StressSystemType structure.
            //Add it in the correct location; StressSystemType is limited to 255 choices.  We must respect the
            //order that users had in previous versions of Tango and Tango+.  Add to the end unless you need
            //to add it in the middle because it is a derivative that retains compatibility with some other protocol.

        //5. Edit Action_ProtocolFileManager.cs; add the protocol files that you added in step 2.
        #endregion

        private static List<StressSystem> FStressSystemList = new List<StressSystem>();

        /// <summary>
        /// Replaces the choice mapping. Each AddChoice must be paired with its
        /// FStressSystemList.Add, in the same order, because GetStressSystem reads the list by
        /// choice index.
        /// </summary>
        public static void SetStressSystemSelections(tmdSettingList aThisSetting, ref int aCustomProtocolIndex)
        {
            FStressSystemList.Clear();

            // this is certainly not the neatest way to do this.  If the first stress system were not Unspecified always, the index way would not work.

            if (tmdProductionParameters.VariantGE == tmdProductionParameters.TangoVariant)
            {
                aCustomProtocolIndex = -1; // invalid index

                aThisSetting.AddChoice(GECardioSoft);
                FStressSystemList.Add(StressSystem.GECardioSoft);

                aThisSetting.AddChoice(GECase);
                FStressSystemList.Add(StressSystem.GECase);
            }
            else
            {
                aThisSetting.AddChoice(AmedtecEcgPro);
                FStressSystemList.Add(StressSystem.AmedtecEcgPro);

                aThisSetting.AddChoice(AT10_60);
                FStressSystemList.Add(StressSystem.AT10_60);

                aThisSetting.AddChoice(CardioCard);
                FStressSystemList.Add(StressSystem.CardioCard);

                aThisSetting.AddChoice(CardioDirect);
                FStressSystemList.Add(StressSystem.CardioDirect);

                aThisSetting.AddChoice(CardioPerfect);
                FStressSystemList.Add(StressSystem.CardioPerfect);

                aThisSetting.AddChoice(CardioSys);
                FStressSystemList.Add(StressSystem.CardioSys);

                aThisSetting.AddChoice(Case12_15_16);
                FStressSystemList.Add(StressSystem.Case12_15_16);

                aThisSetting.AddChoice(Case8000);
                FStressSystemList.Add(StressSystem.Case8000);

                aThisSetting.AddChoice(Centra);
                FStressSystemList.Add(StressSystem.Centra);

                aThisSetting.AddChoice(CH2000);
                FStressSystemList.Add(StressSystem.CH2000);

                aThisSetting.AddChoice(CS200);
                FStressSystemList.Add(StressSystem.CS200);

                aThisSetting.AddChoice(Custom);
                FStressSystemList.Add(StressSystem.Custom);
                // Custom's choice index. This relies on aThisSetting holding no choices before
                // this method ran.
                aCustomProtocolIndex = aThisSetting.ChoiceCount - 1;

                aThisSetting.AddChoice(Ecg1550_1560);
                FStressSystemList.Add(StressSystem.Ecg1550_1560);

                aThisSetting.AddChoice(Fcp7541_7542);
                FStressSystemList.Add(StressSystem.Fcp7541_7542);

                aThisSetting.AddChoice(Formula);
                FStressSystemList.Add(StressSystem.Formula);

                aThisSetting.AddChoice(GECardioSoft);
                FStressSystemList.Add(StressSystem.GECardioSoft);

                aThisSetting.AddChoice(GECase);
                FStressSystemList.Add(StressSystem.GECase);

                aThisSetting.AddChoice(HearTwaveII);
                FStressSystemList.Add(StressSystem.HearTwaveII);

                aThisSetting.AddChoice(IQmarkEzStress);
                FStressSystemList.Add(StressSystem.IQmarkEzStress);

                aThisSetting.AddChoice(Mac5000);
                FStressSystemList.Add(StressSystem.Mac5000);

                aThisSetting.AddChoice(MacVuStress);
                FStressSystemList.Add(StressSystem.MacVuStress);

                aThisSetting.AddChoice(Max1);
                FStressSystemList.Add(StressSystem.Max1);

                aThisSetting.AddChoice(MedilogStress);
                FStressSystemList.Add(StressSystem.MedilogStress);

                aThisSetting.AddChoice(Medset);
                FStressSystemList.Add(StressSystem.Medset);

                aThisSetting.AddChoice(ML3600);
                FStressSystemList.Add(StressSystem.ML3600);

                aThisSetting.AddChoice(ML9000);
                FStressSystemList.Add(StressSystem.ML9000);

                aThisSetting.AddChoice(Norav);
                FStressSystemList.Add(StressSystem.Norav);

                aThisSetting.AddChoice(Q3000_4000);
                FStressSystemList.Add(StressSystem.Q3000_4000);

                aThisSetting.AddChoice(Q4500_5000);
                FStressSystemList.Add(StressSystem.Q4500_5000);

                aThisSetting.AddChoice(QrsCard);
                FStressSystemList.Add(StressSystem.QrsCard);

                aThisSetting.AddChoice(QStress);
                FStressSystemList.Add(StressSystem.QStress);

                aThisSetting.AddChoice(Quest);
                FStressSystemList.Add(StressSystem.Quest);

                aThisSetting.AddChoice(StressVue);
                FStressSystemList.Add(StressSystem.StressVue);

                aThisSetting.AddChoice(Sts2100);
                FStressSystemList.Add(StressSystem.Sts2100);

                aThisSetting.AddChoice(XScribe);
                FStressSystemList.Add(StressSystem.XScribe);
            }
        }

        /// <summary>
        /// Maps a choice index back to a StressSystem. A negative index, or one past the end of the
        /// current list, gives Custom instead of throwing.
        /// </summary>
        public static StressSystem GetStressSystem(int aIndex)
        {
            if (aIndex < 0)
            {
                return StressSystem.Custom;
            }

            // The list is rebuilt on each SetStressSystemSelections call. An index saved under the
            // longer list can go past the end of the two-entry 'G' variant list.
            if (FStressSystemList.Count <= aIndex)  // this could happen if this function came thru been called when the list had been passed in
            {
                return StressSystem.Custom;
            }
            else
            {
                return FStressSystemList[aIndex];
            }
        }
    }
}
