/*
 * Checks the text that Format builds for sizes, rates, percentages, durations and dates. The
 * constructor sets the thread culture to invariant, and xUnit builds a new class instance for each
 * test, so every test formats with "," grouping and "." decimals.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class FormatTests
   {
      public FormatTests()
      {
         Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      }

      [Fact]
      public void StorageRateTimeAndDateTextsCarryTheirUnits()
      {
         Assert.Equal("1.5 KB", Format.Storage(1536, 1, null, null, "B", 1024));
         // The value 2 in unit "g", shown in unit "m" with factor 1024, gives 2048, printed with
         // the invariant group separator.
         Assert.Equal("2,048 MB", Format.Storage(2, 0, "g", "m", "B", 1024));
         Assert.Equal("2 MBps", Format.DskDelegate(2000));
         Assert.Equal("3 Gbps", Format.NetDelegate(3000000));
         Assert.Equal("2", Format.Storage(2000, 0, "k", null, "bps", 1000, false));
         Assert.Equal("12.5%", Format.Mil(125, 1));
         Assert.Equal("1 second", Format.Time(1));
         Assert.Equal("95 seconds", Format.Time(95));
         // 3700 seconds are 61 whole minutes and 40 seconds; the expected text keeps only the
         // whole 61.
         Assert.Equal("61 minutes", Format.Time(3700));
         Assert.Equal("5 hours", Format.Time(5 * 3600));
         Assert.Equal("3 days", Format.Time(3 * 86400 + 60));
         Assert.Equal("Unknown", Format.Time(-1));
         var date = new System.DateTime(2020, 1, 2, 3, 4, 5);
         Assert.Equal(date.ToString(), Format.Date(date));
      }

      [Fact]
      public void RateBelowOneKHasItsUnit()
      {
         Assert.Equal("500 bps", Format.NetDelegate(0.5f));
      }

      [Fact]
      public void WithoutLabelAnUnprefixedUnitIsCutAlone()
      {
         Assert.Equal("500", Format.Storage(500, 0, null, null, "B", 1024, false));
      }

      [Fact]
      public void MemoryTextHasItsUnit()
      {
         Assert.Equal("4 MB", Format.MemDelegate(4096));
      }
   }
}
