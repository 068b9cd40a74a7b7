/*
 * Builds three of the library's controls (a LoadingLabel, a Barometer and a MemoryControl) and
 * places each in a titled box through AddBox. It sets each control's range and marks, and sends
 * its change and rejection events to the status line.
 */
using System.Drawing;
using EvteTo.CustomControls;

namespace Example
{
   public partial class MainForm
   {
      private void AddBasicControls()
      {
         LoadingLabel loading = new LoadingLabel();
         AddBox("LoadingLabel", loading, 200, 60);
         loading.Loading = true;

         Barometer barometer = new Barometer();
         barometer.Maximum = 100;
         barometer.Minimum = 0;
         barometer.Increment = 5;
         barometer.Value = 40;
         // Clear runs before the adds, so the barometer ends with only these two markers, at 25
         // and 75.
         barometer.Markers.Clear();
         barometer.Markers.Add(25, Color.Goldenrod);
         barometer.Markers.Add(75, Color.Coral);
         barometer.Ticks.Add(0, "0 %");
         barometer.Ticks.Add(50, "50 %");
         barometer.Ticks.Add(100, "100 %");
         barometer.GrayMinimum = 10;
         barometer.RedMaximum = 90;
         barometer.ValueChanged += (s, e) => ShowStatus("Barometer: " + barometer.Value);
         // The handler gets the rejected property name and value, and shows both in the status
         // text.
         barometer.BadPropertySet += a => ShowStatus("Barometer rejected " + a.prop + " = " + a.val);
         AddBox("Barometer", barometer, 120, 330);

         MemoryControl memory = new MemoryControl();
         memory.GosMinMB = 512;
         memory.GosRecMB = 2048;
         memory.GosMaxMB = 16384;
         memory.PerfRecMB = 8192;
         memory.PolicyMaxMB = 32768;
         memory.Increment = 4;
         memory.ValueMB = 2048;
         memory.ValueChanged += e => ShowStatus("MemoryControl: " + memory.ValueMB + " MB");
         // A problem the control reports is shown as is in the status line.
         memory.InternalError += a => ShowStatus("MemoryControl: " + a.problem);
         AddBox("MemoryControl", memory, 440, 360);
      }
   }
}
