using System;
using System.Drawing;
using TangoUI.Display;

namespace TangoUI
{
    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplayMenuSetting : tmdMenuBase
    {
        /// <summary>
        /// May be null; Count then returns 0, but Select and CurrentSetting still read it.
        /// </summary>
        internal tmdSetting FSetting;

        public tmdDisplayMenuSetting(string aText, tmdSetting aSetting)
            :
            base(aText)
        {
            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.
            FSetting = aSetting;
        }

        public tmdDisplayMenuSetting(string aText, tmdSetting aSetting, bool aIsTertiary)
            :
            this(aText, aSetting)
        {
            IsTertiary = aIsTertiary;
        }
            
        virtual protected void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Program.FMenuForm.DrawSubMenuSettings(aGraphics, this);
        }
        
        // ------------------ Public functions -----------------

        /// <summary>
        /// Get selected setting for this menu.
        /// </summary>
        public tmdSetting Setting
        {
            get
            {
                return FSetting;
            }
        }

        /// <summary>
        /// Get selected setting for this menu.
        /// </summary>
        public void SetSetting(tmdSetting aNewSetting)
        {
            FSetting = aNewSetting;
            // Keeps the menu cursor in step with the new setting's stored choice.
            FCurrentIndex = aNewSetting.CurrentIndex;
        }

        public override void Select()
        {
            // The cast to byte means the choice index must stay within 0..255.
            FSetting.CurrentIndex = (byte)CurrentIndex;
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
        }

        /// <summary>
        /// The number of settings to display.
        /// </summary>
        public override int Count()
        {
            if (FSetting == null) return 0;
            return FSetting.ChoiceCount;
        }

        public override string CurrentSetting
        {
            get
            {
                // A negative index falls back to the base text instead of reading the setting.
                if (CurrentIndex < 0) return base.CurrentSetting;
                return FSetting.CurrentValueText;
            }
        }

        /// <summary>
        /// Just get text of selection.
        /// </summary>
        /// <param name="aIndex">Selection</param>
        /// <returns>The selection text</returns>
        public string AvailableChoice(int aIndex)
        {
            // Reports the missing setting by this menu's text instead of failing with a null
            // reference.
            if (FSetting == null)
                throw new tmdException(String.Format(tmdCommonText.ExceptionTextFormatNoSettingAvailable, Text));
            return FSetting.Choices(aIndex);
        }

