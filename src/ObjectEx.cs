/*
 * Provides the base for owner-drawn list view cell objects: each keeps its text lines, bounds,
 * colors, state flags and owner, and repaints itself through a WinForms Control or a raw window
 * handle. FormatText wraps the first text entry to the cell width by cloning the object once per
 * line, marking the clones integral, stacking them one row height apart and storing them as linked
 * formatted objects. DrawFormattedObjects draws those clones, and GetParentObject, GetIntegralRect
 * and the hover methods treat the whole stack as one area. Hover changes repaint the object, its
 * stack and its linked objects, and take or release mouse capture on the owner. Derived classes
 * override the virtual hit-test, key, draw and layout methods, whose base versions do nothing or
 * return a neutral value.
 */
namespace EvteTo.CustomControls
{
   using System;
   using System.Collections.Generic;
   using System.Collections.Specialized;
   using System.Drawing;
   using System.Windows.Forms;
   using EvteTo.CustomControls.Win32;
   using EvteTo.CustomControls.Util;
   using System.ComponentModel;

   /// <summary>
   /// Base class for the owner-drawn objects of custom ListView control.
   /// </summary>
   [
   DesignTimeVisible(false),
   ToolboxItem(false)
   ]
   public class ObjectEx : ICloneable
   {
      #region Private & Protected Members

      /// <summary>
      /// Row, column and image index stay -1 until a caller assigns them; Clone copies the column
      /// and image index but not the row.
      /// </summary>
      private int                   m_row = -1;
      private int                   m_col = -1;
      private int                   m_imageIndex = -1;
      private int                   m_integralChildItemCount = 0;
      private bool                  m_hasControl = false;
      private bool                  m_disabled = false;
      private bool                  m_cached = false;
      private bool                  m_hidden = false;
      private bool                  m_mouseOver = false;
      private bool                  m_updateOnMouseOver = false;
      private bool                  m_textWrap = false;
      private bool                  m_redraw = true;
      /// <summary>
      /// True on wrapped-line clones made by FormatText, except the first line when lines start at
      /// the object's own top; GetParentObject uses it to find the object that owns the stack.
      /// </summary>
      private bool                  m_integral = false;
      /// <summary>
      /// Selects where FormatText stacks the wrapped lines: true starts at this object's Top and
      /// lets the first line take its own row; false starts at Bottom, below the object.
      /// </summary>
      private bool                  m_defIntegralObjStartPos = true;
      private object                m_tag = null;
      private object                m_tagRow = null;
      private ObjectEx              m_parentObject = null;
      private Control               m_owner = null;
      /// <summary>
      /// Other objects that are repainted along with this one when its hover state changes; null
      /// until the first AddLinkedObject.
      /// </summary>
      private List<ObjectEx>        m_linkedObjects = null;
      /// <summary>
      /// The wrapped-line clones built by FormatText, in top-to-bottom order; rebuilt from scratch
      /// on each FormatText call.
      /// </summary>
      private List<ObjectEx>        m_linkedFormattedObjects = null;

      [
      CLSCompliant(false)
      ]
      private IntPtr                m_hOwner = IntPtr.Zero;

      protected int                 m_multiLineIndex = -1;
      protected int                 m_offsetText = 0;
      protected int                 m_textWidth = 0;
      protected int                 m_integralOffsetX = 0;
      protected bool                m_visible = true;
      protected bool                m_antiAliasedText = false;

      protected Color               m_backColor = Color.Empty;
      protected Color               m_foreColor = Color.Empty;
      protected Rectangle           m_rc = Rectangle.Empty;
      /// <summary>
      /// Created lazily by Add; FormatText wraps only entry 0 of this list.
      /// </summary>
      protected StringCollection    m_textList = null;
      protected string              m_customToolTipText = null;

      [
      CLSCompliant(false)
      ]
      protected RECT                m_RC = new RECT(0,0,0,0);

      #endregion Private & Protected Members

      public ObjectEx()
      {
      }

