namespace EvteTo.CustomControls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Collections.Generic;
   using System.Windows.Forms;
   using EvteTo.CustomControls.Util;

   /// <summary>
   /// Represents an image cell: it draws ImageIndex from the column's image list and, when it can
   /// toggle, moves to the next toggle image on a click.
   /// </summary>
   [
   DesignTimeVisible(false),
   ToolboxItem(false)
   ]
   public class ImageObject : ObjectEx
   {
      private bool               m_canToggle = false;
      /// <summary>
      /// Number of images in the list the object was last drawn from; a toggle wraps there.
      /// </summary>
      private int                m_imageCount = 0;
      private List<int>          m_noneToggleImageIndexList = null;

      /// <summary>
      /// Occurs when the image is clicked, after a toggle has moved the image index.
      /// </summary>
      public event ImageClickedEventHandler ImageClicked;

      /// <summary>
      /// Initializes a new instance of the ImageObject class.
      /// </summary>
      public ImageObject()
      {
      }

      /// <summary>
      /// Gets or sets whether a click moves the image index to the next toggle image.
      /// </summary>
      public virtual bool CanToggle
      {
         get { return m_canToggle; }
         set { m_canToggle = value; }
      }

      /// <summary>
      /// Registers an image index that is never left or entered by a toggle.
      /// </summary>
      protected void AddNoneToggleImageIndexList(int index)
      {
         if (m_noneToggleImageIndexList == null)
            m_noneToggleImageIndexList = new List<int>();

         if (m_noneToggleImageIndexList.Contains(index) == false)
            m_noneToggleImageIndexList.Add(index);
      }

      private bool IsNoneToggleImageIndex(int index)
      {
         return (m_noneToggleImageIndexList != null && m_noneToggleImageIndexList.Contains(index));
      }

      /// <summary>
      /// Moves ImageIndex to the next index that is not a non-toggle index, wrapping to the start
      /// after the last image. Before the first draw the image count is not known, and the images
      /// are taken to end after the highest non-toggle index.
      /// </summary>
      private void ToggleImageIndex()
      {
         int count = m_imageCount;

         if (m_noneToggleImageIndexList != null)
         {
            foreach (int index in m_noneToggleImageIndexList)
               count = Math.Max(count, index + 1);
         }

         int next = ImageIndex;

         for (int i = 0; i < count; i++)
         {
            next++;
            if (next >= count)
               next = 0;

            if (IsNoneToggleImageIndex(next) == false)
               break;
         }

         if (next < count && IsNoneToggleImageIndex(next) == false)
            ImageIndex = next;
      }

      /// <summary>
      /// Called on a click after the toggle and before ImageClicked is raised.
      /// </summary>
      protected virtual void DoImageClicked()
      {
      }

      public override object Clone()
      {
         ImageObject obj = base.Clone() as ImageObject;

         // Subclasses register their non-toggle indices in their constructors.
         obj.CanToggle = CanToggle;
         obj.m_imageCount = m_imageCount;

         return obj;
      }

      public override ObjectHitTest OnLButtonDown(int x, int y)
      {
         if (Disabled == false && m_rc.Contains(x, y))
            return ObjectHitTest.OnImage;

         return base.OnLButtonDown(x, y);
      }

      /// <summary>
      /// The click itself: toggles the image when allowed, then reports it. Returns true so that
      /// the owner redraws the cell.
      /// </summary>
      public override bool OnLButtonUp(int x, int y)
      {
         if (Disabled == false && m_rc.Contains(x, y))
         {
            if (CanToggle == true && IsNoneToggleImageIndex(ImageIndex) == false)
               ToggleImageIndex();

            DoImageClicked();

            if (ImageClicked != null)
               ImageClicked(this);

            return true;
         }

         return base.OnLButtonUp(x, y);
      }

      /// <summary>
      /// Draws the image at ImageIndex, centered when the column centers its content, otherwise
      /// at the left after the text offset.
      /// </summary>
      public override void DoDraw(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo)
      {
         ImageList imageList = subitemInfo.m_imageList;

         if (imageList == null)
            return;

         m_imageCount = imageList.Images.Count;

         if (Visible == false || ImageIndex < 0 || ImageIndex >= m_imageCount)
            return;

         Rectangle rect = Bounds;
         Size size = imageList.ImageSize;

         int x = rect.Left + m_offsetText + 4;
         if (subitemInfo.m_stringAlignment == StringAlignment.Center)
            x = rect.Left + (rect.Width - size.Width) / 2;
         else if (subitemInfo.m_stringAlignment == StringAlignment.Far)
            x = rect.Right - size.Width - 4;

         int yOffset = DrawA.GetVertOffset(subitemInfo.m_centerDraw, size.Height, rect.Height);

         g.DrawImage(imageList.Images[ImageIndex], x, rect.Top + yOffset, size.Width, size.Height);
      }
   }
}
