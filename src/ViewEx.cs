using System.ComponentModel;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// A view: a user control that holds ButtonEx buttons and status entries.
   /// </summary>
   [TypeConverter(typeof(ViewExConverter))]
   public class ViewEx : UserControl
   {
      public ViewEx()
      {
      }
   }
}
