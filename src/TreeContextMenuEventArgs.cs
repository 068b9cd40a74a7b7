/*
 * Mutable event payload for a tree context menu, pairing a node and a point with a Cancel flag
 * that starts false and that handlers can set.
 */
using System.Windows.Forms;
using VirtualInfrastructure.Utils;

namespace EvteTo.CustomControls
{
   using System;
   using System.Drawing;

   public class TreeContextMenuEventArgs : EventArgs
   {
      bool         m_cancel;
      Point        m_pt;
      TreeNode     m_node;

      public bool Cancel
      {
         get { return m_cancel; }
         set { m_cancel = value; }
      }

      public TreeNode Node
      {
         get { return m_node; }
         set { m_node = value; }
      }

      public Point Location
      {
         get { return m_pt; }
         set { m_pt = value; }
      }
   }
}