      public void Add(string text)
      {
         // create string collection, if it not exists
         if (m_textList == null)
            m_textList = new StringCollection();

         // StringCollection accepts null and duplicate strings, so every call adds one entry.
         m_textList.Add(text);
      }

      public string GetAt(int index)
      {
         // Returns null rather than throwing for a missing list or an index outside 0 to Count -
         // 1.
         if ((m_textList != null) && (index >= 0) && (index < m_textList.Count))
            return m_textList[index];

         return null;
      }

      public void ClearTextList()
      {
         if (m_textList != null)
            m_textList.Clear();
      }

      public int TextListCount
      {
         get 
         {
            return (m_textList != null ? m_textList.Count : 0);
         }
      }

      public void Invalidate()
      {
         if (m_rc.IsEmpty == false && m_owner != null)
         {
            // Between the two SetRedraw calls the integral stack area is invalidated and updated
            // both before and after this object's own rectangle, so a wrapped stack repaints
            // around the single-cell repaint.
            DrawA.SetRedraw(m_owner.Handle, 0);
            
            InvalidateIntegralObjects();            
            m_owner.Invalidate(m_rc);
            m_owner.Update();
            InvalidateIntegralObjects();
            
            DrawA.SetRedraw(m_owner.Handle, 1);
         }
         
         
         // Independent of the Control path above: an object with a non-empty RECT and a window
         // handle is repainted through that handle too, so both paths can run in one call.
         if (m_RC.IsEmpty() == false && m_hOwner != IntPtr.Zero)
            WinUserCall.InvalidateRect(m_hOwner, ref m_RC, 1);
      }

	   public IList<ObjectEx> LinkedObjects
	   {
		   get
		   {
            // Returns a read-only view so callers cannot change the list directly, or null when
            // nothing has ever been linked; callers should check LinkedObjectsCount first.
            if (m_linkedObjects != null)
               return m_linkedObjects.AsReadOnly();

            return m_linkedObjects;
		   }
	   }
	   public int LinkedObjectsCount
	   {
		   get 
		   {
            return (m_linkedObjects != null ? m_linkedObjects.Count : 0);		   
         }
	   }
	   public void ClearLinkedObjects()
	   {
         if (m_linkedObjects != null)
            m_linkedObjects.Clear();
	   }
	   public void RemoveLinkedObject(int index)
	   {
         // An index outside the list is ignored instead of throwing.
         if (LinkedObjectsCount > 0 && index >= 0 && index < m_linkedObjects.Count)
            m_linkedObjects.RemoveAt(index);
	   }
	   public int AddLinkedObject(ObjectEx obj)
	   {
         // Null and objects already in the list are skipped, so each object is linked at most
         // once; the return value is the count after the call.
         if (obj != null)
         {
            if (m_linkedObjects == null)
               m_linkedObjects = new List<ObjectEx>();

            if (m_linkedObjects.Contains(obj) == false)
               m_linkedObjects.Add(obj);
         }

         return LinkedObjectsCount;
	   }
      public bool LinkedObjectsContain(ObjectEx obj)
      {
         // Contains uses the default equality of ObjectEx, which is reference equality unless a
         // derived class overrides Equals.
         return (LinkedObjectsCount > 0 ? m_linkedObjects.Contains(obj) : false);
      }

      public IList<ObjectEx> LinkedFormattedObjects
      {
         get 
         {
            // Read-only view of the wrapped lines, or null when FormatText has never produced any.
            if (m_linkedFormattedObjects != null)
               return m_linkedFormattedObjects.AsReadOnly();

            return m_linkedFormattedObjects;
         }
      }

      public int LinkedFormattedObjectsCount
      {
         get
         {
            return (m_linkedFormattedObjects != null ? m_linkedFormattedObjects.Count : 0);         
         }
      }

      public void ClearLinkedFormattedObjects()
      {
         if (m_linkedFormattedObjects != null)
            m_linkedFormattedObjects.Clear();
      }

      public void RemoveLinkedFormattedObject(int index)
      {
         if (LinkedFormattedObjectsCount > 0 && index >= 0 && index < m_linkedFormattedObjects.Count)
            m_linkedFormattedObjects.RemoveAt(index);
      }

