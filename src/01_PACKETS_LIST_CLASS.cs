/*
 * Turns the tag-formatted text read by P3_ArxmlParser into packet objects and prints them as text.
 * PACKETS reads a count from the SZ parameter of its PACKETS node, then builds one PACKET from
 * each node named PACKET0, PACKET1 and so on up to that count. Each PACKET takes addresses, ports
 * and time from the parameters of its INFO node, plus the contents of its DATA and ROUGH_PACKET
 * nodes. Connection only holds four labelled strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoEthernetAnalyser
{
    /// <summary>
    /// Holds four strings that start empty; ToString prints each on its own line after a label.
    /// </summary>
    public class Connection
    {
        public string NAME;

        public string IPv4;

        public string IPv6;

        public string DESCRIPTION;
        public Connection()
        {
            NAME = "";
            IPv4 = "";
            IPv6 = "";
            DESCRIPTION = "";
        }
        public override string ToString()
        {
            string output = "";
            output += "Connection Name=" + NAME + "\n";
            output += "IPv4 address=" + IPv4 + "\n";
            output += "IPv6 address=" + IPv6 + "\n";
            output += "Description=" + DESCRIPTION + "\n";
            return output;
        }
    }
    public class PACKETS
    {
        /// <summary>
        /// Stays null after the parameterless constructor; only the string constructor creates the
        /// list.
        /// </summary>
        public List<PACKET> packets {  get; set; }
        public PACKETS()
        {
        }
        public PACKETS(string roughPackets)
        {
            string packetsAsString;
            // For "<PACKETS SZ=2>...</PACKETS>" this yields "SZ=2>...", and GetParamValue stops at
            // the space or '>' after the value, so size becomes "2".
            P3_ArxmlParser.GetNodeValueWithParams("PACKETS", roughPackets, out packetsAsString);
            string size;
            P3_ArxmlParser.GetParamValue("SZ", packetsAsString, out size);
            UInt32 packetsCount = Conversions.ConvertToUInt(size);
            packets = new List<PACKET>();
            for (UInt32 i = 0; i < packetsCount; ++i)
            {
                string packet;
                // Each PACKETi node is searched in the whole input, not only inside the PACKETS
                // node.
                P3_ArxmlParser.GetNodeValueWithParams("PACKET" + i, roughPackets, out packet);
                PACKET newPacket = new PACKET(packet);
                packets.Add(newPacket);
            }
        }
        public override string ToString()
        {
            string output = "";
            output += "------PACKETS------\n";

            for (int i = 0; i < packets.Count; i++)
            {
                output += "------PACKET " + i + "------\n";
                output += packets[i].ToString();
                output += "------END OF PRINT------\n";
            }
            output += "------END OF PRINT------\n";
            return output;
        }
    }
    public class PACKET
    {
        /// <summary>
        /// These "N/A" defaults remain only with the parameterless constructor; the string
        /// constructor overwrites every field, and a value the parser does not find becomes an
        /// empty string.
        /// </summary>
        public string timestamp = "N/A";

        public string sIPv6 = "N/A";

        public string dIPv6 = "N/A";

        public string sPort = "N/A";

        public string dPort = "N/A";

        public string roughPacket = "N/A";

        public string data = "N/A";
        public PACKET()
        {
        }
        public PACKET(string packet)
        {
            string infoString;
            P3_ArxmlParser.GetNodeValueWithParams("INFO", packet, out infoString);
            P3_ArxmlParser.GetParamValue("dIPv6", infoString, out dIPv6);
            P3_ArxmlParser.GetParamValue("sIPv6", infoString, out sIPv6);
            P3_ArxmlParser.GetParamValue("dPort", infoString, out dPort);
            P3_ArxmlParser.GetParamValue("sPort", infoString, out sPort);
            // DATA is read with GetNodeValue, which skips to the first '>' after the tag, so any
            // parameters on the DATA tag stay out of the value.
            P3_ArxmlParser.GetNodeValue("DATA", packet, out data);
            P3_ArxmlParser.GetParamValue("time", infoString, out timestamp);
            P3_ArxmlParser.GetNodeValueWithParams("ROUGH_PACKET", packet, out roughPacket);
        }
        public override string ToString()
        {
            string output = "";
            output += "Timestamp=" + timestamp + " SrcIPv6=" + sIPv6 + " DstIPv6=" + dIPv6;
            output += " SrcPort=" + sPort + " DstPort=" + dPort + " RoughPacket=" + roughPacket + " DATA=" + data + "\n";
            return output;
        }
    }
}
