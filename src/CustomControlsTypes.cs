/*
 * Declares the shared types of the custom Windows Forms controls: delegate signatures for events
 * and callbacks, enums for states, styles, menu ids and hit-test results, two interfaces and a
 * struct of drawing settings. None of it runs by itself. Handlers matching these delegates are
 * attached by subscribers, and the enums are stored and compared by the controls that use them.
 * Changing a member's number therefore changes what any int cast of it yields.
 */
namespace EvteTo.CustomControls
{
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The item arrives as object, so a handler must cast it to the type it expects, and an
    /// explicit cast to the wrong type throws InvalidCastException.
    /// </summary>
    public delegate void AddItemDelegate(object obj);

    public delegate void AddItemsFinishedDelegate();

    public delegate void AllItemsRemovedEventHandler(object sender);

    /// <summary>
    /// Center is 2, after Right, so comparing these values numerically does not give a
    /// left-to-right order.
    /// </summary>
    public enum AnchorLocation
    {
        Left = 0,
        Right = 1,
        Center = 2,
    }

    public delegate void BeforeAddClipboardContextMenuEventHandler(object sender, AddClipboardContextMenuEventArgs e);

    public delegate void BeforeInlineEditHintEventHandler(object sender, BeforeInlineEditHintEventArgs e);

    public delegate void BeforeInlineEditHintTypeEventHandler(object sender, BeforeInlineEditHintTypeEventArgs e);

    public delegate void ButtonClickedEventHandler(object sender);

    public enum ButtonRgnStyle
    {
        Normal = 0,
        Down = 1,
        First = 2,
        Left = 3,
    }

    /// <summary>
    /// Normal is 0, so default(ButtonState) and any unset field of this type read as Normal.
    /// </summary>
    public enum ButtonState
    {
        Normal = 0,
        Down = 1,
        Over = 2,
        Disable = 3,
    }

    public enum ButtonStyle
    {
        Normal = 0,
        Sticky = 1,
        DropDown = 2,
        ToggleDropDown = 3,
        Sliding = 4,
        Toggle = 5,
    }

    /// <summary>
    /// These are plain values, not flags, so one option applies at a time. OR-ing them gives
    /// misleading results: TextOnRight | ShowTextOnly is 3, which equals DontShowText.
    /// </summary>
    public enum ButtonTextOptions
    {
        TextOnBottom = 0,
        TextOnRight = 1,
        ShowTextOnly = 2,
        DontShowText = 3,
        TextOver = 4,
    }

    public delegate void ButtonTextOptionsChanged();

    public delegate void CBSelectedChangedCommitedEventHandler(object sender, CBSelectedChangedCommitedEventArgsEx e);

    public delegate void CBSelectedIndexChangedEventHandler(object sender);

    public delegate void CheckBoxClickedEventHandler(object sender);

    /// <summary>
    /// Disabled is encoded in separate members rather than a flag. A checked disabled box is
    /// CheckedDisabled (3) and an unchecked one is Disabled (4), while TriState has no disabled
    /// counterpart.
    /// </summary>
    public enum CheckBoxState
    {
        UnChecked = 0,
        Checked = 1,
        TriState = 2,
        CheckedDisabled = 3,
        Disabled = 4,
    }

    public delegate void CheckBoxStateChangedEventHandler(object sender, CheckBoxStateChangedEventArgs e);

    public delegate void ClickEventHandler(object sender);

    public enum ClipboardMenuIds
    {
        Cut = 0,
        Copy = 1,
        Paste = 2,
    }

    /// <summary>
    /// Each member has an explicit value rather than an ordinal. cxEx (8) is twice cx (4) and
    /// cxHdrBorder is 2, and an int cast yields these numbers directly.
    /// </summary>
    public enum ColumnGap
    {
        cx = 4,
        cxEx = 8,
        cxHdrBorder = 2,
    }

