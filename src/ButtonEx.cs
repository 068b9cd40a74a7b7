/*
 * An owner-drawn Button whose State moves between Normal, Over and Down with the mouse, while
 * Disable stays put until it is set back. OnPaint colours the background, image, text, arrow and
 * border from the state, and the colours come from its properties. Image and text are laid out
 * inside the GapBorder margin as ButtonTextOptions says. DropDownWidth is kept free at the right
 * for the arrow of a drop-down button. A left press records in m_dropDownHit whether it hit the
 * arrow part. The click raised during mouse-up reads that flag to pick OnDropDownButton or
 * OnButtonClicked on the parent ViewEx, and OnMouseUp then clears it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Visuals;
using EvteTo.CustomControls.Util;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// A button that draws its image, text and border for its State, and reports its clicks to the
   /// ViewEx it sits on: OnButtonClicked, or OnDropDownButton for the arrow part of a drop-down.
   /// </summary>
   [TypeConverter(typeof(ButtonExConverter))]
   public class ButtonEx : Button
   {
      /// <summary>
      /// Width in pixels of the drawn arrow when there is no DownArrowImage; it also sets the width
      /// of the drop-down part.
      /// </summary>
      private const int ArrowWidth = 7;

      private bool m_acceptButton = true;
      private bool m_antiAliasedText;
      private bool m_autoArrange;
      private Image m_backgroundImageEx;
      private Color m_borderColor = SystemColors.ControlDark;
      private ButtonTextOptions m_buttonTextOptions = ButtonTextOptions.TextOnBottom;
      private Bitmap m_downArrowImage;
      private Color m_downStateColor = SystemColors.Control;
      private bool m_dropDownHitTestAll;
      private int m_dxRgn;
      /// <summary>
      /// The default of 4 pixels is the margin on each side inside the border; for a drop-down
      /// button it also pads the arrow on both sides.
      /// </summary>
      private int m_gapBorder = 4;
      private int m_gapEx;
      private int m_gapParent;
      private int m_groupID;
      private bool m_hasBorder = true;
      private bool m_hasRaisedBorder;
      private bool m_hasSeparator;
      private bool m_hasText = true;
      private string m_id = string.Empty;
      private Image m_image;
      private int m_imageCount;
      /// <summary>
      /// With no valid index, a multi-frame strip draws nothing.
      /// </summary>
      private int m_imageIndex = -1;
      private string m_imageResid;
      private Color m_normalStateColor = SystemColors.ControlDark;
      private ButtonRgnStyle m_rgnStyle = ButtonRgnStyle.Normal;
      private ButtonState m_state = ButtonState.Normal;
      private ButtonStyle m_style = ButtonStyle.Normal;
      private long m_styleEx;
      private bool m_tabStyleButton;
      private Color m_textDisableStateColor = SystemColors.GrayText;
      private Color m_textDownStateColor = SystemColors.ControlText;
      private Color m_textOverStateColor = SystemColors.ControlText;
      private string m_tooltip = string.Empty;
      private ToolTip m_toolTipCtl;
      private Color m_transparentColor = Color.Empty;
      private bool m_useAlphaOnMouseOver;

      // Set by a mouse press on the drop-down part, read by the click that follows it.
      private bool m_dropDownHit;

      public ButtonEx()
      {
         // The button paints itself entirely in OnPaint, double-buffered, and repaints on every
         // resize.
         SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
      }

      protected override void Dispose(bool disposing)
      {
         // The tooltip exists only if Tooltip was ever set; it is disposed with the button.
         if (disposing && m_toolTipCtl != null)
         {
            m_toolTipCtl.Dispose();
            m_toolTipCtl = null;
         }
         base.Dispose(disposing);
      }

      #region Properties
      [Category("Extended Properties")]
      public bool AcceptButton
      {
         get { return m_acceptButton; }
         set { m_acceptButton = value; }
      }

      [Category("Extended Properties")]
      public bool AntiAliasedText
      {
         get { return m_antiAliasedText; }
         set { m_antiAliasedText = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public bool AutoArrange
      {
         get { return m_autoArrange; }
         set { m_autoArrange = value; }
      }

      /// <summary>
      /// Drawn stretched over the button, above its state colour.
      /// </summary>
      [Category("Extended Properties")]
      public Image BackgroundImageEx
      {
         get { return m_backgroundImageEx; }
         set { m_backgroundImageEx = value; Invalidate(); }
      }

      /// <summary>
      /// Border colour while the mouse is over the button or presses it.
      /// </summary>
      [Category("Extended Properties")]
      public Color BorderColor
      {
         get { return m_borderColor; }
         set { m_borderColor = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public ButtonTextOptions ButtonTextOptions
      {
         get { return m_buttonTextOptions; }
         set { m_buttonTextOptions = value; Invalidate(); }
      }

      /// <summary>
      /// Image of the arrow part of a drop-down button; without one a small arrow is drawn.
      /// </summary>
      [Category("Extended Properties")]
      public Bitmap DownArrowImage
      {
         get { return m_downArrowImage; }
         set { m_downArrowImage = value; Invalidate(); }
      }

      /// <summary>
      /// Background colour while the button is down.
      /// </summary>
      [Category("Extended Properties")]
      public Color DownStateColor
      {
         get { return m_downStateColor; }
         set { m_downStateColor = value; Invalidate(); }
      }

      /// <summary>
      /// When true a click anywhere on a drop-down button counts as a click on its arrow.
      /// </summary>
      [Category("Extended Properties")]
      public bool DropDownHitTestAll
      {
         get { return m_dropDownHitTestAll; }
         set { m_dropDownHitTestAll = value; }
      }

      [Category("Extended Properties")]
      public int DXRgn
      {
         get { return m_dxRgn; }
         set { m_dxRgn = value; }
      }

      /// <summary>
      /// Space between the border and the content.
      /// </summary>
      [Category("Extended Properties")]
      public int GapBorder
      {
         get { return m_gapBorder; }
         set { m_gapBorder = value; Invalidate(); }
      }

      /// <summary>
      /// Space between the image and the text.
      /// </summary>
      [Category("Extended Properties")]
      public int GapEx
      {
         get { return m_gapEx; }
         set { m_gapEx = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public int GapParent
      {
         get { return m_gapParent; }
         set { m_gapParent = value; }
      }

      [Category("Extended Properties")]
      public int GroupID
      {
         get { return m_groupID; }
         set { m_groupID = value; }
      }

      [Category("Extended Properties")]
      public bool HasBorder
      {
         get { return m_hasBorder; }
         set { m_hasBorder = value; Invalidate(); }
      }

      /// <summary>
      /// Draws a 3D border, raised, or sunken while down, instead of the flat one.
      /// </summary>
      [Category("Extended Properties")]
      public bool HasRaisedBorder
      {
         get { return m_hasRaisedBorder; }
         set { m_hasRaisedBorder = value; Invalidate(); }
      }

      /// <summary>
      /// Draws a line between the button part and the arrow part of a drop-down button.
      /// </summary>
      [Category("Extended Properties")]
      public bool HasSeparator
      {
         get { return m_hasSeparator; }
         set { m_hasSeparator = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public bool HasText
      {
         get { return m_hasText; }
         set { m_hasText = value; Invalidate(); }
      }

      /// <summary>
      /// Name by which the view tells its buttons apart.
      /// </summary>
      [Category("Extended Properties")]
      public string ID
      {
         get { return m_id; }
         set { m_id = value; }
      }

      /// <summary>
      /// The image, or a strip of ImageCount frames of which ImageIndex is drawn.
      /// </summary>
      [Category("Extended Properties")]
      public new Image Image
      {
         get { return m_image; }
         set { m_image = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public int ImageCount
      {
         get { return m_imageCount; }
         set { m_imageCount = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public new int ImageIndex
      {
         get { return m_imageIndex; }
         set { m_imageIndex = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public string ImageResid
      {
         get { return m_imageResid; }
         set { m_imageResid = value; }
      }

      /// <summary>
      /// Border colour in the normal and disabled states.
      /// </summary>
      [Category("Extended Properties")]
      public Color NormalStateColor
      {
         get { return m_normalStateColor; }
         set { m_normalStateColor = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public ButtonRgnStyle RgnStyle
      {
         get { return m_rgnStyle; }
         set { m_rgnStyle = value; }
      }

      /// <summary>
      /// Normal, Over and Down follow the mouse; Disable shows the button disabled and suppresses
      /// its clicks until the state is set back.
      /// </summary>
      [Category("Extended Properties")]
      public ButtonState State
      {
         get { return m_state; }
         set
         {
            // Setting the same state again does not repaint.
            if (m_state != value)
            {
               m_state = value;
               Invalidate();
            }
         }
      }

      [Category("Extended Properties")]
      public ButtonStyle Style
      {
         get { return m_style; }
         set { m_style = value; Invalidate(); }
      }

      /// <summary>
      /// WindowStyles bits.
      /// </summary>
      [Category("Extended Properties")]
      public long StyleEx
      {
         get { return m_styleEx; }
         set { m_styleEx = value; }
      }

      [Category("Extended Properties")]
      public bool TabStyleButton
      {
         get { return m_tabStyleButton; }
         set { m_tabStyleButton = value; }
      }

      [Category("Extended Properties")]
      public Color TextDisableStateColor
      {
         get { return m_textDisableStateColor; }
         set { m_textDisableStateColor = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public Color TextDownStateColor
      {
         get { return m_textDownStateColor; }
         set { m_textDownStateColor = value; Invalidate(); }
      }

      /// <summary>
      /// True when the text shows right of the image (ButtonTextOptions.TextOnRight).
      /// </summary>
      [Category("Extended Properties")]
      public bool TextOnRight
      {
         get { return m_buttonTextOptions == ButtonTextOptions.TextOnRight; }
         set
         {
            // Setting false changes only TextOnRight, back to TextOnBottom; any other option is
            // kept.
            if (value)
            {
               ButtonTextOptions = ButtonTextOptions.TextOnRight;
            }
            else if (m_buttonTextOptions == ButtonTextOptions.TextOnRight)
            {
               ButtonTextOptions = ButtonTextOptions.TextOnBottom;
            }
         }
      }

      [Category("Extended Properties")]
      public Color TextOverStateColor
      {
         get { return m_textOverStateColor; }
         set { m_textOverStateColor = value; Invalidate(); }
      }

      [Category("Extended Properties")]
      public string Tooltip
      {
         get { return m_tooltip; }
         set
         {
            m_tooltip = value;
            // One ToolTip is created on the first set and reused afterwards.
            if (m_toolTipCtl == null)
            {
               m_toolTipCtl = new ToolTip();
            }
            m_toolTipCtl.SetToolTip(this, value);
         }
      }

      /// <summary>
      /// Colour of the image drawn as transparent.
      /// </summary>
      [Category("Extended Properties")]
      public Color TransparentColor
      {
         get { return m_transparentColor; }
         set { m_transparentColor = value; Invalidate(); }
      }

      /// <summary>
      /// Draws the image half transparent while the mouse is over the button.
      /// </summary>
      [Category("Extended Properties")]
      public bool UseAlphaOnMouseOver
      {
         get { return m_useAlphaOnMouseOver; }
         set { m_useAlphaOnMouseOver = value; }
      }
      #endregion

      #region Layout
      private bool IsDropDown
      {
         get { return m_style == ButtonStyle.DropDown; }
      }

      private int DropDownWidth
      {
         get
         {
            // An arrow image sets the width; otherwise ArrowWidth is used, with GapBorder added on
            // both sides. With no image and the default gap, a drop-down button gets 7 + 8 = 15
            // pixels, and any other button gets 0.
            int w = m_downArrowImage != null ? m_downArrowImage.Width : ArrowWidth;
            return IsDropDown ? w + 2 * m_gapBorder : 0;
         }
      }

      private bool ShowsImage
      {
         // ShowTextOnly hides the image even when one is set.
         get { return m_image != null && m_buttonTextOptions != ButtonTextOptions.ShowTextOnly; }
      }

      private bool ShowsText
      {
         // An empty Text counts as no text, so no gap is left for it.
         get { return m_hasText && m_buttonTextOptions != ButtonTextOptions.DontShowText && Text.Length > 0; }
      }

      private Size ImageSize
      {
         get
         {
            if (!ShowsImage)
            {
               return Size.Empty;
            }
            // The strip is cut into ImageCount frames of equal width, and a count of 0 or 1 means
            // a single image. A 64-pixel strip with ImageCount 4 gives 16-pixel frames.
            int count = m_imageCount > 1 ? m_imageCount : 1;
            return new Size(m_image.Width / count, m_image.Height);
         }
      }

      /// <summary>
      /// Size of the image and text together, laid out as ButtonTextOptions says.
      /// </summary>
      private Size ContentSize()
      {
         Size img = ImageSize;
         Size text = ShowsText ? TextRenderer.MeasureText(Text, Font) : Size.Empty;
         // The gap counts only when image and text are both shown.
         int gap = (img.IsEmpty || text.IsEmpty) ? 0 : m_gapEx;
         switch (m_buttonTextOptions)
         {
            case ButtonTextOptions.TextOnRight:
               return new Size(img.Width + gap + text.Width, Math.Max(img.Height, text.Height));
            case ButtonTextOptions.TextOnBottom:
               return new Size(Math.Max(img.Width, text.Width), img.Height + gap + text.Height);
            // Any other option draws image and text over each other, so each side is the larger of
            // the two.
            default:
               return new Size(Math.Max(img.Width, text.Width), Math.Max(img.Height, text.Height));
         }
      }

      /// <summary>
      /// Fits the button's size to its image and text for the current ButtonTextOptions.
      /// </summary>
      public void SetTextOptions()
      {
         Size content = ContentSize();
         // For example, 40 by 30 content, the default gap of 4 and a 15-pixel arrow part give 63
         // by 38.
         Size = new Size(content.Width + 2 * m_gapBorder + DropDownWidth, content.Height + 2 * m_gapBorder);
      }
      #endregion

      #region Painting
      protected override void OnPaint(PaintEventArgs e)
      {
         Graphics g = e.Graphics;
         // A disabled control paints as Disable whatever m_state holds.
         ButtonState state = Enabled ? m_state : ButtonState.Disable;
         Rectangle rc = ClientRectangle;

         Color back = BackColor;
         if (state == ButtonState.Down)
         {
            back = m_downStateColor;
         }
         else if (state == ButtonState.Over)
         {
            back = ControlPaint.LightLight(SystemColors.Highlight);
         }
         g.FillRectangle(StockResources.SolidBrush(back), rc);
         if (m_backgroundImageEx != null)
         {
            g.DrawImage(m_backgroundImageEx, rc);
         }

         // The content area leaves GapBorder on every side and the arrow part on the right. It
         // shifts one pixel right and down while pressed, so the content looks pushed.
         Rectangle inner = Rectangle.Inflate(rc, -m_gapBorder, -m_gapBorder);
         inner.Width -= DropDownWidth;
         if (state == ButtonState.Down)
         {
            inner.Offset(1, 1);
         }

         Size img = ImageSize;
         Size content = ContentSize();
         // For options other than the two below, the image is aligned by ImageAlign and the text
         // gets the whole content area.
         Rectangle imgRect = LayoutHelper.AlignBounds(inner, img, ImageAlign);
         Rectangle textRect = inner;
         int gap = img.IsEmpty ? 0 : m_gapEx;
         switch (m_buttonTextOptions)
         {
            case ButtonTextOptions.TextOnRight:
               // The image and text block is placed by TextAlign. The image is centred vertically
               // at its left, and the text runs from after the image and gap to the right edge.
               Rectangle block = LayoutHelper.AlignBounds(inner, content, TextAlign);
               imgRect = new Rectangle(block.X, block.Y + (block.Height - img.Height) / 2, img.Width, img.Height);
               textRect = Rectangle.FromLTRB(imgRect.Right + gap, block.Y, inner.Right, block.Bottom);
               break;
            case ButtonTextOptions.TextOnBottom:
               block = LayoutHelper.AlignBounds(inner, content, TextAlign);
               // The image is centred horizontally at the top of the block, and the text fills the
               // width below it.
               imgRect = new Rectangle(block.X + (block.Width - img.Width) / 2, block.Y, img.Width, img.Height);
               textRect = Rectangle.FromLTRB(inner.Left, imgRect.Bottom + gap, inner.Right, block.Bottom);
               break;
         }

         if (ShowsImage)
         {
            DrawImage(g, imgRect, state);
         }
         if (ShowsText)
         {
            DrawText(g, textRect, state);
         }
         if (IsDropDown)
         {
            DrawDropDown(g, state);
         }
         // The border is drawn last, over the background and content.
         DrawBorder(g, rc, state);
      }

      private void DrawImage(Graphics g, Rectangle dest, ButtonState state)
      {
         Rectangle src = new Rectangle(Point.Empty, m_image.Size);
         if (m_imageCount > 1)
         {
            if (m_imageIndex < 0 || m_imageIndex >= m_imageCount)
            {
               return;
            }
            // The frame's x is the index times the frame width, which dest has from ImageSize.
            // Index 2 of 16-pixel frames starts at x 32.
            src = new Rectangle(m_imageIndex * dest.Width, 0, dest.Width, dest.Height);
         }

         using (ImageAttributes attr = new ImageAttributes())
         {
            if (!m_transparentColor.IsEmpty)
            {
               // The one colour of TransparentColor is keyed out of the image.
               attr.SetColorKey(m_transparentColor, m_transparentColor);
            }
            if (state == ButtonState.Disable)
            {
               // Grey, half transparent.
               attr.SetColorMatrix(new ColorMatrix(new float[][] {
                  new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
                  new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                  new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                  new float[] { 0, 0, 0, 0.5f, 0 },
                  new float[] { 0, 0, 0, 0, 1 } }));
            }
            else if (state == ButtonState.Over && m_useAlphaOnMouseOver)
            {
               // The identity matrix with alpha scaled to 0.5 keeps the colours and halves the
               // opacity.
               ColorMatrix alpha = new ColorMatrix();
               alpha.Matrix33 = 0.5f;
               attr.SetColorMatrix(alpha);
            }
            g.DrawImage(m_image, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attr);
         }
      }

      private void DrawText(Graphics g, Rectangle rc, ButtonState state)
      {
         // The normal state, and any other, uses ForeColor.
         Color color = ForeColor;
         switch (state)
         {
            case ButtonState.Down: color = m_textDownStateColor; break;
            case ButtonState.Over: color = m_textOverStateColor; break;
            case ButtonState.Disable: color = m_textDisableStateColor; break;
         }

         // TextOnRight draws the text middle-left of its area and TextOnBottom centred; other
         // options follow TextAlign.
         ContentAlignment align = TextAlign;
         if (m_buttonTextOptions == ButtonTextOptions.TextOnRight)
         {
            align = ContentAlignment.MiddleLeft;
         }
         else if (m_buttonTextOptions == ButtonTextOptions.TextOnBottom)
         {
            align = ContentAlignment.MiddleCenter;
         }

         using (StringFormat format = new StringFormat())
         {
            int a = (int)align;
            // ContentAlignment keeps one bit a cell of a 3x3 grid, rows of 4 bits each.
            int col = (a & 0x111) != 0 ? 0 : ((a & 0x222) != 0 ? 1 : 2);
            // For example, MiddleCenter is 0x20. It misses 0x111 and hits 0x222, so the column is
            // 1. It lies between 0x10 and 0x100, so the row is 1. Both map to the centre value of
            // StringAlignment (Near 0, Center 1, Far 2).
            int row = a < 0x10 ? 0 : (a < 0x100 ? 1 : 2);
            format.Alignment = (StringAlignment)col;
            format.LineAlignment = (StringAlignment)row;
            format.Trimming = StringTrimming.EllipsisCharacter;
            // Text stays on one line and is cut with an ellipsis when it does not fit.
            format.FormatFlags = StringFormatFlags.NoWrap;
            DrawA.DrawString(g, Font, Text, rc, color, m_antiAliasedText, format);
         }
      }

      private void DrawDropDown(Graphics g, ButtonState state)
      {
         int w = DropDownWidth;
         // The arrow part is the full-height strip of DropDownWidth at the right edge.
         Rectangle part = new Rectangle(ClientSize.Width - w, 0, w, ClientSize.Height);
         if (m_hasSeparator)
         {
            // The separator stops 2 pixels short of the top and 3 of the bottom.
            g.DrawLine(StockResources.Pen(m_borderColor), part.Left, part.Top + 2, part.Left, part.Bottom - 3);
         }
         if (m_downArrowImage != null)
         {
            Rectangle r = LayoutHelper.AlignBounds(part, m_downArrowImage.Size, ContentAlignment.MiddleCenter);
            if (state == ButtonState.Disable)
            {
               // A disabled arrow image is drawn greyed by ControlPaint against BackColor.
               ControlPaint.DrawImageDisabled(g, m_downArrowImage, r.X, r.Y, BackColor);
            }
            else
            {
               g.DrawImage(m_downArrowImage, r);
            }
         }
         else
         {
            // The drawn arrow points down, 7 pixels wide and 4 high, centred across the part with
            // its top 2 pixels above the middle.
            int x = part.Left + (part.Width - ArrowWidth) / 2;
            int y = part.Top + part.Height / 2 - 2;
            Color color = state == ButtonState.Disable ? m_textDisableStateColor : ForeColor;
            g.FillPolygon(StockResources.SolidBrush(color), new Point[] {
               new Point(x, y), new Point(x + ArrowWidth, y), new Point(x + ArrowWidth / 2, y + 4) });
         }
      }

      private void DrawBorder(Graphics g, Rectangle rc, ButtonState state)
      {
         if (!m_hasBorder)
         {
            return;
         }
         if (m_hasRaisedBorder)
         {
            // The 3D border is sunken while pressed and raised otherwise.
            ControlPaint.DrawBorder3D(g, rc, state == ButtonState.Down ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
            return;
         }
         bool hot = state == ButtonState.Over || state == ButtonState.Down;
         // The rectangle is 1 pixel smaller so its right and bottom lines fall inside the control;
         // hover and press use BorderColor.
         g.DrawRectangle(StockResources.Pen(hot ? m_borderColor : m_normalStateColor), rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
      }
      #endregion

      #region Mouse and click
      private bool IsDropDownHit(Point p)
      {
         // Only a drop-down button can be hit on its arrow: the right DropDownWidth pixels, or
         // anywhere with DropDownHitTestAll.
         return IsDropDown && (m_dropDownHitTestAll || p.X >= ClientSize.Width - DropDownWidth);
      }

      protected override void OnMouseEnter(EventArgs e)
      {
         // Disable stays put as the mouse enters and leaves.
         if (m_state != ButtonState.Disable)
         {
            State = ButtonState.Over;
         }
         base.OnMouseEnter(e);
      }

      protected override void OnMouseLeave(EventArgs e)
      {
         if (m_state != ButtonState.Disable)
         {
            State = ButtonState.Normal;
         }
         base.OnMouseLeave(e);
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         // Only the left button presses the button and sets the drop-down flag.
         if (m_state != ButtonState.Disable && e.Button == MouseButtons.Left)
         {
            m_dropDownHit = IsDropDownHit(e.Location);
            State = ButtonState.Down;
         }
         base.OnMouseDown(e);
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         // The base runs first because Button raises the click from its mouse-up handling, and
         // OnClick must still see the flag; clearing it afterwards keeps it from reaching a later
         // click.
         base.OnMouseUp(e);
         m_dropDownHit = false;
         // A click handler may have disabled the button; only a Down state follows the mouse.
         if (m_state == ButtonState.Down)
         {
            // Once a press ends, the state is Over if the pointer is still on the button, else
            // Normal.
            State = ClientRectangle.Contains(e.Location) ? ButtonState.Over : ButtonState.Normal;
         }
      }

      /// <summary>
      /// A click while disabled does nothing. A click on the arrow part of a drop-down goes to the
      /// view's OnDropDownButton; any other goes to its OnButtonClicked, then to Click.
      /// </summary>
      protected override void OnClick(EventArgs e)
      {
         // This checks m_state rather than Enabled, so a Disable set in code swallows clicks even
         // on an enabled control.
         if (m_state == ButtonState.Disable)
         {
            return;
         }
         // The ViewEx is whatever ViewA.GetParent returns; when that is null, the click reaches no
         // view.
         ViewEx view = ViewA.GetParent(this);
         if (m_dropDownHit)
         {
            m_dropDownHit = false;
            if (view != null)
            {
               view.OnDropDownButton(this);
            }
            // An arrow click never raises Click.
            return;
         }
         if (view != null)
         {
            view.OnButtonClicked(this);
         }
         // Click is raised after the view has handled the button click.
         base.OnClick(e);
      }
      #endregion
   }
}
