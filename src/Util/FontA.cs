/*
 * Holds a font face name and size as compile-time constants for shared use.
 */
namespace EvteTo.CustomControls.Util
{
   using System.Drawing;

   public class FontA
   {
      #region Static fields

      public const string FaceName = "Tahoma";
      public const float Size = 8.25f;

      #endregion
   }
}