      public int AddLinkedFormattedObject(ObjectEx obj)
      {
         if (obj != null)
         {
            if (m_linkedFormattedObjects == null)
               m_linkedFormattedObjects = new List<ObjectEx>();

            // Duplicates are skipped, so a line clone can appear only once in the stack.
            if (m_linkedFormattedObjects.Contains(obj) == false)
               m_linkedFormattedObjects.Add(obj);
         }

         return LinkedFormattedObjectsCount;
      }

      public virtual int GetTextWidth()
      {
         // Leaves room for the text offset plus 4 pixels on each side; a cell 100 wide with
         // OffsetText 20 gives 100 - 20 - 8 = 72.
         return m_rc.Width - m_offsetText - 2 * 4;
      }

      /// <summary>
      /// A wrapped-line clone returns its ParentObject, which Clone set to the formatting object;
      /// an object that owns wrapped lines returns itself; any other object returns null, which
      /// makes the integral height 0 and the integral rectangle empty.
      /// </summary>
      protected ObjectEx GetParentObject()
      {
         // get integral parent object
         ObjectEx objParent = null;

         // if current object is integral use parent object, 
         // otherwise current object is parent
         if (m_integral == true)
            objParent = m_parentObject;
         else if (LinkedFormattedObjectsCount > 0)
            objParent = this;
         
         return objParent;
      }

      public int GetObjectIntegralHeight()
      {
         ObjectEx objParent = GetParentObject();

         if (objParent != null)
         {
            // Extra height beyond the first row: 3 lines of height 16 give (3 - 1) * 16 = 32.
            return (objParent.LinkedFormattedObjectsCount -1)*objParent.Bounds.Height;
         }

         return 0;
      }

      protected virtual Rectangle GetIntegralRect()
      {
         ObjectEx objParent = GetParentObject();

         if (objParent != null)
         {
            Rectangle objRC = objParent.Bounds;
            // Spans the whole stack from the owner's top: bounds (10, 20, 100, 16) with 3 lines
            // give (10, 20, 100, 48).
            return new Rectangle(objRC.Left, objRC.Top, objRC.Width, objParent.LinkedFormattedObjectsCount * objRC.Height);
         }

         return Rectangle.Empty;
      }

      private void InvalidateIntegralObjects()
      {
         Rectangle rc = GetIntegralRect();

         // Does nothing for an object that neither owns nor belongs to a wrapped stack, since
         // GetIntegralRect is then empty.
         if (rc.IsEmpty == false && m_owner != null)
         {
            m_owner.Invalidate(rc);
            m_owner.Update();
         }
      }

      /// <summary>
      /// Draws each wrapped-line clone in list order through its own DoDraw, so the clones paint
      /// with the type and properties copied from this object.
      /// </summary>
      protected void DrawFormattedObjects(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo)
      {
         // process internal items
         if (LinkedFormattedObjectsCount > 0)
         {
            // draw internal items
            foreach(ObjectEx obj in LinkedFormattedObjects)
               obj.DoDraw(g, itemInfo, subitemInfo);
         }
      }

