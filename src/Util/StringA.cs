/*
 * Static string helpers for display text; the only shared state is one compiled line-break regex,
 * which EnforceCRLF reuses through ReplaceCRLF. The other helpers work purely on their arguments:
 * converting an epoch-seconds string to local time, keeping a StringCollection sorted on insert,
 * wrapping text at a width with optional hyphenation, and escaping ampersands.
 */
using VirtualInfrastructure.Utils;

namespace EvteTo.CustomControls.Util
{
   using System;
   using System.Collections.Specialized;
   using System.Text;
   using System.Text.RegularExpressions;
   using System.Windows.Forms;
   using Microsoft.Win32;
   using Win32;

   public class StringA
   {
      #region Static fields

      private static readonly Regex RegexCRLF = new Regex(@"\r?\n", RegexOptions.Compiled);

      #endregion

      #region Public static methods

      /// <summary>
      /// Empty input or -1 becomes empty; otherwise the number is taken as seconds after the 1970
      /// epoch, treated as UTC by ToLocalTime, so "86400" lands one day later. Non-numeric text
      /// throws from Convert.ToInt32.
      /// </summary>
      public static void FormatDate(ref string s)
      {
         if (s != "")
         {
            int date = Convert.ToInt32(s);

            if (date != -1)
            {
               DateTime dt = new DateTime(1970, 1, 1);

               dt = dt.AddSeconds(date).ToLocalTime();

               s = dt.ToShortDateString() + " " + dt.ToShortTimeString();
               return;
            }
         }
         s = "";
      }

      /// <summary>
      /// Inserts before the first element that compares greater, so an ordered list stays ordered
      /// and equal entries go after existing ones. Numeric mode throws if text or any visited
      /// element is not an Int64. E.g. inserting 5 into 2,10 stops at 10 (index 1), while string
      /// comparison would put "5" after "10".
      /// </summary>
      public static void Insert(StringCollection list, string text, bool numeric)
      {
         long value = 0;

         if (numeric)
         {
            value = Convert.ToInt64(text);
         }

         for (int i = 0; i < list.Count; i++)
         {
            int result = 0;

            if (numeric)
            {
               if (value < Convert.ToInt64(list[i]))
               {
                  result = -1;
               }
            }
            else
            {
               result = string.Compare(text, list[i]);
            }

            if (result < 0)
            {
               list.Insert(i, text);
               return;
            }
         }

         list.Insert(list.Count, text);
      }

      public static string ReplaceCRLF(string text, string newValue)
      {
         return RegexCRLF.Replace(text, newValue);
      }

      public static string EnforceCRLF(string text)
      {
         return ReplaceCRLF(text, "\r\n");
      }

      /// <summary>
      /// Breaks after the last space within each charPerLine window, or cuts the word with a hyphen
      /// when there is none. E.g. "ab cd" at 3 with "\n" gives "ab \ncd", keeping the space before
      /// the break. The length arithmetic counts the separator as one character.
      /// </summary>
      public static string WrapWord(string text, int charPerLine, string separator, out bool wordBroken)
      {
         wordBroken = false;

         if (charPerLine < 1 || charPerLine > text.Length)
         {
            return text;
         }

         string in_ = text;
         text = "";

         while (in_.Length > 0)
         {
            if (charPerLine >= in_.Length)
            {
               text += in_;
               break;
            }

            int rm = 0;

            string segment = in_.Substring(0, charPerLine);
            int lind = segment.LastIndexOf(' ');

            if (lind != -1)
            {
               segment = segment.Insert(lind + 1, separator);

               int diff = charPerLine;
               diff -= (lind + 1);

               if (diff > 0)
               {
                  segment = segment.Remove(lind + 2, diff);
               }
            }
            else
            {
               // A cut exactly before a space needs no hyphen; rm = 1 keeps the added hyphen out
               // of the count of characters consumed from the input.
               if (in_[charPerLine] != ' ')
               {
                  segment += '-';
                  rm = 1;
                  wordBroken = true;
               }
               segment += separator;
            }

            if (segment.Length > 1)
            {
               text += segment;
               in_ = in_.Remove(0, segment.Length - rm - 1);
            }

            in_ = in_.TrimStart(new char[] { ' ' });

            // When the input ends right after a break, the trailing separator appended last is
            // dropped.
            if (in_.Length == 0)
            {
               text = text.Remove(text.Length - 1, 1);
            }
         }

         return text;
      }

      /// <summary>
      /// Doubles each ampersand so WinForms labels and menus show it literally instead of as a
      /// mnemonic prefix.
      /// </summary>
      public static string DoubleAmpersand(string data)
      {
         StringBuilder builder = new StringBuilder(data);
         builder.Replace("&", "&&");
         return builder.ToString();
      }

      #endregion
   }
}
