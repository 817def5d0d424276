using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AutoEthernetAnalyser
{
    // Loading DLL
    public static class P4_NetworkManager
    {
        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int printDeviceList(); // for test purpose

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getAllDevices(); // Returns all available devices

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string getOnePacket(); // Returns one packet from listening

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int openPcapDevice([MarshalAs(UnmanagedType.BStr)] string devName); // Opens pcap for certain device

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int closePcapDevice(); // Closes pcap for certain device

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string waitForPacket(IntPtr devHandle); // Wait for packet, use this with threading

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int savePcap([MarshalAs(UnmanagedType.BStr)] string packets, int packetsCount, [MarshalAs(UnmanagedType.BStr)] string filePath); // Saves .hex packets into .pcap file
        
        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string loadPcap([MarshalAs(UnmanagedType.BStr)] string file_path); // Loads .pcap file into array of packets (in hex strings separeted by /n)

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int saveBlf([MarshalAs(UnmanagedType.BStr)] string packets, int packetsCount, [MarshalAs(UnmanagedType.BStr)] string filePath); // Saves .hex packets into .blf file

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string loadBlf([MarshalAs(UnmanagedType.BStr)] string file_path); // Loads .blf file into array of packets (in hex strings separeted by /n)

        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string getOnePacketQueue();// Returns packet from Queue - they are added to queue in thread capturing them
        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void packetCapture();// Sniffer thread function - ADD THIS FUNCTION TO THREAD!!!
        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setSniffIsOk(int new_sniff_is_ok); // To disable Sniffer thread so it stops capturing packets
        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sleepMicroseconds(int us);// for waiting for something with threading


        [DllImport("NetworkManager.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string getParsedDataFromHex([MarshalAs(UnmanagedType.BStr)] string hex_msg);


        /// <summary>
        /// Builds the adapter list from the native device table. Each entry's strings are copied
        /// into managed strings and then freed here, so the native side must not free them again.
        /// </summary>
        public static List<Connection> getAvailableConnections()
        {
            List<Connection> connections = new List<Connection>();

            // The native call returns a pointer to a header holding a count and a pointer to a
            // contiguous array of CONNECTION records.
            CONNECTIONS connectionsComplet = Marshal.PtrToStructure<CONNECTIONS>(P4_NetworkManager.getAllDevices());
            uint connectionsSize = connectionsComplet.connections_size;
            IntPtr connectionsPtr = connectionsComplet.connections;

            // With a count of zero the loop never runs and an empty list is returned.
            for (int i = 0; i < connectionsSize; i++)
            {
                Connection conn = new Connection();
                CONNECTION connection = Marshal.PtrToStructure<CONNECTION>(connectionsPtr);
                // If reading or freeing a string throws, the exception is logged and the entry is
                // still added, possibly with some fields left null.
                try
                {
                    conn.NAME = Marshal.PtrToStringBSTR(connection.NAME);
                    conn.IPv4 = Marshal.PtrToStringBSTR(connection.IPv4);
                    conn.IPv6 = Marshal.PtrToStringBSTR(connection.IPv6);
                    conn.DESCRIPTION = Marshal.PtrToStringBSTR(connection.DESCRIPTION);

                    // Each BSTR is freed only after all four have been copied, so no field is read
                    // from freed memory.
                    Marshal.FreeBSTR(connection.NAME);
                    Marshal.FreeBSTR(connection.IPv4);
                    Marshal.FreeBSTR(connection.IPv6);
                    Marshal.FreeBSTR(connection.DESCRIPTION);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception:" + e);
                }
                connections.Add(conn);

                // Moves to the next record by the managed size of CONNECTION, so the struct layout
                // must match the native record exactly or every later entry will be misread.
                connectionsPtr += Marshal.SizeOf(typeof(CONNECTION));
            }

            return connections;
        }
    }

}