      /// <summary>
      /// Splits TextList[0] into lines no wider than GetTextWidth, one clone per line, and replaces
      /// any earlier lines; text that fits and has no CR with the default start position produces
      /// no clones, so the object draws its own text.
      /// </summary>
      public void FormatText(Graphics g, Font font, bool antiAliasedText)
      {
         // clear internal collection
         ClearLinkedFormattedObjects();

         // Empty first text leaves the object with no wrapped lines after the clear above.
         if (String.IsNullOrEmpty(TextList[0]) == true)
            return;

         int width = GetTextWidth();
         int textExtent = 0;

         // convert CR+LF to CR character
         string text = StringA.ReplaceCRLF(TextList[0], "\r");

         List<ObjectEx> formattedTextList = new List<ObjectEx>();

         // Each pass cuts one line off the front of text; text of one character is never measured
         // here and is handled as the last fragment below.
         while (text.Length > 1)
         {
            textExtent = DrawA.GetTextExtent(g, font, text, antiAliasedText);
            if (textExtent <= width)
               break;

            // get estimated chars             
            int removedChars = (int) Math.Ceiling((text.Length) * ((textExtent - width * 1.5) / textExtent));
            // A negative estimate appears when the text is less than 1.5 times the width, such as
            // extent 120 against width 100; the search then starts from no removal.
            if (removedChars < 0)
               removedChars = 0;

            // Removes one more character at a time until the remaining prefix fits or only one
            // character would be left.
            for ( ; (text.Length - removedChars) > 1;  removedChars++)
            {
               if (DrawA.GetTextExtent(g, font, text.Substring(0, text.Length - removedChars), antiAliasedText) > width)
                  continue;

               break;
            }

            // Keeps a surrogate pair together: with one character removed the cut moves before the
            // high surrogate by removing two, otherwise one fewer is removed so the line keeps the
            // whole pair.
            if (removedChars > 0 && Char.IsLowSurrogate(text[text.Length - removedChars]))
            {
               if (removedChars == 1)
                  removedChars = 2;
               else
                  removedChars--;
            }

            // get substring with fitted number of characters
            int index = text.Length - removedChars;
            // Stops when not even one character can form a line; the rest goes to the
            // last-fragment step.
            if (index < 1)
               break;

            string sub = text.Substring(0, index);

            // trim all starting space characters 
            int trimmedChars = sub.Length;
            sub = sub.TrimStart(' ');
            // trimmedChars records how many leading spaces were dropped so the positions in sub
            // can be mapped back to text.
            trimmedChars = trimmedChars - sub.Length;

            // process CR character
            int crPos = sub.IndexOf('\r');
            if (crPos != -1)
            {
               sub = sub.Substring(0, crPos);
               // A CR inside the line ends it early, and the +1 consumes the CR so the next line
               // starts after it; with 2 trimmed spaces and CR at 5 in sub, 8 characters are
               // removed from text.
               index = crPos + trimmedChars + 1;
            }


            bool hyphen = false;

            // check if we have to include the last character too
            if (index > 0 && index < text.Length)
            {
               // A cut between two word characters (ASCII digits and letters, or codes 192 to 255)
               // would split a word, so the line is handed to WrapWord.
               if ((text[index] >= '0' && text[index] <= '9') ||
                   (text[index] >= 'A' && text[index] <= 'Z') ||
                   (text[index] >= 'a' && text[index] <= 'z') ||
                   (text[index] >= 192 && text[index] <= 255))
               {
                  if ((text[index-1] >= '0' && text[index-1] <= '9') ||
                      (text[index-1] >= 'A' && text[index-1] <= 'Z') ||
                      (text[index-1] >= 'a' && text[index-1] <= 'z') ||
                      (text[index-1] >= 192 && text[index-1] <= 255))
                  {
                     // Length of the line content up to the character before the cut, counted in
                     // sub after the trimmed spaces.
                     int chars = index - trimmedChars - 1;

                     if (chars > 0)
                     {
                        sub = StringA.WrapWord(sub, chars, "\r", out hyphen);
                        crPos = sub.IndexOf('\r');
                        if (crPos != -1)
                        {
                           sub = sub.Substring(0, crPos);
                           // When WrapWord puts a break in the line, the line ends at that break
                           // and index maps it back into text; a reported hyphen moves the index
                           // back by one.
                           index = crPos + trimmedChars;

                           if (hyphen == true)
                              index--;

                           sub = sub.Replace("\r", "");
                        }
                     }
                  }
               }
            }

            // create new object
            ObjectEx obj= Clone() as ObjectEx;

            // set integral property
            obj.Integral = true;
            // Each line clone is both integral and text-wrapped; LinkObject uses this pair with
            // ParentObject to read link text from the owner of the stack.
            obj.TextWrap = true;

            // add text to list
            obj.Add(sub);

            // add new object to collection
            formattedTextList.Add(obj);

            // move text
            if (index < 1) 
               break;
            // Advances to the rest of the text for the next pass.
            if (index < text.Length) 
               text = text.Remove(0, index);
         }

         // last fragment
         if (text.Length > 0)
         {
            // the text does not fit width or contains CR character
            if (formattedTextList.Count > 0 || text.IndexOf('\r') != -1 || m_defIntegralObjStartPos == false)
            {
               // Splits what is left at each CR, trimming leading spaces, so "ab\rcd" gives the
               // lines "ab" and "cd".
               do
               {
                  // copy string
                  string sub = text;

                  // process CR character
                  int crPos = sub.IndexOf('\r');
                  if (crPos != -1)
                     sub = sub.Substring(0, crPos);

                  // trim all starting space characters 
                  sub = sub.TrimStart(' ');

                  // create new object
                  ObjectEx obj= Clone() as ObjectEx;

                  // set integral property
                  obj.Integral = true;
                  // These clones are marked like those from the measuring loop, so all lines of
                  // the stack carry the same flags.
                  obj.TextWrap = true;

                  // add text to list
                  obj.Add(sub);

                  // add new object to collection
                  formattedTextList.Add(obj);

                  // exit loop if current fragment is the last one
                  if (crPos == -1 || crPos == text.Length - 1)
                     break;

                  // move to next fragment
                  text = text.Remove(0, crPos+1);
               }
               while (true);
            }
         }

         // Positions each line one row height apart: Top 20 and height 16 with 3 lines place them
         // at 20, 36 and 52, or from Bottom when the default start position is off.
         if (formattedTextList.Count > 0)
         {
            // set first position
            int posY;

            if (m_defIntegralObjStartPos == true)
               posY = Bounds.Top;
            else
               posY = Bounds.Bottom;

            for (int i = 0; i < formattedTextList.Count; i++)
            {
               ObjectEx obj = formattedTextList[i];

               SetIntegralObjectBounds(obj, posY);

               // With the default start the first line takes this object's own row, so it is not
               // marked integral.
               if (i == 0 && m_defIntegralObjStartPos == true) 
                  obj.Integral = false;

               AddLinkedFormattedObject(obj);

               posY += Bounds.Height;
            }               
         }
      }

