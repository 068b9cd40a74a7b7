/*
 * Tests ListViewEx through TestListView, which hands window messages straight to WndProc and
 * paints into an off-screen bitmap. Clicks, keys and header notifications thus reach the list
 * without a real mouse or keyboard. Each test builds its columns with AddColumn, shows the form,
 * then adds rows with AddRow. Children are linked to their parent at once and added in display
 * order, each row carrying an ItemInfo in its Tag. Tests that hit cell objects paint first, after
 * which each object's Bounds matches its cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   /// <summary>A list that lets the tests send window messages and paint.</summary>
   internal class TestListView : ListViewEx
   {
      public void Send(int msg, int wParam, Point pt)
      {
         // lParam packs x into the low 16 bits and y into the high ones: (5, 200) gives 200 ×
         // 65536 + 5 = 13107205.
         Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)((pt.Y << 16) | (pt.X & 0xFFFF)));
         WndProc(ref m);
      }

      public void HeaderClick(int col)
      {
         // Builds a header notification for a click on column col and sends it through WndProc,
         // with a pointer to it in lParam.
         EvteTo.CustomControls.Win32.NMHEADERW nmh = new EvteTo.CustomControls.Win32.NMHEADERW();
         nmh.hdr.code = EvteTo.CustomControls.Win32.User32.HDN_ITEMCLICKW;
         nmh.iItem = col;
         // The structure goes to unmanaged memory because lParam carries its address; the block is
         // freed once WndProc returns.
         IntPtr p = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(nmh));
         System.Runtime.InteropServices.Marshal.StructureToPtr(nmh, p, false);
         Message m = Message.Create(Handle, 0x004E, IntPtr.Zero, p);
         WndProc(ref m);
         System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
      }

      public void Key(Keys key)
      {
         // The key code rides in wParam; the point is unused and is sent as zero.
         Send(0x0100, (int)key, Point.Empty);
      }

      public new void Click(ListViewItem item, int col)
      {
         // Clicks the centre of item's cell in column col.
         Rectangle rc = GetSubItemRect(item.Index, col);
         Send(0x0201, 0, new Point(rc.Left + rc.Width / 2, rc.Top + rc.Height / 2));
      }

      public void PaintCells()
      {
         using (Bitmap bitmap = new Bitmap(Width, Height))
         using (Graphics g = Graphics.FromImage(bitmap))
         {
            // Drives OnPaint directly, so the list lays out and draws its cell objects without a
            // screen repaint.
            OnPaint(new PaintEventArgs(g, ClientRectangle));
         }
      }
   }

   public class ListViewExTests : IDisposable
   {
      private readonly Form m_form = new Form();
      private readonly TestListView m_list = new TestListView();

      public ListViewExTests()
      {
         // Each test gets a fresh name. Saved column layout is looked up by name, as
         // SavesAndRestoresTheColumnLayout shows, so no test inherits another test's layout.
         m_list.Name = "list" + Guid.NewGuid().ToString("N");
         m_list.SavePropWhenModified = false;
         m_list.Size = new Size(600, 300);
      }

      public void Dispose()
      {
         // Disposing the form also disposes the list, once Show has added it.
         m_form.Dispose();
      }

      private ColumnHeaderEx AddColumn(string text, ColumnStyle style)
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.Text = text;
         column.Width = 100;
         column.ColumnStyle = style;
         m_list.ColumnsEx.Add(column);
         return column;
      }

      private void AddWrapColumn()
      {
         ColumnHeaderEx note = AddColumn("Note", ColumnStyle.Text);
         note.TextWrap = true;
         note.IntegralHeight = true;
      }

      private void Show()
      {
         m_form.Controls.Add(m_list);
         m_form.Show();
      }

      private ListViewItem AddRow(ListViewItem parent, params string[] texts)
      {
         // texts[0] is the item text; each further text becomes a ListViewSubItemEx, in column
         // order.
         ListViewItem item = new ListViewItem(texts[0]);
         for (int i = 1; i < texts.Length; i++)
         {
            ListViewSubItemEx subItem = new ListViewSubItemEx();
            subItem.Text = texts[i];
            item.SubItems.Add(subItem);
         }
         ItemInfo itemInfo = new ItemInfo(texts[0]);
         item.Tag = itemInfo;
         if (parent != null)
         {
            ItemInfo parentInfo = (ItemInfo)parent.Tag;
            // The parent is marked expanded, so a child added to Items right below it matches the
            // tree's state.
            parentInfo.Expanded = true;
            itemInfo.ParentItem = parent;
            // With -1 the children keep the order they were added in, c1 before c2 in the tree
            // tests.
            parentInfo.AddChildItem(item, -1);
         }
         m_list.Items.Add(item);
         return item;
      }

      private List<string> Texts()
      {
         List<string> texts = new List<string>();
         foreach (ListViewItem item in m_list.Items)
         {
            texts.Add(item.Text);
         }
         return texts;
      }

      private CheckBoxObject AddCheckBox(ListViewItem item, int col)
      {
         CheckBoxObject checkBox = new CheckBoxObject();
         // Attaches the object to the cell so the list paints it and passes clicks on it to it.
         m_list.AddObject(item.SubItems[col], checkBox);
         return checkBox;
      }

      private void AddWrappedText(ListViewItem item, string note)
      {
         TextObject text = new TextObject();
         text.TextWrap = true;
         text.Add(note);
         m_list.AddObject(item.SubItems[1], text);
      }

      private string Copy()
      {
         ContextMenuStrip cms = new ContextMenuStrip();
         // The first item of the clipboard menu is Copy; clicking it puts the chosen cells on the
         // clipboard.
         m_list.AddClipboardContextMenu(cms, null, false, false);
         cms.Items[0].PerformClick();
         return Clipboard.GetText();
      }

      [Fact]
      public void PaintsObjectsIntoTheirCells()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Load", ColumnStyle.Meter);
         Show();
         ListViewItem row = AddRow(null, "a", "");
         MeterObject meter = new MeterObject();
         meter.Level = 40;
         m_list.AddObject(row.SubItems[1], meter);

         m_list.PaintCells();

         // After painting, the meter fills exactly the rectangle of its cell and knows its column.
         Assert.Equal(m_list.GetSubItemRect(0, 1), meter.Bounds);
         Assert.Equal(1, meter.Col);
         // Both columns are 100 wide, and the second starts 100 pixels after the first.
         Assert.Equal(100, m_list.GetSubItemRect(0, 0).Width);
         Assert.Equal(100, m_list.GetSubItemRect(0, 1).Left - m_list.GetSubItemRect(0, 0).Left);
      }

      [Fact]
      public void PaintsATextWrapCellThatFitsInOneLine()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddWrapColumn();
         Show();
         ListViewItem row = AddRow(null, "a", "");
         TextObject text = new TextObject();
         text.TextWrap = true;
         text.LinkLabelText = "more";
         text.Add("short");
         m_list.AddObject(row.SubItems[1], text);

         int clicked = 0;
         text.LinkLabelClicked += delegate { clicked++; };

         m_list.PaintCells();

         bool overLink = false;
         // The link is found by probing the top line of the cell, since its exact x depends on the
         // text width.
         for (int x = text.Bounds.Left; x < text.Bounds.Right; x++)
         {
            overLink |= text.AllowMouseOver(x, text.Bounds.Top + 2);
         }
         Assert.True(overLink);
         // Enter on the text object is handled and fires the link once.
         Assert.True(text.OnKeyDown(new KeyEventArgs(Keys.Enter)));
         Assert.Equal(1, clicked);
      }

      [Fact]
      public void ColumnsReachTheListThroughColumnsAndColumnsEx()
      {
         AddColumn("Ex", ColumnStyle.Text);
         ColumnHeaderEx plain = new ColumnHeaderEx();
         plain.Text = "Plain";
         m_list.Columns.Add(plain);
         Show();

         // A column added through the plain Columns collection shows up in ColumnsEx as well.
         Assert.Equal(2, m_list.Columns.Count);
         Assert.Equal(2, m_list.ColumnsEx.Count);
         Assert.Same(plain, m_list.ColumnsEx[1]);

         // Four texts give cells for columns 0 to 3, so column 2 has a cell before its column is
         // added.
         ListViewItem row = AddRow(null, "a", "", "", "");
         ColumnHeaderEx load = AddColumn("Load", ColumnStyle.Meter);
         ColumnHeaderEx late = new ColumnHeaderEx();
         m_list.Columns.Add(late);
         MeterObject meter = new MeterObject();
         m_list.AddObject(row.SubItems[2], meter);
         m_list.PaintCells();
         Assert.Same(load, m_list.Columns[2]);
         Assert.Same(late, m_list.ColumnsEx[3]);
         // After painting, the meter in cell 2 takes the rectangle of column 2, the column added
         // later.
         Assert.Equal(m_list.GetSubItemRect(0, 2), meter.Bounds);
      }

      [Fact]
      public void ColumnsStretchToTheirContentAndTheLastFillsTheList()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Kind", ColumnStyle.Text);
         m_list.AutoSizeLastCol = true;
         Show();
         AddRow(null, "a row with a rather long name", "x");

         // Column 0 is fitted to its widest text; AutoSizeLastCol then gives the Kind column what
         // is left of the client width.
         m_list.StretchColumnEx(0, false);

         int width;
         using (Graphics g = m_list.CreateGraphics())
         {
            width = (int)g.MeasureString("a row with a rather long name", m_list.Font).Width;
         }
         // The fitted width is at least the measured text width and at most 20 pixels more.
         Assert.InRange(m_list.ColumnsEx[0].Width, width, width + 20);
         Assert.Equal(m_list.ClientSize.Width, m_list.ColumnsEx[0].Width + m_list.ColumnsEx[1].Width);
      }

      [Fact]
      public void TreeCollapsesAndExpandsByClickAndKey()
      {
         AddColumn("Name", ColumnStyle.Text).CanCollapseExpand = true;
         Show();
         ListViewItem parent = AddRow(null, "p");
         AddRow(parent, "c1");
         AddRow(parent, "c2");
         AddRow(null, "q");
         List<string> events = new List<string>();
         m_list.BeforeCollapse += delegate(object s, TLViewCancelEventArgs e) { events.Add("bc " + e.Item.Text); };
         m_list.AfterCollapse += delegate(object s, TLViewCancelEventArgs e) { events.Add("ac"); };
         m_list.AfterExpand += delegate(object s, TLViewCancelEventArgs e) { events.Add("ae"); };

         Rectangle rc = m_list.GetSubItemRect(0, 0);
         // A click 8 pixels into p's first cell collapses p, taking c1 and c2 out of Items.
         m_list.Send(0x0201, 0, new Point(rc.Left + 8, rc.Top + 2));
         Assert.Equal(new[] { "p", "q" }, Texts());
         Assert.False(m_list.GetItemExpandState(parent));

         parent.Selected = true;
         // Right on the selected, collapsed row expands it and puts the children back below it.
         m_list.Key(Keys.Right);
         Assert.Equal(new[] { "p", "c1", "c2", "q" }, Texts());
         // The click produced the collapse pair of events; the key produced only the after-expand
         // entry.
         Assert.Equal(new[] { "bc p", "ac", "ae" }, events);

         // This second handler cancels, so the Subtract key leaves all four rows in place.
         m_list.BeforeCollapse += delegate(object s, TLViewCancelEventArgs e) { e.Cancel = true; };
         m_list.Key(Keys.Subtract);
         Assert.Equal(4, m_list.Items.Count);
      }

      [Fact]
      public void MarkedCellsStayOnTheirRowsThroughACollapse()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem parent = AddRow(null, "p");
         AddRow(parent, "c");
         ListViewItem q = AddRow(null, "q");
         // Marks the Name cell of q, at index 2.
         m_list.ColumnsEx[0].AddSelectedListViewItemIndex(2);

         m_list.SetItemExpandState(parent, false);

         // Collapsing p removes c, so q moves to index 1 and the mark follows it.
         Assert.Equal(new[] { q.Index }, m_list.ColumnsEx[0].SelectedListViewItemIndices);
      }

      [Fact]
      public void LoadsItemsInTheBackground()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         bool finished = false;
         // The first delegate turns each data object into a row; the second runs when loading
         // ends.
         m_list.InitAddItems(delegate(object obj) { AddRow(null, (string)obj); },
                             delegate { finished = true; });
         m_list.StartAddItems(delegate
         {
            foreach (string text in new[] { "a", "b", "c" })
            {
               // Each text passes through AddItemData to the first delegate.
               m_list.AddItemData(text);
            }
            m_list.AddItemsFinished();
         });
         DateTime end = DateTime.Now.AddSeconds(10);
         // Messages are pumped so the rows and the end signal can arrive; ten seconds bound the
         // wait.
         while (!finished && DateTime.Now < end)
         {
            Application.DoEvents();
         }
         Assert.True(finished);
         Assert.Equal(new[] { "a", "b", "c" }, Texts());

         finished = false;
         m_list.StartAddItems(delegate
         {
            // This producer waits for the stop request instead of adding rows.
            while (!m_list.AddItemsStopped())
            {
               System.Threading.Thread.Sleep(10);
            }
         });
         m_list.StopAddItems();
         // By the time StopAddItems returns, the end delegate has run and no rows were added.
         Assert.True(finished);
         Assert.Empty(m_list.Items);
      }

      [Fact]
      public void FilterUsesTheCacheAndRestoresIt()
      {
         ColumnHeaderEx name = AddColumn("Name", ColumnStyle.Text);
         AddColumn("Kind", ColumnStyle.Text);
         Show();
         AddRow(null, "alpha", "x");
         AddRow(null, "beta", "y");
         AddRow(null, "gamma", "beta");
         m_list.CacheFilteredItems = true;
         int completed = 0;
         m_list.FilteringCompleted += delegate { completed++; };
         EvteTo.CustomControls.ColumnHeaderCollection columns = new EvteTo.CustomControls.ColumnHeaderCollection();
         columns.Add(name);

         // Only the Name column is searched, ignoring case, so "BET" keeps beta.
         m_list.DoFilter(columns, "BET");
         Assert.Equal(new[] { "beta" }, Texts());
         // With null, every column is searched: gamma stays because of its Kind text "beta".
         m_list.DoFilter(null, "bet");
         Assert.Equal(new[] { "beta", "gamma" }, Texts());

         m_list.DoResetItems();
         // With CacheFilteredItems set, the reset brings back all three rows in their first order.
         Assert.Equal(new[] { "alpha", "beta", "gamma" }, Texts());
         // Both filters and the reset each raise FilteringCompleted.
         Assert.Equal(3, completed);
      }

      [Fact]
      public void FilterFindsTheDateThatADateCellShows()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Date", ColumnStyle.Date);
         Show();
         AddRow(null, "a", "1000000000");
         AddRow(null, "b", "2000000000");
         string shown = "2000000000";
         // Turns the raw value into the text the Date column shows.
         EvteTo.CustomControls.Util.StringA.FormatDate(ref shown);

         // The filter matches that shown text rather than the raw value, so only b stays.
         m_list.DoFilter(null, shown);

         Assert.Equal(new[] { "b" }, Texts());
      }

      [Fact]
      public void TreeRowsFromTheCacheKeepTheirLinks()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem parent = AddRow(null, "p");
         AddRow(parent, "c1");
         AddRow(null, "q");
         m_list.CacheFilteredItems = true;

         m_list.DoFilter(null, "q");
         m_list.DoResetItems();
         // The restored p still collapses and expands its child.
         m_list.SetItemExpandState(m_list.Items[0], false);
         Assert.Equal(new[] { "p", "q" }, Texts());
         m_list.SetItemExpandState(m_list.Items[0], true);
         Assert.Equal(new[] { "p", "c1", "q" }, Texts());
         // The child's ParentItem points at the restored p row.
         Assert.Same(m_list.Items[0], ((ItemInfo)m_list.Items[1].Tag).ParentItem);
      }

      [Fact]
      public void FilterAndClearFollowTheExpandStateOfTheTree()
      {
         AddColumn("Name", ColumnStyle.Text).CanCollapseExpand = true;
         Show();
         ListViewItem parent = AddRow(null, "p");
         AddRow(parent, "c");
         AddRow(null, "q");
         m_list.CacheFilteredItems = true;
         m_list.SetItemExpandState(parent, false);

         // p is collapsed when the filter starts.
         m_list.DoFilter(null, "q");
         m_list.DoResetItems();
         m_list.SetItemExpandState(m_list.Items[0], true);
         // Expanding after the reset links c under the restored p.
         Assert.Same(m_list.Items[0], ((ItemInfo)m_list.Items[1].Tag).ParentItem);
         m_list.DoFilter(null, "c");
         Assert.Equal(new[] { "c" }, Texts());
         m_list.DoResetItems();
         // A reset after the expand brings the tree back open.
         Assert.Equal(new[] { "p", "c", "q" }, Texts());

         m_list.DoFilter(null, "p");
         m_list.SetItemExpandState(m_list.Items[0], false);
         // Collapsing p while filtered still holds after the reset, so c stays out.
         m_list.DoResetItems();
         Assert.Equal(new[] { "p", "q" }, Texts());
      }

      [Fact]
      public void FilterWithoutCacheRemovesRowsAndResetReloads()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         AddRow(null, "alpha");
         AddRow(null, "beta");
         int refreshed = 0;
         // Without the cache, the reset cannot restore rows itself and asks the owner to reload
         // through DoRefreshList.
         m_list.DoRefreshList += delegate { refreshed++; };

         m_list.DoFilter(null, "alp");
         Assert.Equal(new[] { "alpha" }, Texts());
         m_list.DoResetItems();
         Assert.Equal(1, refreshed);
      }

      [Fact]
      public void FilterBarFiltersAfterItsPauseAndHides()
      {
         AddColumn("Name", ColumnStyle.Text);
         m_list.HasFilterControl = true;
         m_list.CacheFilteredItems = true;
         Show();
         AddRow(null, "alpha");
         AddRow(null, "beta");

         FilterControl filter = m_list.FilterControl;
         // With HasFilterControl set, the bar exists once the list is shown.
         Assert.NotNull(filter);
         filter.FilterTextBox.Text = "bet";
         // Calls the timer handler at once instead of waiting out the filter pause.
         filter.OnTimer(null, EventArgs.Empty);
         Assert.Equal(new[] { "beta" }, Texts());

         // A capital typed with Shift: the Shift key comes up after the letter, within the pause.
         System.Reflection.MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
         // OnKeyUp is protected, hence the reflection; "Alp" keeps alpha once the pause has
         // passed, ignoring case.
         filter.FilterTextBox.Text = "Alp";
         keyUp.Invoke(filter.FilterTextBox, new object[] { new KeyEventArgs(Keys.A | Keys.Shift) });
         keyUp.Invoke(filter.FilterTextBox, new object[] { new KeyEventArgs(Keys.ShiftKey) });
         DateTime end = DateTime.Now.AddSeconds(5);
         // The bar's own timer runs the filter; pumping messages for up to five seconds lets it
         // fire.
         while (!Texts().Contains("alpha") && DateTime.Now < end)
         {
            Application.DoEvents();
         }
         Assert.Equal(new[] { "alpha" }, Texts());

         filter.HideMenuOnClick(null, EventArgs.Empty);
         Assert.True(m_list.FilterControlHidden);
         Assert.False(filter.Visible);
         // Hiding the bar drops its filter and shows every row again.
         Assert.Equal(new[] { "alpha", "beta" }, Texts());
      }

      [Fact]
      public void ClickSelectsWithEvents()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem a = AddRow(null, "a");
         ListViewItem b = AddRow(null, "b");
         List<string> events = new List<string>();
         // The handler cancels the selection of a, so only b ends up selected.
         m_list.BeforeSelect += delegate(object s, ListViewCancelEventArgs e) { events.Add("before " + e.ItemNew.Text); e.Cancel = e.ItemNew == a; };
         m_list.AfterSelect += delegate(object s, ListViewEventArgs e) { events.Add("after " + e.Item.Text); };
         m_list.ItemSelectionChangedEx += delegate(ItemSelectionChangedEventArgs e) { if (e.Item != null && e.IsSelected) events.Add("changed " + e.Item.Text); };

         m_list.Click(b, 0);
         m_list.Click(a, 0);

         Assert.True(b.Selected);
         Assert.False(a.Selected);
         // For b the order is before, changed, after; a gets only its before event.
         Assert.Equal(new[] { "before b", "changed b", "after b", "before a" }, events);
         m_list.SelectItem("a");
         // The cancelling BeforeSelect handler is still attached, yet SelectItem selects a.
         Assert.Equal(new object[] { "a" }, m_list.GetSelection().ToArray());
      }

      [Fact]
      public void ClickOnASelectedRowReportsOnlyTheRowsThatChange()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem a = AddRow(null, "a");
         ListViewItem b = AddRow(null, "b");
         a.Selected = true;
         b.Selected = true;
         List<string> events = new List<string>();
         m_list.ItemSelectionChangedEx += delegate(ItemSelectionChangedEventArgs e) { events.Add(e.Item.Text + " " + e.IsSelected); };

         m_list.Click(a, 0);

         Assert.True(a.Selected);
         // Clicking a, already selected, deselects b; only b's change is reported.
         Assert.Equal(new[] { "b False" }, events);
      }

      [Fact]
      public void EditsCellsInPlace()
      {
         ColumnHeaderEx name = AddColumn("Name", ColumnStyle.Text);
         name.CanEdit = true;
         name.ValidateValue = true;
         Show();
         ListViewItem row = AddRow(null, "old");
         List<string> events = new List<string>();
         m_list.ValidateEditValue += delegate(object s, LabelEditEventArgsEx e) { e.CancelEdit = e.Label.Length == 0; };
         m_list.EndEdit += delegate(object s, LabelEditEventArgsEx e) { events.Add("end " + e.Label); };
         m_list.AfterEndEdit += delegate(object s, LabelEditEventArgsEx e) { events.Add("after"); };

         m_list.DefaultInlineEditColumnIndex = 0;
         row.Selected = true;
         m_list.Key(Keys.F2);
         Assert.True(m_list.InEditMode());
         // The in-place editor is the list's newest child control.
         TextBox editor = (TextBox)m_list.Controls[m_list.Controls.Count - 1];
         editor.Text = "";
         // A click on the empty area below the row ends an edit; here the empty label is refused,
         // so editing goes on.
         m_list.Send(0x0201, 0, new Point(5, 200));
         Assert.True(m_list.InEditMode());

         editor.Text = "new";
         m_list.Send(0x0201, 0, new Point(5, 200));
         Assert.False(m_list.InEditMode());
         Assert.Equal("new", row.Text);
         // The end and after events are read only after this extra message has been handled.
         m_list.Send(0x800A, 0x800C, Point.Empty);
         Assert.Equal(new[] { "end new", "after" }, events);
      }

      [Fact]
      public void ComboAndEllipsisEditors()
      {
         ColumnHeaderEx kind = AddColumn("Kind", ColumnStyle.Text);
         kind.CanEdit = true;
         kind.TextBoxType = TextBoxType.ComboBox;
         ColumnHeaderEx path = AddColumn("Path", ColumnStyle.Text);
         path.CanEdit = true;
         path.TextBoxType = TextBoxType.EllipsisTextBox;
         Show();
         ListViewItem row = AddRow(null, "b", "/tmp");
         // BeginEdit supplies the choices for the combo box through UserData.
         m_list.BeginEdit += delegate(object s, LabelEditEventArgsEx e) { e.UserData = new[] { "a", "b", "c" }; };
         m_list.EllipsisTextBoxEdit += delegate(object s, EllipsisTextBoxEditEventArgs e) { e.Text = e.Text + "/x"; };

         row.Selected = true;
         m_list.DefaultInlineEditColumnIndex = 0;
         m_list.Key(Keys.F2);
         ComboBox combo = (ComboBox)m_list.Controls[m_list.Controls.Count - 1];
         Assert.Equal(3, combo.Items.Count);
         // The combo box starts on the cell's current text.
         Assert.Equal("b", combo.SelectedItem);

         m_list.DefaultInlineEditColumnIndex = 1;
         m_list.Key(Keys.F2);
         Assert.False(m_list.InEditMode());
         // The ellipsis column does not stay in edit mode; its handler's text, "/tmp" plus "/x",
         // goes straight into the cell.
         Assert.Equal("/tmp/x", row.SubItems[1].Text);
      }

      [Fact]
      public void F2EditsTheDefaultColumnAndEditsSelectNoSubitem()
      {
         AddColumn("Name", ColumnStyle.Text).CanEdit = true;
         ColumnHeaderEx path = AddColumn("Path", ColumnStyle.Text);
         path.CanEdit = true;
         path.TextBoxType = TextBoxType.EllipsisTextBox;
         Show();
         ListViewItem row = AddRow(null, "a", "/tmp");
         row.Selected = true;

         Rectangle rc = m_list.GetSubItemRect(0, 0);
         // The message sent to the first cell starts editing there, and editing selects no
         // subitem.
         m_list.Send(0x0203, 0, new Point(rc.Left + 5, rc.Top + 5));
         Assert.True(m_list.InEditMode());
         Assert.Equal(-1, m_list.SubitemSelectionIndex);
         m_list.DefaultInlineEditColumnIndex = 1;
         m_list.Key(Keys.F2);
         // F2 on the default column also leaves SubitemSelectionIndex at -1.
         Assert.Equal(-1, m_list.SubitemSelectionIndex);

         m_list.SubitemSelectionIndex = 1;
         m_list.DefaultInlineEditColumnIndex = 0;
         m_list.Key(Keys.F2);
         // With subitem 1 chosen and the default column at 0, F2 still opens an editor.
         Assert.True(m_list.InEditMode());
      }

      [Fact]
      public void ComboBoxEditorKeepsAValueItDoesNotList()
      {
         ColumnHeaderEx kind = AddColumn("Kind", ColumnStyle.Text);
         kind.CanEdit = true;
         kind.TextBoxType = TextBoxType.ComboBox;
         Show();
         ListViewItem row = AddRow(null, "z");
         m_list.BeginEdit += delegate(object s, LabelEditEventArgsEx e) { e.UserData = new[] { "a", "b" }; };

         row.Selected = true;
         m_list.DefaultInlineEditColumnIndex = 0;
         m_list.Key(Keys.F2);
         // Clicking away ends the edit; "z", not among the choices, stays in the cell.
         m_list.Send(0x0201, 0, new Point(5, 200));

         Assert.False(m_list.InEditMode());
         Assert.Equal("z", row.Text);
      }

      [Fact]
      public void CheckBoxesPropagateBetweenParentAndChildren()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("On", ColumnStyle.Checkbox);
         Show();
         ListViewItem parent = AddRow(null, "p", "");
         ListViewItem c1 = AddRow(parent, "c1", "");
         AddRow(parent, "c2", "");
         CheckBoxObject pBox = AddCheckBox(parent, 1);
         CheckBoxObject c1Box = AddCheckBox(c1, 1);
         CheckBoxObject c2Box = AddCheckBox(m_list.Items[2], 1);
         List<CheckBoxState> states = new List<CheckBoxState>();
         m_list.AfterCheckBoxStateChanged += delegate(object s, CheckBoxStateChangedEventArgs e) { states.Add(e.State); };
         // Painting gives the boxes the Bounds that the click below targets.
         m_list.PaintCells();

         m_list.Send(0x0201, 0, new Point(c1Box.Bounds.Left + 2, c1Box.Bounds.Top + 2));
         Assert.Equal(CheckBoxState.Checked, c1Box.CheckBoxState);
         // With c1 checked and c2 not, the parent shows TriState.
         Assert.Equal(CheckBoxState.TriState, pBox.CheckBoxState);

         m_list.DefaultImageColumnIndex = 1;
         m_list.SelectItem("p");
         // With DefaultImageColumnIndex on the box column, Space on p checks p and all its
         // children.
         m_list.Key(Keys.Space);
         Assert.Equal(CheckBoxState.Checked, pBox.CheckBoxState);
         Assert.Equal(CheckBoxState.Checked, c2Box.CheckBoxState);

         m_list.BeforeCheckBoxStateChanged += delegate(object s, CheckBoxStateChangedEventArgs e) { e.Cancel = true; };
         m_list.Key(Keys.Space);
         // The cancelling handler blocks the second Space, leaving p checked.
         Assert.Equal(CheckBoxState.Checked, pBox.CheckBoxState);
         // Only the two changes that were not cancelled reach AfterCheckBoxStateChanged.
         Assert.Equal("Checked Checked", string.Join(" ", states));
      }

      [Fact]
      public void RadioButtonsCheckOneOfTheirGroup()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Pick", ColumnStyle.Image).HasRadioButton = true;
         Show();
         ListViewItem parent = AddRow(null, "p", "");
         ImageObject[] radios = new ImageObject[3];
         ListViewItem[] rows = { parent, AddRow(parent, "c1", ""), AddRow(parent, "c2", "") };
         for (int i = 0; i < 3; i++)
         {
            radios[i] = new ImageObject();
            // ImageIndex holds the radio state; every button starts unchecked.
            radios[i].ImageIndex = (int)RadioButtonState.UnChecked;
            m_list.AddObject(rows[i].SubItems[1], radios[i]);
         }
         int after = 0;
         m_list.AfterRadioButtonStateChanged += delegate { after++; };
         m_list.PaintCells();

         m_list.Click(rows[1], 1);
         m_list.Click(rows[2], 1);

         // Clicking c2 after c1 moves the check within the group, and c1 goes back to unchecked.
         Assert.Equal((int)RadioButtonState.UnChecked, radios[1].ImageIndex);
         Assert.Equal((int)RadioButtonState.Checked, radios[2].ImageIndex);
         // The parent's button ends up Checked as well.
         Assert.Equal((int)RadioButtonState.Checked, radios[0].ImageIndex);
         // One after-event per click.
         Assert.Equal(2, after);
      }

      [Fact]
      public void HeaderCheckBoxChecksTheColumn()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("On", ColumnStyle.Checkbox);
         Show();
         CheckBoxObject a = AddCheckBox(AddRow(null, "a", ""), 1);
         CheckBoxObject b = AddCheckBox(AddRow(null, "b", ""), 1);
         b.Disabled = true;
         int after = 0;
         m_list.AfterHdrCheckBoxStateChanged += delegate { after++; };

         // A click notification on the header of column 1 toggles that column's check box.
         m_list.HeaderClick(1);

         Assert.Equal(CheckBoxState.Checked, m_list.ColumnsEx[1].CheckBoxState);
         Assert.Equal(CheckBoxState.Checked, a.CheckBoxState);
         // A disabled box is skipped by the column-wide check.
         Assert.Equal(CheckBoxState.UnChecked, b.CheckBoxState);
         Assert.Equal(1, after);
      }

      [Fact]
      public void HeaderCheckBoxChecksTheRowsOfACollapsedParent()
      {
         AddColumn("Name", ColumnStyle.Text).CanCollapseExpand = true;
         AddColumn("On", ColumnStyle.Checkbox);
         Show();
         ListViewItem parent = AddRow(null, "p", "");
         CheckBoxObject child = AddCheckBox(AddRow(parent, "c", ""), 1);
         m_list.SetItemExpandState(parent, false);

         m_list.HeaderClick(1);

         // The child is not in Items while p is collapsed, yet its box is checked too.
         Assert.Equal(CheckBoxState.Checked, child.CheckBoxState);
      }

      [Fact]
      public void SortsBySortableColumnAndHoldsSortingWhenDisabled()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Size", ColumnStyle.Numeric);
         Show();
         AddRow(null, "a", "10");
         AddRow(null, "b", "9");
         AddRow(null, "c", "100");

         m_list.HeaderClick(1);
         // The Size column sorts by number (9, 10, 100), not as text.
         Assert.Equal(new[] { "b", "a", "c" }, Texts());
         m_list.HeaderClick(1);
         // A second header click sorts in descending order.
         Assert.Equal(new[] { "c", "a", "b" }, Texts());

         m_list.DisableSorting();
         AddRow(null, "d", "50");
         m_list.HeaderClick(1);
         // With sorting disabled, the header click leaves d at the end.
         Assert.Equal("d", m_list.Items[3].Text);
         m_list.EnableSorting(-1);
         // EnableSorting(-1) sorts again, ascending by Size: 9, 10, 50, 100.
         Assert.Equal(new[] { "b", "a", "d", "c" }, Texts());
      }

      [Fact]
      public void MarkedCellsStayOnTheirRowsThroughASort()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Size", ColumnStyle.Numeric);
         Show();
         AddRow(null, "a", "10");
         AddRow(null, "b", "9");
         // Marks the Name cell of a, which sits at index 0.
         m_list.ColumnsEx[0].AddSelectedListViewItemIndex(0);

         m_list.HeaderClick(1);

         // After the sort a is at index 1, and Copy returns its marked cell.
         Assert.Equal("a" + Environment.NewLine, Copy());
      }

      [Fact]
      public void DefaultAndClipboardContextMenus()
      {
         AddColumn("Name", ColumnStyle.Text);
         m_list.HasFilterControl = true;
         Show();
         AddRow(null, "a");
         int refreshed = 0;
         m_list.DoRefreshList += delegate { refreshed++; };

         ContextMenuStrip cms = new ContextMenuStrip();
         m_list.AddDefaultContextMenu(cms);
         // The first default entry raises DoRefreshList.
         cms.Items[0].PerformClick();
         Assert.Equal(1, refreshed);
         ToolStripItem hide = cms.Items[cms.Items.Count - 1];
         Assert.Equal("Hide Filtering", hide.Text);
         hide.PerformClick();
         Assert.True(m_list.FilterControlHidden);

         ToolStripMenuItem anchor = new ToolStripMenuItem("anchor");
         ContextMenuStrip copyMenu = new ContextMenuStrip();
         copyMenu.Items.Add(anchor);
         copyMenu.Items.Add("last");
         m_list.BeforeAddClipboardContextMenu += delegate(object s, AddClipboardContextMenuEventArgs e)
         {
            // The handler places Copy right after anchor, with no separator, so "last" moves to
            // index 2.
            e.InsertAfterMenuItem = anchor;
            e.InsertSeparatorBeforeMenuItem = false;
         };
         // The clipboard entry is in place once the menu has been prepared and opened.
         m_list.OnBeforeShowingContextMenu(copyMenu);
         copyMenu.Show(m_list, Point.Empty);
         copyMenu.Close();
         Assert.Equal("Copy", copyMenu.Items[1].Text);
         Assert.Equal("last", copyMenu.Items[2].Text);
      }

      [Fact]
      public void HeaderMenuHidesColumnsButNotTheLast()
      {
         AddColumn("Name", ColumnStyle.Text);
         ColumnHeaderEx size = AddColumn("Size", ColumnStyle.Numeric);
         Show();
         ContextMenuStrip cms = new ContextMenuStrip();
         m_list.AddColumnContextMenu(cms);
         ToolStripDropDown columns = ((ToolStripMenuItem)cms.Items[0]).DropDown;
         // The Columns submenu lists the columns in order, with Size second.
         Assert.Equal("Size", columns.Items[1].Text);

         columns.Items[0].PerformClick();
         Assert.True(m_list.ColumnsEx[0].Hidden);
         // A hidden column is kept with width 0.
         Assert.Equal(0, m_list.ColumnsEx[0].Width);
         columns.Items[1].PerformClick();
         // Size is then the only visible column, and hiding it is refused.
         Assert.False(size.Hidden);
         columns.Items[0].PerformClick();
         Assert.False(m_list.ColumnsEx[0].Hidden);
      }

      [Fact]
      public void ExportsVisibleCellsWithTheirDisplayTexts()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Load %", ColumnStyle.Meter);
         AddColumn("Hidden", ColumnStyle.Text).Hidden = true;
         Show();
         ListViewItem row = AddRow(null, "a", "", "h");
         MeterObject meter = new MeterObject();
         meter.Level = 50;
         m_list.AddObject(row.SubItems[1], meter);

         int count = 0;
         ArrayList export = m_list.GetExportList(ref count);

         // count is the number of exported columns; the hidden one is left out.
         Assert.Equal(2, count);
         List<string> texts = new List<string>();
         foreach (ExportObject obj in export)
         {
            texts.Add(obj.m_text);
         }
         // Header texts come first, then each row's cells; the meter exports its level as "50%".
         Assert.Equal(new[] { "Name", "Load %", "a", "50%" }, texts);
      }

      [Fact]
      public void CopiesSelectedRowsToTheClipboard()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Kind", ColumnStyle.Text);
         Show();
         AddRow(null, "a", "x");
         AddRow(null, "b", "y");
         m_list.Items[1].Selected = true;

         // Each cell of a selected row goes on its own line.
         Assert.Equal("b" + Environment.NewLine + "y" + Environment.NewLine, Copy());
      }

      [Fact]
      public void RemovesItemsWithEvents()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem parent = AddRow(null, "p");
         ListViewItem child = AddRow(parent, "c");
         List<string> events = new List<string>();
         m_list.BeforeItemRemoved += delegate(object s, ItemRemovedEventArgs e) { events.Add("before " + e.Item.Text); };
         m_list.AfterItemRemoved += delegate(object s, ItemRemovedEventArgs e) { events.Add("after " + e.Item.Text); };
         m_list.ChildItemsRemoved += delegate(object s, TLViewCancelEventArgs e) { events.Add("children of " + e.Item.Text); };
         m_list.AllItemsRemoved += delegate { events.Add("all"); };

         // Removing c raises before, then children-of for p, then after; p is left with no
         // children.
         m_list.RemoveItem(child, true);
         Assert.Equal(0, ((ItemInfo)parent.Tag).ChildItemCount);

         // Delete with no selection removes nothing.
         m_list.Key(Keys.Delete);
         parent.Selected = true;
         m_list.Key(Keys.Delete);
         // With EnableDelete off, Delete on a selected row removes nothing.
         Assert.Single(m_list.Items);
         m_list.EnableDelete = true;
         m_list.Key(Keys.Delete);

         Assert.Empty(m_list.Items);
         // The last removal also reports that the list is empty.
         Assert.Equal(new[] { "before c", "children of p", "after c", "before p", "after p", "all" }, events);
      }

      [Fact]
      public void MarkedCellsStayOnTheirRowsThroughARemoval()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem a = AddRow(null, "a");
         AddRow(null, "b");
         // Marks the Name cell of b, at index 1.
         m_list.ColumnsEx[0].AddSelectedListViewItemIndex(1);

         m_list.RemoveItem(a, false);

         // Removing a moves b to index 0 and its mark with it, so Copy gives b.
         Assert.Equal("b" + Environment.NewLine, Copy());
      }

      [Fact]
      public void SavesAndRestoresTheColumnLayout()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddColumn("Size", ColumnStyle.Text);
         AddColumn("Kind", ColumnStyle.Text);
         Show();
         m_list.ColumnsEx[0].Width = 150;
         m_list.ColumnsEx[2].DisplayIndex = 0;
         m_list.ColumnsEx[1].Width = 70;
         // The hidden column keeps in WidthEx the width it had before hiding.
         m_list.ColumnsEx[1].Hidden = true;
         m_list.ColumnsEx[1].Width = 0;
         // Stores the layout under the list's Name.
         m_list.SaveHeaderProp();

         using (Form form = new Form())
         {
            ListViewEx list = new ListViewEx();
            list.Name = m_list.Name;
            foreach (string text in new[] { "Name", "Size", "Kind" })
            {
               ColumnHeaderEx column = new ColumnHeaderEx();
               column.Text = text;
               list.ColumnsEx.Add(column);
            }
            form.Controls.Add(list);
            // A new list with the same Name picks up the saved layout when shown.
            form.Show();

            Assert.Equal(150, list.ColumnsEx[0].Width);
            Assert.True(list.ColumnsEx[1].Hidden);
            Assert.Equal(70, list.ColumnsEx[1].WidthEx);
            Assert.Equal(0, list.ColumnsEx[2].DisplayIndex);
         }
      }
      [Fact]
      public void RaisesLoadingAndUpdateBlockEvents()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         AddRow(null, "a");
         List<string> events = new List<string>();
         m_list.LoadingChanged += delegate(bool loading) { events.Add("loading " + loading); };
         m_list.VimListView_BeginInvoke += delegate(List<KeyValuePair<object, ListViewItem>> items, EvteTo.CustomControls.Win32.User32.CallbackDelegate d, object[] o)
         {
            // Logs each block of rows the list hands over, together with its first extra argument.
            events.Add("block " + items.Count + " " + o[0]);
            return true;
         };

         m_list.DisplayMsg += delegate(object s, DisplayMessageEventArgs e) { e.Message += "!"; };
         m_list.DisplayMessage = "Empty";
         // After this message, the DisplayMsg handler has appended "!" to the message.
         m_list.Send(0x8002, 0, Point.Empty);
         Assert.Equal("Empty!", m_list.DisplayMessage);
         m_list.Loading = true;
         m_list.Loading = false;
         m_list.DoFilter(null, "a");

         // Filtering hands the rows over in two blocks of one row each, with False and then True
         // as the first argument.
         Assert.Equal(new[] { "loading True", "loading False", "block 1 False", "block 1 True" }, events);
      }

      [Fact]
      public void ContextMenuMessageFindsTheRowUnderItsScreenPoint()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         AddRow(null, "a");
         ListViewItem b = AddRow(null, "b");
         ListViewItem found = null;
         // Cancelling keeps the menu from opening during the test.
         m_list.ShowingContextMenu += delegate(object s, ContextMenuEventArgs e) { found = e.Item; e.Cancel = true; };

         Rectangle rc = m_list.GetSubItemRect(b.Index, 0);
         // The point is sent in screen coordinates; the list maps it back to find row b.
         m_list.Send(0x007B, 0, m_list.PointToScreen(new Point(rc.Left + 5, rc.Top + 5)));

         Assert.Same(b, found);
      }

      [Fact]
      public void IntegralRowsSelectWithTheirRow()
      {
         AddColumn("Name", ColumnStyle.Text);
         Show();
         ListViewItem row = AddRow(null, "a");
         ListViewItem line = new ListViewItem("");
         ItemInfo lineInfo = new ItemInfo();
         lineInfo.IntegralItemParent = row;
         line.Tag = lineInfo;
         ((ItemInfo)row.Tag).AddIntegralChildItem(line);
         m_list.Items.Add(line);
         AddRow(null, "b");

         // Clicks the continuation line that belongs to row a.
         m_list.Click(line, 0);

         Assert.True(row.Selected);
         Assert.True(line.Selected);
         // The selection event names the owning row, and GetSelection reports only a.
         Assert.Same(row, m_list.ItemSelectionChangedEventArgs.Item);
         Assert.Equal(new object[] { "a" }, m_list.GetSelection().ToArray());
      }

      [Fact]
      public void WrappedChildRowsKeepTheirLinesThroughCollapseAndExpand()
      {
         AddColumn("Name", ColumnStyle.Text).CanCollapseExpand = true;
         AddWrapColumn();
         Show();
         ListViewItem parent = AddRow(null, "p", "");
         ListViewItem child = AddRow(parent, "c", "");
         foreach (ListViewItem row in new[] { parent, child })
         {
            AddWrappedText(row, "a note long enough to wrap over some lines");
         }
         m_list.SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing.Header);
         Func<List<string>> order = () =>
         {
            List<string> rows = new List<string>();
            foreach (ListViewItem item in m_list.Items)
            {
               ItemInfo info = (ItemInfo)item.Tag;
               // A continuation line is shown as its owner's text plus "+".
               rows.Add(info.Style == ItemStyle.Integral ? info.IntegralItemParent.Text + "+" : item.Text);
            }
            return rows;
         };
         List<string> wrapped = order();

         m_list.SetItemExpandState(parent, false);
         m_list.SetItemExpandState(parent, true);
         m_list.PaintCells();

         // Two rows each give 1 + lines entries; for example, 8 entries mean 3 continuation lines
         // per row.
         int lines = wrapped.Count / 2 - 1;
         Assert.InRange(lines, 1, 5);
         List<string> expected = new List<string>();
         foreach (string row in new[] { "p", "c" })
         {
            expected.Add(row);
            for (int i = 0; i < lines; i++)
            {
               expected.Add(row + "+");
            }
         }
         Assert.Equal(expected, wrapped);
         // Collapsing and expanding p puts back the same rows and lines in the same order.
         Assert.Equal(expected, order());
      }

      [Fact]
      public void IntegralRowsLeaveTheExpandStateOfTheirRow()
      {
         AddColumn("Name", ColumnStyle.Text).CanCollapseExpand = true;
         AddWrapColumn();
         Show();
         ListViewItem parent = AddRow(null, "p", "");
         AddRow(parent, "c", "");
         AddRow(null, "q", "");
         AddWrappedText(parent, "a note long enough to wrap over some lines");
         m_list.CacheFilteredItems = true;
         m_list.SetItemExpandState(parent, false);

         m_list.SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing.Header);
         // The call above leaves p collapsed.
         Assert.False(m_list.GetItemExpandState(parent));
         m_list.SetItemExpandState(parent, true);
         m_list.DoFilter(null, "q");
         m_list.DoResetItems();

         // After expanding, filtering and resetting, the rows are p, c and q in tree order.
         Assert.Equal(new[] { "p", "c", "q" }, Texts());
      }

      [Fact]
      public void ReportsTheRowsInView()
      {
         AddColumn("Name", ColumnStyle.Text);
         m_list.EnableShowInView = true;
         Show();
         for (int i = 0; i < 40; i++)
         {
            AddRow(null, "r" + i);
         }
         InViewItemsChangedEventArgs args = null;
         int changes = 0;
         m_list.InViewItemsChanged += delegate(object s, InViewItemsChangedEventArgs e) { args = e; changes++; };

         m_list.SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing.Header);
         // A second call with no change in view raises no second event.
         m_list.SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing.Header);

         Assert.Equal(1, changes);

         Assert.Equal(0, args.StartIndexIn);
         Assert.Equal(m_list.CountVisibleRows - 1, args.EndIndexIn);
         Assert.True(((ItemInfo)m_list.Items[0].Tag).InView);
         // Forty rows do not fit in the 300-pixel-high list, so row 39 is out of view.
         Assert.False(((ItemInfo)m_list.Items[39].Tag).InView);
      }

      [Fact]
      public void MarkedCellsStayOnTheirRowsThroughWrapping()
      {
         AddColumn("Name", ColumnStyle.Text);
         AddWrapColumn();
         Show();
         // The "\r" splits the note into two lines, adding a continuation row below a.
         AddWrappedText(AddRow(null, "a", ""), "one\rtwo");
         ListViewItem b = AddRow(null, "b", "");
         m_list.ColumnsEx[0].AddSelectedListViewItemIndex(1);

         m_list.SetHitTestSizing(EvteTo.CustomControls.Win32.HitTestSizing.Body);

         // b moved down by the added line, and its mark moved with it.
         Assert.Equal(new[] { b.Index }, m_list.ColumnsEx[0].SelectedListViewItemIndices);
      }
   }
}
