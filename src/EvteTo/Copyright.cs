using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyVersion("5.5.0.0")]
[assembly: System.Runtime.InteropServices.ComVisible(false)]
[assembly: System.CLSCompliant(false)]

#if OFFICIAL_RELEASE
[assembly: System.Reflection.AssemblyKeyFileAttribute(@"../EvteTo.snk")]
#else
[assembly: AssemblyKeyFile(@"../EvteTo.snk")]
#endif

namespace EvteTo
{
    internal class Copyright
    {
        public const string END_DATE = "2010";

        public Copyright()
        {
        }
    }
}
