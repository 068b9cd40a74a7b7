/*
 * An image element showing a 9 by 9 group glyph that starts collapsed and swaps between the
 * expanded and collapsed images whenever Expanded changes.
 */
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   public class ExpandCollapseButton : ImageElement
   {
      private bool mExpanded;

      public bool Expanded
      {
         get { return mExpanded; }
         set
         {
            if (mExpanded == value)
            {
               return;
            }

            mExpanded = value;
            // Runs only on a real change, and overriders see the new value already stored.
            OnExpandedChanged();
         }
      }

      public ExpandCollapseButton()
      {
         mExpanded = false;
         ImageSize = new Size(9,9);
         Image = Resource.Group_Collapsed;
      }

      protected virtual void OnExpandedChanged()
      {
         // Setting Image raises its own "Image" change; no separate notice is sent for Expanded.
         Image = mExpanded ? Resource.Group_Expanded : Resource.Group_Collapsed;
      }

   }
}
