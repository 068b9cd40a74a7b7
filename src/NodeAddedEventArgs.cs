/*
 * Event payload holding one tree node in a settable Node property, which stays null until
 * something assigns it.
 */
using System.Windows.Forms;
using VirtualInfrastructure.Utils;
using DateTime = System.DateTime;

namespace EvteTo.CustomControls
{
   #region Namespaces

   using System;
   using Util;
   using Win32;

   #endregion

   public class NodeAddedEventArgs : EventArgs
   {
      private TreeNode m_node;

      public TreeNode Node
      {
         get { return this.m_node; }
         set { this.m_node = value; }
      }
   }
}
