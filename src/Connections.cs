using System;
using System.Runtime.InteropServices;

namespace AutoEthernetAnalyser
{
    /// <summary>
    /// The device table that NetworkManager's getAllDevices returns: a count and a pointer to
    /// that many CONNECTION records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CONNECTIONS
    {
        public uint connections_size;
        public IntPtr connections;
    }

    /// <summary>
    /// One device: four BSTRs that the caller frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CONNECTION
    {
        public IntPtr NAME;
        public IntPtr IPv4;
        public IntPtr IPv6;
        public IntPtr DESCRIPTION;
    }
}
