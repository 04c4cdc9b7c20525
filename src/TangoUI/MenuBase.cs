using System;
using System.Drawing;

namespace TangoUI
{
    #region Delegate definitions
    /// <summary>
    /// Prototype for the delegate to handle drawing the menu (called by the containing form)
    /// </summary>
    public delegate void DrawSelfDelegate(Graphics aGraphics, tmdMenuBase aMenu);

    /// <summary>
    /// Prototype for the delegate to handle drawing the menu when the top level menu is a table instead of a menu (called by the containing form)
    /// </summary>
    public delegate void DrawMenuShowFixedTableEntriesDelegate(Graphics aGraphics, Rectangle aBounds, int aStartIndex);

    /// <summary>
    /// Prototype for the delegate to handle the exiting of a menu
    /// </summary>
    public delegate void DoExitMenuDelegate(tmdMenuBase aMenu, tmdMenuBase aNextMenu);

    /// <summary>
    /// Prototype for the delegate to handle the entry to a menu
    /// </summary>
    public delegate void DoEnterMenuDelegate(tmdMenuBase aMenu);

    /// <summary>
    /// Prototype for the delegate to handle drawing the menu (called by the containing form)
    /// </summary>
    public delegate void DrawSubMenuDelegate(Graphics aGraphics, tmdMenuBase aMenu);

    /// <summary>
    /// Delegate for when the current selection has changed
    /// </summary>
    public delegate void DoSelectionChangeDelegate(tmdDisplayMenuSetting aMenu);

    /// <summary>
    /// Prototype for the delegate to handle the entry of a selection in a user message
    /// </summary>
    public delegate void DoUserMessageEnterDelegate(UserMessage aUserMessage);

    /// <summary>
    /// Prototype for the delegate to handle the the start of a usermessage selection
    /// </summary>
    public delegate void DoUserMessageSelectDelegate(UserMessage aUserMessage);

    /// <summary>
    /// Gets and sets a byte index into a setting store, so no more than 256 entries can be
    /// addressed.
    /// </summary>
    public delegate byte GetSettingStoreIndexDelegate();

    /// <summary>
    /// Sets a byte index into the setting store; the same 256-entry limit applies.
    /// </summary>
    public delegate void SetSettingStoreIndexDelegate(byte aValue);
    #endregion Delegate definitions
}
