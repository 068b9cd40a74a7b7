using System;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Data;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   /// <summary>
   /// The content of a group header row: from the left an expand/collapse button, a check box and
   /// the group text, with a line along the bottom. Hidden parts take no room. The parts are laid
   /// out when the header is painted, so their bounds hold the last painted layout.
   /// </summary>
   public class GroupHeaderElement : ContentElement
   {
      private static readonly Font HeaderFont = new Font("Arial", 8, FontStyle.Bold);
      private static readonly Pen LinePen = new Pen(Color.FromArgb(0xb0, 0xc4, 0xde));

      private readonly ExpandCollapseButton mExpandCollapseButton;
      private readonly CheckBoxElement mCheckBox;
      private readonly string mText;

      public GroupHeaderElement(string text)
      {
         mText = text;
         Padding = new Padding(2, 0, 2, 0);
         mExpandCollapseButton = new ExpandCollapseButton();
         mExpandCollapseButton.Padding = new Padding(2, 0, 2, 0);
         mCheckBox = new CheckBoxElement();
         mCheckBox.Padding = new Padding(2, 0, 2, 0);
         mExpandCollapseButton.Invalidated += delegate { Invalidate(); };
         mCheckBox.Invalidated += delegate { Invalidate(); };
      }

      public string Text
      {
         get { return mText; }
      }

      public CheckBoxElement CheckBox
      {
         get { return mCheckBox; }
      }

      public bool ExpandCollapseButtonVisible
      {
         get { return mExpandCollapseButton.Visible; }
         set { mExpandCollapseButton.Visible = value; }
      }

      public bool ExpandCollapseButtonExpanded
      {
         get { return mExpandCollapseButton.Expanded; }
         set { mExpandCollapseButton.Expanded = value; }
      }

      public Rectangle ExpandCollapseButtonBounds
      {
         get { return mExpandCollapseButton.Bounds; }
      }

      /// <summary>
      /// Tells which visible part holds the point; anywhere else is the plain Content.
      /// </summary>
      public GroupHeaderHitTestInfo HitTest(Point point)
      {
         if (mExpandCollapseButton.Visible && mExpandCollapseButton.Bounds.Contains(point))
         {
            return GroupHeaderHitTestInfo.ExpandCollapseButton;
         }
         if (mCheckBox.Visible && mCheckBox.Bounds.Contains(point))
         {
            return GroupHeaderHitTestInfo.CheckBoxElement;
         }
         return GroupHeaderHitTestInfo.Content;
      }

      protected internal override void PostPaint(PaintContext context)
      {
         base.PostPaint(context);

         Rectangle area = ContentRectangle;
         area = PaintPart(context, mExpandCollapseButton, area);
         area = PaintPart(context, mCheckBox, area);

         if (!string.IsNullOrEmpty(mText) && area.Width > 0)
         {
            StringFormat format = context.SharedStringFormat;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.EllipsisCharacter;
            format.FormatFlags = StringFormatFlags.NoWrap;
            context.Graphics.DrawString(mText, HeaderFont, Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, area, format);
         }
         context.Graphics.DrawLine(LinePen, Bounds.Left, Bounds.Bottom - 1, Bounds.Right, Bounds.Bottom - 1);
      }

      /// <summary>
      /// Gives a visible part the full height and its preferred width at the left of the area and
      /// paints it; returns the area to its right. A hidden part gets empty bounds.
      /// </summary>
      private static Rectangle PaintPart(PaintContext context, ContentElement part, Rectangle area)
      {
         if (!part.Visible)
         {
            part.Bounds = Rectangle.Empty;
            return area;
         }

         int width = Math.Min(part.GetPreferredSize(context).Width, area.Width);
         part.Bounds = new Rectangle(area.X, area.Y, width, area.Height);
         part.Paint(context);
         return new Rectangle(area.X + width, area.Y, area.Width - width, area.Height);
      }
   }
}
