/*
 * Models a tree of menus: each tmdMenuBase holds child menus, a cursor that wraps at both ends,
 * and optional enter, exit and draw delegates. tmdMenuList.Select moves into the child at the
 * cursor by pushing itself onto Program.FMenuForm's stack, or pops back when it has no children.
 * tmdMainMenu turns all display flags on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TangoUI
{
    public abstract class tmdMenuBase
    {
        //Allows us to specify multiple closures per property. Null is accepted, signifies
        //that the default drawing method is to be used.
        private DrawSelfDelegate FDoDrawSelf;
        private DoEnterMenuDelegate FDoEnterMenu;
        private DoExitMenuDelegate FDoExitMenu;
        private bool FIsDisplayMainMenu = true;
        private bool FIsDisplaySubMenu = true;
        private List<tmdMenuBase> FItems = new List<tmdMenuBase>();
        /// <summary>
        /// Raw cursor that may be out of range; CurrentIndex clamps it when read.
        /// </summary>
        protected int FCurrentIndex;
        private readonly string FText = string.Empty;
        /// <summary>
        /// Shared by every menu: IndexOfMenu stores its argument here for the predicate, so lookups
        /// compare by reference against the most recently requested menu.
        /// </summary>
        private static tmdMenuBase FTargetMenu;
        private Predicate<tmdMenuBase> IsTargetMenuDelegate = new
          Predicate<tmdMenuBase>(tmdMenuBase.IsTargetMenu);
        private bool FIsDisplaySubMenuValues;
        private bool FIsTertiary;

        public tmdMenuBase(string aText)
        {
            FText = aText;
        }

        public virtual int Count()
        {
            return FItems.Count;
        }


        /// <summary>
        /// Out-of-range values read as the last index; for example, with 5 items an index of 7
        /// reads as 4, and with no items any value reads as -1.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                if ((FCurrentIndex < 0) || (FCurrentIndex >= this.Count()))
                {
                    return this.Count() - 1;
                }
                return FCurrentIndex;
            }
            set
            {
                FCurrentIndex = value;
            }
        }

        public DrawSelfDelegate DoDrawSelf { get { return FDoDrawSelf; } set { FDoDrawSelf = value; } }

        public DoEnterMenuDelegate DoEnterMenu { get { return FDoEnterMenu; } set { FDoEnterMenu = value; } }

        public DoExitMenuDelegate DoExitMenu { get { return FDoExitMenu; } set { FDoExitMenu = value; } }

        public virtual void Enter()
        {
            if (FDoEnterMenu != null)
            {
                FDoEnterMenu(this);
            }
        }

        public virtual void Exit(tmdMenuBase aNextMenu)
        {
            if (FDoExitMenu != null)
            {
                FDoExitMenu(this, aNextMenu);
            }
        }

        public static bool IsTargetMenu(tmdMenuBase aMenu)
        {
            return (FTargetMenu == aMenu);
        }

        /// <summary>
        /// Returns the position of aMenu among the children by reference, or -1 when it is not a
        /// child.
        /// </summary>
        public int IndexOfMenu(tmdMenuBase aMenu)
        {
            FTargetMenu = aMenu;
            return FItems.FindIndex(IsTargetMenuDelegate);
        }


        public bool IsDisplayMainMenu { get { return FIsDisplayMainMenu; } set { FIsDisplayMainMenu = value; } }

        public bool IsDisplaySubMenu { get { return FIsDisplaySubMenu; } set { FIsDisplaySubMenu = value; } }

        public bool IsDisplaySubMenuValues { get { return FIsDisplaySubMenuValues; } set { FIsDisplaySubMenuValues = value; } }

        /// <summary>
        /// Advances from the clamped index and wraps; for example, with 3 items, 2 goes to 0, and
        /// with no items the cursor becomes 0.
        /// </summary>
        public virtual void Next()
        {
            FCurrentIndex = this.CurrentIndex + 1;
            if (FCurrentIndex >= this.Count())
            {
                FCurrentIndex = 0;
            }
        }

        /// <summary>
        /// Steps back and wraps from 0 to the last item; with no items the cursor becomes -1.
        /// </summary>
        public virtual void Previous()
        {
            FCurrentIndex = this.CurrentIndex - 1;
            if (FCurrentIndex < 0)
            {
                FCurrentIndex = this.Count() - 1;
            }
        }

        public List<tmdMenuBase> Items { get { return FItems; } set { FItems = value; } }

        public string Text { get { return FText; } }

        public virtual string CurrentSetting { get { return string.Empty; } }

        public bool IsTertiary { get { return FIsTertiary; } set { FIsTertiary = value; } }

        public abstract void Select();
    }

    public class tmdMenuList : tmdMenuBase
    {
        public tmdMenuList(string aText) : base(aText)
        {
        }

        /// <summary>
        /// Checks the raw cursor rather than the clamped one, so a non-empty list with an
        /// out-of-range cursor does nothing; an empty list switches to whatever menu PopMenu
        /// returns.
        /// </summary>
        public override void Select()
        {
            if ((this.Count() > 0) && (this.FCurrentIndex >= 0) && (this.FCurrentIndex < this.Count()))
            {
                Program.FMenuForm.PushMenu(this);
                Program.FMenuForm.CurrentMenu = this.Items[this.CurrentIndex];
            }
            else if (this.Count() == 0)
            {
                Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
            }
        }
    }


    public class tmdMainMenu : tmdMenuList
    {
        public tmdMainMenu(string aCaption) : base(aCaption)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = true;
            IsDisplaySubMenuValues = true;
        }

        public List<tmdMenuBase> Menus { get { return Items; } }
    }
}
