using System;

namespace EvteTo.CustomControls
{
   /// <summary>
   /// Event data carrying one string.
   /// </summary>
   public class StringEventArgs : EventArgs
   {
      private readonly string m_string;

      public StringEventArgs(string s)
      {
         m_string = s;
      }

      public string String
      {
         get { return m_string; }
      }
   }
}
