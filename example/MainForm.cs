using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls;

namespace Example
{
   /// <summary>
   /// One form hosting the library's controls, a few items each, wired as a caller would.
   /// Each area of the library adds its controls in a part file of its own.
   /// </summary>
   public partial class MainForm : Form
   {
      private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel();
      private readonly Label m_status = new Label();

      public MainForm()
      {
         Text = "EvteTo.CustomControls example";
         ClientSize = new Size(1200, 800);
         m_status.Dock = DockStyle.Bottom;
         m_panel.Dock = DockStyle.Fill;
         m_panel.AutoScroll = true;
         Controls.Add(m_panel);
         Controls.Add(m_status);

         AddBasicControls();
         AddSmallControls();
         AddMenuControls();
         AddViewControls();
         AddListControls();
         AddGridViewEx();
      }

      /// <summary>Places a control in a titled box on the form.</summary>
      private void AddBox(string title, Control control, int width, int height)
      {
         GroupBox box = new GroupBox();
         box.Text = title;
         box.Size = new Size(width, height);
         control.Dock = DockStyle.Fill;
         box.Controls.Add(control);
         m_panel.Controls.Add(box);
      }

      /// <summary>Shows what the last event said.</summary>
      private void ShowStatus(string text)
      {
         m_status.Text = text;
      }
   }
}
