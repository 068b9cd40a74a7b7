using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Resources;

namespace EvteTo.CustomControls {
   /// <summary>
   /// This class derives from ContextMenu and adds owner draw functionality. It can be used the same way as the normal ContextMenu class, including with the ContextMenu designer (set OwnerDraw=true).
   /// </summary>
   public class ContextMenuEx : ContextMenu {
      public MeasureItemEventHandler m_mieh;
      public DrawItemEventHandler m_dieh;
      int m_imageWidth;     // Width of each image
      int m_imageHeight;    // Height of Image
      int m_maxWidthText;     // Width for the widest string in this menu
      Font m_font;
      ImageList m_imageList;

      /// <summary>
      /// Public Constructor
      /// </summary>
      public ContextMenuEx() {
         this.m_imageWidth = 16;
         m_font = SystemInformation.MenuFont;
         m_mieh = new MeasureItemEventHandler(OnMeasureItem);
         m_dieh = new DrawItemEventHandler(OnDrawItem);
      }

      /// <summary>
      /// Sets the imagelist that will be used with ownerdraw menu items.
      /// </summary>
      /// <param name="bmp">Bitmap containing the images</param>
      /// <param name="count">Number of images in the image strip</param>
      /// <param name="transparentColor">Transparent color for the imageList</param>
      public void SetImageList(Bitmap bmp, int count, Color transparentColor) {
         // Each image's width is the strip width divided by count, for example a 160x16 strip with
         // count 10 gives ten 16x16 images. A count of zero or less, or a strip too narrow to give
         // images at least one pixel wide, leaves any earlier image list in place.
         if (count > 0 && bmp.Width >= count) {
            m_imageWidth = bmp.Width/count;
            m_imageHeight = bmp.Height;
            if (m_imageWidth > 0 && m_imageHeight > 0) {
               // This changes the caller's bitmap in place before the strip is split.
               bmp.MakeTransparent(transparentColor);
               m_imageList = new ImageList();
               m_imageList.ImageSize = new Size(m_imageWidth, m_imageHeight);
               // ColorDepth values equal bit counts, so a 32bpp bitmap maps to Depth32Bit.
               m_imageList.ColorDepth = (ColorDepth)Image.GetPixelFormatSize(bmp.PixelFormat);
               m_imageList.TransparentColor = transparentColor;
               m_imageList.Images.AddStrip(bmp);
            }
         }
      }

      /// <summary>
      /// Measures the given text and caches its width as the width of the widest string. This is necessary to neatly align the short cut keys.
      /// </summary>
      /// <param name="parent">Custom control we're being drawn on.</param>
      /// <param name="text">Text of the menu item.</param>
      public void SetMaxWidthText(Control parent, string text) {
         // Once this is set, every item uses this width, shortcut text included, in place of its
         // own measured width.
         Graphics g = parent.CreateGraphics();
         // Ampersands mark hotkey prefixes and are not drawn as text, so they are left out of the
         // measurement.
         text = text.Replace("&", "");
         SizeF sizef = g.MeasureString(text, m_font);
         m_maxWidthText = (int)Math.Ceiling(sizef.Width) + 4;
         g.Dispose();
      }

      /// <summary>
      /// Adds a separator line to the context menu. A separator line is a MenuItemEx with its Text set to "-".
      /// </summary>
      public void AddSeparator() {
         MenuItemEx mi = new MenuItemEx();
         mi.Text = "-";
         MenuItems.Add(mi);
      }

      /// <summary>
      /// Handles the OnMeasureItem event.
      /// </summary>
      /// <param name="obj">The menu item that needs to be measured.</param>
      /// <param name="miea">The MeasureItemEventArgs to draw with.</param>
      public void OnMeasureItem(object  obj, MeasureItemEventArgs miea) {
         MenuItemEx mi = (MenuItemEx)obj;

         string itemText = mi.Text.Replace("&", "");
         SizeF sizef = miea.Graphics.MeasureString(itemText, m_font);

         if (mi.ShowShortcut) {
            SizeF sizeSc = miea.Graphics.MeasureString(mi.ShortcutText, m_font);
            sizef = new SizeF(sizef.Width + sizeSc.Width + 4, sizef.Height);
         }

         // A cached widest width aligns the shortcut column across items. Without one, each item
         // is as wide as its own text plus 4.
         if (m_maxWidthText != 0) {
            miea.ItemWidth = m_maxWidthText;
         } else {
            miea.ItemWidth = (int)Math.Ceiling(sizef.Width) + 4;
         }
         miea.ItemHeight = (int)Math.Ceiling(sizef.Height+2);

         // The image is scaled to the item height, so the width grows by the scaled image width
         // less the native one. For example, a 16x16 image in a 20-pixel item adds 20 - 16 = 4.
         // m_imageHeight is never zero here, because the list is only created when the height is
         // positive.
         if (m_imageList != null) {
            miea.ItemWidth += m_imageWidth * miea.ItemHeight / m_imageHeight;
            miea.ItemWidth -= m_imageWidth;
         }
      }