      /// <summary>
      /// Repaints only this object's rectangle on the Control, with no redraw suspension and no
      /// integral or handle path; forceUpdate paints at once instead of waiting for the next paint
      /// message.
      /// </summary>
      public void Invalidate(bool forceUpdate)
      {
         if (m_rc.IsEmpty == false && m_owner != null)
         {
            m_owner.Invalidate(m_rc);

            if (forceUpdate == true)
               m_owner.Update();
         }
      }

      /// <summary>
      /// Sets the bounds of an integral object.
      /// </summary>
      /// <param name="obj">An ObjectEx-deriving object.</param>
      /// <param name="offsetY">The Y-coordinate.</param>
      protected virtual void SetIntegralObjectBounds(ObjectEx obj, int offsetY)
      { 
         // Every line takes this object's left, width and height and differs only in Y; derived
         // classes can override to place lines differently.
         obj.Bounds = new Rectangle(Bounds.Left, offsetY, Bounds.Width, Bounds.Height);
      }
      #region Virtual Methods

      public virtual object Clone()
      {
         Type t = this.GetType();
         // Type.EmptyTypes finds only a public parameterless constructor, so every type cloned
         // here needs one.
         System.Reflection.ConstructorInfo constr = t.GetConstructor(Type.EmptyTypes);

         ObjectEx obj = constr.Invoke(null) as ObjectEx;

         // copy properties
         obj.Col = Col;
         obj.ImageIndex = ImageIndex;
         obj.Redraw = Redraw;
         obj.Disabled = Disabled;
         obj.Hidden = Hidden;
         obj.Tag = Tag;
         obj.TagRow = TagRow;
         // The clone points back to this object, which lets a wrapped line find the owner of its
         // stack through GetParentObject.
         obj.ParentObject = this;
         obj.Owner = Owner;
         obj.OffsetText = OffsetText;
         obj.Visible = Visible;
         obj.AntiAliasedText = AntiAliasedText;

         // colors
         obj.BackColor = BackColor;
         obj.ForeColor = ForeColor;
         // This base version copies no row, bounds, text list or linked lists, so FormatText sets
         // bounds and text on each clone itself.
         return obj;
      }

