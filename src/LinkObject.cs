namespace EvteTo.CustomControls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Collections.Generic;
   using System.Runtime.InteropServices;

   /// <summary>
   /// Represents an object with link label capabilities.
   /// </summary>
   [
   DesignTimeVisible(false),
   ToolboxItem(false)
   ]
   public class LinkObject : ObjectEx
   {
      /// <summary>
      /// Private message posted to the owning list when no handler is attached; its lParam carries
      /// a GCHandle to this object.
      /// </summary>
      private const int          WM_LINKLABELCLICKED = 0x8004;

      private string             m_linkLabelText = String.Empty;
      private string             m_linkLabelTextEx = String.Empty;
      private object             m_linkData = null;
      private Rectangle          m_rcLink = Rectangle.Empty;
      private LinkEx             m_firstLink = null;
      private List<LinkEx>       mLinks = null;

      #region LinkLabelClickedHandling
   
      /// <summary>
      /// Occurs when one of the link labels is clicked.
      /// </summary>
      public event LinkLabelClickedEventHandler LinkLabelClicked;
   
      private LinkLabelClickedEventArgs m_eventArgs = null;

      #endregion LinkLabelClickedHandling

      /// <summary>
      /// Initializes a new instance of the LinkObject class.
      /// </summary>
      public LinkObject()
      {
      }

      /// <summary>
      /// Gets or sets the text for the single link label on this object.
      /// </summary>
      public string LinkLabelText
      {
         get { return m_linkLabelText; }
         set { m_linkLabelText = value; }
      }

      /// <summary>
      /// Gets or sets the auxiliary text for the single link label on this object.
      /// </summary>
      public string LinkLabelTextEx
      {
         get { return m_linkLabelTextEx;}
         set { m_linkLabelTextEx = value; }
      }

      /// <summary>
      /// Gets or sets the user-defined data associated with this object.
      /// </summary>
      public object LinkData
      {
         get { return m_linkData; }
         set { m_linkData = value; }
      }

      /// <summary>
      /// Gets or sets the Link object associated with this object that provides access to
      /// the first link label.
      /// </summary>
      public LinkEx FirstLink
      {
         get { return m_firstLink; }
         set { m_firstLink = value; }
      }

      /// <summary>
      /// Gets a collection of all of the Link objects associated with this control.
      /// </summary>
      public IList<LinkEx> Links 
      {
         get
         {
            if (mLinks != null)
            {
               return mLinks.AsReadOnly();
            }

            return mLinks;
         }
      }

      /// <summary>
      /// Returns the count of link objects in the collection.
      /// </summary>
      /// <returns>The amount of Links in the collection.</returns>
      public int LinksCount()
      {
         if (mLinks != null)
         {
            return mLinks.Count;
         }
         return 0;
      }


      /// <summary>
      /// Removes all objects from the collection.
      /// </summary>
      public void ClearLinks()
      {
         if (mLinks != null)
         {
            mLinks.Clear();
         }
      }

      /// <summary>
      /// Creates a new Link and adds it to the Links collection.
      /// </summary>
      /// <param name="start">The relative start position of the link in the combination string.</param>
      /// <param name="length">The length of the link in the combination string.</param>
      /// <param name="linkData">A user defined blind data.</param>
      /// <returns>The new Link object.</returns>
      public LinkEx AddLink(int start, int length, object linkData)
      {
         if (mLinks == null)
         {
            mLinks = new List<LinkEx>();
         }

         LinkEx link = new LinkEx(start, length, linkData);

         mLinks.Add(link);
         return link;
      }

      #region Overrides

      /// <summary>
      /// Computes the length of the link label text.
      /// </summary>
      /// <returns>The length of the LinkLabelText.</returns>
      protected int LinkLabelTextLength()
      {
         // Wrapped line objects carry no link text of their own, so they read it from the parent.
         // This assumes the parent is a TextObject; any other parent makes the cast null and the
         // call throws. A cell with TextWrap set has no parent: it is no wrapped line and reads
         // its own.
         if ((Integral == true || TextWrap == true) && ParentObject != null)
         {
            TextObject objParent = ParentObject as TextObject;
            return objParent.LinkLabelText.Length;
         }
         
         return LinkLabelText.Length;
      }

      public override bool AllowMouseOver()
      {
         int count = LinkLabelTextLength();
         // Both overloads report a link when there is link label text or any LinkEx. The
         // coordinate overload also requires the point to fall inside the link label rectangle or
         // the bounds of a LinkEx.
         return count > 0 || LinksCount() > 0;
      }

      public override bool AllowMouseOver(int x, int y)
      {
         int count = LinkLabelTextLength();
         return (count > 0 && m_rcLink.Contains(x, y)) ||
				 (LinksCount() > 0 && HitTestLinks(x, y) != null);	
      }

      /// <summary>
      /// Returns true only when a LinkLabelClicked handler ran. A single event-args instance is
      /// reused, so a handler must not keep it beyond the call.
      /// </summary>
      private bool DoLinkLabelClicked(LinkEx link)
      {
         // fire LinkLabelClicked event
         if (LinkLabelClicked != null)
         {
            if (m_eventArgs == null)
               m_eventArgs = new LinkLabelClickedEventArgs(this);

            m_eventArgs.Link = link;

            LinkLabelClicked(this, m_eventArgs);

            return true;
         }
         // if the user has not set an EventHandler, forward the event to parent (listview)
         else if (Owner != null)
         {
            // whay we have to use messages: because invoking the handler
            // in this method leads to painting when the handler displays MessageBox
            GCHandle gch = GCHandle.Alloc(this);
            CustomControls.Win32.WinUserCall.PostMessage(Owner.Handle, WM_LINKLABELCLICKED, 0, (IntPtr) gch);
         }

         return false;
      }

      /// <summary>
      /// The link rectangle spans the given width from the left edge, or from the right edge when
      /// the format uses Far alignment. Nothing is changed when there is no link label text, so an
      /// earlier rectangle stays in place.
      /// </summary>
      protected void SetLinkBounds(Rectangle rcText, int width, StringFormat format)
      {
         if (LinkLabelText.Length > 0)
         {
            int offsetX = rcText.Left;

            if (format.Alignment == StringAlignment.Far)
               offsetX = rcText.Right - width;

            m_rcLink = new Rectangle(offsetX, rcText.Top, width, rcText.Height);
         }
      }

      /// <summary>
      /// Determines if it is hit by a link.
      /// </summary>
      /// <param name="x">The X coordinate.</param>
      /// <param name="y">The Y coordinate.</param>
      /// <returns>The link at the given coordinates or null.</returns>
      private LinkEx HitTestLinks(int x, int y)
      {
         // Callers must first check LinksCount, because Links is null when no link has been added.
         foreach (LinkEx link in Links)
         {
            if (link.Bounds.Contains(x, y))
            {
               return link;
            }
         }
         return null;
      }

      public void ResetCursor(int x, int y)
      {
         if (LinkLabelText.Length > 0)
         {
            if (m_rcLink.Contains(x, y) == true)
            {
               if (Cursor.Current != Cursors.Hand) 
                  Cursor.Current = Cursors.Hand;
            }
            else if (Cursor.Current != Cursors.Default) 
               Cursor.Current = Cursors.Default;
         }
      }

      public override ObjectHitTest OnLButtonDown(int x, int y)
      {
         if (Disabled == false)
         {
            // A wrapped object treats its whole line block as the link, and its individual Links
            // are not hit-tested.
            if (LinkedFormattedObjectsCount > 0)
            {
               if (LinkLabelText.Length > 0)
               {
                  Rectangle rc = GetIntegralRect();

                  if (rc.Contains(x, y) == true && DoLinkLabelClicked(null) == true)
                     return ObjectHitTest.OnLink;
               }
            }
            else
            {
               // the the user has clicked on the LinkLabel return true,
               // to signal the control to redraw
               if (LinkLabelText.Length > 0 && m_rcLink.Contains(x, y) == true && DoLinkLabelClicked(null) == true)
               {
                  return ObjectHitTest.OnLink;
               }

               // the user can have one or more Links as well.
               // the given X and Y coords are checked to find a valid Link.
               // if one has found and the user has clicked on it, function retruns 
               // true to signal the control to redraw.
               if (LinksCount() > 0)
               {
                  LinkEx linkEx = HitTestLinks(x, y);
                  if (linkEx != null && this.DoLinkLabelClicked(linkEx) == true)
                     return ObjectHitTest.OnLink;
               }
            }
         }

         return base.OnLButtonDown(x, y);
      }

      /// <summary>
      /// Entering a link sets the hover state and leaving it clears it. With no link label text and
      /// no Links, the hover state is left as it is.
      /// </summary>
      public override ObjectHitTest OnMouseMove(int x, int y)
      {
         if (Disabled == false)
         {
            if (LinkedFormattedObjectsCount > 0)
            {
               if (LinkLabelText.Length > 0)
               {
                  // set bounds of LinkLabel area
                  Rectangle rc = GetIntegralRect();

                  if (rc.Contains(x, y))
                  {
                     SetMouseOver();
                     return ObjectHitTest.OnLink;
                  }
                  else
                  {
                     ResetMouseOver();
                  }      
               }
            }
            else
            {
               if (this.LinkLabelText.Length > 0)
               {
                  // check if the mouse is placed in the area of the link
                  if (m_rcLink.Contains(x, y))
                  {
                     SetMouseOver();
                     return ObjectHitTest.OnLink;
                  }
                  else if (LinksCount() == 0)
                  {
                     ResetMouseOver();
                  }
               }
               if (LinksCount() > 0)
               {
                  foreach (LinkEx linkEx in Links)
                  {
                     if (linkEx.Bounds.Contains(x, y))
                     {
                        SetMouseOver();
                        return ObjectHitTest.OnLink;
                     }
                  }

                  ResetMouseOver();
               }
            }
         }

         return base.OnMouseMove(x, y);
      }

      public override bool OnKeyDown(KeyEventArgs e)
      {
         // Any key triggers the link when the object is enabled and has link label text; the key
         // itself is not checked.
         return (Disabled == false && LinkLabelTextLength() > 0 && DoLinkLabelClicked(null) == true);
      }
      #endregion // Overrides

   }
}
