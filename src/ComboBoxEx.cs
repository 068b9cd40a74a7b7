/*
 * Ends an in-place edit by handing the text and the ending key to the callback given at
 * construction; Return, Escape, Tab or focus loss with the list closed trigger it.
 */
using System;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// The combo box ListViewEx places over a cell for in-place editing; it ends the edit as
   /// TextBoxEx does.
   /// </summary>
   public class ComboBoxEx : ComboBox
   {
      private ComboBoxExEndEdit m_endEdit;
      private bool m_ending;

      public ComboBoxEx(ComboBoxExEndEdit endEdit)
      {
         m_endEdit = endEdit;
      }

      private bool DoEndEdit(Keys keyData)
      {
         if (m_ending || m_endEdit == null)
            return false;
         // The flag blocks re-entry, for example when the callback moves focus and OnLostFocus
         // fires during it.
         m_ending = true;
         bool ended = m_endEdit(Text, keyData);
         m_ending = false;
         return ended;
      }

      protected override bool ProcessDialogKey(Keys keyData)
      {
         if (keyData == Keys.Return || keyData == Keys.Escape || keyData == Keys.Tab)
         {
            DoEndEdit(keyData);
            // The key counts as handled even when no callback ran.
            return true;
         }
         return base.ProcessDialogKey(keyData);
      }

      protected override void OnLostFocus(EventArgs e)
      {
         base.OnLostFocus(e);
         if (!IsDisposed && !DroppedDown)
            DoEndEdit(Keys.None);
      }
   }
}
