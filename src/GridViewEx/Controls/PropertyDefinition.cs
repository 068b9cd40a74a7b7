using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.Controls
{
   /// <summary>
   /// A property that the filter bar can filter on: its name, the name shown for it and its icon.
   /// Only active, non-hidden definitions are filtered on; a new one is inactive.
   /// </summary>
   public class PropertyDefinition
   {
      private readonly string mPropertyName;
      private readonly string mPropertyDisplayName;
      private readonly Image mPropertyIcon;
      private bool mIsActive;
      private bool mIsHidden;

      public PropertyDefinition(string propertyName, string displayName, Image icon)
      {
         mPropertyName = propertyName;
         mPropertyDisplayName = displayName;
         mPropertyIcon = icon;
      }

      public string PropertyName
      {
         get { return mPropertyName; }
      }

      public string PropertyDisplayName
      {
         get { return mPropertyDisplayName; }
      }

      public Image PropertyIcon
      {
         get { return mPropertyIcon; }
      }

      public bool IsActive
      {
         get { return mIsActive; }
         set { mIsActive = value; }
      }

      public bool IsHidden
      {
         get { return mIsHidden; }
         set { mIsHidden = value; }
      }
   }

   /// <summary>
   /// A context menu that stays open while its items are checked and unchecked; it closes on any
   /// other reason.
   /// </summary>
   public class MultiCheckContextMenu : ContextMenuStrip
   {
      protected override void OnClosing(ToolStripDropDownClosingEventArgs e)
      {
         if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
         {
            e.Cancel = true;
         }
         base.OnClosing(e);
      }
   }
}
