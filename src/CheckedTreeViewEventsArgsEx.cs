/*
 * Event arguments for tree checkbox changes that carry a map from each affected node to its new
 * TreeViewEx.CheckBoxStateEx. The single-node constructors build a one-entry map around the node
 * they also pass to the base class. The map constructor instead gives the base class an arbitrary
 * key as Node, so for multi-node events the Nodes map is the full record and Node is just one of
 * its entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using VirtualInfrastructure.Utils;
using DateTime = System.DateTime;

namespace EvteTo.CustomControls
{
   using System;
   using Util;
   using Win32;

   #region CheckedTreeViewEventsArgsEx

   public class CheckedTreeViewEventsArgsEx : TreeViewEventArgs
   {
      #region Class Member Declarations

      private Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx> mNodes;

      #endregion //class Member Declaration

      #region Private methods

      /// <summary>
      /// Returns the first key the dictionary enumerates, or null when it is empty; with several
      /// keys, which one comes first is not fixed by Dictionary.
      /// </summary>
      private static TreeNode GetAnyTreeNode(Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx> nodes)
      {
         TreeNode treeNode = null;
         foreach (TreeNode node in nodes.Keys)
         {
            treeNode = node;
            break;
         }
         return treeNode;
      }

      #endregion //Private methods

      public Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx> Nodes
      {
         get { return this.mNodes; }
      }

      public CheckedTreeViewEventsArgsEx(TreeNode node, TreeViewEx.CheckBoxStateEx checkedState) : base(node)
      {
         this.mNodes = new Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx>(1);
         this.mNodes[node] = checkedState;
      }

      public CheckedTreeViewEventsArgsEx(TreeNode node, TreeViewEx.CheckBoxStateEx checkState, TreeViewAction action) : base(node, action)
      {
         this.mNodes = new Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx>(1);
         this.mNodes[node] = checkState;
      }

      public CheckedTreeViewEventsArgsEx(Dictionary<TreeNode, TreeViewEx.CheckBoxStateEx> nodes) : base(CheckedTreeViewEventsArgsEx.GetAnyTreeNode(nodes))
      {
         // The caller's dictionary is kept by reference, so later changes to it show through
         // Nodes.
         this.mNodes = nodes;
      }
   }

   #endregion
}
