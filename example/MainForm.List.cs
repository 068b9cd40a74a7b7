/*
 * Builds an ExampleList as a tree list with a filter bar, nine typed columns, and two parent rows
 * each with children. AddListColumn and AddListRow both work on m_listView, so it must exist
 * before either is called. The column order fixes the sub-item indexes that AddListRow fills in: 0
 * Name, 1 check box, 2 Pick, 3 Size, 4 Created, 5 Load %, 6 Copy, 7 Link, 8 Kind. Each sub-item
 * gets a display object through AddObject. Each row's ItemInfo tag carries its tree links.
 */
using System;
using System.Windows.Forms;
using EvteTo.CustomControls;
using ColumnStyle = EvteTo.CustomControls.ColumnStyle;

namespace Example
{
   public partial class MainForm
   {
      private ListViewEx m_listView;

      /// <summary>
      /// A ListViewEx with a tree column, check boxes, radio buttons, a link, a meter, a progress
      /// bar, numbers and dates, and the filter bar on.
      /// </summary>
      private void AddListControls()
      {
         m_listView = new ExampleList();
         m_listView.Name = "exampleList";
         m_listView.HasFilterControl = true;
         m_listView.CacheFilteredItems = true;
         m_listView.EnableSubitemSelection = true;
         m_listView.EnableDelete = true;
         m_listView.DefaultInlineEditColumnIndex = 0;
         m_listView.DefaultImageColumnIndex = 1;

         ColumnHeaderEx name = AddListColumn("Name", ColumnStyle.Text, 150);
         name.CanCollapseExpand = true;
         name.CanEdit = true;
         AddListColumn("", ColumnStyle.Checkbox, 22);
         ColumnHeaderEx choice = AddListColumn("Pick", ColumnStyle.Image, 40);
         choice.HasRadioButton = true;
         AddListColumn("Size", ColumnStyle.Numeric, 60);
         AddListColumn("Created", ColumnStyle.Date, 90);
         AddListColumn("Load %", ColumnStyle.Meter, 80);
         AddListColumn("Copy", ColumnStyle.progress, 80);
         AddListColumn("Link", ColumnStyle.Text, 90);
         ColumnHeaderEx kind = AddListColumn("Kind", ColumnStyle.Text, 70);
         kind.CanEdit = true;
         kind.TextBoxType = TextBoxType.ComboBox;
         // The filter columns default to Name and Kind, the two editable text columns.
         m_listView.DefaultFilterColumns = new EvteTo.CustomControls.ColumnHeaderCollection();
         m_listView.DefaultFilterColumns.Add(name);
         m_listView.DefaultFilterColumns.Add(kind);

         // The arguments are the size (also the age of Created, in days), the meter level and the
         // copy percentage. Network's -1 shows as "n/a".
         ListViewItem disks = AddListRow(null, "Disks", 3, 40, 25);
         AddListRow(disks, "disk-1.vmdk", 120, 70, 100);
         AddListRow(disks, "disk-2.vmdk", 80, 10, 60);
         ListViewItem nics = AddListRow(null, "Network", 12, 90, -1);
         AddListRow(nics, "nic-1", 1, 5, 0);

         // Each edit start is handed the same three strings as UserData.
         m_listView.BeginEdit += delegate(object s, LabelEditEventArgsEx e) { e.UserData = new[] { "disk", "nic", "other" }; };
         m_listView.AfterEndEdit += delegate(object s, LabelEditEventArgsEx e) { ShowStatus("Edited: " + e.Label); };
         m_listView.AfterCheckBoxStateChanged += delegate(object s, CheckBoxStateChangedEventArgs e) { ShowStatus(e.Item.Text + ": " + e.State); };
         m_listView.AfterExpand += delegate(object s, TLViewCancelEventArgs e) { ShowStatus("Expanded " + e.Item.Text); };
         m_listView.AfterCollapse += delegate(object s, TLViewCancelEventArgs e) { ShowStatus("Collapsed " + e.Item.Text); };
         m_listView.FilteringCompleted += delegate { ShowStatus(m_listView.Items.Count + " rows after filtering"); };
         AddBox("ListViewEx", m_listView, 820, 220);
      }

      private ColumnHeaderEx AddListColumn(string text, ColumnStyle style, int width)
      {
         ColumnHeaderEx column = new ColumnHeaderEx();
         column.Text = text;
         column.ColumnStyle = style;
         column.Width = width;
         m_listView.ColumnsEx.Add(column);
         return column;
      }

      private ListViewItem AddListRow(ListViewItem parent, string text, int size, int load, int copied)
      {
         // One sub-item per column, nine in all, and -1 for no image.
         ListViewItem item = new ListViewItem(new ListViewSubItemEx[] {
            new ListViewSubItemEx(), new ListViewSubItemEx(), new ListViewSubItemEx(), new ListViewSubItemEx(),
            new ListViewSubItemEx(), new ListViewSubItemEx(), new ListViewSubItemEx(), new ListViewSubItemEx(),
            new ListViewSubItemEx() }, -1);
         ItemInfo itemInfo = m_listView.CreateItemInfo(text);
         item.Tag = itemInfo;
         item.Text = text;
         item.SubItems[3].Text = size.ToString();
         // Created holds seconds since 1970-01-01 UTC of now minus size days, as text; for size 3,
         // the time three days ago.
         item.SubItems[4].Text = ((long)(DateTime.UtcNow.AddDays(-size) - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
         // Top-level rows get "other" and every child gets "disk", nic-1 included.
         item.SubItems[8].Text = parent == null ? "other" : "disk";

         TextObject textObject = new TextObject();
         textObject.Add(text);
         m_listView.AddObject(item.SubItems[0], textObject);
         CheckBoxObject checkBox = new CheckBoxObject();
         m_listView.AddObject(item.SubItems[1], checkBox);
         ImageObject radio = new ImageObject();
         // The radio button is shown as an image whose index is the unchecked state's value.
         radio.ImageIndex = (int)RadioButtonState.UnChecked;
         m_listView.AddObject(item.SubItems[2], radio);
         MeterObject meter = new MeterObject();
         meter.Level = load;
         m_listView.AddObject(item.SubItems[5], meter);
         ProgressObject progress = new ProgressObject();
         progress.Level = copied;
         // A negative level is labelled "n/a"; otherwise the label is the level with a percent
         // sign, as "60%".
         progress.Add(copied < 0 ? "n/a" : copied + "%");
         m_listView.AddObject(item.SubItems[6], progress);
         TextObject link = new TextObject();
         link.Add("");
         link.LinkLabelText = "Open";
         // The handler keeps this row's text, so each link reports its own row.
         link.LinkLabelClicked += delegate { ShowStatus("Link of " + text + " clicked"); };
         m_listView.AddObject(item.SubItems[7], link);

         if (parent != null)
         {
            // The parent must have been added earlier with its ItemInfo tag. It is marked
            // expanded, and the child is linked both ways, as its ParentItem and in its child
            // list.
            ItemInfo parentInfo = (ItemInfo)parent.Tag;
            parentInfo.Expanded = true;
            itemInfo.ParentItem = parent;
            parentInfo.AddChildItem(item, -1);
         }
         // Children are added to Items as well, right after their parent.
         m_listView.Items.Add(item);
         return item;
      }
   }

   /// <summary>
   /// The rows' tags (their names) are their IDs, so the filter cache finds the rows it holds.
   /// </summary>
   internal class ExampleList : ListViewEx
   {
      public override object GetItemID(object tag)
      {
         return tag;
      }
   }
}
