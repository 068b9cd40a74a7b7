using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// A view: a user control that holds ButtonEx buttons and status entries. Its buttons report
   /// their clicks to OnButtonClicked and OnDropDownButton, a context menu request goes to
   /// DoContextMenu, and the status entries show in a strip along its bottom.
   /// </summary>
   [TypeConverter(typeof(ViewExConverter))]
   public class ViewEx : UserControl
   {
      private readonly ButtonExCollection m_buttons;
      private readonly List<StatusInfo> m_status = new List<StatusInfo>();

      /// <summary>
      /// Raised by OnButtonClicked with the button as sender.
      /// </summary>
      public event ButtonClickedEventHandler ButtonClicked;

      /// <summary>
      /// Raised by OnDropDownButton with the button as sender.
      /// </summary>
      public event DropDownButtonEventHandler DropDownButton;

      public ViewEx()
      {
         m_buttons = new ViewButtons(this);
         SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
      }

      /// <summary>
      /// The view's buttons; a button added here is placed on the view.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public ButtonExCollection Buttons
      {
         get { return m_buttons; }
      }

      public virtual void OnButtonClicked(ButtonEx button)
      {
         if (ButtonClicked != null)
         {
            ButtonClicked(button);
         }
      }

      public virtual void OnDropDownButton(ButtonEx button)
      {
         if (DropDownButton != null)
         {
            DropDownButton(button);
         }
      }

      /// <summary>
      /// Called with the screen point of a context menu request; shows ContextMenuStrip there.
      /// </summary>
      public virtual void DoContextMenu(Point p)
      {
         if (ContextMenuStrip != null)
         {
            ContextMenuStrip.Show(p);
         }
      }

      protected override void WndProc(ref Message m)
      {
         if (m.Msg == Win32.WinUserCall.WM_CONTEXTMENU)
         {
            int lp = (int)(long)m.LParam;
            DoContextMenu(new Point(Win32.WinUserCall.LOWORDER(lp), Win32.WinUserCall.HIGHORDER(lp)));
            return;
         }
         base.WndProc(ref m);
      }

      #region Status entries
      /// <summary>
      /// Shows the entry in the view's status strip; its changes repaint it there.
      /// </summary>
      public void AddStatus(StatusInfo status)
      {
         status.Owner = this;
         m_status.Add(status);
         InvalidateStatus();
      }

      private int StatusHeight
      {
         get { return m_status.Count > 0 ? Font.Height + 6 : 0; }
      }

      /// <summary>
      /// Lays the status entries out left to right and repaints the strip they show in.
      /// </summary>
      public void InvalidateStatus()
      {
         int h = StatusHeight;
         Rectangle strip = new Rectangle(0, ClientSize.Height - h, ClientSize.Width, h);
         int x = 0;
         foreach (StatusInfo status in m_status)
         {
            int w = TextRenderer.MeasureText(status.Text, Font).Width + 4;
            if (status.Image != null)
            {
               w += status.Image.Width + 2;
            }
            status.BoundingRectangle = new Rectangle(x, strip.Y, w, h);
            x += w + 1;
         }
         Invalidate(strip);
      }

      protected override void OnSizeChanged(System.EventArgs e)
      {
         base.OnSizeChanged(e);
         InvalidateStatus();
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         foreach (StatusInfo status in m_status)
         {
            Rectangle rc = status.BoundingRectangle;
            e.Graphics.FillRectangle(Util.StockResources.SolidBrush(status.BackColor), rc);
            if (status.Image != null)
            {
               e.Graphics.DrawImage(status.Image, rc.X + 2, rc.Y + (rc.Height - status.Image.Height) / 2);
               rc = Rectangle.FromLTRB(rc.X + status.Image.Width + 2, rc.Y, rc.Right, rc.Bottom);
            }
            TextRenderer.DrawText(e.Graphics, status.Text, Font, rc, status.TextColor,
               TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
         }
      }

      protected override void OnMouseClick(MouseEventArgs e)
      {
         base.OnMouseClick(e);
         foreach (StatusInfo status in m_status)
         {
            if (status.BoundingRectangle.Contains(e.Location))
            {
               status.Click(this, e);
            }
         }
      }
      #endregion

      /// <summary>
      /// The Buttons collection of a view: what is added is placed on the view, what is removed
      /// leaves it.
      /// </summary>
      private class ViewButtons : ButtonExCollection
      {
         private readonly ViewEx m_owner;

         public ViewButtons(ViewEx owner)
         {
            m_owner = owner;
         }

         protected override void OnInsertComplete(int index, object value)
         {
            base.OnInsertComplete(index, value);
            Control button = (Control)value;
            if (!m_owner.Controls.Contains(button))
            {
               m_owner.Controls.Add(button);
            }
         }

         protected override void OnRemoveComplete(int index, object value)
         {
            base.OnRemoveComplete(index, value);
            m_owner.Controls.Remove((Control)value);
         }
      }
   }
}