        public override void Enter()
        {
            // The cursor is loaded from the stored choice before base.Enter runs.
            if (FSetting != null)
                CurrentIndex = FSetting.CurrentIndex;
            base.Enter();
        }
    }

    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplayMenuSettingStressSystem : tmdDisplayMenuSetting
    {
        public tmdDisplayMenuSettingStressSystem(string aText, tmdSetting aSetting)
            :
            base(aText, aSetting)
        {
        }

        public tmdDisplayMenuSettingStressSystem(string aText, tmdSetting aSetting, bool aIsTertiary)
            :
            base(aText, aSetting, aIsTertiary)
        {
        }

        public override void Select()
        {
            // The monitor setup menu is updated before the base pops this menu and stores the
            // choice.
            Program.FMenuForm.UpdateMonitorSetupMenu(CurrentIndex);
            base.Select();
        }
    }

    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplaySubSubMenuSetting : tmdDisplayMenuSetting
    {
        public tmdDisplaySubSubMenuSetting(string aText, tmdSetting aSetting)
            :
            base(aText, aSetting)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = false;
        }

        public tmdDisplaySubSubMenuSetting(string aText, tmdSetting aSetting, bool aIsTertiary)
            :
            base(aText, aSetting, aIsTertiary)
        {
        }

        protected override void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            // The parent menu is drawn unfocused first, so this settings list appears on top of
            // it.
            Program.FMenuForm.DrawSubMenu(aGraphics, Program.FMenuForm.PeekMenu(), false, false); // Draw the parent menu as well.
            base.DrawSelf(aGraphics, aMenu);
        }
    }

    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplayMenuSettingActiveAdjustment : tmdDisplayMenuSetting
    {
        public DoSelectionChangeDelegate OnSelectionChange;

        public tmdDisplayMenuSettingActiveAdjustment(string aText, tmdSetting aSetting, DoSelectionChangeDelegate aOnSelectionChange)
            :
            base(aText, aSetting)
        {
            OnSelectionChange = aOnSelectionChange;
        }

        private void DoOnSelectionChange()
        {
	        if (OnSelectionChange != null) OnSelectionChange(this);
        }

        public override void Next()
        {
            base.Next();
            // The callback runs on every step, so the change is applied live before any select.
            DoOnSelectionChange();
        }

        public override void Previous()
        {
            base.Previous();
            DoOnSelectionChange();
        }
    }
    
    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplayMenuSettingWithSelectAction : tmdDisplayMenuSetting
    {
        private DoSelectionChangeDelegate FOnMenuSelect;

        public tmdDisplayMenuSettingWithSelectAction(string aText, tmdSetting aSetting)
            : base(aText, aSetting)
        {
        }

        public tmdDisplayMenuSettingWithSelectAction(string aText, tmdSetting aSetting, bool aIsTertiary)
            : base(aText, aSetting, aIsTertiary)
        {
        }

        /// <summary>
        /// Select behavior that can vary on current selection.
        /// </summary>
        public override void Select()
        {
            // With no select callback this behaves like a plain setting: store the choice and pop.
            if (FOnMenuSelect == null) // Do we have an onselect?
            {
                base.Select();
                return;
            }
            // The choice is stored but the menu is not popped; leaving is up to the callback.
            FSetting.CurrentIndex = (byte)CurrentIndex; // Remember active selection.

            // Do the select behavior.
            FOnMenuSelect(this);
        }

        /// <summary>
        /// A delegate for the select behavior.
        /// </summary>
        public DoSelectionChangeDelegate OnMenuSelect
        {
            get
            {
                return FOnMenuSelect;
            }
            set
            {
                FOnMenuSelect = value;
            }
        }
    }

    /// <summary>
    /// A menu item for language selections
    /// </summary>
    public class tmdDisplayMenuSettingLanguage : tmdDisplayMenuSettingWithSelectAction
    {
        public tmdDisplayMenuSettingLanguage(string aText, tmdSetting aSetting)
            : base(aText, aSetting)
        {
        }

        public tmdDisplayMenuSettingLanguage(string aText, tmdSetting aSetting, bool aIsTertiary)
            : base(aText, aSetting, aIsTertiary)
        {
        }

        protected override void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Program.FMenuForm.DrawSubMenuSettingsLanguage(aGraphics, this);
        }
    }

    /// <summary>
    /// A menu item for Contrast, Brightness, Elastance, and Imaging Depth selections
    /// </summary>
    public class tmdDisplayMenuItemList : tmdMenuBase
    {
        /// <summary>
        /// Created empty; Count is 0 until selections are added.
        /// </summary>
        private tmdItemSelections FSelections = new tmdItemSelections();

        public tmdDisplayMenuItemList(string aText)
            :
            base(aText)
        {
            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.
        }

        public tmdDisplayMenuItemList(string aText, bool aIsTertiary)
            :
            this(aText)
        {
            IsTertiary = aIsTertiary;
        }

        private void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            Program.FMenuForm.DrawSubMenuListSelections(aGraphics, this);
        }

        public tmdItemSelections Selections
        {
            get
            {
                return FSelections;
            }
        }

        public override void Select()
        {
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();
        }

        /// <summary>
        /// The number of settings to display.
        /// </summary>
        public override int Count()
        {
            return FSelections.SelectionCount;
        }

        public override string CurrentSetting
        {
            get
            {
                if (CurrentIndex < 0) return base.CurrentSetting;
                // GetItem is given the raw cursor, so CurrentIndex must be below SelectionCount.
                return FSelections.GetItem(CurrentIndex).Text;
            }
        }
    }
}
