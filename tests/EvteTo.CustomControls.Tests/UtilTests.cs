/*
 * Covers two groups of helpers by their exact results: RegKey, which writes and reads values under
 * a fixed key, and StringA, whose string functions are compared against literal expected strings.
 * The registry test uses real storage, so it reads back what it has just written.
 */
using System.Collections.Specialized;
using System.Linq;
using EvteTo.CustomControls.Util;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class UtilTests
   {
      private const string Key = @"Software\EvteTo.CustomControls.Tests";

      [Fact]
      public void RegKeySavesAndReadsValuesOfTheCurrentUser()
      {
         RegKey.SaveProp(Key, "Window", "Left", "120");
         string val = null;
         RegKey.GetProp(Key, "Window", "Left", ref val);
         Assert.Equal("120", val);
         RegKey.SetBool(Key, "Docked", true);
         Assert.True(RegKey.GetBool(Key, "Docked", false));
         RegKey.SetBool(Key, "Docked", false);
         Assert.False(RegKey.GetBool(Key, "Docked", true));
         // A subkey that was never written makes GetBool return the default that was passed in.
         Assert.True(RegKey.GetBool(Key + @"\Missing", "Docked", true));
      }

      [Fact]
      public void StringHelpers()
      {
         bool broken;
         // "one two " is exactly 8 characters, so the separator goes before "three"; no word had
         // to be cut, so broken stays false.
         Assert.Equal("one two |three", StringA.WrapWord("one two three", 8, "|", out broken));
         Assert.False(broken);
         // A word longer than the width is cut after 5 characters with a hyphen added, and broken
         // reports the cut.
         Assert.Equal("abcde-|fgh", StringA.WrapWord("abcdefgh", 5, "|", out broken));
         Assert.True(broken);

         var list = new StringCollection { "1", "5", "10" };
         StringA.Insert(list, "7", true);
         StringA.Insert(list, "0", false);
         // "7" lands before "10", which is numeric order; in ordinal string order "10" would come
         // before "5".
         Assert.Equal(new[] { "0", "1", "5", "7", "10" }, list.Cast<string>());

         Assert.Equal("a&&b", StringA.DoubleAmpersand("a&b"));
         // A lone \n becomes \r\n while an existing \r\n is kept and not doubled.
         Assert.Equal("a\r\nb\r\nc", StringA.EnforceCRLF("a\nb\r\nc"));
         string s = "-1";
         StringA.FormatDate(ref s);
         Assert.Equal("", s);
         // 86400 seconds is one day after the 1970 epoch, so the result is 2 January 1970 UTC,
         // shown in local time; ToLocalTime treats the unspecified DateTime as UTC.
         s = "86400";
         StringA.FormatDate(ref s);
         System.DateTime d = new System.DateTime(1970, 1, 2).ToLocalTime();
         Assert.Equal(d.ToShortDateString() + " " + d.ToShortTimeString(), s);
      }
   }
}
