/*
 * Drives a MemoryControl the way a user would, then checks its megabyte value, message text, unit
 * list and events. The tests find child controls by name and raise their protected input handlers
 * through reflection. They cover clamping to the policy and guest limits, rounding to the
 * increment, switching units, preset labels and a keyboard shortcut. They also cover a policy
 * range that briefly leaves no size, and the hot-add mode, where ValueMB, the slider, the box and
 * ValueChanged must all agree on one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class MemoryControlTests
   {
      /// <summary>
      /// Searches the whole child tree by name. Single throws unless exactly one control has that
      /// name, so a renamed or duplicated child fails the test here.
      /// </summary>
      private static T Child<T>(Control parent, string name) where T : Control
      {
         return (T)parent.Controls.Find(name, true).Single();
      }

      /// <summary>Raises a protected On... event method, as WinForms does for user input.</summary>
      private static void Raise(Control c, string method, EventArgs e)
      {
         // The handler is looked up on Control by name and by the exact runtime type of the
         // argument, so a KeyEventArgs finds OnKeyDown(KeyEventArgs). If GetMethod finds nothing
         // it returns null, and the Invoke call then throws.
         typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic,
            null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
      }

      /// <summary>
      /// Preset labels inside mFlowPresets are matched by the start of their text, mnemonic
      /// ampersand included, and Single requires exactly one match.
      /// </summary>
      private static Label Preset(MemoryControl mc, string start)
      {
         return Child<FlowLayoutPanel>(mc, "mFlowPresets").Controls.OfType<Label>()
            .Single(l => l.Text.StartsWith(start));
      }

      [Fact]
      public void UserPicksASizeWithinTheLimits()
      {
         using (var mc = new MemoryControl())
         {
            var errors = new List<string>();
            int changed = 0;
            // Problem texts from InternalError are collected so the test can show that none occur
            // until the out-of-range set at the end.
            mc.InternalError += a => errors.Add(a.problem);
            mc.ValueChanged += e => changed++;
            // The limits are a guest minimum of 512, a recommended 1024, a guest maximum of 8192,
            // a policy maximum of 4096 and a 4 MB step. The usable top is therefore the lower
            // maximum, 4096.
            mc.GosMinMB = 512;
            mc.GosRecMB = 1024;
            mc.GosMaxMB = 8192;
            mc.PolicyMaxMB = 4096;
            mc.Increment = 4;
            NumericUpDown box = Child<NumericUpDown>(mc, "mUpDownMemory");
            ComboBox units = Child<ComboBox>(mc, "mCmbUnits");
            Label message = Child<Label>(mc, "mLblMemoryMessage");

            // 3001 is not a multiple of 4, so it becomes 3000 and the message says it was rounded.
            // 5000 is above the 4096 policy maximum, so 4096 is used and shown as 4 GB.
            box.Value = 3001;
            Assert.Equal(3000UL, mc.ValueMB);
            Assert.Equal("The memory size must be a multiple of the increment. It was rounded to 3000 MB.", message.Text);
            box.Value = 5000;
            Assert.Equal(4096UL, mc.ValueMB);
            Assert.Equal("The memory size cannot be more than 4 GB. The maximum was used.", message.Text);

            // With GB selected the box holds gigabytes, so 2 in the box is 2 × 1024 = 2048 MB.
            units.SelectedIndex = 1;   // GB: 4 GB
            box.Value = 2;
            Assert.Equal(2048UL, mc.ValueMB);
            Assert.Equal(new object[] { " MB", " GB", " TB" }, units.Items.Cast<object>());

            // The Minimum preset gives the guest minimum, 512 MB. The box reads 512, so the
            // display is in megabytes again.
            Raise(Preset(mc, "&Minimum"), "OnClick", EventArgs.Empty);
            Assert.Equal(512UL, mc.ValueMB);
            Assert.Equal(512m, box.Value);
            // Alt+R in the box selects the recommended 1024 MB, which the box shows as 1 with the
            // GB unit.
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Alt | Keys.R));
            Assert.Equal(1024UL, mc.ValueMB);
            Assert.Equal(1m, box.Value);
            Assert.Equal(" GB", units.Text);
            Assert.True(changed > 0);

            Assert.Empty(errors);
            // A direct ValueMB of 2 lies below the barometer's minimum. The failure comes back
            // through InternalError, naming the property and the value.
            mc.ValueMB = 2;            // below the barometer's minimum
            Assert.Contains("Barometer reports bad property set of 'Value' to '2'", errors);
         }
      }

      [Fact]
      public void RaisedPolicyMaximumWidensTheRange()
      {
         using (var mc = new MemoryControl())
         {
            // A policy minimum of 4096 above a policy maximum of 2048 leaves no valid size for a
            // moment. After the maximum is raised to 8192, the box must be enabled and must accept
            // 6000.
            mc.PolicyMaxMB = 2048;
            mc.PolicyMinMB = 4096;     // for a moment no size is left
            mc.PolicyMaxMB = 8192;
            NumericUpDown box = Child<NumericUpDown>(mc, "mUpDownMemory");
            Assert.True(box.Enabled);
            box.Value = 6000;
            Assert.Equal(6000UL, mc.ValueMB);
         }
      }

      [Fact]
      public void HotAddRuleGivesOneValueToValueMBSliderBoxAndValueChanged()
      {
         using (var mc = new MemoryControl())
         {
            // The hot-add setup uses an 8 MB step, a hot range of 512 to 4096, a performance
            // recommendation of 516 and a start value of 1000. The handler records ValueMB as it
            // stands when ValueChanged fires.
            mc.MinMB = 8;
            mc.Increment = 8;
            mc.DisplayMode = MemoryControl.DisplayModes.HotAdd;
            mc.HotMinMB = 512;
            mc.HotMaxMB = 4096;
            mc.PerfRecMB = 516;
            mc.ValueMB = 1000;
            ulong told = 0;
            mc.ValueChanged += e => told = mc.ValueMB;
            NumericUpDown box = Child<NumericUpDown>(mc, "mUpDownMemory");
            Barometer slider = Child<Barometer>(mc, "mBarometer");

            // The performance preset asks for 516, which is not a multiple of 8, and all four
            // views are expected to agree on 512.
            Raise(Preset(mc, "Maximum for best &performance"), "OnClick", EventArgs.Empty);   // lowered to 516
            Assert.Equal(new[] { 512m, 512m, 512m, 512m }, new decimal[] { mc.ValueMB, slider.Value, box.Value, told });
            // Starting from 504, entering 512 in the box ends at 520 in ValueMB, the slider, the
            // box and the value seen by ValueChanged.
            mc.ValueMB = 504;
            box.Value = 512;           // raised to 512
            Assert.Equal(new[] { 520m, 520m, 520m, 520m }, new decimal[] { mc.ValueMB, slider.Value, box.Value, told });
         }
      }

      [Fact]
      public void HotAddRuleKeepsGigabyteValuesInTheirUnit()
      {
         using (var mc = new MemoryControl())
         {
            mc.DisplayMode = MemoryControl.DisplayModes.HotAdd;
            mc.HotMinMB = 1024;
            mc.HotMaxMB = 4096;
            // In hot-add mode with a 1024 MB hot minimum, the Current memory preset gives 1024 MB.
            // The box shows 1, keeping the gigabyte unit of the 2048 starting value.
            mc.ValueMB = 2048;
            Raise(Preset(mc, "&Current memory"), "OnClick", EventArgs.Empty);
            Assert.Equal(1024UL, mc.ValueMB);
            Assert.Equal(1m, Child<NumericUpDown>(mc, "mUpDownMemory").Value);
         }
      }
   }
}
