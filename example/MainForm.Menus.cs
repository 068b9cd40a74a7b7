/*
 * Sets up the form's MenuStripEx with a File menu (Open, and a disabled Save) and a Help item. On
 * each selection change it asks the strip, by parent|child path, whether items exist and are
 * enabled, and reports the answers. The same part also shows a ContextMenuStripEx on a label, a
 * DiskCapacity, a DiskCapControl capped at 500 GB, and a LinkLabelPopUp that hosts a list box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls;

namespace Example
{
   public partial class MainForm
   {
      private MenuStripEx m_menu;

      private void AddMenuControls()
      {
         m_menu = new MenuStripEx();
         ToolStripMenuItemEx file = new ToolStripMenuItemEx("&File");
         // The last argument is the item's numeric Id, which the ItemSelected handlers read back.
         ToolStripMenuItemEx open = new ToolStripMenuItemEx("&Open", null, delegate { ShowStatus("Open clicked"); }, 1);
         ToolStripMenuItemEx save = new ToolStripMenuItemEx("&Save", null, delegate { ShowStatus("Save clicked"); }, 2);
         save.Enabled = false;
         open.ItemSelected += delegate { ShowStatus("Open selected, Id " + open.Id); };
         file.DropDownItems.Add(open);
         file.DropDownItems.Add(save);
         m_menu.Items.Add(file);
         ToolStripMenuItemEx help = new ToolStripMenuItemEx("&Help", null, null, 3);
         help.ItemSelected += delegate { ShowStatus("Help selected, Id " + help.Id); };
         m_menu.Items.Add(help);
         m_menu.SelectedItemChanged += delegate(object sender, ToolStripItem item)
         {
            // Paths are written as parent and child text joined by "|", and the answers are shown
            // just as the strip returns them.
            ShowStatus("Selected " + item.Text + "; File|Save exists " + m_menu.MenuItemExists("File|Save")
               + ", enabled " + m_menu.IsMenuItemEnabled("File|Save")
               + "; ContextMenu|Copy exists " + m_menu.MenuItemExists("ContextMenu|Copy"));
         };
         Controls.Add(m_menu);
         // The strip is added to the form's controls and also made its main menu strip.
         MainMenuStrip = m_menu;

         ContextMenuStripEx context = new ContextMenuStripEx();
         context.Items.Add(new ToolStripMenuItemEx("Copy", null, delegate { ShowStatus("Copy clicked"); }));
         context.Opened += delegate
         {
            ShowStatus("Context menu open; ContextMenu|Copy exists " + m_menu.MenuItemExists("ContextMenu|Copy"));
         };
         Label target = new Label();
         target.Text = "Right-click for a ContextMenuStripEx";
         target.ContextMenuStrip = context;
         AddBox("ContextMenuStripEx", target, 220, 60);

         DiskCapacity capacity = new DiskCapacity();
         capacity.Units = "GB";
         capacity.MaxCapacity = 100;
         // Used and free add up to the maximum of 100 GB.
         capacity.UsedCapacity = 33.333332f;
         capacity.FreeCapacity = 66.666668f;
         AddBox("DiskCapacity", capacity, 250, 90);

         DiskCapControl size = new DiskCapControl();
         // The 500L makes the product a long, 536,870,912,000 bytes, which an int would overflow.
         size.Maximum = 500L * 1024 * 1024 * 1024;
         size.ValueChanged += delegate { ShowStatus("DiskCapControl: " + size.Value + " bytes, " + size.ValueString); };
         size.ValueAutocorrected += delegate { ShowStatus("DiskCapControl: pulled into range, " + size.ValueString); };
         AddBox("DiskCapControl (max 500 GB)", size, 190, 50);

         ListBox hosted = new ListBox();
         hosted.Items.AddRange(new object[] { "Host: esx-01", "CPU: 4", "Memory: 8 GB" });
         hosted.Size = new Size(150, 60);
         LinkLabelPopUp link = new LinkLabelPopUp();
         link.Text = "Show details";
         // The list box is handed to the popup, to be shown in it when the link is used.
         link.ControlToBePutIntoPopUp = hosted;
         link.PopUpWrapsToControls = true;
         link.BorderStyleForPopUp = BorderStyle.FixedSingle;
         AddBox("LinkLabelPopUp", link, 160, 60);
      }
   }
}
