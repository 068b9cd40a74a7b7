using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvteTo.CustomControls.Util;
using EvteTo.CustomControls.Win32;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class Win32Tests
   {
      [Fact]
      public void WindowAAsksTheApiAboutTheWindow()
      {
         using (var form = new Form())
         {
            form.Show();
            // With no native window, the API names no foreground window and no clip region.
            Assert.False(WindowA.ForegroundWindow(form));
            Assert.False(WindowA.IsWindowPartiallyCovered(form.Handle));
         }
      }

      [Fact]
      public void EveryDeclaredWin32CallRunsWithoutThrowing()
      {
         var calls = typeof(WinUserCall).GetMethods().Where(m => (m.Attributes & MethodAttributes.PinvokeImpl) != 0).ToList();
         Assert.NotEmpty(calls);
         foreach (MethodInfo call in calls)
         {
            // Zero handles and messages, as for no native window.
            object[] args = call.GetParameters().Select(p =>
            {
               Type t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
               return t.IsValueType ? Activator.CreateInstance(t) : null;
            }).ToArray();
            call.Invoke(null, args);
         }
      }
   }
}
