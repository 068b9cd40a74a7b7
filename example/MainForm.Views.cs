/*
 * Shows a ViewEx holding two ButtonEx buttons and a status entry. The view sends clicks on a
 * button to ButtonClicked, and clicks on the drop-down arrow to DropDownButton. One handler counts
 * the clicks into the status text. The other opens a colour menu under the button, and that menu
 * sets the status entry's background.
 */
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls;

namespace Example
{
   public partial class MainForm
   {
      /// <summary>
      /// A ViewEx with a plain and a drop-down ButtonEx and a status entry that counts the clicks.
      /// </summary>
      private void AddViewControls()
      {
         ViewEx view = new ViewEx();
         view.BackColor = Color.WhiteSmoke;
         StatusInfo status = new StatusInfo("No clicks yet");
         view.AddStatus(status);
         // A click on the status entry itself is only reported.
         status.OnClickEvent += delegate { ShowStatus("ViewEx: status entry clicked"); };

         ButtonEx add = new ButtonEx();
         add.ID = "Add";
         add.Text = "Add";
         add.Tooltip = "Counts a click";
         add.Location = new Point(8, 8);
         add.Size = new Size(70, 28);
         view.Buttons.Add(add);

         ButtonEx colour = new ButtonEx();
         colour.ID = "Colour";
         colour.Text = "Colour";
         // The drop-down style gives the button an arrow part on its right, and the separator
         // marks it off.
         colour.Style = ButtonStyle.DropDown;
         colour.HasSeparator = true;
         colour.Tooltip = "Click the arrow to pick the status colour";
         colour.Location = new Point(86, 8);
         colour.Size = new Size(90, 28);
         view.Buttons.Add(colour);

         ContextMenuStrip colours = new ContextMenuStrip();
         foreach (Color c in new Color[] { Color.LightGreen, Color.LightPink, Color.LightSkyBlue })
         {
            // Each menu handler keeps its own copy of the colour.
            Color picked = c;
            colours.Items.Add(c.Name, null, delegate { status.BackColor = picked; ShowStatus("ViewEx: status colour " + picked.Name); });
         }

         // The same menu also opens on a right-click in the view.
         view.ContextMenuStrip = colours;

         // clicks is captured by the handler, so it keeps counting across clicks of both buttons.
         int clicks = 0;
         view.ButtonClicked += delegate(object sender)
         {
            ButtonEx b = (ButtonEx)sender;
            clicks++;
            status.Text = b.ID + " clicked, " + clicks + " clicks";
            ShowStatus("ViewEx: " + b.ID + " clicked");
         };
         view.DropDownButton += delegate(object sender)
         {
            ButtonEx b = (ButtonEx)sender;
            // The menu opens at the button's bottom-left corner, in view coordinates.
            colours.Show(view, new Point(b.Left, b.Bottom));
         };
         AddBox("ViewEx and ButtonEx", view, 260, 110);
      }
   }
}
