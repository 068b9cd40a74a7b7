using System;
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

   public class BeforeInlineEditHintEventArgs : EventArgs
   {
   }

   public class BeforeInlineEditHintTypeEventArgs : EventArgs
   {
   }

   public class DisplayMessageEventArgs : EventArgs
   {
   }

   public class ItemRemovedEventArgs : EventArgs
   {
   }

   public class EllipsisTextBoxEditEventArgs : EventArgs
   {
   }
}
