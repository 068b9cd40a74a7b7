/*
 * A check box element that keeps its own check state and renders it with the system check box
 * glyph. Setting CheckState or toggling it raises a property change and invalidates the element so
 * it repaints. SupportTriState only decides whether toggling passes through the indeterminate
 * state. Painting and sizing both map the check state and the Enabled flag to a visual style state
 * before asking the renderer for the glyph.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   using CheckBoxState = System.Windows.Forms.VisualStyles.CheckBoxState;

   public class CheckBoxElement : ContentElement
   {
      private CheckState mCheckState = CheckState.Unchecked;
      private bool mSupportTriState;

      /// <summary>
      /// This property indicate if the check box should support 3 state.
      /// </summary>
      public bool SupportTriState
      {
         get { return mSupportTriState; }
         set
         {
            // Equal values return early, so no change notification fires.
            if (mSupportTriState == value)
            {
               return;
            }
            mSupportTriState = value;
            OnPropertyChanged("SupportTriState");
         }
      }

      public CheckState CheckState
      {
         get { return mCheckState; }
         set
         {
            if (mCheckState == value)
            {
               return;
            }

            mCheckState = value;

            OnPropertyChanged("CheckState");
            // A new check state also asks for a repaint, because the glyph changes; a new
            // SupportTriState does not.
            Invalidate();
         }
      }

      public CheckBoxElement()
      {
         mCheckState = CheckState.Unchecked;
         mSupportTriState = false;
      }

      public void ToggleCheckState()
      {
         CheckState newValue = CheckState.Unchecked;

         // Cycle: Unchecked goes to Checked; Checked goes to Indeterminate when tri-state is on
         // and to Unchecked otherwise; Indeterminate goes to Unchecked. An Indeterminate set
         // through the property still toggles to Unchecked when tri-state is off.
         switch (mCheckState)
         {
            case CheckState.Checked:
               newValue = mSupportTriState ? CheckState.Indeterminate : CheckState.Unchecked;
               break;

            case CheckState.Unchecked:
               newValue = CheckState.Checked;
               break;

            case CheckState.Indeterminate:
               newValue = CheckState.Unchecked;
               break;
         }

         // Every state moves to another one, so the change is always reported, as the setter does.
         mCheckState = newValue;
         OnPropertyChanged("CheckState");
         Invalidate();
      }

      /// <summary>
      /// The base post-paint runs first, then the glyph is drawn on top of it.
      /// </summary>
      protected internal override void PostPaint(PaintContext context)
      {
         base.PostPaint(context);
         CheckBoxState chkState = GetWinFormCheckBoxState();

         Size chkBoxSize = CheckBoxRenderer.GetGlyphSize(context.Graphics, chkState);
         // The glyph keeps its natural size and is only positioned by Alignment; AlignBounds does
         // not shrink it when the content area is smaller.
         Rectangle alignedBounds = LayoutHelper.AlignBounds(ContentRectangle, chkBoxSize, Alignment);

         CheckBoxRenderer.DrawCheckBox(context.Graphics, alignedBounds.Location, chkState);
      }

      private CheckBoxState GetWinFormCheckBoxState()
      {
         // This default only survives if mCheckState holds a value outside the three cases below.
         CheckBoxState winCheckBoxState = CheckBoxState.UncheckedNormal;

         switch (mCheckState)
         {
            case CheckState.Unchecked:
               winCheckBoxState = Enabled ? CheckBoxState.UncheckedNormal : CheckBoxState.UncheckedDisabled;
               break;
            case CheckState.Checked:
               winCheckBoxState = Enabled ? CheckBoxState.CheckedNormal : CheckBoxState.CheckedDisabled;
               break;
            case CheckState.Indeterminate:
               winCheckBoxState = Enabled ? CheckBoxState.MixedNormal : CheckBoxState.MixedDisabled;
               break;
         }
         return winCheckBoxState;
      }

      /// <summary>
      /// The preferred size is the glyph plus padding: a 13x13 glyph with padding 2 on every side
      /// gives 17x17.
      /// </summary>
      public override Size GetPreferredSize(PaintContext context)
      {
         CheckBoxState chkState = GetWinFormCheckBoxState();
         Size chkAreaSize = CheckBoxRenderer.GetGlyphSize(context.Graphics, chkState);

         return LayoutHelper.InflateSize(chkAreaSize, Padding);
      }
   }
}
