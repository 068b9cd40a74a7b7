using System;

namespace EvteTo.CustomControls.Util
{
    /// <summary>
    /// Kinds of network address that a validation accepts; combine them to accept several.
    /// </summary>
    [Flags]
    public enum NetworkAddressType
    {
        IPv4 = 1,
        IPv6 = 2,
        Host = 4
    }
}
