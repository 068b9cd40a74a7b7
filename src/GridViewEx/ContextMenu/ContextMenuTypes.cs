/*
 * Sets out the contract and options of the grid's context menu manager. Two [Flags] enums choose
 * when menus and column commands appear, and an interface exposes three command lists, visibility
 * settings and five menu lifecycle events. Further enums and delegates describe display modes,
 * close reasons and handler signatures. A host hands a request to OnContextMenuRequest, and the
 * interface leaves the order in which the events fire to the implementer.
 */
namespace EvteTo.CustomControls.GridViewEx.ContextMenu
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// All = 7 is Header | Selection | NoSelection (1 + 2 + 4). Test a value with HasFlag or a
    /// bitwise AND, since a mix such as 3 matches no single member.
    /// </summary>
    [Flags]
    public enum ColumnCommandsVisibility
    {
        None = 0,
        Header = 1,
        Selection = 2,
        NoSelection = 4,
        All = 7,
    }

    /// <summary>
    /// All = 3 combines Selection and NoSelection (1 + 2), and None = 0 clears both.
    /// </summary>
    [Flags]
    public enum ContextMenuVisibility
    {
        None = 0,
        Selection = 1,
        NoSelection = 2,
        All = 3,
    }

    public interface IGridViewExContextMenuManager
    {
        event MenuInitializingEventHandler MenuInitializing;

        event MenuDisplayingEventHandler MenuDisplaying;

        event MenuEventHandler MenuDisplayed;

        event MenuClosingEventHandler MenuClosing;

        event MenuEventHandler MenuClosed;

        List<MenuCommand> SelectionCommands { get; }

        List<MenuCommand> NoSelectionCommands { get; }

        List<MenuCommand> DefaultCommands { get; }

        ContextMenuVisibility MenuVisibility { get; set; }

        ColumnCommandsVisibility ColumnCommandsVisibility { get; set; }

        ContextMenuVisibility DefaultCommandsVisibility { get; set; }

        bool RaiseEventsForAllMenus { get; set; }

        void OnContextMenuRequest(GridViewExContextMenuDisplayEventArgs e);
    }

    public enum MenuCloseReason
    {
        ItemClick = 0,
        Manual = 1,
        AppClicked = 2,
        AppFocusChange = 3,
        Keyboard = 4,
    }

    public delegate void MenuClosingEventHandler(object sender, MenuClosingEventArgs e);

    public enum MenuDisplayMode
    {
        ColumnHeader = 0,
        NoSelection = 1,
        Selection = 2,
    }

    public delegate void MenuDisplayingEventHandler(object sender, MenuDisplayingEventArgs e);

    public delegate void MenuEventHandler(object sender, MenuEventArgs e);

    public delegate void MenuInitializingEventHandler(object sender, MenuInitializingEventArgs e);
}
