/*
 * Tree-view helpers that ask the native control for item handles with TVM_GETNEXTITEM and map them
 * back to TreeNode objects. Visible-node walks start at the first visible item and follow
 * next-visible links until the control returns zero or a node reports IsVisible false.
 * GetVisibleNodes snapshots that run so CompareVisibleNodes can later tell whether the same
 * handles still show in the same order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VirtualInfrastructure.Utils;

namespace EvteTo.CustomControls.Util
{
   using System;
   using Win32;

   public class ViewA
   {
      #region Public static methods

      /// <summary>
      /// Only the immediate parent is checked; any other parent type gives null.
      /// </summary>
      public static ViewEx GetParent(Control c)
      {
         if (c.Parent is ViewEx)
         {
            return (ViewEx)c.Parent;
         }
         return null;
      }

      public static IntPtr GetFirstVisibleNode(TreeView treeView)
      {
         return WinUserCall.SendMessage(
             treeView.Handle,
             TreeViewMessages.TVM_GETNEXTITEM,
             (uint)TreeViewGetNext.TVGN_FIRSTVISIBLE,
             IntPtr.Zero);
      }


      /// <summary>
      /// Returns the last handle after hNode whose node still reports IsVisible, or hNode itself
      /// when the next item is absent or hidden; a zero handle returns zero.
      /// </summary>
      public static IntPtr GetLastVisibleNode(TreeView treeView, IntPtr hNode)
      {
         if (hNode == IntPtr.Zero)
         {
            return IntPtr.Zero;
         }

         IntPtr lastVisible = hNode;

         while (true)
         {
            hNode = WinUserCall.SendMessage(
                    treeView.Handle,
                    TreeViewMessages.TVM_GETNEXTITEM,
                    (uint)TreeViewGetNext.TVGN_NEXTVISIBLE,
                    hNode);

            if (hNode == IntPtr.Zero)
            {
               break;
            }

            TreeNode node = TreeNode.FromHandle(treeView, hNode);
            if (node.IsVisible == false)
            {
               break;
            }
            lastVisible = hNode;
         }
         return lastVisible;
      }

      /// <summary>
      /// Appends without clearing, so pass an empty list; the first item is added without the
      /// IsVisible check later items get.
      /// </summary>
      public static void GetVisibleNodes(TreeView treeView, List<IntPtr> visibleNodes)
      {
         IntPtr hNode = GetFirstVisibleNode(treeView);
         if (hNode == IntPtr.Zero)
         {
            return;
         }
         visibleNodes.Add(hNode);
         while (true)
         {
            hNode = WinUserCall.SendMessage(
                    treeView.Handle,
                    TreeViewMessages.TVM_GETNEXTITEM,
                    (uint)TreeViewGetNext.TVGN_NEXTVISIBLE,
                    hNode);

            if (hNode == IntPtr.Zero)
            {
               return;
            }

            TreeNode node = TreeNode.FromHandle(treeView, hNode);
            if (node.IsVisible == false)
            {
               return;
            }
            visibleNodes.Add(hNode);
         }
      }

      /// <summary>
      /// True only when the current visible run matches the snapshot handle for handle; after a
      /// one-row scroll the first handles differ, so it returns false.
      /// </summary>
      public static bool CompareVisibleNodes(TreeView treeView, List<IntPtr> visibleNodesSrc)
      {
         List<IntPtr> visibleNodes = null;

         try
         {
            visibleNodes = new List<IntPtr>();
            GetVisibleNodes(treeView, visibleNodes);
            if (visibleNodesSrc.Count != visibleNodes.Count)
            {
               return false;
            }
            for (int i = 0; i < visibleNodesSrc.Count; i++)
            {
               if (visibleNodesSrc[i] != visibleNodes[i])
               {
                  return false;
               }
            }
         }
         finally
         {
            if (visibleNodes != null)
            {
               visibleNodes.Clear();
            }
         }



         return true;
      }

      /// <summary>
      /// A root item's parent query yields zero, giving null.
      /// </summary>
      public static TreeNode GetParentNode(TreeView treeView, IntPtr hNode)
      {
         IntPtr hParent = WinUserCall.SendMessage(
             treeView.Handle,
             TreeViewMessages.TVM_GETNEXTITEM,
             (uint)TreeViewGetNext.TVGN_PARENT,
             hNode);
         if (hParent != IntPtr.Zero)
         {
            return TreeNode.FromHandle(treeView, hParent);
         }
         return null;
      }

      /// <summary>
      /// Returns true at the first collapsed ancestor; a root node returns false, and the node's
      /// own expansion is ignored.
      /// </summary>
      public static bool IsParentCollapsed(TreeNode node)
      {
         for (; node.Parent != null; node = node.Parent)
         {
            if (!node.Parent.IsExpanded)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Checks the native parent first, then its ancestors, matching the TreeNode overload.
      /// </summary>
      public static bool IsParentCollapsed(TreeView treeView, IntPtr hNode)
      {
         TreeNode node = GetParentNode(treeView, hNode);
         if (node != null)
         {
            if (!node.IsExpanded)
            {
               return true;
            }
            return IsParentCollapsed(node);
         }
         return false;
      }

      /// <summary>
      /// Builds a full-width band at the node's row; with ShowLines it starts half a row higher and
      /// is twice as tall, so top 40 and height 16 become top 32 and height 32.
      /// </summary>
      public static Rectangle GetNodeRectangle(TreeView treeView, TreeNode node)
      {
         Rectangle bounds = node.Bounds;
         int num = 0;
         int height = bounds.Height;
         if (treeView.ShowLines)
         {
            num = height / 2;
            height *= 2;
         }
         return new Rectangle(0, bounds.Top - num, treeView.Width, height);
      }
      #endregion

   }
}
