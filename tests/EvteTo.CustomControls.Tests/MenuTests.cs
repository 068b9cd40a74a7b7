/*
 * Tests how MenuStripEx resolves pipe-separated item paths, including the ContextMenu prefix that
 * reaches whichever context menu is currently shown. It also tests the order of the selection
 * events. CreateMenu builds an enabled File menu holding Open and a disabled Edit menu holding
 * Copy.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class MenuTests
   {
      private static MenuStripEx CreateMenu()
      {
         MenuStripEx menu = new MenuStripEx();
         ToolStripMenuItemEx file = new ToolStripMenuItemEx("&File");
         file.DropDownItems.Add(new ToolStripMenuItemEx("&Open"));
         ToolStripMenuItemEx edit = new ToolStripMenuItemEx("Edit");
         edit.DropDownItems.Add(new ToolStripMenuItemEx("Copy"));
         edit.Enabled = false;
         menu.Items.Add(file);
         menu.Items.Add(edit);
         return menu;
      }

      [Fact]
      public void PathsFindItemsAndTheirEnabledState()
      {
         using (MenuStripEx menu = CreateMenu())
         {
            // Paths match item text with the mnemonic ampersand ignored and tolerate leading and
            // trailing pipes. Matching is case-sensitive, and a null path finds nothing.
            Assert.True(menu.MenuItemExists("File|Open"));
            Assert.True(menu.MenuItemExists("|File|Open|"));
            Assert.False(menu.MenuItemExists("File|Close"));
            Assert.False(menu.MenuItemExists("file|Open"));
            Assert.False(menu.MenuItemExists(null));
            Assert.True(menu.IsMenuItemEnabled("File|Open"));
            // An item under a disabled parent counts as not enabled.
            Assert.False(menu.IsMenuItemEnabled("Edit|Copy"));
         }
      }

      [Fact]
      public void ContextMenuPathsSearchTheOpenContextMenu()
      {
         using (MenuStripEx menu = CreateMenu())
         using (ContextMenuStripEx context = new ContextMenuStripEx())
         {
            context.Items.Add(new ToolStripMenuItemEx("Refresh"));
            // ContextMenu paths resolve only while a ContextMenuStripEx is shown. The lookup fails
            // before Show, after Close, and for the bare ContextMenu prefix with no item after it.
            Assert.False(menu.MenuItemExists("ContextMenu|Refresh"));

            // Show records the menu in the static CurrentContextMenu, and Close sets it back to
            // null.
            context.Show(new Point(10, 10));
            Assert.Same(context, ContextMenuStripEx.CurrentContextMenu);
            Assert.True(menu.MenuItemExists("ContextMenu|Refresh"));
            Assert.True(menu.IsMenuItemEnabled("ContextMenu|Refresh"));
            Assert.False(menu.MenuItemExists("ContextMenu"));

            context.Close();
            Assert.Null(ContextMenuStripEx.CurrentContextMenu);
            Assert.False(menu.MenuItemExists("ContextMenu|Refresh"));
         }
      }

      [Fact]
      public void SelectingAnItemRaisesSelectedItemChangedThenItsSelect()
      {
         using (Form form = new Form())
         {
            // The menu sits on a shown form so that Refresh paints it. The event log is checked
            // only after that paint.
            MenuStripEx menu = CreateMenu();
            form.Controls.Add(menu);
            form.Show();
            ToolStripMenuItemEx file = (ToolStripMenuItemEx)menu.Items[0];
            string log = "";
            menu.SelectedItemChanged += delegate(object sender, ToolStripItem item) { log += "changed " + item.Text + ";"; };
            file.ItemSelected += delegate { log += "select;"; };

            file.Select();
            menu.Refresh();
            // SelectedItemChanged comes first and passes the item's raw text, ampersand included,
            // followed by the item's own ItemSelected.
            Assert.Equal("changed &File;select;", log);

            // Painting the same selection again reports nothing new.
            menu.Refresh();
            Assert.Equal("changed &File;select;", log);
         }
      }
   }
}
