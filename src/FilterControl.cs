/*
 * Provides a filter bar for a ListViewEx, made of a label, a text box, a column-selection
 * drop-down button and a clear button. Editing keys in the text box start a countdown on m_timer,
 * and the timer stops itself on its first tick. When that tick fires, or when Return is pressed,
 * DoFilterFromTextBox passes the text and m_filterColumns to the list view, or resets the list
 * once the text is empty. The same m_filterColumns collection drives the label wording, the
 * checkmarks in both column menus and the filter call. m_listView must be assigned before any
 * filtering or menu is shown, because those paths use it directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using EvteTo.CustomControls.Localization;

namespace EvteTo.CustomControls
{
	public class FilterControl : ViewEx
	{
      private LabelEx m_filterLabel;
      private ButtonEx m_columnSelectionButton;
      private TextBox m_filterTextBox;
      /// <summary>
      /// Columns the filter text is matched against. Menu code matches these by reference against
      /// entries of the list view's ColumnsEx.
      /// </summary>
      private ColumnHeaderCollection m_filterColumns;
      /// <summary>
      /// Stays null until the ListView property is first set with a non-null value.
      /// </summary>
      private ListViewEx m_listView;
      private ButtonEx m_clearButton;
      /// <summary>
      /// Can be set to null by OnTimerDisposed or the catch blocks; the timer helpers then rebuild
      /// it through CreateTimer.
      /// </summary>
      private Timer m_timer;
      /// <summary>
      /// Environment.TickCount taken when the current countdown started, or 0 when no countdown is
      /// pending.
      /// </summary>
      private int m_tickCountStart;
      /// <summary>
      /// Raised by the Hide menu item with no arguments.
      /// </summary>
      public event FilterCtrlHide HideControl;      
      
      /// <summary>
      /// Nearly every property is read from the resource set under "&lt;field&gt;.&lt;Property&gt;"
      /// keys. The tooltips set here are replaced by localized ones in the constructor. The KeyUp
      /// hookup is the only route from typing to filtering.
      /// </summary>
      private void InitializeComponent()
      {
          System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FilterControl));
          this.m_filterLabel = new EvteTo.CustomControls.LabelEx();
          this.m_columnSelectionButton = new EvteTo.CustomControls.ButtonEx();
          this.m_filterTextBox = new System.Windows.Forms.TextBox();
          this.m_clearButton = new EvteTo.CustomControls.ButtonEx();
          this.SuspendLayout();
          // 
          // m_filterLabel
          // 
          this.m_filterLabel.AccessibleDescription = resources.GetString("m_filterLabel.AccessibleDescription");
          this.m_filterLabel.AccessibleName = resources.GetString("m_filterLabel.AccessibleName");
          this.m_filterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_filterLabel.Anchor")));
          this.m_filterLabel.AntiAliasedText = false;
          this.m_filterLabel.AutoSize = ((bool)(resources.GetObject("m_filterLabel.AutoSize")));
          this.m_filterLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_filterLabel.Dock")));
          this.m_filterLabel.Enabled = ((bool)(resources.GetObject("m_filterLabel.Enabled")));
          this.m_filterLabel.Font = ((System.Drawing.Font)(resources.GetObject("m_filterLabel.Font")));
          this.m_filterLabel.Image = ((System.Drawing.Image)(resources.GetObject("m_filterLabel.Image")));
          this.m_filterLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_filterLabel.ImageAlign")));
          this.m_filterLabel.ImageIndex = ((int)(resources.GetObject("m_filterLabel.ImageIndex")));
          this.m_filterLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_filterLabel.ImeMode")));
          this.m_filterLabel.Location = ((System.Drawing.Point)(resources.GetObject("m_filterLabel.Location")));
          this.m_filterLabel.Name = "m_filterLabel";
          this.m_filterLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_filterLabel.RightToLeft")));
          this.m_filterLabel.Size = ((System.Drawing.Size)(resources.GetObject("m_filterLabel.Size")));
          this.m_filterLabel.TabIndex = ((int)(resources.GetObject("m_filterLabel.TabIndex")));
          this.m_filterLabel.Text = resources.GetString("m_filterLabel.Text");
          this.m_filterLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_filterLabel.TextAlign")));
          this.m_filterLabel.Visible = ((bool)(resources.GetObject("m_filterLabel.Visible")));
          // 
          // m_columnSelectionButton
          // 
          this.m_columnSelectionButton.AcceptButton = true;
          this.m_columnSelectionButton.AccessibleDescription = resources.GetString("m_columnSelectionButton.AccessibleDescription");
          this.m_columnSelectionButton.AccessibleName = resources.GetString("m_columnSelectionButton.AccessibleName");
          this.m_columnSelectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_columnSelectionButton.Anchor")));
          this.m_columnSelectionButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonMenu;
          this.m_columnSelectionButton.AntiAliasedText = false;
          this.m_columnSelectionButton.AutoArrange = false;
          this.m_columnSelectionButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_columnSelectionButton.BackgroundImage")));
          this.m_columnSelectionButton.BackgroundImageEx = null;
          this.m_columnSelectionButton.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.m_columnSelectionButton.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.TextOnBottom;
          this.m_columnSelectionButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_columnSelectionButton.Dock")));
          this.m_columnSelectionButton.DownArrowImage = ((System.Drawing.Bitmap)(resources.GetObject("m_columnSelectionButton.DownArrowImage")));
          this.m_columnSelectionButton.DownStateColor = System.Drawing.SystemColors.Control;
          this.m_columnSelectionButton.DXRgn = 0;
          this.m_columnSelectionButton.Enabled = ((bool)(resources.GetObject("m_columnSelectionButton.Enabled")));
          this.m_columnSelectionButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("m_columnSelectionButton.FlatStyle")));
          this.m_columnSelectionButton.Font = ((System.Drawing.Font)(resources.GetObject("m_columnSelectionButton.Font")));
          this.m_columnSelectionButton.GapBorder = 4;
          this.m_columnSelectionButton.GapEx = 0;
          this.m_columnSelectionButton.GapParent = 0;
          this.m_columnSelectionButton.GroupID = 0;
          this.m_columnSelectionButton.HasBorder = true;
          this.m_columnSelectionButton.HasSeparator = false;
          this.m_columnSelectionButton.HasText = true;
          this.m_columnSelectionButton.ID = "ColumnSelection";
          this.m_columnSelectionButton.Image = ((System.Drawing.Image)(resources.GetObject("m_columnSelectionButton.Image")));
          this.m_columnSelectionButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_columnSelectionButton.ImageAlign")));
          this.m_columnSelectionButton.ImageCount = 0;
          this.m_columnSelectionButton.ImageIndex = ((int)(resources.GetObject("m_columnSelectionButton.ImageIndex")));
          this.m_columnSelectionButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_columnSelectionButton.ImeMode")));
          this.m_columnSelectionButton.Location = ((System.Drawing.Point)(resources.GetObject("m_columnSelectionButton.Location")));
          this.m_columnSelectionButton.Name = "m_columnSelectionButton";
          this.m_columnSelectionButton.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.m_columnSelectionButton.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Normal;
          this.m_columnSelectionButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_columnSelectionButton.RightToLeft")));
          this.m_columnSelectionButton.Size = ((System.Drawing.Size)(resources.GetObject("m_columnSelectionButton.Size")));
          this.m_columnSelectionButton.State = EvteTo.CustomControls.ButtonState.Normal;          
          this.m_columnSelectionButton.Style = EvteTo.CustomControls.ButtonStyle.DropDown;
          this.m_columnSelectionButton.StyleEx = ((long)(0));
          this.m_columnSelectionButton.TabIndex = ((int)(resources.GetObject("m_columnSelectionButton.TabIndex")));
          this.m_columnSelectionButton.TabStyleButton = false;
          this.m_columnSelectionButton.Text = resources.GetString("m_columnSelectionButton.Text");
          this.m_columnSelectionButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_columnSelectionButton.TextAlign")));
          this.m_columnSelectionButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.m_columnSelectionButton.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.m_columnSelectionButton.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.m_columnSelectionButton.Tooltip = "Filter on";
          this.m_columnSelectionButton.TransparentColor = System.Drawing.Color.Empty;
          this.m_columnSelectionButton.UseAlphaOnMouseOver = false;
          this.m_columnSelectionButton.Visible = ((bool)(resources.GetObject("m_columnSelectionButton.Visible")));
          // 
          // m_filterTextBox
          // 
          this.m_filterTextBox.AccessibleDescription = resources.GetString("m_filterTextBox.AccessibleDescription");
          this.m_filterTextBox.AccessibleName = resources.GetString("m_filterTextBox.AccessibleName");
          this.m_filterTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_filterTextBox.Anchor")));
          this.m_filterTextBox.AutoSize = ((bool)(resources.GetObject("m_filterTextBox.AutoSize")));
          this.m_filterTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_filterTextBox.BackgroundImage")));
          this.m_filterTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_filterTextBox.Dock")));
          this.m_filterTextBox.Enabled = ((bool)(resources.GetObject("m_filterTextBox.Enabled")));
          this.m_filterTextBox.Font = ((System.Drawing.Font)(resources.GetObject("m_filterTextBox.Font")));
          this.m_filterTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_filterTextBox.ImeMode")));
          this.m_filterTextBox.Location = ((System.Drawing.Point)(resources.GetObject("m_filterTextBox.Location")));
          this.m_filterTextBox.MaxLength = ((int)(resources.GetObject("m_filterTextBox.MaxLength")));
          this.m_filterTextBox.Multiline = ((bool)(resources.GetObject("m_filterTextBox.Multiline")));
          this.m_filterTextBox.Name = "m_filterTextBox";
          this.m_filterTextBox.PasswordChar = ((char)(resources.GetObject("m_filterTextBox.PasswordChar")));
          this.m_filterTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_filterTextBox.RightToLeft")));
          this.m_filterTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("m_filterTextBox.ScrollBars")));
          this.m_filterTextBox.Size = ((System.Drawing.Size)(resources.GetObject("m_filterTextBox.Size")));
          this.m_filterTextBox.TabIndex = ((int)(resources.GetObject("m_filterTextBox.TabIndex")));
          this.m_filterTextBox.Text = resources.GetString("m_filterTextBox.Text");
          this.m_filterTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("m_filterTextBox.TextAlign")));
          this.m_filterTextBox.Visible = ((bool)(resources.GetObject("m_filterTextBox.Visible")));
          this.m_filterTextBox.WordWrap = ((bool)(resources.GetObject("m_filterTextBox.WordWrap")));
          this.m_filterTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnFilterTextBoxKeyUp);
          // 
          // m_clearButton
          // 
          this.m_clearButton.AcceptButton = true;
          this.m_clearButton.AccessibleDescription = resources.GetString("m_clearButton.AccessibleDescription");
          this.m_clearButton.AccessibleName = resources.GetString("m_clearButton.AccessibleName");
          this.m_clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("m_clearButton.Anchor")));
          this.m_clearButton.AntiAliasedText = false;
          this.m_clearButton.AutoArrange = false;
          this.m_clearButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("m_clearButton.BackgroundImage")));
          this.m_clearButton.BackgroundImageEx = null;
          this.m_clearButton.BorderColor = System.Drawing.SystemColors.ControlDark;
          this.m_clearButton.ButtonTextOptions = EvteTo.CustomControls.ButtonTextOptions.ShowTextOnly;
          this.m_clearButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("m_clearButton.Dock")));
          this.m_clearButton.DownArrowImage = null;
          this.m_clearButton.DownStateColor = System.Drawing.SystemColors.Control;
          this.m_clearButton.DXRgn = 0;
          this.m_clearButton.Enabled = ((bool)(resources.GetObject("m_clearButton.Enabled")));
          this.m_clearButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("m_clearButton.FlatStyle")));
          this.m_clearButton.Font = ((System.Drawing.Font)(resources.GetObject("m_clearButton.Font")));
          this.m_clearButton.GapBorder = 4;
          this.m_clearButton.GapEx = 0;
          this.m_clearButton.GapParent = 0;
          this.m_clearButton.GroupID = 0;
          this.m_clearButton.HasBorder = true;
          this.m_clearButton.HasSeparator = false;
          this.m_clearButton.HasText = true;          
          this.m_clearButton.ID = "Clear";
          this.m_clearButton.Image = ((System.Drawing.Image)(resources.GetObject("m_clearButton.Image")));
          this.m_clearButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_clearButton.ImageAlign")));
          this.m_clearButton.ImageCount = 0;
          this.m_clearButton.ImageIndex = ((int)(resources.GetObject("m_clearButton.ImageIndex")));
          this.m_clearButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("m_clearButton.ImeMode")));
          this.m_clearButton.Location = ((System.Drawing.Point)(resources.GetObject("m_clearButton.Location")));
          this.m_clearButton.Name = "m_clearButton";
          this.m_clearButton.NormalStateColor = System.Drawing.SystemColors.ControlDark;
          this.m_clearButton.RgnStyle = EvteTo.CustomControls.ButtonRgnStyle.Normal;
          this.m_clearButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("m_clearButton.RightToLeft")));
          this.m_clearButton.Size = ((System.Drawing.Size)(resources.GetObject("m_clearButton.Size")));
          this.m_clearButton.State = EvteTo.CustomControls.ButtonState.Normal;
          this.m_clearButton.Style = EvteTo.CustomControls.ButtonStyle.Normal;
          this.m_clearButton.StyleEx = ((long)(0));
          this.m_clearButton.TabIndex = ((int)(resources.GetObject("m_clearButton.TabIndex")));
          this.m_clearButton.TabStyleButton = false;
          this.m_clearButton.Text = resources.GetString("m_clearButton.Text");
          this.m_clearButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("m_clearButton.TextAlign")));
          this.m_clearButton.TextDisableStateColor = System.Drawing.SystemColors.GrayText;
          this.m_clearButton.TextDownStateColor = System.Drawing.SystemColors.ControlText;
          this.m_clearButton.TextOverStateColor = System.Drawing.SystemColors.ControlText;
          this.m_clearButton.Tooltip = "Clear filtering";
          this.m_clearButton.TransparentColor = System.Drawing.Color.Empty;
          this.m_clearButton.UseAlphaOnMouseOver = false;
          this.m_clearButton.Visible = ((bool)(resources.GetObject("m_clearButton.Visible")));          
          // 
          // FilterControl
          // 
          this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
          this.AccessibleName = resources.GetString("$this.AccessibleName");
          this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
          this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
          this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
          this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));          
          this.Buttons.Add(this.m_columnSelectionButton);
          this.Buttons.Add(this.m_clearButton);
          this.Controls.Add(this.m_filterLabel);
          this.Controls.Add(this.m_filterTextBox);
          this.Controls.Add(this.m_columnSelectionButton);
          this.Controls.Add(this.m_clearButton);
          this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
          this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
          this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
          this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
          this.Name = "FilterControl";
          this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
          this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
          this.ResumeLayout(false);
      }

      /// <summary>
      /// Updated only when non-empty text is applied, so after a clear it still holds the last
      /// applied text.
      /// </summary>
      private String m_filterText = string.Empty;
      /// <summary>
      /// Used both as the timer interval in milliseconds and as the typing-pause window in
      /// OnFilterTextBoxKeyUp. Changing it after CreateTimer affects only the key check.
      /// </summary>
      private int m_interval = 1000;
      /// <summary>
      /// Decides whether the context menu gets a separator and a Hide item.
      /// </summary>
      private bool m_canHide = true;

      public FilterControl()
      {
         // Must run first, because the lines below use the controls it creates and the Height it
         // loads.
         InitializeComponent();
         
         //Init localized strings
         m_columnSelectionButton.Tooltip = Resource.GetString("FilterControl.FilterOn");
         m_clearButton.Tooltip = Resource.GetString("FilterControl.ClearFilter");
         
         //Init Clear button
         m_clearButton.State = EvteTo.CustomControls.ButtonState.Disable;
         m_clearButton.SetTextOptions();
         // Centres the clear button vertically in the bar. For example, a Height of 30 and a
         // button height of 22 give Y = 4.
         m_clearButton.Location = new Point(m_clearButton.Location.X, (this.Height - m_clearButton.Height)/2);

         // Starts empty, so the label and menu code can iterate it before any columns are chosen.
         m_filterColumns = new ColumnHeaderCollection();

         CreateTimer();
      }

      protected override void Dispose(bool disposing)
      {
         if(disposing)
         {
            // Passing true keeps StopTimer from building a replacement timer during teardown.
            StopTimer(disposing);
         }
         base.Dispose(disposing);
      }

      public TextBox FilterTextBox
      {
          get
          {
              return this.m_filterTextBox;
          }

      }

      /// <summary>
      /// Each call replaces m_timer with a new instance and wires its Tick and Disposed handlers.
      /// </summary>
      public void CreateTimer()
      {
         m_timer = new Timer();
         m_timer.Interval = this.m_interval;
         m_timer.Tick += new EventHandler(OnTimer);
         m_timer.Disposed += new EventHandler(OnTimerDisposed);         
      }

      /// <summary>
      /// Builds the timer lazily if needed. If reading Enabled throws, it nulls the timer so a
      /// later call rebuilds it, and it reports false.
      /// </summary>
      public bool TimerEnabled()
      {
         if (m_timer == null)
         {
            CreateTimer();
         }
         
         bool enabled = false;
      
         try
         {
            enabled = m_timer.Enabled;
         }
         catch
         {
            m_timer = null;
         }

         return enabled;

      }

      /// <summary>
      /// Uses the same lazy-create and null-on-exception pattern as TimerEnabled.
      /// </summary>
      public void TimerStart()
      {
         if (m_timer == null)
         {
            CreateTimer();
         }

         try
         {
            m_timer.Start();
         }
         catch
         {
            m_timer = null;
         }
      }

      public ListViewEx ListView
      {
         get { return this.m_listView; }
         // Null is ignored, so once a list view is attached it cannot be detached through this
         // property.
         set 
         { 
            if(value != null) 
            {
               this.m_listView = value; 
            }
         }
      }

      public ColumnHeaderCollection FilterColumns 
      {
         get { return this.m_filterColumns; }
         // Replaces the collection reference as given, with no null check and no label refresh.
         set { this.m_filterColumns = value;}
      }

      public String FilterText
      {
         get { return this.m_filterText; }
      }

      public bool CanHide
      {
         get { return this.m_canHide; }
         set { this.m_canHide = value; }
      }

      /// <summary>
      /// Copies only columns whose CanShowHide is true into the control's own collection, keeping
      /// no reference to the caller's collection, then rebuilds the label.
      /// </summary>
      public void SetFilterLabelText(ColumnHeaderCollection filterColumns)
      {
         this.m_filterColumns.Clear(); //Clear existing columns

         //Add new columns
         for (int i = 0; i < filterColumns.Count; i++)
         {                         
            if(filterColumns[i].CanShowHide)
            {
               this.m_filterColumns.Add(filterColumns[i]);
            }            
         }
        
         SetFilterLabelText();
      }

      /// <summary>
      /// One column uses the Contains format. With several columns the names are joined with the
      /// Comma string, but no comma goes before the last name, which OrContains combines with the
      /// rest. For A, B, C the loop builds "A&lt;comma&gt;B", then formats it with "C". Zero
      /// columns leave the label empty.
      /// </summary>
      public void SetFilterLabelText()
      {
         if (m_filterColumns.Count == 1)
         {
            m_filterLabel.Text = string.Format(Localization.Resource.GetString("FilterControl.Contains"), m_filterColumns[0].Text);
         }
         else
         {
            m_filterLabel.Text = ""; //Clear label text

            for (int i = 0; i < m_filterColumns.Count; i++)
            {
               if (i == m_filterColumns.Count - 1) //Text for last column
               {
                  m_filterLabel.Text = string.Format(Localization.Resource.GetString("FilterControl.OrContains"), m_filterLabel.Text, m_filterColumns[i].Text);
               }
               else
               {
                  m_filterLabel.Text += m_filterColumns[i].Text;
                  if(i != m_filterColumns.Count - 2) m_filterLabel.Text += Localization.Resource.GetString("FilterControl.Comma");
               }
            }
         }
      }

      private void DoFilter()
      {
         // Empty text is skipped; a successful filter enables the clear button.
         if (m_filterText != "")
         {
            m_listView.DoFilter(m_filterColumns, m_filterText);
            m_clearButton.State = ButtonState.Normal;
         }

      }

      /// <summary>
      /// Clearing the text in code raises no KeyUp, so no new countdown starts. The list items are
      /// then restored.
      /// </summary>
      private void DoFilterClearButton()
      {
         StopTimer(false);

         DoClearFilter();

         m_listView.DoResetItems();
      }

      /// <summary>
      /// If m_timer is null, reading Enabled throws NullReferenceException, which lands in the
      /// catch and builds a fresh timer unless disposing.
      /// </summary>
      private void StopTimer(bool disposing)
      {
         try
         {
            if (m_timer.Enabled)
            {
               m_timer.Stop();
            }
         }
         catch
         {
            if (!disposing)
            {
               CreateTimer();
            }
         }
      }

      private void DoFilterFromTextBox()
      {
         StopTimer(false);

         if (m_filterTextBox.Text.Length > 0)
         {
            this.m_filterText = this.m_filterTextBox.Text;
            DoFilter();
         }
         else
         {
            // A disabled clear button means nothing is filtered, so emptying the box then does not
            // reset the list again.
            if (m_clearButton.State != ButtonState.Disable)
            {
               DoFilterClearButton(); 
            }
         }
      }

      public void OnTimer(object sender, EventArgs e)
      {      
            // Stopping first makes each countdown fire once.
            StopTimer(false);
            m_tickCountStart = 0;

            DoFilterFromTextBox();            
      }

      private void OnTimerDisposed(object sender, EventArgs e)
      {        
         m_timer = null;
      }

      /// <summary>
      /// KeyData carries modifiers but KeyCode does not, so Shift with one of these keys still
      /// matches through KeyCode.
      /// </summary>
      private bool IsOemKey(Keys keyData, Keys keyCode)
      {
          return keyData == Keys.OemMinus ||
                 keyCode == Keys.OemMinus ||
                 keyData == Keys.Oemplus ||
                 keyCode == Keys.Oemplus ||
                 keyData == Keys.Oemcomma ||
                 keyCode == Keys.Oemcomma ||
                 keyData == Keys.OemPeriod ||
                 keyCode == Keys.OemPeriod ||
                 keyData == Keys.OemQuestion ||
                 keyCode == Keys.OemQuestion;
               
      }

      /// <summary>
      /// Only compares KeyData, so a function key held with a modifier does not match.
      /// </summary>
      private bool IsFunctionKey(Keys keyData)
      {
          return keyData == Keys.F1 ||
                 keyData == Keys.F2 ||
                 keyData == Keys.F3 ||
                 keyData == Keys.F4 ||
                 keyData == Keys.F5 ||
                 keyData == Keys.F6 ||
                 keyData == Keys.F7 ||
                 keyData == Keys.F8 ||
                 keyData == Keys.F9 ||
                 keyData == Keys.F10 ||
                 keyData == Keys.F11 ||
                 keyData == Keys.F12;
      }

      private void OnFilterTextBoxKeyUp(object sender, KeyEventArgs e)
      {
         // Only letters, digits, the listed OEM punctuation keys, Back and Delete restart the
         // countdown; function, navigation and modifier keys leave the current filter and a
         // pending tick alone.
         bool editKey = Char.IsLetterOrDigit((char)e.KeyData) || IsOemKey(e.KeyData, e.KeyCode) || e.KeyData == Keys.Back || e.KeyData == Keys.Delete;

         // An editing keystroke inside the interval cancels the pending tick, so filtering waits
         // until typing pauses for m_interval ms; the timer is restarted below.
         if (editKey && !IsFunctionKey(e.KeyData) && TimerEnabled() && ((Environment.TickCount - m_tickCountStart) < m_interval))
         {
            StopTimer(false);
            m_tickCountStart = 0;
         }
          
         if(editKey)
         {
            // Function keys cast to letters (F1 is 'p'), so they are excluded here.
            if (!IsFunctionKey(e.KeyData) && !TimerEnabled())
            {
               // Example: a key at tick 10000 starts the timer. A second key at 10400 is 400 <
               // 1000 ms later, so the block above stops it and this restarts it, and filtering
               // moves to 1000 ms after the second key.
               m_tickCountStart = Environment.TickCount;
               TimerStart();
            }
            
         }
         // Return filters at once. DoFilterFromTextBox stops any pending countdown first.
         if (e.KeyData == Keys.Return)
         {
            DoFilterFromTextBox();
         }
      }

      /// <summary>
      /// Leaves the list items and m_filterText untouched; DoFilterClearButton also resets the
      /// items.
      /// </summary>
      public void DoClearFilter()
      {
         m_clearButton.State = EvteTo.CustomControls.ButtonState.Disable;
         m_filterTextBox.Text = "";         
      }

      public override void DoContextMenu(Point p)
      {
         // The point argument is ignored and the live cursor position is used; the menu appears
         // only if the cursor lies inside the control.
         Point cursor = this.PointToClient(Cursor.Position);

         if(this.ClientRectangle.Contains(cursor))
         {
            ShowFilterContextMenu();            
         }
         
      }

      protected override void OnEnabledChanged(EventArgs e)
      {
          base.OnEnabledChanged(e);

          // When the control is re-enabled with an empty box, the clear button returns to
          // disabled.
          if (this.Enabled && (m_filterTextBox.Text.Length == 0))
              DoClearFilter();
      }

    /// <summary>
    /// Builds a two-level menu: a "Filter on" root whose sub-items are the hideable columns,
    /// checked if already filtered on. Each item's Id is its index in ColumnsEx, which
    /// FilterColumnMenuOnClick uses to look the column up again.
    /// </summary>
    public void ShowFilterContextMenu()
    {
        //Show filter context menu with column selections
        if (m_listView.ColumnsEx != null)
        {
            ContextMenuStrip cms = new ContextMenuStripEx();
            cms.ShowCheckMargin = true;
            cms.ShowImageMargin = false;

            ToolStripMenuItemEx m = new ToolStripMenuItemEx();
            
            //Add column selection mneu items            
            //Add "Filter on" root drop-down
            m.Text = Localization.Resource.GetString("FilterControl.FilterOn");
            cms.Items.Add(m);

            //Add filter column drop down items                 
            EventHandler ev = new EventHandler(FilterMenuOnClick); //The event handler
            
            for (int i = 0; i < m_listView.ColumnsEx.Count; i++)
            {
                if (m_listView.ColumnsEx[i].CanShowHide)
                {
                    string sItemText = m_listView.ColumnsEx[i].Text;
                    
                    ToolStripMenuItemEx mi = new ToolStripMenuItemEx(sItemText, null, ev, i);

                    foreach (ColumnHeaderEx headerItem in m_filterColumns)
                    {
                        if (headerItem == m_listView.ColumnsEx[i])
                        {
                            mi.Checked = true;
                        }
                    }

                    m.DropDownItems.Add(mi);
                }
            }

            if (m_canHide)
            {
                //Add separator and "Hide" menu item
                cms.Items.Add(new ToolStripSeparator());
                
                m = new ToolStripMenuItemEx(Localization.Resource.GetString("FilterControl.Hide"), null, new EventHandler(this.HideMenuOnClick), (int)FilterControlMenuId.FCMI_HIDE);
                cms.Items.Add(m);
            }

            // Built for this showing only: disposed once closed and the clicked item's handler ran.
            cms.Closed += delegate { cms.BeginInvoke(new MethodInvoker(cms.Dispose)); };
            cms.Show(this, this.PointToClient(Cursor.Position)); //Show context menu
        }
      
    }

      /// <summary>
      /// Checking a column appends it, so the label follows click order. Unchecking is ignored when
      /// only one column remains. The list is not filtered again here; that waits for the next tick
      /// or Return.
      /// </summary>
      public void FilterColumnMenuOnClick(ToolStripMenuItemEx mi)
      {       
         int index = mi.Id;

         //If the menu item is not selected add its column to the filter collection, otherwise remove it

         if(mi.Checked == false)
         {            
            this.m_filterColumns.Add(m_listView.ColumnsEx[index]);
            this.SetFilterLabelText();
            mi.Checked = true;
         }
         else
         {
            if(this.m_filterColumns.Count > 1) //If only one member don't remove it
            {
               // foreach supplies no index, so i counts positions. The loop breaks right after
               // RemoveAt, so the enumerator never advances over the changed collection.
               int i = 0;
               foreach(ColumnHeaderEx colHeader in m_filterColumns)
               {
                  if(colHeader == m_listView.ColumnsEx[index])
                  {
                     m_filterColumns.RemoveAt(i);
                     this.SetFilterLabelText();
                     mi.Checked = false;
                     break;
                  }
                  i++;
               }
            }
         }
      }

      public void HideMenuOnClick(object sender, EventArgs e)
      {
        // With no subscribers the click does nothing.
        if (HideControl != null)
        {
            HideControl();
        }
      }

      public void FilterMenuOnClick(object sender, EventArgs e)
      {
         // This handler is attached only to ToolStripMenuItemEx column items, which makes the cast
         // hold.
         ToolStripMenuItemEx mi = (ToolStripMenuItemEx)sender;
         FilterColumnMenuOnClick(mi);
      }

      public override void OnButtonClicked(ButtonEx button)
      {
         base.OnButtonClicked(button);

         // Matches the ID "Clear" assigned in InitializeComponent.
         if (button.ID == "Clear")
         {
            DoFilterClearButton();
         }
      }

      public override void OnDropDownButton(ButtonEx button)
      {
         base.OnDropDownButton(button);

         switch (button.ID)
         {
            // Matches the ID set on m_columnSelectionButton in InitializeComponent.
            case "ColumnSelection":
               {
                  // Check if columns array is there
                  if (m_listView.ColumnsEx != null)
                  {
                     // Show filter select context menu
                     ContextMenuStrip cms = new ContextMenuStripEx();
                     cms.ShowCheckMargin = true;
                     cms.ShowImageMargin = false;

                     // Add filter column drop down items
                     EventHandler ev = new EventHandler(FilterMenuOnClick); //The event handler
                     for (int i = 0; i < m_listView.ColumnsEx.Count; i++)
                     {
                        if (m_listView.ColumnsEx[i].CanShowHide)
                        {
                           string sItemText = m_listView.ColumnsEx[i].Text;

                           ToolStripMenuItemEx mi = new ToolStripMenuItemEx(sItemText, null, ev, i);

                           foreach (ColumnHeaderEx headerItem in m_filterColumns)
                           {
                              if (headerItem == m_listView.ColumnsEx[i])
                              {
                                 mi.Checked = true;
                              }
                           }

                           cms.Items.Add(mi);
                        }
                     }

                     // Find the position of the drop down menu
                     Point p;
                     Point location = button.Location;
                     int height = button.Size.Height;
                     // Places the flat column menu just below the button. For example, a button at
                     // (120, 4) with height 22 opens it at (120, 26).
                     p = new Point(location.X, location.Y + height);
                     // Built for this showing only: disposed once closed and the clicked item's
                     // handler ran.
                     cms.Closed += delegate { cms.BeginInvoke(new MethodInvoker(cms.Dispose)); };
                     cms.Show(this,p);
                  }
               }
               break;
         }
      }
	}
}