    /// <summary>
    /// None is 0, so a style that is never set reads as None. The member progress is lower case, so
    /// Enum.Parse only matches that exact spelling unless ignoreCase is true.
    /// </summary>
    public enum ColumnStyle
    {
        None = 0,
        Text = 1,
        SimpleText = 2,
        TimeText = 3,
        StorageText = 4,
        Numeric = 5,
        NumericText = 6,
        Date = 7,
        Image = 8,
        Meter = 9,
        progress = 10,
        Checkbox = 11,
        Control = 12,
    }

    public delegate bool ComboBoxExEndEdit(string text, Keys keyData);

    public delegate void ContentChangedEventHandler(object sender, object reason);

    /// <summary>
    /// Selected items come back as untyped objects, so callers must cast each element.
    /// </summary>
    public interface ContentSelectableView
    {
        object[] SelectedObjects { get; }
    }

    public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);

    public enum DefaultMenuIds
    {
        Refresh = 0,
        ShowHideFilterControl = 1,
    }

    public delegate void DisplayMessageEventHandler(object sender, DisplayMessageEventArgs e);

    public delegate void DoRefreshEventHandler(object obj);

    public delegate void DropDownButtonEventHandler(object sender);

    public delegate void EllipsisTextBoxEditEventHandler(object sender, EllipsisTextBoxEditEventArgs e);

    public delegate void FilterControlCreatedEventHandler(object sender);

    /// <summary>
    /// Numbering starts at 1, so default(FilterControlMenuId) is 0, which matches no named member,
    /// and code reading an unset value must handle that case.
    /// </summary>
    public enum FilterControlMenuId
    {
        FCMI_FILTERON = 1,
        FCMI_SHOW = 2,
        FCMI_HIDE = 3,
    }

    public delegate void FilterCtrlHide();

    public delegate void HScrollBarVisibleChangedEventHandler();

    public enum HeaderDrawStyle
    {
        ListViewEx = 0,
        Flat = 1,
    }

    public enum HitTestScrollBtn
    {
        None = 0,
        Left = 1,
        Right = 2,
    }

    /// <summary>
    /// The interface does not tie ActiveViewIndex to ViewCount, so any range check belongs to the
    /// implementer. GetActiveViewTraverser returns a non-generic IEnumerator: Current is object,
    /// and MoveNext must be called before Current is read.
    /// </summary>
    public interface IViewTraverseStrategy
    {
        int ViewCount { get; }

        int ActiveViewIndex { get; set; }

        IEnumerator GetActiveViewTraverser();
    }

    public delegate void ImageClickedEventHandler(object sender);

    /// <summary>
    /// Members run from 0 to 9 without gaps, so the ten values can index a zero-based list of ten
    /// entries.
    /// </summary>
    public enum ImageListIndex
    {
        ILI_SLIDELEFT = 0,
        ILI_SLIDERIGHT = 1,
        ILI_SLIDETOP = 2,
        ILI_SLIDEBOTTOM = 3,
        ILI_DOCKLEFT = 4,
        ILI_DOCKRIGHT = 5,
        ILI_DOCKTOP = 6,
        ILI_DOCKBOTTOM = 7,
        ILI_CHECKMARK = 8,
        ILI_CHECKMARKHI = 9,
    }

    public delegate void InViewItemsChangedEventHandler(object sender, InViewItemsChangedEventArgs e);

    /// <summary>
    /// Valid is 0, so an unset value of this type reads as Valid rather than Unknown.
    /// </summary>
    public enum InputCorrectness
    {
        Valid = 0,
        Invalid = 1,
        Unknown = 2,
    }

    public delegate void ItemRemovedEventHandler(object sender, ItemRemovedEventArgs e);

    public delegate void ItemSelectionChangedExEventHandler(ItemSelectionChangedEventArgs e);

    /// <summary>
    /// These are not flags: Category | Separator is 3, which equals UseItemFont, so values must not
    /// be combined.
    /// </summary>
    public enum ItemStyle
    {
        Normal = 0,
        Category = 1,
        Separator = 2,
        UseItemFont = 3,
        Integral = 4,
    }

    public enum LinkBehavior
    {
        AlwaysUnderline = 0,
        HoverUnderline = 1,
        NeverUnderline = 2,
    }

    public delegate void LinkLabelClickedEventHandler(object sender, LinkLabelClickedEventArgs e);

    public delegate void ListViewCancelEventHandler(object sender, ListViewCancelEventArgs e);

    public delegate void ListViewEditEventHandler(object sender, LabelEditEventArgsEx e);

    public delegate void ListViewEventHandler(object sender, ListViewEventArgs e);

    public delegate void ListViewLoadingChanged(bool loading);

    public delegate bool ListViewPopulated();

    public delegate void NodeAddedEventHandler(object sender, NodeAddedEventArgs e);

    /// <summary>
    /// NoWhere is 0, so a default result means nothing was hit. OnCheckBoxEx is numbered 7, after
    /// OnText, not next to OnCheckBox (2).
    /// </summary>
    public enum ObjectHitTest
    {
        NoWhere = 0,
        OnCollapseExpand = 1,
        OnCheckBox = 2,
        OnRadioButton = 3,
        OnImage = 4,
        OnLink = 5,
        OnText = 6,
        OnCheckBoxEx = 7,
    }

    public delegate void OnInputCompleted(Control inputCtrl, InputCorrectness corr);

    /// <summary>
    /// The numbering differs from CheckBoxState: CheckedDisabled is 2 here but 3 there, and 3 here
    /// is Disabled. Converting between the two enums through int therefore mixes up states.
    /// </summary>
    public enum RadioButtonState
    {
        UnChecked = 0,
        Checked = 1,
        CheckedDisabled = 2,
        Disabled = 3,
        CheckedTriState = 4,
        CheckedTriStateDisabled = 5,
    }

    public delegate void RadioButtonStateChangedEventHandler(object sender, RadioButtonStateChangedEventArgs e);

    public delegate void ScrollTabBtnEventHandler(int scroll);

    public delegate void StringEventHandler(object sender, StringEventArgs e);

    /// <summary>
    /// Font and ImageList fields hold references, so copying this struct yields copies that share
    /// the same Font and ImageList objects. In default(SubitemInfo) every bool is false,
    /// m_imageOffset is 0, the references are null, m_linkColor is Color.Empty, m_stringAlignment
    /// is Near and m_linkBehavior is AlwaysUnderline.
    /// </summary>
    public struct SubitemInfo
    {
        public bool m_antiAliasedText;
        public bool m_centerDraw;
        public bool m_hasRadioButton;
        public bool m_showLines;
        public bool m_lastChild;
        public bool m_root;
        public bool m_hasExpandableSibling;
        public int m_imageOffset;
        public Font m_font;
        public Color m_linkColor;
        public ImageList m_imageList;
        public ImageList m_imageListEx;
        public ImageList m_collapseExpandImageList;
        public ImageList m_checkBoxImageList;
        public ImageList m_radioButtonImageList;
        public StringAlignment m_stringAlignment;
        public LinkBehavior m_linkBehavior;
    }

    public delegate void TLViewChildItemsRemovedEventHandler(object sender, TLViewCancelEventArgs e);

    public delegate void TLViewClickedEventHandler(object sender, TLViewCancelEventArgs e);

    public delegate bool TextBoxExEndEdit(string text, Keys keyData);

    /// <summary>
    /// None is 5, not 0, so an unset value reads as TextBox, not None.
    /// </summary>
    public enum TextBoxType
    {
        TextBox = 0,
        EllipsisTextBox = 1,
        ComboBox = 2,
        TextComboBox = 3,
        AutoSuggestComboBox = 4,
        None = 5,
    }

    public delegate void TreeContextMenuEventHandler(object sender, TreeContextMenuEventArgs e);

    public delegate void VerticallyVisibleNodesChangedEventHandler(object sender, VerticallyVisibleNodesChangedEventArgs e);

    public delegate void ViewChangedEventHandler(object sender);

    public delegate void ViewExAfterOpen();

    public delegate void ViewExBeforeClose();

    public delegate void ViewHiddenEventHandler(ViewEx sender);

    public enum ViewMenuId
    {
        VMI_SLIDE = 0,
        VMI_DOCK = 1,
        VMI_FLOAT = 2,
    }

    public delegate void ViewShownEventHandler(ViewEx sender);
}
