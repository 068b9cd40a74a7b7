using System;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// The text box ListViewEx places over a cell for in-place editing. Return, Tab and losing the
   /// focus end the edit with that key (Keys.None for the focus); Escape ends it as a cancel. The
   /// end-edit handler returns false to keep the editor open.
   /// </summary>
   public class TextBoxEx : TextBox
   {
      private TextBoxExEndEdit m_endEdit;
      private bool m_ending;

      public TextBoxEx(TextBoxExEndEdit endEdit)
      {
         m_endEdit = endEdit;
         BorderStyle = BorderStyle.FixedSingle;
      }

      private bool DoEndEdit(Keys keyData)
      {
         if (m_ending || m_endEdit == null)
            return false;
         m_ending = true;
         bool ended = m_endEdit(Text, keyData);
         m_ending = false;
         return ended;
      }

      protected override bool ProcessDialogKey(Keys keyData)
      {
         if ((keyData == Keys.Return && !Multiline) || keyData == Keys.Escape || keyData == Keys.Tab)
         {
            DoEndEdit(keyData);
            return true;
         }
         return base.ProcessDialogKey(keyData);
      }

      protected override void OnLostFocus(EventArgs e)
      {
         base.OnLostFocus(e);
         if (!IsDisposed)
            DoEndEdit(Keys.None);
      }
   }
}