      public virtual void CalcOffsets(SubitemInfo subitemInfo)
      {
      }

      public virtual void RemoveControl()
      {
      }

      public virtual void ShowControl(bool show)
      {
      }

      public virtual Rectangle GetTextRectangle()
      {
         return m_rc;
      }

      public StringCollection TextList
      {
         get { return m_textList; }
      }

      public string CustomToolTipText
      {
         get { return m_customToolTipText; }
         set { m_customToolTipText = value; }
      }

      public object Tag
      {
         get { return m_tag; }
         set { m_tag = value; }
      }

      public object TagRow
      {
         get { return m_tagRow; }
         set { m_tagRow = value; }
      }

      public ObjectEx ParentObject
      {
         get { return m_parentObject; }
         set { m_parentObject = value; }
      }

      public int Row
      {
         get { return m_row; }
         set { m_row = value; }
      }
      
      public int Col
      {
         get { return m_col; }
         set { m_col = value; }
      }

      public int ImageIndex
      {
         get { return m_imageIndex; }
         set { m_imageIndex = value; }
      }

      public int IntegralChildItemCount 
      {
         get { return m_integralChildItemCount; }
         set { m_integralChildItemCount = value; }
      }

      public int IntegralOffsetX 
      {
         get { return m_integralOffsetX; }
         set { m_integralOffsetX = value; }
      }

      public Control Owner 
      {
         get { return m_owner; }
         set { m_owner = value; }
      }

      [
      CLSCompliant(false)
      ]
      public IntPtr HOwner
      {
         get { return m_hOwner; }
         set { m_hOwner = value; }
      }

      public bool Redraw
      {
         get { return m_redraw; }
         set { m_redraw = value; }
      }

      public bool HasControl
      {
         get { return m_hasControl; }
         set { m_hasControl = value; }
      }

      public bool Disabled
      {
         get { return m_disabled; }
         set { m_disabled = value; }
      }

      public bool Cached
      {
         get { return m_cached; }
         set { m_cached = value; }
      }

      public bool Hidden
      {
         get { return m_hidden; }
         set { m_hidden = value; }
      }

      public bool MouseOver
      {
         get { return m_mouseOver; }
         set { m_mouseOver = value; }
      }

      public bool UpdateOnMouseOver
      {
         get { return m_updateOnMouseOver; }
         set { m_updateOnMouseOver = value; }
      }

      public bool TextWrap
      {
         get { return m_textWrap; }
         set { m_textWrap = value; }
      }

      public bool Integral 
      {
         get { return m_integral; }
         set { m_integral = value; }
      }

      public bool DefIntegralObjStartPos 
      {
         get { return m_defIntegralObjStartPos; }
         set { m_defIntegralObjStartPos = value; }
      }

      public int OffsetText
      {
         get { return m_offsetText; }
         set { m_offsetText = value; }
      }

      public int MultiLineIndex
      {
         get { return m_multiLineIndex; }
         set { m_multiLineIndex = value; }
      }

      public virtual Color BackColor 
      {
         get { return m_backColor; }
         set { m_backColor = value; }
      }

      public virtual Color ForeColor 
      {
         get { return m_foreColor; }
         set { m_foreColor = value; }
      }

      public virtual Rectangle Bounds 
      {
         get { return m_rc; }
         set { m_rc = value; }
      } 

      public int TextWidth
      {
         get { return m_textWidth; }
         set { m_textWidth = value; }
      }

      [
      CLSCompliant(false)
      ]
      public virtual RECT RECT 
      {
         get { return m_RC; }
         set { m_RC = value; }
      }

      public virtual bool Visible
      {
         get { return m_visible; }
         set { m_visible = value; }
      }

      public virtual bool AntiAliasedText
      {
         get { return m_antiAliasedText; }
         set { m_antiAliasedText = value; }
      }