      /// <summary>
      /// Handles the OnDrawItem event.
      /// </summary>
      /// <param name="obj">The menu item that needs to be drawn.</param>
      /// <param name="diea">The DrawItemEventArgs to draw with.</param>
      public void OnDrawItem(object  obj, DrawItemEventArgs diea) {
         MenuItemEx mi = (MenuItemEx)obj;

         diea.DrawBackground();
         Graphics g = diea.Graphics;
         Rectangle rect = Rectangle.Empty;
         // The cast needs the args to come from MenuItemEx.OnDrawItem, because only that wrapper
         // supplies the item colours.
         if (m_imageList != null) {
            Color imageBackColor = ((DrawItemEventArgsEx)diea).GetBackgroundColor();
            rect = diea.Bounds;
            rect.Width = m_imageWidth * diea.Bounds.Height/m_imageHeight;
            // Checked items draw image 8, or image 9 while selected, so the image list must hold
            // at least ten images if any item is checked.
            if ((diea.State & DrawItemState.Checked) != 0) {
               SolidBrush backBrush = EvteTo.CustomControls.Util.StockResources.SolidBrush(imageBackColor);

               g.FillRectangle(backBrush, rect);
               int index = (int)ImageListIndex.ILI_CHECKMARK;
               if ((diea.State & DrawItemState.Selected) != 0) {
                  index = (int)ImageListIndex.ILI_CHECKMARKHI;
               }
               m_imageList.Draw(g, rect.X, rect.Y, rect.Width, rect.Height, index);
            }

            // An item image is drawn after the check image into the same rectangle, so it covers
            // the check image.
            if (mi.m_imageIndex != -1) {
               SolidBrush backBrush = EvteTo.CustomControls.Util.StockResources.SolidBrush(imageBackColor);

               g.FillRectangle(backBrush, rect);
               m_imageList.Draw(g, rect.X, rect.Y, rect.Width, rect.Height, mi.m_imageIndex);
            }
         } else {
            // Without an image list, text is still indented by the default 16-pixel image width.
            rect.Width = m_imageWidth;
         }
         Brush textColor;
         // Disabled wins over selected, so a disabled item keeps grey text even when highlighted.
         if (((diea.State & DrawItemState.Selected) != 0) && ((diea.State & DrawItemState.Disabled) == 0)) {
            textColor = SystemBrushes.HighlightText;
         } else if ((diea.State & DrawItemState.Disabled) != 0) {
            textColor = SystemBrushes.FromSystemColor(SystemColors.GrayText);
         } else {
            textColor = SystemBrushes.FromSystemColor(SystemColors.MenuText);
         }

         Rectangle textRect = diea.Bounds;
         textRect.X += rect.Width;
         textRect.Y += 1;

         Bitmap textImage = mi.TextImage;

         // A text image replaces both the text and the shortcut.
         if (textImage != null) {
            g.DrawImage(textImage, textRect.Left, textRect.Top, textImage.Width, textImage.Height);
            return;
         }

         StringFormat format = new StringFormat();
         format.HotkeyPrefix = (mi.ShowHotkeyPrefix ? HotkeyPrefix.Show : HotkeyPrefix.Hide);
         g.DrawString(mi.Text, m_font, textColor, textRect, format);
         format.Dispose();
         if (mi.ShowShortcut) {
            textRect = diea.Bounds;
            SizeF sizef = g.MeasureString(mi.ShortcutText, m_font);
            // The shortcut is right-aligned with a 4-pixel margin from the item's right edge.
            textRect.X = textRect.Right - (int)sizef.Width - 4;
            textRect.Y += 1;

            g.DrawString(mi.ShortcutText, m_font, textColor, textRect);
         }
      }
   }

   /// <summary>
   /// This is the MenuItem class that can be combined with ContextMenuEx to create owner draw context menus. It has a different font and a colored OnDrawItem.
   /// </summary>
   public class MenuItemEx : MenuItem {
      /// <summary>
      /// Index of the item in the expanded extent, as opposed to Index for the normal extent.
      /// </summary>
      private int m_indexEx;
      /// <summary>Image index within the menu's image list.</summary>
      public int m_imageIndex = -1;
      private Bitmap m_textImage;
      /// <summary>Forecolor, not this should rarely be set after construction.</summary>
      public Color m_foreColor = SystemColors.Highlight;
      /// <summary>Backcolor, not this should rarely be set after construction.</summary>
      public Color m_backColor = SystemColors.Menu;
      /// <summary>
      /// Off by default, so hotkey prefixes are hidden unless this is set.
      /// </summary>
      bool m_showHotkeyPrefix;
      private string m_shortcutText = "";

      /// <summary>
      /// Public constructor
      /// </summary>
      public MenuItemEx() :
      base() {
      }

      /// <summary>
      /// Public constructor
      /// </summary>
      /// <param name="text">Text of the menu item</param>
      /// <param name="eh">EventHandler</param>
      public MenuItemEx(string text, EventHandler eh) :
      base(text, eh) {
         OwnerDraw = true;
      }

