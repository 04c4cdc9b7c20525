/*
 * Holds process-wide production settings as static state: a variant character drawn from four
 * constants, plus flags for MAP, the continuous ECG graph and SpO2. StringToTangoVariant maps a
 * text value onto one of those four characters.
 */
using System;

namespace TangoUI
{
    public static partial class tmdProductionParameters
    {
        #region Constants

        public const Char VariantElsafen = ' ';

        public const Char VariantGE = 'G';

        public const Char VariantSolberel = 'Q';

        public const Char VariantBelrilix = 'U';

        #endregion Constants

        #region Methods

        /// <summary>
        /// Only the first character of the upper-cased, trimmed input counts, so " q " gives
        /// VariantSolberel and "Gx" gives VariantGE. Empty, whitespace-only or unmatched input
        /// gives VariantElsafen.
        /// </summary>
        public static Char StringToTangoVariant(String aThisVariant)
        {
            if (String.IsNullOrEmpty(aThisVariant = aThisVariant.ToUpper().Trim()))
                return VariantElsafen;

            Char iThisChar = aThisVariant[0];

            if (VariantGE == iThisChar)
                return VariantGE;

            if (VariantSolberel == iThisChar)
                return VariantSolberel;

            if (VariantBelrilix == iThisChar)
                return VariantBelrilix;

            return VariantElsafen;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// MAP starts allowed, the other three flags start false, and the variant starts as
        /// VariantElsafen until a setter changes them.
        /// </summary>
        private static Boolean FIsMapAllowed = true;

        private static Char FTangoVariant = VariantElsafen;

        private static Boolean FIsAllowContinuousEcgGraph;

        private static Boolean FIsSpO2Allowed;

        private static Boolean FIsExcludeSpO2;

        #endregion Fields

        #region Properties

        public static Boolean IsAllowContinuousEcgGraph
        {
            get
            {
                return FIsAllowContinuousEcgGraph;
            }
            set
            {
                FIsAllowContinuousEcgGraph = value;
            }
        }

        public static Boolean IsMapAllowed
        {
            get
            {
                return FIsMapAllowed;
            }
            set
            {
                FIsMapAllowed = value;
            }
        }

        public static Boolean IsSpO2Allowed
        {
            get
            {
                return FIsSpO2Allowed;
            }
            set
            {
                FIsSpO2Allowed = value;
            }
        }

        public static Boolean IsExcludeSpO2
        {
            get
            {
                return FIsExcludeSpO2;
            }
            set
            {
                FIsExcludeSpO2 = value;
            }
        }

        /// <summary>
        /// Get-set tango variant;
        /// </summary>
        public static Char TangoVariant
        {
            get { return FTangoVariant; }
            // The setter accepts any character. StringToTangoVariant is the only shown path that
            // limits a value to the four variant constants.
            set { FTangoVariant = value; }
        }

        #endregion Properties
    }
}
