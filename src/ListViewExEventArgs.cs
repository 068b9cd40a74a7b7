using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// An item whose selection changed, and whether it is selected now.
   /// </summary>
   public class ItemSelectionChangedEventArgs : EventArgs
   {
      private ListViewItem m_item;

      public ListViewItem Item
      {
         get { return m_item; }
         set { m_item = value; }
      }

      private bool m_isSelected;

      public bool IsSelected
      {
         get { return m_isSelected; }
         set { m_isSelected = value; }
      }
   }

   /// <summary>
   /// Where ListViewEx puts its clipboard items into a context menu; handlers may move them.
   /// </summary>
   public class AddClipboardContextMenuEventArgs : EventArgs
   {
      private ContextMenuStrip m_contextMenuStrip;

      public ContextMenuStrip ContextMenuStrip
      {
         get { return m_contextMenuStrip; }
         set { m_contextMenuStrip = value; }
      }

      private ToolStripMenuItem m_insertAfterMenuItem;

      public ToolStripMenuItem InsertAfterMenuItem
      {
         get { return m_insertAfterMenuItem; }
         set { m_insertAfterMenuItem = value; }
      }

      private bool m_insertSeparatorBeforeMenuItem;

      public bool InsertSeparatorBeforeMenuItem
      {
         get { return m_insertSeparatorBeforeMenuItem; }
         set { m_insertSeparatorBeforeMenuItem = value; }
      }

      private bool m_insertSeparatorAfterMenuItem;

      public bool InsertSeparatorAfterMenuItem
      {
         get { return m_insertSeparatorAfterMenuItem; }
         set { m_insertSeparatorAfterMenuItem = value; }
      }
   }

   /// <summary>
   /// The cell about to show the inline edit hint; a handler can cancel the hint.
   /// </summary>
   public class BeforeInlineEditHintEventArgs : CancelEventArgs
   {
      private ListViewItem m_item;
      private int m_columnIndex;

      public ListViewItem Item
      {
         get { return m_item; }
         set { m_item = value; }
      }

      public int ColumnIndex
      {
         get { return m_columnIndex; }
         set { m_columnIndex = value; }
      }
   }

   /// <summary>
   /// The editor kind the inline edit hint shows for a cell; a handler can change it.
   /// </summary>
   public class BeforeInlineEditHintTypeEventArgs : EventArgs
   {
      private ListViewItem m_item;
      private int m_columnIndex;
      private TextBoxType m_textBoxType;

      public ListViewItem Item
      {
         get { return m_item; }
         set { m_item = value; }
      }

      public int ColumnIndex
      {
         get { return m_columnIndex; }
         set { m_columnIndex = value; }
      }

      public TextBoxType TextBoxType
      {
         get { return m_textBoxType; }
         set { m_textBoxType = value; }
      }
   }

   /// <summary>
   /// The message the list shows over its rows; a handler can change it.
   /// </summary>
   public class DisplayMessageEventArgs : EventArgs
   {
      private string m_message;

      public string Message
      {
         get { return m_message; }
         set { m_message = value; }
      }
   }

   /// <summary>
   /// The row being removed.
   /// </summary>
   public class ItemRemovedEventArgs : EventArgs
   {
      private ListViewItem m_item;

      public ListViewItem Item
      {
         get { return m_item; }
         set { m_item = value; }
      }
   }

   /// <summary>
   /// The cell whose ellipsis button was pressed. A handler edits Text, which is written back to
   /// the cell unless it cancels.
   /// </summary>
   public class EllipsisTextBoxEditEventArgs : CancelEventArgs
   {
      private ListViewItem m_item;
      private ListViewItem.ListViewSubItem m_subItem;
      private int m_columnIndex;
      private string m_text;

      public ListViewItem Item
      {
         get { return m_item; }
         set { m_item = value; }
      }

      public ListViewItem.ListViewSubItem SubItem
      {
         get { return m_subItem; }
         set { m_subItem = value; }
      }

      public int ColumnIndex
      {
         get { return m_columnIndex; }
         set { m_columnIndex = value; }
      }

      public string Text
      {
         get { return m_text; }
         set { m_text = value; }
      }
   }
}
