using System.Drawing;
using TangoUI.Display;

namespace TangoUI
{
    /// <summary>
    /// A menu items that execute activities on selections- e.g. Read BP History.
    /// </summary>
    public class tmdDisplayMenuItemAction : tmdSubMenu
    {
        /// <summary>
        /// May be null; drawing then does nothing and Count returns zero.
        /// </summary>
        protected internal UserMessageMenu FUserMessage;

        public DoUserMessageSelectDelegate OnUserMessageSelect;
        private DoUserMessageEnterDelegate OnUserMessageEnter;

        public tmdDisplayMenuItemAction(string aText, UserMessageMenu aMessage): base(aText)
        {
            IsDisplayMainMenu = true;
            IsDisplaySubMenu = false;
            IsDisplaySubMenuValues = false;

            FUserMessage = aMessage;

            DoDrawSelf = new DrawSelfDelegate(DrawSelf); // Let this menu handle all drawing.
        }

        public tmdDisplayMenuItemAction(string aText, UserMessageMenu aMessage, DoUserMessageEnterDelegate aOnEnter, DoUserMessageSelectDelegate aOnSelect)
            : this(aText, aMessage)
        {
            OnUserMessageEnter = aOnEnter;
            OnUserMessageSelect = aOnSelect;
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="aGraphics">Drawing area.</param>
        /// <param name="aMenu">Menu to draw.</param>
        private void DrawSelf(Graphics aGraphics, tmdMenuBase aMenu)
        {
            if (FUserMessage == null) return;
            FUserMessage.Draw(aGraphics, CurrentIndex);
        }

        /// <summary>
        /// Setup the message.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            if (OnUserMessageEnter != null)
            {
                OnUserMessageEnter(FUserMessage);
                // The enter callback may choose the initial selection on the message, so the menu
                // cursor is synced to it afterwards.
                if (FUserMessage != null) CurrentIndex = FUserMessage.CurrentIndex;
            }
        }

        /// <summary>
        /// Process menu selection for underlying message.
        /// </summary>
        public override void Select()
        {
            // The menu is popped before the callback, so the callback sees the previous menu as
            // current.
            Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu();  // Discard this menu (a little kludgey), user can't select this menu anyway.
            if (OnUserMessageSelect != null) OnUserMessageSelect(FUserMessage);
        }

        public override int Count()
        {
            if (FUserMessage == null) return 0;
            return FUserMessage.Selections.Count;
        }
    }

    public class tmdDisplayMenuItemRetryAction : tmdDisplayMenuItemAction
    {
        public tmdDisplayMenuItemRetryAction(string aText, UserMessageMenu aMessage)
            : base(aText, aMessage)
        {
        }

        public tmdDisplayMenuItemRetryAction(string aText, UserMessageMenu aMessage, DoUserMessageEnterDelegate aOnEnter, DoUserMessageSelectDelegate aOnSelect)
            : base(aText, aMessage, aOnEnter, aOnSelect)
        {
        }

        /// <summary>
        /// Process menu selection for underlying message.
        /// </summary>
        public override void Select()
        {
            // Unlike the base, the menu stays on screen when a select callback exists, letting the
            // callback retry or decide when to leave.
            if (OnUserMessageSelect != null) OnUserMessageSelect(FUserMessage);
            else Program.FMenuForm.CurrentMenu = Program.FMenuForm.PopMenu(); // Discard this menu (a little kludgey), user can't select this menu anyway.
        }
    }
}
