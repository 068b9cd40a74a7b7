/*
 * Payload describing a change in which tree nodes are vertically visible: the nodes that came into
 * view, those that left, and the full visible list afterwards. The fields are readonly and hold
 * the references exactly as passed, so any lazy enumerable is only evaluated when a handler
 * enumerates it.
 */
using System.Collections.Generic;
using VirtualInfrastructure.Utils;
using TreeNode = System.Windows.Forms.TreeNode;

namespace EvteTo.CustomControls
{
   using System;

   public class VerticallyVisibleNodesChangedEventArgs : EventArgs
   {
      readonly IEnumerable<TreeNode> m_nodesIn;
      readonly IEnumerable<TreeNode> m_nodesOut;
      readonly ReadOnlyList<TreeNode> m_visibleNodes;

      public VerticallyVisibleNodesChangedEventArgs(IEnumerable<TreeNode> nodesIn, IEnumerable<TreeNode> nodesOut, ReadOnlyList<TreeNode> visibleNodes)
      {
         m_nodesIn = nodesIn;
         m_nodesOut = nodesOut;
         m_visibleNodes = visibleNodes;
      }

      public IEnumerable<TreeNode> NodesIn
      {
         get { return this.m_nodesIn; }
      }

      public IEnumerable<TreeNode> NodesOut
      {
         get { return this.m_nodesOut; }
      }

      public ReadOnlyList<TreeNode> VisibleNodes
      {
         get { return this.m_visibleNodes; }
      }
   }
}
