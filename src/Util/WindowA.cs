using System.Windows.Forms;

namespace EvteTo.CustomControls.Util
{
   using System;
   using Win32;


   public class WindowA
   {
      #region Public static methods

      public static bool ForegroundWindow(Control c)
      {
         IntPtr fore = WinUserCall.GetForegroundWindow();
         return (fore == c.TopLevelControl.Handle) ? true : false;
      }

      /// <summary>
      /// Treats the window as covered when its visible clip box is complex, or when the box is
      /// smaller than the client area.
      /// </summary>
      public static bool IsWindowPartiallyCovered(IntPtr hWnd)
      {
         RECT ret;
         ret.bottom = 0;
         ret.left = 0;
         ret.right = 0;
         ret.top = 0;

         // Get the window region
         IntPtr hDC = WinUserCall.GetDC(hWnd);

         // GetClipBox reports only the part of the DC that can be painted, so overlapping windows
         // shrink it or make it complex.
         int iRegion = WinUserCall.GetClipBox(hDC, ref ret);

         // Release the DC
         WinUserCall.ReleaseDC(hWnd, hDC);

         // A complex clip region means the window is overlapped
         // by another window
         if (iRegion == 0x3) // COMPLEXREGION
         {
            return true;
         }
         else
         {

            RECT prect;
            prect.bottom = 0;
            prect.left = 0;
            prect.right = 0;
            prect.top = 0;
            // Test to see if the client has been completely covered or not
            WinUserCall.GetClientRect(hWnd, ref prect);

            if ((prect.Width() != ret.Width()) || (prect.Height() != ret.Height()))
            {
               return true;
            }

            return false;
         }
      }
      #endregion
   }
}