      /// <summary>
      /// Public constructor
      /// </summary>
      /// <param name="text">Text of the menu item</param>
      /// <param name="eh">EventHandler</param>
      /// <param name="index">Normal extent index of the menu item</param>
      public MenuItemEx(string text, EventHandler eh, int index) :
      base(text, eh) {
         Index = index;
         OwnerDraw = true;
      }

      /// <summary>
      /// Public constructor
      /// </summary>
      /// <param name="text">Text of the menu item</param>
      /// <param name="eh">EventHandler</param>
      /// <param name="index">Normal extent index of the menu item</param>
      /// <param name="indexEx">Expanded extent index of the menu item</param>
      public MenuItemEx(string text, EventHandler eh, int index, int indexEx) :
      base(text, eh) {
         Index = index;
         m_indexEx = indexEx;
         OwnerDraw = true;
      }

      /// <summary>
      /// Do delegate hookup after ContextMenuEx.AddRange and ContextMenuEx hookup.
      /// </summary>
      public void PostInit() {
         // The item must already belong to a ContextMenuEx. Calling this more than once attaches
         // the handlers again, so each event runs them again.
         ContextMenuEx cme = (ContextMenuEx)GetContextMenu();
         MeasureItem += cme.m_mieh;
         DrawItem += cme.m_dieh;
      }

      /// <summary>
      /// Expanded extent index of the menu item.
      /// </summary>
      public int IndexEx {
         set {
            m_indexEx = value;
         }
         get {
            return m_indexEx;
         }
      }

      /// <summary>
      /// Text image for the menu item.
      /// </summary>
      public Bitmap TextImage {
         set {
            m_textImage = value;
         }
         get {
            return m_textImage;
         }
      }

      /// <summary>
      /// Forecolor, not this should rarely be set after construction.
      /// </summary>
      public Color ForeColor {
         set {
            m_foreColor = value;
         }
         get {
            return m_foreColor;
         }
      }

      /// <summary>
      /// Backcolor, not this should rarely be set after construction.
      /// </summary>
      public Color BackColor {
         set {
            m_backColor = value;
         }
         get {
            return m_backColor;
         }
      }

      /// <summary>
      /// Shortcut string for the menu to display
      /// </summary>
      public string ShortcutText {
         set {
            m_shortcutText = value;
         }
         get {
            return m_shortcutText;
         }
      }

      /// <summary>
      /// Indicated how or if the hotkey prefix is rendered
      /// </summary>
      public bool ShowHotkeyPrefix {
         set {
            m_showHotkeyPrefix = value;
         }
         get {
            return m_showHotkeyPrefix;
         }
      }

      /// <summary>
      /// OnDrawItem gets called by ContextMenuEx.
      /// </summary>
      /// <param name="e">DrawItemEventArgs contains information about what and where do draw.</param>
      protected override void OnDrawItem(DrawItemEventArgs e) {
         // Wraps the args so that handlers can cast them to DrawItemEventArgsEx and read this
         // item's colours.
         DrawItemEventArgsEx e2 = new DrawItemEventArgsEx(e.Graphics, e.Font, e.Bounds, e.Index, e.State, m_foreColor, m_backColor);

         base.OnDrawItem(e2);
      }
   }

   /// <summary>
   /// This class derives from DrawItemEventArgs and adds two information pieces as public members. It's used for drawing ownerdraw MenuItemExes.
   /// </summary>
   public class DrawItemEventArgsEx : DrawItemEventArgs {
      public Color m_foreColor;
      public Color m_backColor;

      /// <summary>
      /// Colours stay Color.Empty with this constructor, and DrawBackground then fills with that.
      /// </summary>
      public DrawItemEventArgsEx(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state):
      base(graphics, font, rect, index, state) {
      }

      public DrawItemEventArgsEx(Graphics graphics, Font font, Rectangle rect, int index, DrawItemState state, Color foreColor, Color backColor):
      base(graphics, font, rect, index, state, foreColor, backColor) {
         m_foreColor = foreColor;
         m_backColor = backColor;
      }

      /// <summary>
      /// This method is called to draw the background of an owner-drawn MenuItem. Useful for using with event handlers.
      /// </summary>
      public override void DrawBackground() {
         SolidBrush background;
         // Selected items are filled with the fore colour, which by default is the system
         // highlight colour.
         if ((this.State & DrawItemState.Selected) != 0) {
            background = EvteTo.CustomControls.Util.StockResources.SolidBrush(m_foreColor);
         } else {
            background = EvteTo.CustomControls.Util.StockResources.SolidBrush(m_backColor);
         }
         Graphics.FillRectangle(background, this.Bounds);
      }

      /// <summary>
      /// Returns the background color used in DrawBackground.
      /// </summary>
      /// <returns>Color</returns>
      public Color GetBackgroundColor() {
         if ((State & DrawItemState.Selected) == 0) {
            return m_backColor;
         }
         return m_foreColor;
      }
   }
}
