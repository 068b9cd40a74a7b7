/*
 * Tests the ObjectEx cell objects: text, check box, image, meter, progress and link label. Each
 * test formats or draws the object into a bitmap, sends mouse and key input at pixel positions,
 * and checks bounds, events, states or drawn pixels. The hit tests draw or format the object first
 * and only then send input. The helpers share one font, so widths measured by Extent match the
 * ones used for layout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvteTo.CustomControls;
using EvteTo.CustomControls.Util;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class ObjectExTests
   {
      /// <summary>
      /// Shared by Info, Format and Extent, so measured and laid-out text use the same metrics.
      /// </summary>
      private static readonly Font TestFont = new Font(FontFamily.GenericSansSerif, 10);

      /// <summary>
      /// Builds the drawing settings that DoDraw receives: the test font, an optional image list
      /// and blue for links.
      /// </summary>
      private static SubitemInfo Info(ImageList imageList = null)
      {
         SubitemInfo info = new SubitemInfo();
         info.m_font = TestFont;
         info.m_imageList = imageList;
         info.m_linkColor = Color.Blue;
         return info;
      }

      /// <summary>
      /// Draws onto a white background, so any pixel that is not white was painted by the object.
      /// </summary>
      private static Bitmap Draw(ObjectEx obj, SubitemInfo info, int width = 300, int height = 20)
      {
         Bitmap bmp = new Bitmap(width, height);
         using (Graphics g = Graphics.FromImage(bmp))
         {
            g.Clear(Color.White);
            obj.DoDraw(g, null, info);
         }
         return bmp;
      }

      /// <summary>
      /// Each image is a solid 20 × 10 block of one color, so a pixel read back shows which image
      /// index was drawn.
      /// </summary>
      private static ImageList Images(params Color[] colors)
      {
         ImageList list = new ImageList();
         list.ColorDepth = ColorDepth.Depth32Bit;
         list.ImageSize = new Size(20, 10);
         foreach (Color c in colors)
         {
            Bitmap b = new Bitmap(20, 10);
            using (Graphics g = Graphics.FromImage(b))
               g.Clear(c);
            list.Images.Add(b);
         }
         return list;
      }

      /// <summary>
      /// Returns the first text entry of each formatted line object, in order.
      /// </summary>
      private static List<string> Lines(ObjectEx obj)
      {
         return obj.LinkedFormattedObjects.Select(o => o.TextList[0]).ToList();
      }

      /// <summary>
      /// A 1 × 1 bitmap supplies the Graphics used for measuring text.
      /// </summary>
      private static void Format(ObjectEx obj)
      {
         using (Bitmap bmp = new Bitmap(1, 1))
         using (Graphics g = Graphics.FromImage(bmp))
            obj.FormatText(g, TestFont, false);
      }

      private static int Extent(string text)
      {
         using (Bitmap bmp = new Bitmap(1, 1))
         using (Graphics g = Graphics.FromImage(bmp))
            return DrawA.GetTextExtent(g, TestFont, text, false);
      }

      [Fact]
      public void FormatTextStacksOneIntegralCloneALine()
      {
         TextObject obj = new TextObject();
         // \r splits the text into three lines, and the leading spaces of the second line are
         // dropped. The 18-pixel height of the bounds is the height of one line.
         obj.Add("short\r   xy\rz");
         obj.Bounds = new Rectangle(0, 10, 400, 18);

         Format(obj);

         Assert.Equal(new[] { "short", "xy", "z" }, Lines(obj));
         ObjectEx last = obj.LinkedFormattedObjects[2];
         Assert.False(obj.LinkedFormattedObjects[0].Integral);
         Assert.True(last.Integral);
         Assert.IsType<TextObject>(last);
         Assert.Same(obj, last.ParentObject);
         // The third line is a TextObject clone whose ParentObject is the original. It sits at 10
         // + 2 × 18 = 46 with the first line's width and height, and only this last clone is
         // marked integral, reporting 36 as its integral height.
         Assert.Equal(new Rectangle(0, 46, 400, 18), last.Bounds);
         Assert.Equal(36, last.GetObjectIntegralHeight());
      }

      [Fact]
      public void WrapAfterTrimmedSpacesRepeatsNothing()
      {
         TextObject obj = new TextObject();
         obj.Add("   alpha beta gamma");
         // The width fits the text up to "ga" plus 8 pixels, so gamma cannot stay on the first
         // line and wraps. The trimmed leading spaces come back on neither line.
         obj.Bounds = new Rectangle(0, 0, Extent("   alpha beta ga") + 8, 18);

         Format(obj);

         Assert.Equal(new[] { "alpha beta", "gamma" }, Lines(obj).Select(s => s.TrimEnd()));
      }

      [Fact]
      public void InvalidateRepaintsTheWholeBlockOfLines()
      {
         using (Panel owner = new Panel())
         {
            owner.Size = new Size(400, 100);
            // CreateControl gives the panel a handle, so invalidating it raises Invalidated with
            // the rectangle.
            owner.CreateControl();
            List<Rectangle> invalidated = new List<Rectangle>();
            owner.Invalidated += (s, e) => invalidated.Add(e.InvalidRect);

            TextObject obj = new TextObject();
            obj.Owner = owner;
            obj.Add("a\rb\rc");
            obj.Bounds = new Rectangle(0, 0, 400, 18);
            Format(obj);

            obj.Invalidate();

            // The three 18-pixel lines are expected among the invalidated rectangles as one 400 ×
            // 54 block.
            Assert.Contains(new Rectangle(0, 0, 400, 54), invalidated);
         }
      }

      [Fact]
      public void HoverOverTheLinkShowsTheHand()
      {
         using (Panel owner = new Panel())
         {
            owner.CreateControl();
            TextObject obj = new TextObject();
            obj.Owner = owner;
            obj.Add("text");
            obj.LinkLabelText = "more";
            obj.Bounds = new Rectangle(0, 0, 300, 20);
            Draw(obj, Info());

            // A point 10 pixels past the width of "text" lies on the "more" link label, which sets
            // MouseOver and the hand cursor. A point over the plain text clears both.
            Assert.Equal(ObjectHitTest.OnLink, obj.OnMouseMove(Extent("text") + 10, 5));
            Assert.True(obj.MouseOver);
            Assert.Equal(Cursors.Hand, Cursor.Current);

            Assert.Equal(ObjectHitTest.NoWhere, obj.OnMouseMove(5, 5));
            Assert.False(obj.MouseOver);
            Assert.Equal(Cursors.Default, Cursor.Current);
         }
      }

      [Fact]
      public void ClickOnALinkRaisesLinkLabelClickedWithIt()
      {
         TextObject obj = new TextObject();
         obj.Add("see the docs");
         // The link covers the four characters starting at index 8, the word docs.
         LinkEx link = obj.AddLink(8, 4, "docs");
         obj.Bounds = new Rectangle(0, 0, 300, 20);
         Draw(obj, Info());
         List<LinkEx> clicked = new List<LinkEx>();
         obj.LinkLabelClicked += (s, e) => clicked.Add(e.Link);

         Assert.Equal("docs", link.Text);
         // A point left of the link is a miss. The link's center, read from its bounds after Draw,
         // raises LinkLabelClicked with that LinkEx.
         Assert.Equal(ObjectHitTest.NoWhere, obj.OnLButtonDown(link.Bounds.Left - 10, 5));
         Point center = new Point(link.Bounds.Left + link.Bounds.Width / 2, link.Bounds.Top + link.Bounds.Height / 2);
         Assert.Equal(ObjectHitTest.OnLink, obj.OnLButtonDown(center.X, center.Y));
         Assert.Equal(new[] { link }, clicked);
      }

      [Fact]
      public void LinkLabelTextIsClickedByMouseOrKey()
      {
         TextObject obj = new TextObject();
         obj.Add("text");
         obj.LinkLabelText = "more";
         obj.Bounds = new Rectangle(0, 0, 300, 20);
         SubitemInfo info = Info();
         // Far alignment puts the link label text at the right end of the 300-pixel cell, so x 290
         // hits it and x 10 does not.
         info.m_stringAlignment = StringAlignment.Far;
         Draw(obj, info);
         int clicks = 0;
         // For link label text the event carries no LinkEx, only the object itself.
         obj.LinkLabelClicked += (s, e) => { Assert.Null(e.Link); Assert.Same(obj, e.LinkObject); clicks++; };

         Assert.Equal(ObjectHitTest.NoWhere, obj.OnLButtonDown(10, 5));
         Assert.Equal(ObjectHitTest.OnLink, obj.OnLButtonDown(290, 5));
         // Enter clicks the link label as the mouse does. Once the object is disabled, the key is
         // no longer handled.
         Assert.True(obj.OnKeyDown(new KeyEventArgs(Keys.Enter)));
         Assert.Equal(2, clicks);

         obj.Disabled = true;
         Assert.False(obj.OnKeyDown(new KeyEventArgs(Keys.Enter)));
      }

      [Fact]
      public void WrappedLinkIsHitAnywhereInItsLines()
      {
         TextObject obj = new TextObject();
         obj.Add("one\rtwo");
         obj.LinkLabelText = "x";
         obj.Bounds = new Rectangle(0, 0, 300, 20);
         Format(obj);
         bool clicked = false;
         obj.LinkLabelClicked += (s, e) => clicked = true;

         // The link is formatted over two lines, and a point at y 30, in the second line and far
         // to the right of the short text, still hits it.
         Assert.Equal(ObjectHitTest.OnLink, obj.OnLButtonDown(200, 30));
         Assert.True(clicked);
      }

      [Fact]
      public void CheckBoxClickTogglesCheckedAndUnchecked()
      {
         CheckBoxObject obj = new CheckBoxObject();
         obj.Bounds = new Rectangle(0, 0, 20, 20);
         // The image index follows the state: 0 when unchecked, 1 when checked and 2 for
         // tri-state, as the later asserts show.
         Assert.Equal(0, obj.ImageIndex);
         int clicks = 0, images = 0;
         obj.CheckBoxClicked += s => clicks++;
         obj.ImageClicked += s => images++;

         // The press is reported as a hit on the check box, and the release toggles it. Each
         // release raises both CheckBoxClicked and ImageClicked, so two releases count two of
         // each.
         Assert.Equal(ObjectHitTest.OnCheckBoxEx, obj.OnLButtonDown(5, 5));
         Assert.True(obj.OnLButtonUp(5, 5));
         Assert.Equal(CheckBoxState.Checked, obj.CheckBoxState);
         Assert.Equal(1, obj.ImageIndex);
         obj.OnLButtonUp(5, 5);
         Assert.Equal(CheckBoxState.UnChecked, obj.CheckBoxState);
         Assert.Equal(2, clicks);
         Assert.Equal(2, images);
      }

      [Fact]
      public void DisabledAndTriStateCheckBoxesDoNotToggle()
      {
         CheckBoxObject obj = new CheckBoxObject();
         obj.Bounds = new Rectangle(0, 0, 20, 20);

         obj.CheckBoxState = CheckBoxState.CheckedDisabled;
         // A disabled state ignores both press and release. TriState is not disabled, yet a
         // release leaves it unchanged at image 2.
         Assert.Equal(ObjectHitTest.NoWhere, obj.OnLButtonDown(5, 5));
         Assert.False(obj.OnLButtonUp(5, 5));
         Assert.Equal(CheckBoxState.CheckedDisabled, obj.CheckBoxState);

         obj.CheckBoxState = CheckBoxState.TriState;
         Assert.False(obj.Disabled);
         obj.OnLButtonUp(5, 5);
         Assert.Equal(CheckBoxState.TriState, obj.CheckBoxState);
         Assert.Equal(2, obj.ImageIndex);
      }

      [Fact]
      public void VetoedCheckBoxChangeDoesNotHappen()
      {
         CheckBoxObject obj = new CheckBoxObject();
         obj.Bounds = new Rectangle(0, 0, 20, 20);
         obj.CheckBoxState = CheckBoxState.UnChecked;
         List<CheckBoxState> asked = new List<CheckBoxState>();
         bool veto = true, clicked = false;
         // The handler sees each proposed state and may set Cancel. While veto is true, neither
         // the click toggle nor SetCheckBoxState changes the state, the image or Disabled, and
         // CheckBoxClicked is not raised.
         obj.CheckBoxStateChanged += (s, e) => { asked.Add(e.State); e.Cancel = veto; };
         obj.CheckBoxClicked += s => clicked = true;

         obj.OnLButtonUp(5, 5);
         obj.SetCheckBoxState(CheckBoxState.Disabled, false, false);

         Assert.Equal("Checked Disabled", string.Join(" ", asked));
         Assert.Equal(CheckBoxState.UnChecked, obj.CheckBoxState);
         Assert.Equal(0, obj.ImageIndex);
         Assert.False(obj.Disabled);
         Assert.False(clicked);

         veto = false;
         // With the veto lifted, the same release checks the box and raises the click.
         obj.OnLButtonUp(5, 5);
         Assert.Equal(CheckBoxState.Checked, obj.CheckBoxState);
         Assert.True(clicked);
      }

      [Fact]
      public void CloneOfACheckedBoxIsChecked()
      {
         CheckBoxObject obj = new CheckBoxObject();
         obj.CheckBoxState = CheckBoxState.Checked;

         // The clone keeps the checked state and its matching image index, 1.
         CheckBoxObject clone = (CheckBoxObject)obj.Clone();

         Assert.Equal(CheckBoxState.Checked, clone.CheckBoxState);
         Assert.Equal(1, clone.ImageIndex);
      }

      [Fact]
      public void ImageCellTogglesWrapsAndDrawsTheImage()
      {
         ImageObject obj = new ImageObject();
         obj.CanToggle = true;
         obj.ImageIndex = 2;
         obj.Bounds = new Rectangle(0, 0, 100, 20);
         // Image index 2 of the red, green and blue list paints blue at x 10.
         Bitmap bmp = Draw(obj, Info(Images(Color.Red, Color.Green, Color.Blue)), 100);
         Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(10, 5).ToArgb());
         List<int> seen = new List<int>();
         // The handler logs the index after each click. A toggling image wraps from 2 to 0, then
         // goes to 1, and with CanToggle off the index stays at 1.
         obj.ImageClicked += s => seen.Add(((ImageObject)s).ImageIndex);

         Assert.Equal(ObjectHitTest.OnImage, obj.OnLButtonDown(5, 5));
         obj.OnLButtonUp(5, 5);
         obj.OnLButtonUp(5, 5);
         obj.CanToggle = false;
         obj.OnLButtonUp(5, 5);

         Assert.Equal(new[] { 0, 1, 1 }, seen);
      }

      [Fact]
      public void MeterShowsNumberAndBarWithinTheBarImage()
      {
         MeterObject obj = new MeterObject();
         // Level 250 is above the range of 100, yet the red fill covers exactly the 20-pixel width
         // of the bar image. The black number is drawn to the left of the fill.
         obj.Level = 250;
         obj.TotalRange = 100;
         // The cell leaves the bar less room than its image: the fill still covers the bar.
         obj.Bounds = new Rectangle(0, 0, 54, 20);

         obj.ForeColor = Color.Black;
         Bitmap bmp = Draw(obj, Info(Images(Color.Gray, Color.Red)));

         List<int> red = Enumerable.Range(0, 300).Where(x => bmp.GetPixel(x, 5).ToArgb() == Color.Red.ToArgb()).ToList();
         Assert.Equal(20, red.Count);
         Assert.Equal(red.First() + 19, red.Last());
         Assert.Contains(Enumerable.Range(0, red.First()), x => bmp.GetPixel(x, 8).ToArgb() != Color.White.ToArgb());
      }

      [Fact]
      public void ProgressShowsABarOrItsText()
      {
         ProgressObject obj = new ProgressObject();
         obj.Add("waiting");
         obj.Bounds = new Rectangle(0, 0, 208, 20);
         int highlight = SystemColors.Highlight.ToArgb();

         // At level 50 in a 208-pixel cell, the highlight fill reaches x 10 but not x 190. A level
         // of -1 draws no bar and shows the text instead.
         obj.Level = 50;
         Bitmap bar = Draw(obj, Info());
         Assert.Equal(highlight, bar.GetPixel(10, 2).ToArgb());
         Assert.NotEqual(highlight, bar.GetPixel(190, 2).ToArgb());

         obj.Level = -1;
         Bitmap text = Draw(obj, Info());
         Assert.DoesNotContain(Enumerable.Range(0, 208), x => text.GetPixel(x, 2).ToArgb() == highlight);
         Assert.Contains(Enumerable.Range(0, 208), x => text.GetPixel(x, 8).ToArgb() != Color.White.ToArgb());
      }

      [Fact]
      public void LinkLabelSitsOverTheCellAndFollowsIt()
      {
         LinkLabelObject obj = new LinkLabelObject();
         using (LinkLabel label = new LinkLabel())
         {
            obj.LinkLabel = label;
            // The hosted LinkLabel sits one pixel inside the cell on each side, so bounds of 10,
            // 20, 100, 30 give 11, 21, 98, 28.
            obj.Bounds = new Rectangle(10, 20, 100, 30);
            Assert.Equal(new Rectangle(11, 21, 98, 28), label.Bounds);
            // The label stays hidden until the object is made Visible, and ShowControl(false)
            // hides it again. A clone does not take over the LinkLabel.
            Assert.False(label.Visible);

            obj.Visible = true;
            Assert.True(label.Visible);
            obj.ShowControl(false);
            Assert.False(label.Visible);

            LinkLabelObject clone = (LinkLabelObject)obj.Clone();
            Assert.Null(clone.LinkLabel);
         }
      }
   }
}
