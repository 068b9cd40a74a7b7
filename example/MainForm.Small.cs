/*
 * Shows the smaller controls, each in its own box. These are a DockLabel docked in a panel, a
 * MeterControl driven by a TrackBar, a LabelEx and a LinkLabelEx. There is also a Label carrying a
 * ContextMenuEx built from a drawn image strip, a ScrollTabBtn whose direction events move a
 * counter, and a button that asks WindowA about the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls;
using EvteTo.CustomControls.Localization;
using EvteTo.CustomControls.Util;

namespace Example
{
   public partial class MainForm
   {
      private void AddSmallControls()
      {
         Panel dockHost = new Panel();
         // The label is docked at the top of its host panel, which in turn fills its box.
         DockLabel dock = new DockLabel();
         dock.Dock = DockStyle.Top;
         dock.Text = "DockLabel docked at the top: its height follows this text as it wraps at the box's width.";
         dockHost.Controls.Add(dock);
         AddBox("DockLabel", dockHost, 200, 110);

         FlowLayoutPanel meters = new FlowLayoutPanel();
         MeterControl meter = new MeterControl();
         meter.Size = new Size(220, 20);
         meter.Color2 = Color.Orange;
         meter.Color3 = Color.Red;
         TrackBar value = new TrackBar();
         value.Maximum = 100;
         // The track bar starts at the meter's current value cast to int. After that, only the
         // track bar moves the meter.
         value.Value = (int)meter.Value;
         value.Width = 220;
         value.ValueChanged += delegate { meter.Value = value.Value; };
         meters.Controls.Add(meter);
         meters.Controls.Add(value);
         AddBox("MeterControl", meters, 250, 110);

         LabelEx label = new LabelEx();
         label.Text = "A text too long for this label shows whole in its tooltip";
         AddBox("LabelEx", label, 150, 50);

         LinkLabelEx link = new LinkLabelEx();
         link.Text = "LinkLabelEx with the caller's colour";
         link.LinkColor = Color.DarkGreen;
         link.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
         link.LinkClicked += delegate { ShowStatus("LinkLabelEx clicked"); };
         AddBox("LinkLabelEx", link, 250, 50);

         Label menuTarget = new Label();
         menuTarget.Text = "Right-click for the ContextMenuEx";
         // This is the older ContextMenu property, which is separate from ContextMenuStrip.
         menuTarget.ContextMenu = CreateContextMenuEx();
         AddBox("ContextMenuEx", menuTarget, 220, 50);

         Panel tabs = new Panel();
         ScrollTabBtn scroll = new ScrollTabBtn();
         // The button is set up with the panel and the images that Resource.GetImages returns.
         scroll.Init(tabs, Resource.GetImages());
         // The handler captures position, and each ScrollTab event adds its direction to it.
         int position = 0;
         scroll.ScrollTab += delegate(int direction)
         {
            position += direction;
            ShowStatus("ScrollTabBtn: " + direction + ", position " + position);
         };
         AddBox("ScrollTabBtn", tabs, 100, 50);

         Button window = new Button();
         window.Text = "Ask WindowA";
         window.Click += delegate
         {
            // The first question is asked about the button; the second about the form's own
            // Handle.
            ShowStatus("WindowA: foreground " + WindowA.ForegroundWindow(window) +
                       ", partially covered " + WindowA.IsWindowPartiallyCovered(Handle));
         };
         AddBox("WindowA", window, 150, 50);
      }

      private ContextMenuEx CreateContextMenuEx()
      {
         ContextMenuEx menu = new ContextMenuEx();
         // Ten 16x16 images: 0 and 1 for the items, 8 and 9 for the check mark.
         Bitmap strip = new Bitmap(160, 16);
         using (Graphics g = Graphics.FromImage(strip))
         {
            // Magenta is the background and is later passed to SetImageList as the transparent
            // colour.
            g.Clear(Color.Magenta);
            g.FillEllipse(Brushes.SteelBlue, 2, 2, 12, 12);
            g.FillRectangle(Brushes.SeaGreen, 18, 2, 12, 12);
            // x 129 and 145 fall in cells 8 (128 to 143) and 9 (144 to 159) of the strip.
            g.DrawString("v", SystemFonts.MenuFont, Brushes.Black, 129, 0);
            g.DrawString("v", SystemFonts.MenuFont, Brushes.White, 145, 0);
         }
         // Splitting the 160-pixel strip into 10 images gives each image 16 pixels.
         menu.SetImageList(strip, 10, Color.Magenta);

         EventHandler clicked = delegate(object sender, EventArgs e)
         {
            ShowStatus("ContextMenuEx: " + ((MenuItem)sender).Text);
         };
         MenuItemEx open = new MenuItemEx("&Open", clicked);
         // The image index is set straight on the m_imageIndex field.
         open.m_imageIndex = 0;
         open.ShortcutText = "Ctrl+O";
         MenuItemEx save = new MenuItemEx("&Save", clicked);
         save.m_imageIndex = 1;
         save.ShortcutText = "Ctrl+S";
         MenuItemEx wrap = new MenuItemEx("Wrap lines", clicked);
         wrap.Checked = true;
         menu.MenuItems.Add(open);
         menu.MenuItems.Add(save);
         menu.AddSeparator();
         menu.MenuItems.Add(wrap);
         // PostInit runs once per item, after the whole menu is built.
         foreach (MenuItemEx item in menu.MenuItems)
            item.PostInit();
         return menu;
      }
   }
}
