/*
 * Drives the view controls through the same paths the window system uses, so that their own
 * handlers decide the outcome. Clicks arrive as raw messages passed to WndProc, and enter, leave
 * and click events come from protected handlers called by reflection. Most tests place the control
 * on a shown form so that handles and layout exist. RecordingView overrides the view's hooks and
 * logs each call as a string, so a test can compare the whole sequence at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using EvteTo.CustomControls;
using EvteTo.CustomControls.Util;
using Xunit;
using ButtonState = EvteTo.CustomControls.ButtonState;

namespace EvteTo.CustomControls.Tests
{
   public class ViewExTests
   {
      /// <summary>A view as FilterControl is one: it overrides the view's hooks.</summary>
      private class RecordingView : ViewEx
      {
         /// <summary>
         /// Each hook adds one entry such as "click pick" or "menu {X=10,Y=20}", in call order.
         /// </summary>
         public readonly List<string> Calls = new List<string>();
         /// <summary>
         /// The base method runs first, so the view's own handling still happens before the call is
         /// logged.
         /// </summary>
         public override void OnButtonClicked(ButtonEx button) { base.OnButtonClicked(button); Calls.Add("click " + button.ID); }
         public override void OnDropDownButton(ButtonEx button) { base.OnDropDownButton(button); Calls.Add("drop " + button.ID); }
         /// <summary>
         /// Does not call the base method, so no real menu opens during the test.
         /// </summary>
         public override void DoContextMenu(Point p) { Calls.Add("menu " + p); }
      }

      /// <summary>
      /// Finds a protected handler by name and by the exact runtime type of e, so a MouseEventArgs
      /// selects the MouseEventArgs overload.
      /// </summary>
      private static void Call(Control c, string method, EventArgs e)
      {
         c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
            .Invoke(c, new object[] { e });
      }

      /// <summary>Presses and releases the left button at x, as the window system reports it.</summary>
      private static void ClickAt(Control c, int x)
      {
         // The high word of lParam holds y (5) and the low word holds x; a wParam of 1 marks the
         // left button as held down, and 0 on release.
         Send(c, 0x0201, 1, (5 << 16) | x);
         Send(c, 0x0202, 0, (5 << 16) | x);
      }

      private static void Send(Control c, int msg, int wParam, int lParam)
      {
         // Reading Handle creates the window handle if it is missing, so the message can be sent
         // even to a control that was never shown.
         Message m = Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)lParam);
         // Calls WndProc directly, so the message is handled before Send returns rather than being
         // queued.
         typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
      }

      /// <summary>
      /// The caller must dispose the returned form, which also disposes the control placed on it.
      /// </summary>
      private static Form Show(Control c)
      {
         Form form = new Form();
         form.Controls.Add(c);
         form.Show();
         return form;
      }

      [Fact]
      public void PlainViewGetsClicksOfItsButtonsWhileNotDisabled()
      {
         ViewEx view = new ViewEx();
         ButtonEx button = new ButtonEx();
         button.Size = new Size(60, 24);
         view.Buttons.Add(button);
         using (Form form = Show(view))
         {
            // Adding to Buttons also makes the button a child control of the view.
            Assert.Same(view, button.Parent);
            Assert.Same(view, ViewA.GetParent(button));
            List<object> clicked = new List<object>();
            int clicks = 0;
            view.ButtonClicked += delegate(object sender) { clicked.Add(sender); };
            button.Click += delegate { clicks++; };

            Call(button, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(ButtonState.Over, button.State);
            Send(button, 0x0201, 1, (5 << 16) | 5);
            // Down is reached only through the button-down message and returns to Over on release
            // while the pointer stays over the button.
            Assert.Equal(ButtonState.Down, button.State);
            Send(button, 0x0202, 0, (5 << 16) | 5);
            Assert.Equal(ButtonState.Over, button.State);
            // The view's ButtonClicked passes the button itself as sender, once per complete
            // click.
            Assert.Equal(new object[] { button }, clicked);
            Assert.Equal(1, clicks);
            Call(button, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(ButtonState.Normal, button.State);

            // While disabled, neither a message click nor PerformClick may change the state or
            // raise any click.
            button.State = ButtonState.Disable;
            ClickAt(button, 5);
            button.PerformClick();
            Assert.Equal(ButtonState.Disable, button.State);
            Assert.Single(clicked);
            Assert.Equal(1, clicks);
         }
      }

      [Fact]
      public void DropDownArrowClicksGoToOnDropDownButton()
      {
         RecordingView view = new RecordingView();
         ButtonEx button = new ButtonEx();
         button.ID = "pick";
         button.Style = ButtonStyle.DropDown;
         button.Size = new Size(80, 24);
         view.Buttons.Add(button);
         using (Form form = Show(view))
         {
            // On an 80-pixel drop-down button, x=78 lands on the arrow at the right edge, while
            // x=5 is a normal click.
            ClickAt(button, 78);
            ClickAt(button, 5);
            // With this flag set, a press anywhere on the button counts as a drop-down press.
            button.DropDownHitTestAll = true;
            ClickAt(button, 5);
            Assert.Equal(new[] { "drop pick", "click pick", "drop pick" }, view.Calls);
         }
      }

      [Fact]
      public void ContextMenuRequestGoesToDoContextMenu()
      {
         RecordingView view = new RecordingView();
         // x sits in the low word and y in the high word, so (20 << 16) | 10 must arrive as the
         // point (10, 20), unchanged.
         Send(view, 0x007B, 0, (20 << 16) | 10);
         Assert.Equal(new[] { "menu " + new Point(10, 20) }, view.Calls);
      }

      [Fact]
      public void PaintsStateBorderAndImageFrame()
      {
         // Two 16-pixel frames: red at index 0 and lime at index 1.
         Bitmap strip = new Bitmap(32, 16);
         using (Graphics g = Graphics.FromImage(strip))
         {
            g.Clear(Color.Red);
            g.FillRectangle(Brushes.Lime, 16, 0, 16, 16);
         }
         ButtonEx button = new ButtonEx();
         button.Size = new Size(40, 40);
         button.Image = strip;
         button.ImageCount = 2;
         button.ImageIndex = 1;
         button.ButtonTextOptions = ButtonTextOptions.DontShowText;
         button.NormalStateColor = Color.Blue;
         button.BorderColor = Color.Yellow;
         Bitmap bmp = new Bitmap(40, 40);
         button.DrawToBitmap(bmp, new Rectangle(0, 0, 40, 40));
         // The edge pixel shows the state colour: NormalStateColor in the normal state, the border
         // colour once the pointer is over the button.
         Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(0, 20).ToArgb());
         Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
         button.State = ButtonState.Over;
         button.DrawToBitmap(bmp, new Rectangle(0, 0, 40, 40));
         Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(0, 20).ToArgb());
         button.State = ButtonState.Disable;
         button.DrawToBitmap(bmp, new Rectangle(0, 0, 40, 40));
         // In the disabled state the frame is not drawn in its own colour.
         Assert.NotEqual(Color.Lime.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
      }

      [Fact]
      public void StatusChangesRepaintTheViewAndClicksReachOnClickEvent()
      {
         ViewEx view = new ViewEx();
         view.Size = new Size(300, 100);
         StatusInfo status = new StatusInfo("a");
         view.AddStatus(status);
         using (Form form = Show(view))
         {
            int paints = 0;
            int clicks = 0;
            view.Paint += delegate { paints++; };
            status.OnClickEvent += delegate { clicks++; };
            // The status area's width follows its text, so a longer text must make it wider.
            int width = status.BoundingRectangle.Width;
            status.Text = "a much longer status text";
            // The count is checked right after the change, so the repaint must run before the Text
            // setter returns, not only be queued.
            Assert.True(paints > 0);
            Assert.True(status.BoundingRectangle.Width > width);

            Rectangle rc = status.BoundingRectangle;
            Call(view, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, rc.X + 2, rc.Y + 2, 0));
            // Same x but y=2; the expected single click shows this point lies outside the status
            // area.
            Call(view, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, rc.X + 2, 2, 0));
            Assert.Equal(1, clicks);
         }
      }

      [Fact]
      public void ConvertersDescribeNewInstances()
      {
         Assert.IsType<ButtonEx>(Describe(new ButtonEx()));
         Assert.IsType<ViewEx>(Describe(new ViewEx()));
         Assert.IsType<ColumnHeaderEx>(Describe(new ColumnHeaderEx()));
         Assert.IsType<ViewIDObject>(Describe(new ViewIDObject()));
      }

      /// <summary>
      /// IsComplete false means the descriptor only rebuilds the object, so its properties still
      /// have to be set separately; Invoke must yield a new instance of the same type.
      /// </summary>
      private static object Describe(object value)
      {
         TypeConverter converter = TypeDescriptor.GetConverter(value);
         InstanceDescriptor d = (InstanceDescriptor)converter.ConvertTo(value, typeof(InstanceDescriptor));
         Assert.False(d.IsComplete);
         return d.Invoke();
      }

      [Fact]
      public void CollectionsHoldEachItemOnce()
      {
         ViewEx view = new ViewEx();
         ButtonEx a = new ButtonEx();
         ButtonEx b = new ButtonEx();
         Assert.Equal(0, view.Buttons.Add(a));
         // Adding an item already present returns its current index and does not add a copy.
         Assert.Equal(0, view.Buttons.Add(a));
         view.Buttons.Insert(0, b);
         Assert.Equal(1, view.Buttons.IndexOf(a));
         view.Buttons.Remove(a);
         Assert.False(view.Buttons.Contains(a));
         // Removing from Buttons also removes the button from the view's child controls.
         Assert.False(view.Controls.Contains(a));
         Assert.True(view.Controls.Contains(b));
      }

      [Fact]
      public void TreeHelpers()
      {
         TreeView tree = new TreeView();
         tree.Nodes.Add("node");
         using (Form form = Show(tree))
         {
            TreeNode node = tree.Nodes[0];
            node.Nodes.Add("child");
            // The child is added after the tree is shown, and its parent has not been expanded.
            Assert.True(ViewA.IsParentCollapsed(node.Nodes[0]));
            tree.ShowLines = true;
            Rectangle rc = ViewA.GetNodeRectangle(tree, node);
            // With lines shown, the rectangle spans two node heights, starting half a node above
            // the node: for a 16-pixel node it starts 8 pixels higher and is 32 pixels tall.
            Assert.Equal(node.Bounds.Height * 2, rc.Height);
            Assert.Equal(node.Bounds.Top - node.Bounds.Height / 2, rc.Top);
         }
      }
   }
}
