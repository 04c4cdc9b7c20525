/*
 * Holds a setting's text choices in the order they are added and maps the base class's
 * CurrentIndex to its text, counts and lookups by position or by text.
 */
#region Using directives

using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;

#endregion

namespace TangoUI
{
    public class tmdSettingList : tmdSetting
    {
        private List<string> FChoices = new List<string>();

        public tmdSettingList(SetSettingStoreIndexDelegate aSetPersistentIndex, GetSettingStoreIndexDelegate aGetPerisitentIndex)
            : base(aSetPersistentIndex, aGetPerisitentIndex)
        {

        }

        public override string CurrentValueText
        {
            get 
            {
                // An index past the last choice is clamped to it, so with 3 choices index 5 gives
                // 2; with no choices the lookup throws.
                byte lCurrentIndex = CurrentIndex;
                if ((lCurrentIndex >= FChoices.Count) && (FChoices.Count > 0))
                {
                    lCurrentIndex = (byte)(FChoices.Count - 1);
                }
                return FChoices[lCurrentIndex]; 
            }
        }

        public override int ChoiceCount
        {
            get { return FChoices.Count; }
        }

        public override string Choices(int aIndex)
        {
            // No range check here; an index outside the list throws from the List indexer.
            return FChoices[aIndex];
        }

        public void AddChoice(string aText)
        {
            FChoices.Add(aText);
        }

        /// <summary>
        /// Exact, case-sensitive match; with duplicates the first index is returned, and -1 when
        /// the text is absent.
        /// </summary>
        public int IndexOfChoice(string aText)
        {
            for (int i = 0; i < FChoices.Count; i++)
            {
                if (aText == FChoices[i])
                {
                    return i;
                }
            }
            return (-1);
        }

    }
}