      public virtual bool UsesCustomToolTip
      {
         // True for any non-null text, including an empty string.
         get { return m_customToolTipText != null; }
      }

      /// <summary>
      /// Acts only on the change from not hovered to hovered, so repeated mouse moves over the
      /// object do not repaint it again.
      /// </summary>
      public virtual void SetMouseOver()
      {
         if (m_mouseOver == false)
         {
            m_mouseOver = true;

            if (m_owner != null)
            {
               if (m_updateOnMouseOver == true)
               {
                  // invalidate rectangle
                  if (LinkedFormattedObjectsCount > 0)
                     InvalidateIntegralObjects();
                  else
                  {
                     m_owner.Invalidate(m_rc);
                     m_owner.Update();
                  }

                  // invalidate all linked objects
                  if (LinkedObjectsCount > 0)
                  {
                     foreach(ObjectEx obj in LinkedObjects)
                        obj.Invalidate();
                  }
               }

               // Capturing the mouse keeps move messages coming to the owner after the pointer
               // leaves, so ResetMouseOver can run.
               m_owner.Capture = true;

               // update cursor
               if (AllowMouseOver() == true)
                  Cursor.Current = Cursors.Hand;
            }
         }   
      }

      public virtual void SetMouseOver(int x, int y)
      {
         if (m_mouseOver == false)
         {
            m_mouseOver = true;

            if (m_owner != null)
            {
               if (m_updateOnMouseOver == true)
               {
                  // invalidate rectangle
                  if (LinkedFormattedObjectsCount > 0)
                     InvalidateIntegralObjects();
                  else
                  {
                     m_owner.Invalidate(m_rc);
                     m_owner.Update();
                  }

                  // invalidate linked objects
                  if (LinkedObjectsCount > 0)
                  {
                     foreach(ObjectEx obj in LinkedObjects)
                        obj.Invalidate();
                  }
               }

               m_owner.Capture = true;

               // update cursor
               if (AllowMouseOver(x, y) == true)
                  Cursor.Current = Cursors.Hand;
            }
         }   
      }

      /// <summary>
      /// Mirrors SetMouseOver: only the change back to not hovered repaints, and it releases the
      /// owner's capture.
      /// </summary>
      public virtual void ResetMouseOver()
      {
         if (m_mouseOver == true)
         {
            m_mouseOver = false;

            if (m_owner != null)
            {
               if (m_updateOnMouseOver == true)
               {
                  // invalidate rectangle
                  if (LinkedFormattedObjectsCount > 0)
                     InvalidateIntegralObjects();
                  else
                  {
                     m_owner.Invalidate(m_rc);
                     m_owner.Update();
                  }

                  // invalidate all objects
                  if (LinkedObjectsCount > 0)
                  {
                     foreach(ObjectEx obj in LinkedObjects)
                        obj.Invalidate();
                  }
               }

               m_owner.Capture = false;

               // update cursor
               if (AllowMouseOver() == true)
                  Cursor.Current = Cursors.Default;
            }
         }   
      }

      /// <summary>
      /// Base objects never react to the mouse; LinkObject overrides these to report link text or
      /// links.
      /// </summary>
      public virtual bool AllowMouseOver()
      {
         return false;
      }

      public virtual bool AllowMouseOver(int x, int y)
      {
         return false;
      }

      public virtual ObjectHitTest OnLButtonDown(int x, int y)
      {
         // NoWhere tells the caller that the base object did not handle the click.
         return ObjectHitTest.NoWhere;
      }

      public virtual ObjectHitTest OnLButtonDblClick(int x, int y)
      {
         return ObjectHitTest.NoWhere;
      }

      public virtual ObjectHitTest OnMouseMove(int x, int y)
      {
         return ObjectHitTest.NoWhere;
      }

      public virtual bool OnLButtonUp(int x, int y)
      {
         return false;
      }

      public virtual bool OnKeyDown(KeyEventArgs e)
      {
         return false;
      }

      public virtual void DoDraw(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo)
      {
      }

      #endregion Virtual Methods
   }
}
