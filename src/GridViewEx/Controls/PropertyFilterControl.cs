/*
 * Provides a filter strip with a label naming the filtered fields, a text box, a column picker
 * button, an optional advanced button and a clear button. It holds a list of property definitions
 * and an IStringPropertyFilter; typed text, picker checks, definition changes and a new filter all
 * end in UpdateFilter. That method enables the control only when definitions exist, sends the
 * names of active, non-hidden definitions with the current text to the string filter, then
 * refreshes the label and the clear button. Subclasses supply definitions and choose active ones
 * through the protected SetPropertyDefinitionsActiveState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using EvteTo.CustomControls.GridViewEx.Data;

namespace EvteTo.CustomControls.GridViewEx.Controls
{
   /// <summary>
   /// Use in any control that gridviewex supports filtering by this control.  Two main steps are involved:
   /// 
   /// 1. Have it hook up to an IStringPropertyFilter
   /// 
   /// 2. Have it hook up to a collection of PropertyDefinition objects that describe what columns are available to be filtered.
   /// 
   /// </summary>
   public class PropertyFilterControl : UserControl
   {
      private IStringPropertyFilter mStringFilter;

      /// <summary>
      /// Readonly and owned by the control; the PropertyDefinitions setter copies into it, and the
      /// getter hands out this live list.
      /// </summary>
      private readonly List<PropertyDefinition> mPropertyDefinitions;

      /// <summary>
      /// Backing delegates for the explicitly implemented events.
      /// </summary>
      private EventHandler mFilterCleared;
      private EventHandler mAdvancedButtonClicked;
      private LabelEx mFilterLabel;
      private System.Windows.Forms.TextBox mFilterTextBox;
      private ButtonEx mAdvancedButton;
      private System.ComponentModel.IContainer components;
      private ButtonEx mPickFilterColumnsButton;
      private ButtonEx mClearButton;
      private FlowLayoutPanel mButtonPanel;
      /// <summary>
      /// The most recent picker menu, kept so it can be disposed when the next one opens or when
      /// the control is disposed.
      /// </summary>
      private MultiCheckContextMenu mPickFilterColumnsMenu;

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
       Browsable(false)]
      public IStringPropertyFilter StringPropertyFilter
      {
         get 
         { 
            return mStringFilter; 
         }
         set 
         { 
            mStringFilter = value; 
            UpdateFilter(); 
         }
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
      Browsable(false)]
      public ICollection<PropertyDefinition> PropertyDefinitions
      {
         get
         {
            return mPropertyDefinitions;
         }
         // Null or an empty collection leaves the list empty, which makes UpdateFilter disable the
         // control.
         set
         {
            mPropertyDefinitions.Clear();
            if (value != null && value.Count > 0)
            {
               mPropertyDefinitions.AddRange(value);
            }
            UpdateFilter();
         }
      }

      /// <summary>
      /// Shows a separate button that can be used to display advanced filter options.
      /// </summary>
      [DefaultValue(false)]
      public bool ShowAdvancedFilterButton
      {
         get
         {
            return mAdvancedButton.Visible;
         }
         // The clear button's enabled state and the button panel width both depend on this
         // button's visibility, so both are recomputed on a change.
         set
         {
            if (mAdvancedButton.Visible != value)
            {
               mAdvancedButton.Visible = value;
               AdvancedFilterVisibilityChanged();
            }
         }
      }

      public event EventHandler FilterCleared
      {
         add { mFilterCleared += value; }
         remove { mFilterCleared -= value; }
      }

      public event EventHandler AdvancedButtonClicked
      {
         add { mAdvancedButtonClicked += value; }
         remove { mAdvancedButtonClicked -= value; }
      }

      public PropertyFilterControl()
      {
         mPropertyDefinitions = new List<PropertyDefinition>();
         InitializeComponent();
         // Disabled until definitions arrive; UpdateButtonPanelSize runs after InitializeComponent
         // because it reads the child sizes applied from resources.
         this.Enabled = false;
         UpdateButtonPanelSize();
      }

      protected override void OnBackColorChanged(EventArgs e)
      {
         base.OnBackColorChanged(e);
         mPickFilterColumnsButton.BackColor = BackColor;
      }

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);

         if (!DesignMode)
         {
            mAdvancedButton.SetTextOptions();
            mClearButton.SetTextOptions();
         }
      }

      public void ActivatePropertyDefinitions(IEnumerable<PropertyDefinition> propDefs)
      {
         SetPropertyDefinitionsActiveState(propDefs, true);
      }

      public void DeactivatePropertyDefinitions(IEnumerable<PropertyDefinition> propDefs)
      {
         SetPropertyDefinitionsActiveState(propDefs, false);
      }

      /// <summary>
      /// Emptying the text raises TextChanged when it held text, which runs UpdateFilter, so the
      /// string filter already has the empty text when FilterCleared fires.
      /// </summary>
      public void Clear()
      {
         mFilterTextBox.Text = "";
         SetFilterLabelText();
         if (mFilterCleared != null)
         {
            this.mFilterCleared(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Definitions not in the list are skipped, and UpdateFilter runs once after the whole batch.
      /// </summary>
      protected void SetPropertyDefinitionsActiveState(IEnumerable<PropertyDefinition> propDefs, bool active)
      {
         int theIndex;
         foreach (PropertyDefinition pd in propDefs)
         {
            theIndex = mPropertyDefinitions.IndexOf(pd);
            if (theIndex >= 0)
            {
               mPropertyDefinitions[theIndex].IsActive = active;
            }
         }
         UpdateFilter();
      }

      protected void UpdateFilter()
      {
         // Skips all work once disposal has begun, since it touches child controls.
         if (this.Disposing || this.IsDisposed)
         {
            return;
         }

         this.Enabled = mPropertyDefinitions.Count > 0;

         // Example: with A active, B active but hidden, C inactive and text "x", SetFilter
         // receives the names ["A"] and "x". The call is made even with empty text or no names.
         if (mStringFilter != null)
         {
            List<string> fieldNames = new List<string>();
            foreach (PropertyDefinition pd in mPropertyDefinitions)
            {
               if (pd.IsActive && !pd.IsHidden)
               {
                  fieldNames.Add(pd.PropertyName);
               }
            }
            mStringFilter.SetFilter(fieldNames.ToArray(), mFilterTextBox.Text);
         }

         SetFilterLabelText();
         UpdateClearButtonState();
      }

      /// <summary>
      /// Definitions with a blank display name are left out of the label. With one name the simple
      /// format is used; with none the label stays empty. For A, B, C the loop builds "A, " then
      /// "A, B" with no comma before the last name, and the last pass formats the multiple pattern
      /// with "A, B" and "C".
      /// </summary>
      private void SetFilterLabelText()
      {
         mFilterLabel.Text = "";

         List<PropertyDefinition> pdActive = new List<PropertyDefinition>();
         foreach (PropertyDefinition pd in mPropertyDefinitions)
         {
            if (pd.PropertyDisplayName.Trim() != string.Empty && pd.IsActive && !pd.IsHidden)
            {
                  pdActive.Add(pd);
            }
         }

         if (pdActive.Count == 1)
         {
            mFilterLabel.Text = string.Format(Resource.FilterControl_Format_Simple, pdActive[0].PropertyDisplayName);
         }
         else
         {
            int i = 0;
            foreach (PropertyDefinition pd in pdActive)
            {
               if (i == pdActive.Count - 1)
               {
                  mFilterLabel.Text = string.Format(Resource.FilterControl_Format_Multiple, mFilterLabel.Text, pd.PropertyDisplayName);
               }
               else
               {
                  mFilterLabel.Text += pd.PropertyDisplayName;
                  if (i != pdActive.Count - 2)
                  {
                     mFilterLabel.Text += ", ";
                  }
               }
               i++;
            }
         }
      }

      private void DisplayPickFilterColumnsContextMenu()
      {
         // create the context menu; the one of the previous press has closed, so it is disposed
         if (mPickFilterColumnsMenu != null)
         {
            mPickFilterColumnsMenu.Dispose();
         }
         MultiCheckContextMenu menu = new MultiCheckContextMenu();
         mPickFilterColumnsMenu = menu;
         ToolStripMenuItem toolStripMenuItem;
         // Hidden definitions get no item; each item carries its definition in Tag so the checked
         // handler can update it directly.
         foreach (PropertyDefinition pd in mPropertyDefinitions)
         {
            if (!pd.IsHidden)
            {
               toolStripMenuItem = new ToolStripMenuItem(pd.PropertyDisplayName, pd.PropertyIcon);
               toolStripMenuItem.Checked = pd.IsActive;
               toolStripMenuItem.CheckOnClick = true;
               toolStripMenuItem.CheckedChanged += PropertyDefinitionItem_CheckedChanged;
               toolStripMenuItem.Tag = pd;
               menu.Items.Add(toolStripMenuItem);
            }
         }

         // Left and Bottom are in the parent's client coordinates, so the point below the button
         // is converted through the parent before the menu is shown.
         Point loc = new Point(mPickFilterColumnsButton.Left, mPickFilterColumnsButton.Bottom);
         Point pt = mPickFilterColumnsButton.Parent.PointToScreen(loc);
         menu.Show(pt);
      }

      private void AdvancedFilterVisibilityChanged()
      {
         UpdateButtonPanelSize();
         UpdateClearButtonState();
      }

      private void UpdateClearButtonState()
      {
         mClearButton.Enabled = mFilterTextBox.Text.Length > 0 || mAdvancedButton.Visible;
      }

      /// <summary>
      /// Example: picker 24 wide, text box 150 and clear button 60, each with 6 pixels of
      /// horizontal margin and the advanced button hidden, gives 30 + 156 + 66 = 252.
      /// </summary>
      private void UpdateButtonPanelSize()
      {
         int w = 0;
         w += mPickFilterColumnsButton.Margin.Horizontal + mPickFilterColumnsButton.Width;
         w += this.mFilterTextBox.Margin.Horizontal + mFilterTextBox.Width;
         if (mAdvancedButton.Visible)
         {
            w += mAdvancedButton.Margin.Horizontal + mAdvancedButton.Width;
         }
         w += mClearButton.Margin.Horizontal + mClearButton.Width;

         mButtonPanel.Width = w;
      }

      protected virtual void OnClearButtonClicked(object sender, EventArgs e)
      {
         Clear();
      }

      protected virtual void OnAdvancedButtonClick(object sender, EventArgs e)
      {
         // The sender passed on is this control, not the button.
         if (mAdvancedButtonClicked != null)
         {
            mAdvancedButtonClicked(this, e);
         }
      }

      private void OnFilterTextBoxTextChanged(object sender, EventArgs e)
      {
         UpdateFilter();
      }

      private void PickFilterColumnsButton_MouseDown(object sender, MouseEventArgs e)
      {
         // No menu is shown while there are no definitions to pick from.
         if (mPropertyDefinitions.Count == 0)
         {
            return;
         }

         // ButtonEx control has its own notions of how to go from Down -> Over states.  
         // This imposition means that the button actually appears to still be "focused" 
         // when it has released capture
         mPickFilterColumnsButton.Capture = false;
         DisplayPickFilterColumnsContextMenu();
      }

      private void PropertyDefinitionItem_CheckedChanged(object sender, EventArgs e)
      {
         ToolStripMenuItem item = (ToolStripMenuItem)sender;
         PropertyDefinition pd = (PropertyDefinition)item.Tag;
         // The Tag holds the same instance as the list, so setting IsActive here changes the
         // control's own definition.
         pd.IsActive = item.Checked;
         UpdateFilter();
         // force redraw of text label (show selected fields)
         Invalidate();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         // Disposes the last picker menu as well as the designer components.
         if (disposing && mPickFilterColumnsMenu != null)
         {
            mPickFilterColumnsMenu.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code
      /// <summary>
      /// Designer-built layout: sizes, text and positions come from the control's resources through
      /// ApplyResources, and the label panel is held only by the control's Controls collection.
      /// </summary>
      private void InitializeComponent()
      {
         System.Windows.Forms.Panel panel;
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyFilterControl));
         this.mButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
         this.mFilterTextBox = new System.Windows.Forms.TextBox();
         this.mPickFilterColumnsButton = new ButtonEx();
         this.mAdvancedButton = new ButtonEx();
         this.mClearButton = new ButtonEx();
         this.mFilterLabel = new LabelEx();
         panel = new System.Windows.Forms.Panel();
         panel.SuspendLayout();
         this.mButtonPanel.SuspendLayout();
         this.SuspendLayout();
         // 
         // sLabelPanel
         // 
         panel.Controls.Add(this.mFilterLabel);
         resources.ApplyResources(panel, "sLabelPanel");
         panel.Name = "sLabelPanel";
         // 
         // mButtonPanel
         // 
         this.mButtonPanel.Controls.Add(this.mPickFilterColumnsButton);
         this.mButtonPanel.Controls.Add(this.mFilterTextBox);
         this.mButtonPanel.Controls.Add(this.mAdvancedButton);
         this.mButtonPanel.Controls.Add(this.mClearButton);
         resources.ApplyResources(this.mButtonPanel, "mButtonPanel");
         this.mButtonPanel.Name = "mButtonPanel";
         // 
         // mFilterTextBox
         // 
         resources.ApplyResources(this.mFilterTextBox, "mFilterTextBox");
         this.mFilterTextBox.Name = "mFilterTextBox";
         this.mFilterTextBox.TextChanged += new System.EventHandler(this.OnFilterTextBoxTextChanged);
         // 
         // mPickFilterColumnsButton
         // 
         this.mPickFilterColumnsButton.AcceptButton = true;
         this.mPickFilterColumnsButton.AntiAliasedText = false;
         this.mPickFilterColumnsButton.AutoArrange = false;
         this.mPickFilterColumnsButton.BackgroundImageEx = null;
         this.mPickFilterColumnsButton.BorderColor = System.Drawing.SystemColors.ControlDark;
         this.mPickFilterColumnsButton.ButtonTextOptions = ButtonTextOptions.TextOnBottom;
         this.mPickFilterColumnsButton.DownArrowImage = ((System.Drawing.Bitmap)(resources.GetObject("mPickFilterColumnsButton.DownArrowImage")));
         this.mPickFilterColumnsButton.DownStateColor = System.Drawing.SystemColors.Control;
         this.mPickFilterColumnsButton.DropDownHitTestAll = false;
         this.mPickFilterColumnsButton.DXRgn = 0;
         this.mPickFilterColumnsButton.GapBorder = 4;
         this.mPickFilterColumnsButton.GapEx = 0;
         this.mPickFilterColumnsButton.GapParent = 0;
         this.mPickFilterColumnsButton.GroupID = 0;
         this.mPickFilterColumnsButton.HasBorder = true;
         this.mPickFilterColumnsButton.HasRaisedBorder = false;
         this.mPickFilterColumnsButton.HasSeparator = false;
         this.mPickFilterColumnsButton.HasText = true;
         this.mPickFilterColumnsButton.ID = "ColumnSelection";
         this.mPickFilterColumnsButton.ImageCount = 0;
         this.mPickFilterColumnsButton.ImageResid = null;
         resources.ApplyResources(this.mPickFilterColumnsButton, "mPickFilterColumnsButton");
         this.mPickFilterColumnsButton.Name = "mPickFilterColumnsButton";
         this.mPickFilterColumnsButton.NormalStateColor = System.Drawing.SystemColors.ControlDark;
         this.mPickFilterColumnsButton.RgnStyle = ButtonRgnStyle.Normal;
         this.mPickFilterColumnsButton.State = ButtonState.Normal;
         this.mPickFilterColumnsButton.Style = ButtonStyle.DropDown;
         this.mPickFilterColumnsButton.StyleEx = 0L;
         this.mPickFilterColumnsButton.TabStyleButton = false;
         this.mPickFilterColumnsButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
         this.mPickFilterColumnsButton.TextDownStateColor = System.Drawing.SystemColors.ControlText;
         this.mPickFilterColumnsButton.TextOnRight = false;
         this.mPickFilterColumnsButton.TextOverStateColor = System.Drawing.SystemColors.ControlText;
         this.mPickFilterColumnsButton.Tooltip = "Filter on";
         this.mPickFilterColumnsButton.TransparentColor = System.Drawing.Color.White;
         this.mPickFilterColumnsButton.UseAlphaOnMouseOver = false;
         this.mPickFilterColumnsButton.UseVisualStyleBackColor = true;
         this.mPickFilterColumnsButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PickFilterColumnsButton_MouseDown);
         // 
         // mAdvancedButton
         // 
         this.mAdvancedButton.AcceptButton = true;
         this.mAdvancedButton.AntiAliasedText = false;
         this.mAdvancedButton.AutoArrange = false;
         this.mAdvancedButton.BackgroundImageEx = null;
         this.mAdvancedButton.BorderColor = System.Drawing.SystemColors.ControlDark;
         this.mAdvancedButton.ButtonTextOptions = ButtonTextOptions.ShowTextOnly;
         this.mAdvancedButton.DownArrowImage = null;
         this.mAdvancedButton.DownStateColor = System.Drawing.SystemColors.Control;
         this.mAdvancedButton.DropDownHitTestAll = false;
         this.mAdvancedButton.DXRgn = 0;
         this.mAdvancedButton.GapBorder = 4;
         this.mAdvancedButton.GapEx = 0;
         this.mAdvancedButton.GapParent = 0;
         this.mAdvancedButton.GroupID = 0;
         this.mAdvancedButton.HasBorder = true;
         this.mAdvancedButton.HasRaisedBorder = false;
         this.mAdvancedButton.HasSeparator = false;
         this.mAdvancedButton.HasText = true;
         this.mAdvancedButton.ID = "Advanced";
         this.mAdvancedButton.ImageCount = 0;
         this.mAdvancedButton.ImageResid = null;
         resources.ApplyResources(this.mAdvancedButton, "mAdvancedButton");
         this.mAdvancedButton.Name = "mAdvancedButton";
         this.mAdvancedButton.NormalStateColor = System.Drawing.SystemColors.ControlDark;
         this.mAdvancedButton.RgnStyle = ButtonRgnStyle.Normal;
         this.mAdvancedButton.State = ButtonState.Normal;
         this.mAdvancedButton.Style = ButtonStyle.Normal;
         this.mAdvancedButton.StyleEx = 0L;
         this.mAdvancedButton.TabStyleButton = false;
         this.mAdvancedButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
         this.mAdvancedButton.TextDownStateColor = System.Drawing.SystemColors.ControlText;
         this.mAdvancedButton.TextOnRight = false;
         this.mAdvancedButton.TextOverStateColor = System.Drawing.SystemColors.ControlText;
         this.mAdvancedButton.Tooltip = "Advanced filter";
         this.mAdvancedButton.TransparentColor = System.Drawing.Color.Empty;
         this.mAdvancedButton.UseAlphaOnMouseOver = false;
         this.mAdvancedButton.Click += new System.EventHandler(this.OnAdvancedButtonClick);
         // 
         // mClearButton
         // 
         this.mClearButton.AcceptButton = true;
         this.mClearButton.AntiAliasedText = false;
         this.mClearButton.AutoArrange = false;
         this.mClearButton.BackgroundImageEx = null;
         this.mClearButton.BorderColor = System.Drawing.SystemColors.ControlDark;
         this.mClearButton.ButtonTextOptions = ButtonTextOptions.ShowTextOnly;
         this.mClearButton.DownArrowImage = null;
         this.mClearButton.DownStateColor = System.Drawing.SystemColors.Control;
         this.mClearButton.DropDownHitTestAll = false;
         this.mClearButton.DXRgn = 0;
         resources.ApplyResources(this.mClearButton, "mClearButton");
         this.mClearButton.GapBorder = 4;
         this.mClearButton.GapEx = 0;
         this.mClearButton.GapParent = 0;
         this.mClearButton.GroupID = 0;
         this.mClearButton.HasBorder = true;
         this.mClearButton.HasRaisedBorder = false;
         this.mClearButton.HasSeparator = false;
         this.mClearButton.HasText = true;
         this.mClearButton.ID = "Clear";
         this.mClearButton.ImageCount = 0;
         this.mClearButton.ImageResid = null;
         this.mClearButton.Name = "mClearButton";
         this.mClearButton.NormalStateColor = System.Drawing.SystemColors.ControlDark;
         this.mClearButton.RgnStyle = ButtonRgnStyle.Normal;
         this.mClearButton.State = ButtonState.Normal;
         this.mClearButton.Style = ButtonStyle.Normal;
         this.mClearButton.StyleEx = 0L;
         this.mClearButton.TabStyleButton = false;
         this.mClearButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
         this.mClearButton.TextDownStateColor = System.Drawing.SystemColors.ControlText;
         this.mClearButton.TextOnRight = false;
         this.mClearButton.TextOverStateColor = System.Drawing.SystemColors.ControlText;
         this.mClearButton.Tooltip = "Clear filtering";
         this.mClearButton.TransparentColor = System.Drawing.Color.Empty;
         this.mClearButton.UseAlphaOnMouseOver = false;
         this.mClearButton.Click += new System.EventHandler(this.OnClearButtonClicked);
         // 
         // mFilterLabel
         // 
         this.mFilterLabel.AntiAliasedText = false;
         resources.ApplyResources(this.mFilterLabel, "mFilterLabel");
         this.mFilterLabel.Name = "mFilterLabel";
         // 
         // PropertyFilterControl
         // 
         this.Controls.Add(panel);
         this.Controls.Add(this.mButtonPanel);
         this.Name = "PropertyFilterControl";
         resources.ApplyResources(this, "$this");
         panel.ResumeLayout(false);
         this.mButtonPanel.ResumeLayout(false);
         this.mButtonPanel.PerformLayout();
         this.ResumeLayout(false);

      }
      #endregion
   }
}
