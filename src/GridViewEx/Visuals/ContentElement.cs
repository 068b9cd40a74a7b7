using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   /// <summary>
   /// A painted part of a cell or row: it has bounds, a padding that gives its content rectangle,
   /// an alignment of its content, and paints itself only while visible.
   /// </summary>
   public abstract class ContentElement : ILayoutElement
   {
      private bool mVisible = true;
      private bool mEnabled = true;
      private Rectangle mBounds;
      private ContentAlignment mAlignment = ContentAlignment.MiddleCenter;
      private Padding mPadding;

      /// <summary>
      /// Raised when the element needs to be painted again; a group header raises it for its parts
      /// too, and the grid that painted the header repaints the header's row.
      /// </summary>
      public event EventHandler Invalidated;

      public bool Visible
      {
         get { return mVisible; }
         set
         {
            if (mVisible == value)
            {
               return;
            }
            mVisible = value;
            OnPropertyChanged("Visible");
            Invalidate();
         }
      }

      public bool Enabled
      {
         get { return mEnabled; }
         set
         {
            if (mEnabled == value)
            {
               return;
            }
            mEnabled = value;
            OnPropertyChanged("Enabled");
            Invalidate();
         }
      }

      public Rectangle Bounds
      {
         get { return mBounds; }
         set
         {
            if (mBounds == value)
            {
               return;
            }
            mBounds = value;
            OnPropertyChanged("Bounds");
         }
      }

      /// <summary>
      /// The bounds less the padding.
      /// </summary>
      public Rectangle ContentRectangle
      {
         get
         {
            return new Rectangle(mBounds.X + mPadding.Left, mBounds.Y + mPadding.Top,
               Math.Max(0, mBounds.Width - mPadding.Horizontal), Math.Max(0, mBounds.Height - mPadding.Vertical));
         }
      }

      public ContentAlignment Alignment
      {
         get { return mAlignment; }
         set
         {
            if (mAlignment == value)
            {
               return;
            }
            mAlignment = value;
            OnPropertyChanged("Alignment");
         }
      }

      public Padding Padding
      {
         get { return mPadding; }
         set
         {
            if (mPadding == value)
            {
               return;
            }
            mPadding = value;
            OnPropertyChanged("Padding");
         }
      }

      /// <summary>
      /// Called when a property of the element changes; a change that shows calls Invalidate.
      /// </summary>
      protected virtual void OnPropertyChanged(string propertyName)
      {
      }

      public void Invalidate()
      {
         if (Invalidated != null)
         {
            Invalidated(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Paints the element when it is visible; the content is drawn by PostPaint.
      /// </summary>
      public void Paint(PaintContext context)
      {
         if (mVisible)
         {
            PostPaint(context);
         }
      }

      /// <summary>
      /// Draws the content in ContentRectangle; the base element has no content of its own.
      /// </summary>
      protected internal virtual void PostPaint(PaintContext context)
      {
      }

      public virtual Size GetPreferredSize(PaintContext context)
      {
         return LayoutHelper.InflateSize(Size.Empty, mPadding);
      }
   }
}
