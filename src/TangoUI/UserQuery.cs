/*
 * A borderless, topmost dialog shows a query and one choice at a time from a list. Previous and
 * Next cycle through the choices with wrap-around, and Escape or Select closes it.
 * tmdItemSelections keeps a similar wrapping index over item objects without any display.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using ElsaFen.Tango.Screen;
using ElsaFen;

namespace TangoUI
{
    public partial class UserQuery : Form
    {
        /// <summary>
        /// The choices in display order; FUserChoice indexes into it and starts at 0.
        /// </summary>
        System.Collections.Generic.List<string> FChoiceList = new List<string>();
        private int FUserChoice;
        
        public UserQuery()
        {
            InitializeComponent();

            pictureBox1.Image = (Image)TangoUI.Properties.Resources.ResourceManager.GetObject("QueryUserTop");
        }

        private void UserQuery_Paint(object sender, PaintEventArgs e)
        {
            // Draws a 16-pixel band along the bottom edge of the form on each repaint.
            e.Graphics.FillRectangle(new SolidBrush(tmdColors.Slate70), 0, Height - 16 - 1, Width, 16);
        }

        private void UserQuery_KeyPress(object sender, KeyPressEventArgs e)
        {
            char c = Char.ToUpper(e.KeyChar);
            // Character code 27 is Escape.
            if (27 == c)
            {
                Close();
                e.Handled = true;
            }
        }

        public void SetQuery(string aText)
        {
            lblQuery.Text = aText;
        }

        /// <summary>
        /// Closes the form and always returns true; the caller reads the choice through UserChoice
        /// or UserChoiceIndex.
        /// </summary>
        public bool Select()
        {
            Close();
            return true;
        }

        /// <summary>
        /// Stepping back from 0 wraps to the last choice; with no choices the lookup fails.
        /// </summary>
        public void Previous()
        {
            FUserChoice--;
            if (FUserChoice < 0)
            {
                FUserChoice = FChoiceList.Count - 1;
            }
            lblCurrentChoice.Text = FChoiceList[FUserChoice];
        }

        /// <summary>
        /// Stepping past the last choice wraps to 0.
        /// </summary>
        public void Next()
        {
            FUserChoice++;
            if (FUserChoice >= FChoiceList.Count)
            {
                FUserChoice = 0;
            }
            lblCurrentChoice.Text = FChoiceList[FUserChoice];
        }

        internal int UserChoiceIndex()
        {
            return FUserChoice;
        }

        internal string UserChoice()
        {
            return FChoiceList[FUserChoice];
        }

        /// <summary>
        /// Every call shows the current choice, so after the first add the first choice is the one
        /// displayed.
        /// </summary>
        internal void AddChoice(string aText)
        {
            FChoiceList.Add(aText);
            lblCurrentChoice.Text = FChoiceList[FUserChoice];
        }
    }

    public class tmdItemSelection
    {
        private string FText;

        public tmdItemSelection(string aText)
        {
            this.FText = aText;
        }


        public string Text
        {
            get
            {
                return FText;
            }
            set
            {
                FText = value;
            }
        }
    }

    public class tmdItemSelections
    {

        private List<tmdItemSelection> FItems = new List<tmdItemSelection>();

        private int FCurrentIndex;

        public tmdItemSelections()
        {

        }

        public int CurrentIndex
        {
            get
            {
                return FCurrentIndex;
            }
            set
            {
                FCurrentIndex = value;
            }
        }

        public void AddItem(tmdItemSelection aValue)
        {
            FItems.Add(aValue);
        }

        public tmdItemSelection GetItem(int aIndex)
        {
            return FItems[aIndex];
        }

        public int SelectionCount
        {
            get
            {
                return FItems.Count;
            }
        }

        /// <summary>
        /// Wraps from 0 to the last item; with no items the index becomes -1.
        /// </summary>
        internal void Previous()
        {
            FCurrentIndex = CurrentIndex - 1;
            if (FCurrentIndex < 0)
            {
                FCurrentIndex = FItems.Count - 1;
            }
        }

        /// <summary>
        /// Wraps past the last item back to 0.
        /// </summary>
        internal void Next()
        {
            FCurrentIndex = CurrentIndex + 1;
            if (FCurrentIndex >= FItems.Count)
            {
                FCurrentIndex = 0;
            }
        }

    }
}
