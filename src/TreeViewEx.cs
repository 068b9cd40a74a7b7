using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// Tree view whose nodes carry a three-state check box.
   /// </summary>
   public class TreeViewEx : TreeView
   {
      public enum CheckBoxStateEx
      {
         Unchecked,
         Checked,
         Indeterminate
      }
   }
}
