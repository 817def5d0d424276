/*
 * Calls a native library to load an ARXML file and decode Ethernet packets, and turns its
 * tag-formatted replies into DataGridView rows. Small helpers read node contents and name=value
 * parameters by plain substring search, not full XML parsing. AppendPacketToDataGridView adds rows
 * for a newly received reply and applies the window's PDU-id or signal-name filters.
 * ReinterpretDataGridView reloads the file, takes all rows out of the grid, groups them by packet
 * number, asks the library to decode each group again and hands each reply with its old rows to
 * ReinterpretPacketInDataGridView, which merges and appends them. Window type and filters come
 * from ProgramConfigData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AutoEthernetAnalyser
{
    public static class P3_ArxmlParser
    {
        #region DLL_Calls

        /// <summary>
        /// Returns an int; ReinterpretDataGridView treats any value other than 0 as a failed load
        /// and makes no queries then. The path is marshalled as a BSTR.
        /// </summary>
        [DllImport("NetworkManager.dll", EntryPoint = "loadArxml", CallingConvention = CallingConvention.Cdecl)]
        public static extern int loadArxml([MarshalAs(UnmanagedType.BStr)] string path);

        [DllImport("NetworkManager.dll", EntryPoint = "getCANinfo", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string getCANinfo(int ID);

        /// <summary>
        /// ReinterpretDataGridView passes the PDU id from column 7 and hands the returned string to
        /// ReinterpretPacketInDataGridView as a reply to parse.
        /// </summary>
        [DllImport("NetworkManager.dll", EntryPoint = "getEthernetInfo", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string getEthernetInfo(int ID);

        /// <summary>
        /// Takes one hex data string; ReinterpretDataGridView uses it for groups whose addresses or
        /// ports are missing.
        /// </summary>
        [DllImport("NetworkManager.dll", EntryPoint = "arxmlQuerry", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string arxmlQuerry([MarshalAs(UnmanagedType.BStr)] string hex_data);

        /// <summary>
        /// Takes an Rx query name, a Tx query name and hex data; ReinterpretDataGridView builds
        /// both names from a group's addresses and destination port.
        /// </summary>
        [DllImport("NetworkManager.dll", EntryPoint = "arxmlQuerry2", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string arxmlQuerry2([MarshalAs(UnmanagedType.BStr)] string querry_rx, [MarshalAs(UnmanagedType.BStr)] string querry_tx, [MarshalAs(UnmanagedType.BStr)] string hex_data);
        #endregion

        #region Basic_ArxmlParse
        /// <summary>
        /// Wraps data in an opening and closing tag without parameters; null or empty data becomes
        /// "N/A", so ("PDU", "") gives "&lt;PDU&gt;N/A&lt;/PDU&gt;".
        /// </summary>
        public static string EncapsulateDataNoParams(string tag_name, string data)
        {
            if (String.Compare(data, "") == 0 || string.IsNullOrEmpty(data))
            {
                data = "N/A";
            }
            return "<" + tag_name + ">" + data + "</" + tag_name + ">";
        }
        /// <summary>
        /// Like EncapsulateDataNoParams, with the parameters text placed after the tag name and one
        /// space: ("INFO", "time=5", "x") gives "&lt;INFO time=5&gt;x&lt;/INFO&gt;".
        /// </summary>
        public static string EncapsulateData(string tag_name, string parameters, string data)
        {
            if (String.Compare(data, "") == 0 || string.IsNullOrEmpty(data))
            {
                data = "N/A";
            }
            return "<" + tag_name + " " + parameters + ">" + data + "</" + tag_name + ">";
        }
        /// <summary>
        /// The value goes to output and the return value is always empty. It finds the first
        /// "name=" at or after startIndex by plain substring search and takes the text up to the
        /// next space or '&gt;': for "time=12 sPort=5&gt;" and "time" the output is "12". A missing
        /// name, no delimiter after the value, or an empty value all leave output empty.
        /// </summary>
        public static string GetParamValue(string paramName, string text, out string output, int startIndex = 0)
        {
            output = "";
            string paramNameBracket = paramName + "=";
            char[] delimiters = new char[] { ' ', '>' };

            try
            {
                int index = text.IndexOf(paramNameBracket, startIndex);
                if (index != -1)
                {
                    index += paramNameBracket.Length;
                    int end_index = text.IndexOfAny(delimiters, index);
                    if (index < end_index && end_index != -1)
                    {
                        output = text.Substring(index, end_index - index);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine(e);
            }
            return "";
        }
        /// <summary>
        /// Finds the first "=value" and sets index just past it, or -1 when absent; the return
        /// value is always empty. For "a=7 b=9" and "9", "=9" starts at 5, so index is 7.
        /// </summary>
        public static string GetParamValueIndex(string paramValue, string text, out int index)
        {
            index = -1;
            string paramNameBracket = "=" + paramValue;
            try
            {
                index = text.IndexOf(paramNameBracket);
                if (index != -1)
                {
                    index += paramNameBracket.Length;
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine(e);
            }
            return "";
        }
        /// <summary>
        /// Reads the content between the first '&gt;' after "&lt;name" and the next
        /// "&lt;/name&gt;", so tag parameters are skipped: "&lt;DATA len=2&gt;0A0B&lt;/DATA&gt;"
        /// gives "0A0B". Empty content, or a missing '&gt;' or closing tag, leaves output empty;
        /// the return value is always empty.
        /// </summary>
        public static string GetNodeValue(string name, string text, out string output)
        {
            output = "";
            string tag = "<" + name;
            string tagEnd = ">";
            string tagEnd2 = "</" + name + ">";

            try
            {
                int index = text.IndexOf(tag);
                if (index != -1)
                {
                    int tag_end = text.IndexOf(tagEnd, index);
                    if (tag_end != -1)
                    {
                        index = tag_end + 1;
                        int end_index = text.IndexOf(tagEnd2, index);
                        if (index < end_index && end_index != -1)
                        {
                            output = text.Substring(index, end_index - index);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine(e);
            }
            return "";
        }
        /// <summary>
        /// Unlike GetNodeValue, the parameters stay in the result: it skips "&lt;name" and the one
        /// character after it, then takes everything up to "&lt;/name&gt;". "&lt;INFO time=5
        /// sPort=7&gt;x&lt;/INFO&gt;" gives "time=5 sPort=7&gt;x", from which GetParamValue can
        /// read values because it stops at '&gt;'. A tag without parameters loses only its '&gt;',
        /// so "&lt;ROUGH_PACKET&gt;ab&lt;/ROUGH_PACKET&gt;" gives "ab".
        /// </summary>
        public static string GetNodeValueWithParams(string name, string text, out string output)
        {
            output = "";
            string tag = "<" + name;
            string tagEnd2 = "</" + name + ">";

            try
            {
                int index = text.IndexOf(tag);
                if (index != -1)
                {
                    // parameter values such as IPv6 addresses may contain ">", so the tag end is not searched
                    index += (tag.Length + 1);
                    int end_index = text.IndexOf(tagEnd2, index);
                    if (index < end_index && end_index != -1)
                    {
                        output = text.Substring(index, end_index - index);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Source != null)
                    Console.WriteLine(e);
            }
            return "";
        }
        /// <summary>
        /// Rebuilds the whole grid against the current ARXML file. It returns false, with the grid
        /// untouched, when the path update fails or loadArxml returns nonzero; otherwise it reads
        /// all rows, empties the grid, re-adds each group through ReinterpretPacketInDataGridView
        /// and returns true.
        /// </summary>
        public static bool ReinterpretDataGridView(DataGridView targetDataGridView)
        {
            if (!_0_MainWindowTemplate.UpdateArxmlPath())
            {
                return false;
            }
            if (P3_ArxmlParser.loadArxml(ProgramConfigData.xmlPath) != 0)
            {
                MessageBox.Show("ERROR! Problems with loading XML/ARXML, please load it manualy and repeat action.", "Cannot load xml/arxml", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            List<List<string>> oldData;
            // All rows are copied out before DeleteTable, since the grid is rebuilt only from this
            // copy.
            P5_MyLittleExcel.GetAllTableData(targetDataGridView, out oldData);
            P5_MyLittleExcel.DeleteTable(targetDataGridView);
            // Groups consecutive rows whose column 0 packet number is equal and not empty: numbers
            // 4, 4, 5 form groups [4, 4] and [5], and a row with an empty number stands alone. The
            // inner loop advances i, so the outer loop resumes after the group.
            for (int i = 0; i < oldData.Count; i++)
            {
                List<List<string>> data = new List<List<string>>();
                data.Add(oldData[i]);
                while (i + 1 < oldData.Count && (String.Compare(oldData[i][0], oldData[i + 1][0]) == 0 && !string.IsNullOrEmpty(oldData[i][0])))
                {
                    data.Add(oldData[i + 1]);
                    i++;
                }
                // The group's packet number becomes column 0 of every rebuilt row.
                int no = Conversions.ConvertToInt(data[0][0]);
                if (data.Count > 0)
                {
                    // A real PDU id in column 7 is decoded by id alone; when it converts to 0, no
                    // query is made and the group is not re-added.
                    if ((String.Compare(data[0][7], "N/A") != 0) && (!string.IsNullOrEmpty(data[0][7])))
                    {
                        int ID = Conversions.ConvertToInt(data[0][7]);
                        if (ID != 0)
                        {
                            string deinterpretedMessage = P3_ArxmlParser.getEthernetInfo(ID);
                            P3_ArxmlParser.ReinterpretPacketInDataGridView(targetDataGridView, data, deinterpretedMessage, no);
                        }

                    }
                    // A group with data but without its addresses and ports is decoded from the
                    // data alone, against every connection.
                    else if ((String.Compare(data[0][13], "N/A") != 0) && (!string.IsNullOrEmpty(data[0][13])) && data[0].Skip(2).Take(4).Any(a => String.Compare(a, "N/A") == 0 || string.IsNullOrEmpty(a)))
                    {
                        string roughPacket = data[0][13];
                        string InterpretedMessage = P3_ArxmlParser.arxmlQuerry(roughPacket);
                        P3_ArxmlParser.ReinterpretPacketInDataGridView(targetDataGridView, data, InterpretedMessage, no);
                    }
                    else
                    {
                        // The address and port query needs columns 2 to 5 to be real values. A
                        // group that fails this check has no data and is dropped from the rebuilt
                        // table.
                        if ((String.Compare(data[0][2], "N/A") != 0) && (String.Compare(data[0][3], "N/A") != 0) && (String.Compare(data[0][4], "N/A") != 0) && (String.Compare(data[0][5], "N/A") != 0) && (!string.IsNullOrEmpty(data[0][2])) && (!string.IsNullOrEmpty(data[0][3])) && (!string.IsNullOrEmpty(data[0][4])) && (!string.IsNullOrEmpty(data[0][5])))
                        {
                            // Each ':' in the addresses becomes '_': source fe80::1 gives
                            // "Tx_fe80__1", and destination fe80::2 with destination port 30490
                            // gives "Rx_fe80__2_30490".
                            string Querry_Tx = "Tx_" + data[0][2].Replace(":", "_");
                            string Querry_Rx = "Rx_" + data[0][3].Replace(":", "_") + "_" + data[0][5];
                            // Column 13, the data column, is what gets decoded here and in the
                            // data-only branch above.
                            string roughPacket = data[0][13];
                            string InterpretedMessage = P3_ArxmlParser.arxmlQuerry2(Querry_Rx, Querry_Tx, roughPacket);
                            P3_ArxmlParser.ReinterpretPacketInDataGridView(targetDataGridView, data, InterpretedMessage, no);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds rows for one decoded reply and appends them to the grid. Where the new decode
        /// left a field as "N/A", the value from the old rows is kept. It returns the parsed
        /// messages, or an empty set when the window type changed to the log interpreter.
        /// </summary>
        public static EthernetMessages ReinterpretPacketInDataGridView(DataGridView targetDataGridView, List<List<string>> oldData, string packet, int no = 0)
        {
            EthernetMessages msgs = new EthernetMessages();
            List<List<object>> rowData = new List<List<object>>();
            // Only a change to the log-interpreter window stops the rebuild here;
            // AppendPacketToDataGridView stops on any window change.
            if (ProgramConfigData.newWindowType != ProgramConfigData.oldWindowType && ProgramConfigData.newWindowType == (ushort)ProgramConfigData.WINDOWS.LOG_INT_WINDOW)
            {
                return new EthernetMessages();
            }
            // A reply of exactly "N/A" appends nothing and returns the empty message set.
            if (String.Compare(packet, "N/A") != 0)
            {
                string info;
                GetNodeValueWithParams("INFO", packet, out info);
                string dst_ipv6;
                GetParamValue("dIPv6", info, out dst_ipv6);
                string src_ipv6;
                GetParamValue("sIPv6", info, out src_ipv6);
                string dst_port;
                GetParamValue("dPort", info, out dst_port);
                string src_port;
                GetParamValue("sPort", info, out src_port);
                string timestamp;
                GetParamValue("time", info, out timestamp);
                // Both objects parse the same reply; rows come from the messages when there are
                // any, and otherwise from ParsedData's PDU entries.
                ParsedData parsedData = new ParsedData(packet);
                msgs = new EthernetMessages(packet);
                if (msgs.msgs.Count == 0)
                { // this means dissector didnt find right apdu and packet was recognised as rough packet
                    if (parsedData.PARSED_DATA.Count > 0)
                    {
                        for (int z = 0; z < parsedData.PARSED_DATA.Count; ++z)
                        {
                            // Rows built here carry "N/A" in column 14, where
                            // AppendPacketToDataGridView puts the ROUGH_PACKET content.
                            List<object> row = new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, "N/A", parsedData.PARSED_DATA[z].PDU_ID, parsedData.PARSED_DATA[z].PDU_LEN, "N/A", "N/A", "N/A", "N/A", parsedData.PARSED_DATA[z].PDU_DATA, "N/A" };
                            rowData.Add(row);
                        }
                    }
                    else
                    {
                        // With neither messages nor parsed PDUs, the packet still gets one row
                        // with only its number, time, addresses and ports.
                        List<object> row = new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A" };
                        rowData.Add(row);
                    }
                }
                else
                {
                    for (int z = 0; z < msgs.msgs.Count; ++z)
                    {
                        EthernetMessage msg = msgs.msgs.ElementAt(z);
                        // Values from INFO win; a missing or "N/A" one is taken from a message,
                        // and once it holds a real value, later messages leave it unchanged.
                        if (string.IsNullOrEmpty(src_ipv6) || String.Compare(src_ipv6, "N/A") == 0)
                        {
                            src_ipv6 = msg.SRC_IPV_6_ADDRESS;
                        }
                        if (string.IsNullOrEmpty(dst_ipv6) || String.Compare(dst_ipv6, "N/A") == 0)
                        {
                            dst_ipv6 = msg.DST_IPV_6_ADDRESS;
                        }
                        if (string.IsNullOrEmpty(src_port) || String.Compare(src_port, "N/A") == 0)
                        {
                            src_port = msg.SRC_PORT;
                        }
                        if (string.IsNullOrEmpty(dst_port) || String.Compare(dst_port, "N/A") == 0)
                        {
                            dst_port = msg.DST_PORT;
                        }
                        for (int c = 0; c < msg.pdus.Count; ++c)
                        {
                            Pdu pdu = msg.pdus.ElementAt(c);
                            List<object> row = new List<object>();
                            // A PDU without signals gives one row; a PDU with signals gives one
                            // row per signal.
                            if (pdu.signals.Count == 0)
                            {
                                row.AddRange(new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, pdu.PDU_NAME, pdu.HEADER_ID });
                                if (parsedData.PARSED_DATA.Count > 0)
                                {
                                    // The rest of the row comes from each ParsedData entry whose
                                    // PDU id equals the header id, so no match leaves an 8-column
                                    // row and two matches add the seven values twice.
                                    for (int k = 0; k < parsedData.PARSED_DATA.Count; ++k)
                                    {
                                        if (pdu.HEADER_ID == parsedData.PARSED_DATA[k].PDU_ID)
                                        {
                                            row.AddRange(new List<object>() { parsedData.PARSED_DATA[k].PDU_LEN, "N/A", "N/A", "N/A" , "N/A", parsedData.PARSED_DATA[k].PDU_DATA, "N/A" });
                                        }
                                    }

                                }
                                else
                                {
                                    row.AddRange(new List<object>() { "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A" });
                                }
                                rowData.Add(row);
                            }
                            else
                            {
                                for (int b = 0; b < pdu.signals.Count; ++b)
                                {
                                    row = new List<object>();
                                    Signal signal = pdu.signals.ElementAt(b);
                                    // This row has 14 columns, in the order of the 15-column rows
                                    // built when a packet is first appended, without the raw
                                    // packet.
                                    row.AddRange(new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, pdu.PDU_NAME, pdu.HEADER_ID, pdu.LENGTH, signal.SIGNAL_NAME, signal.START_POSITION, signal.LENGTH, signal.DISPLAY_NAME, signal.DATA });
                                    rowData.Add(row);
                                }
                            }
                        }
                    }
                }
                // Merging with the old rows happens only when old rows exist and both first rows
                // have more than 13 columns.
                if (rowData.Count > 0)
                {
                    if (rowData[0].Count > 13 && oldData.Count > 0 && oldData[0].Count > 13)
                    {
                        // These start as the new first row's values; each one still "N/A" takes
                        // the old first row's value. An empty string is not replaced.
                        string oldTimestamp = rowData[0][1].ToString();
                        string oldSrc_ipv6 = rowData[0][2].ToString();
                        string oldDst_ipv6 = rowData[0][3].ToString();
                        string oldSrc_port = rowData[0][4].ToString();
                        string oldDst_port = rowData[0][5].ToString();
                        if (String.Compare(oldTimestamp, "N/A") == 0)
                        {
                            oldTimestamp = oldData[0][1];
                        }
                        if (String.Compare(oldSrc_ipv6, "N/A") == 0)
                        {
                            oldSrc_ipv6 = oldData[0][2];
                        }
                        if (String.Compare(oldDst_ipv6, "N/A") == 0)
                        {
                            oldDst_ipv6 = oldData[0][3];
                        }
                        if (String.Compare(oldSrc_port, "N/A") == 0)
                        {
                            oldSrc_port = oldData[0][4];
                        }
                        if (String.Compare(oldDst_port, "N/A") == 0)
                        {
                            oldDst_port = oldData[0][5];
                        }

                        int oldRowCount = oldData.Count;
                        int newRowCount = rowData.Count;
                        // Equal counts, or both one, fill every row from its old partner;
                        // different counts both above one only overwrite columns 1 to 5; one new
                        // row against several old rows keeps the old rows instead. Several new
                        // rows against one old row get no merging.
                        if (((newRowCount > 1) && (oldRowCount > 1)) || ((newRowCount == 1) && (oldRowCount == 1)))
                        {
                            if (newRowCount == oldRowCount)
                            {
                                // Rows pair by index: new row i takes the header values, and each
                                // of its columns 6 to 13 still "N/A" takes old row i's value.
                                // Column 14 is not filled from old data.
                                for (int i = 0; i < newRowCount; i++)
                                {
                                    rowData[i][1] = oldTimestamp;
                                    rowData[i][2] = oldSrc_ipv6;
                                    rowData[i][3] = oldDst_ipv6;
                                    rowData[i][4] = oldSrc_port;
                                    rowData[i][5] = oldDst_port;
                                    UInt16 parameterToCheck = 6;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 7;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 8;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 9;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 10;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 11;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 12;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                    parameterToCheck = 13;
                                    if (String.Compare(rowData[i][parameterToCheck].ToString(), "N/A") == 0)
                                    {
                                        rowData[i][parameterToCheck] = oldData[i][parameterToCheck];
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < newRowCount; i++)
                                {
                                    rowData[i][1] = oldTimestamp;
                                    rowData[i][2] = oldSrc_ipv6;
                                    rowData[i][3] = oldDst_ipv6;
                                    rowData[i][4] = oldSrc_port;
                                    rowData[i][5] = oldDst_port;
                                }
                            }
                        }
                        else if ((newRowCount == 1) && (oldRowCount > 1))
                        {
                            // The single new row is dropped and every old row is copied whole,
                            // column 14 included, after columns 1 to 5 are overwritten in the
                            // caller's lists; one new row against three old rows appends three
                            // rows.
                            rowData.Clear();
                            for (int i = 0; i < oldRowCount; i++)
                            {
                                rowData.Add(new List<object>());
                                oldData[i][1] = oldTimestamp;
                                oldData[i][2] = oldSrc_ipv6;
                                oldData[i][3] = oldDst_ipv6;
                                oldData[i][4] = oldSrc_port;
                                oldData[i][5] = oldDst_port;
                                for (int j = 0; j < oldData[i].Count; j++)
                                {
                                    rowData[i].Add(oldData[i][j]);
                                }
                            }
                        }
                    }
                }
                // Rows reach the grid only after all merging, in the order built.
                for (int i = 0; i < rowData.Count; i++)
                {
                    P5_MyLittleExcel.AppendRow(targetDataGridView, rowData[i]);
                }
            }
            return msgs;
        }
        /// <summary>
        /// Rows have 15 columns: packet number, time, source IPv6, destination IPv6, source port,
        /// destination port, PDU name, PDU id, PDU length, signal name, start position, signal
        /// length, display name, data, ROUGH_PACKET content. Each appended row is also returned as
        /// a separate list, in append order.
        /// </summary>
        public static List<List<object>> AppendPacketToDataGridView(DataGridView targetDataGridView, string packet, int no = 0)
        {

            List<List<object>> output = new List<List<object>>();
            // Any change of window type stops here, so a reply arriving during a window switch
            // adds no rows and returns an empty list.
            if ((ProgramConfigData.newWindowType != ProgramConfigData.oldWindowType))
            {
                return new List<List<object>>();
            }
            if (String.Compare(packet, "N/A") != 0)
            {
                string info;
                GetNodeValueWithParams("INFO", packet, out info);
                string dst_ipv6;
                GetParamValue("dIPv6", info, out dst_ipv6);
                string src_ipv6;
                GetParamValue("sIPv6", info, out src_ipv6);
                string dst_port;
                GetParamValue("dPort", info, out dst_port);
                string src_port;
                GetParamValue("sPort", info, out src_port);
                string timestamp;
                GetParamValue("time", info, out timestamp);
                string roughPacket;
                // The ROUGH_PACKET content fills column 14 of every row built below.
                GetNodeValueWithParams("ROUGH_PACKET", packet, out roughPacket);
                ParsedData parsedData = new ParsedData(packet);
                EthernetMessages msgs = new EthernetMessages(packet);
                if (msgs.msgs.Count == 0)
                { // this means dissector didnt find right apdu and packet was recognised as rough packet
                    // The ID and signal filtering windows filter by PDU id and by signal name, so
                    // raw rows that cannot match are not shown.
                    if ((ProgramConfigData.newWindowType != ProgramConfigData.snifferFilteringId) && (ProgramConfigData.newWindowType != ProgramConfigData.multiplexerId))
                    {
                        if (parsedData.PARSED_DATA.Count > 0)
                        {
                            for (int z = 0; z < parsedData.PARSED_DATA.Count; ++z)
                            {
                                List<object> row = new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, "N/A", parsedData.PARSED_DATA[z].PDU_ID, parsedData.PARSED_DATA[z].PDU_LEN, "N/A", "N/A", "N/A", "N/A", parsedData.PARSED_DATA[z].PDU_DATA, roughPacket };
                                P5_MyLittleExcel.AppendRow(targetDataGridView, row);
                                output.Add(new List<object>());
                                output[output.Count - 1].AddRange(row);
                            }
                        }
                        else
                        {
                            List<object> row = new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", roughPacket };
                            P5_MyLittleExcel.AppendRow(targetDataGridView, row);
                            output.Add(new List<object>());
                            output[output.Count - 1].AddRange(row);
                        }
                    }
                }
                else
                {
                    // Address and port fallback works as in ReinterpretPacketInDataGridView: INFO
                    // values win, and a missing one takes the first real value a message gives.
                    for (int z = 0; z < msgs.msgs.Count; ++z)
                    {
                        EthernetMessage msg = msgs.msgs.ElementAt(z);
                        if (string.IsNullOrEmpty(src_ipv6) || String.Compare(src_ipv6, "N/A") == 0)
                        {
                            src_ipv6 = msg.SRC_IPV_6_ADDRESS;
                        }
                        if (string.IsNullOrEmpty(dst_ipv6) || String.Compare(dst_ipv6, "N/A") == 0)
                        {
                            dst_ipv6 = msg.DST_IPV_6_ADDRESS;
                        }
                        if (string.IsNullOrEmpty(src_port) || String.Compare(src_port, "N/A") == 0)
                        {
                            src_port = msg.SRC_PORT;
                        }
                        if (string.IsNullOrEmpty(dst_port) || String.Compare(dst_port, "N/A") == 0)
                        {
                            dst_port = msg.DST_PORT;
                        }
                        for (int c = 0; c < msg.pdus.Count; ++c)
                        {
                            Pdu pdu = msg.pdus.ElementAt(c);
                            List<object> row;
                            // In the PDU-id filter window, filters holds the ids, and a PDU whose
                            // header id matches none of them is skipped along with all its
                            // signals. Each entry is cast to int, so it has to hold a boxed int.
                            if (ProgramConfigData.newWindowType == ProgramConfigData.snifferFilteringId)
                            {
                                bool match_found = false;
                                for (int r = 0; r < ProgramConfigData.filters.Count; r++)
                                {
                                    if (pdu.HEADER_ID == (int)ProgramConfigData.filters[r])
                                    {
                                        match_found = true;
                                        break;
                                    }
                                }
                                if (!match_found)
                                {
                                    continue;
                                }
                            }
                            row = new List<object>();
                            if (pdu.signals.Count == 0)
                            {
                                // In signal-name mode, a PDU without signals adds no row, and
                                // the packet's other PDUs are still read.
                                if (ProgramConfigData.newWindowType == ProgramConfigData.multiplexerId)
                                {
                                    continue;
                                }
                                row.AddRange(new List<object>() { no, timestamp, src_ipv6, dst_ipv6, src_port, dst_port, pdu.PDU_NAME, pdu.HEADER_ID });
                                if (parsedData.PARSED_DATA.Count > 0)
                                {
                                    for (int k = 0; k < parsedData.PARSED_DATA.Count; ++k)
                                    {
                                        // As in ReinterpretPacketInDataGridView, the row gets
                                        // seven more values for each ParsedData entry with the
                                        // same PDU id, and stays at eight columns when none match.
                                        if (pdu.HEADER_ID == parsedData.PARSED_DATA[k].PDU_ID)
                                        {
                                            row.AddRange(new List<object>() { parsedData.PARSED_DATA[k].PDU_LEN, "N/A", "N/A", "N/A", "N/A", parsedData.PARSED_DATA[k].PDU_DATA, roughPacket });
                                        }
                                    }

                                }
                                else
                                {
                                    row.AddRange(new List<object>() { "N/A", "N/A", "N/A", "N/A", "N/A", "N/A", roughPacket });
                                }
                                P5_MyLittleExcel.AppendRow(targetDataGridView, row);
                                output.Add(new List<object>());
                                output[output.Count - 1].AddRange(row);

                            }
                            else
                            {
                                for (int b = 0; b < pdu.signals.Count; ++b)
                                {
                                    // One list is cleared and refilled for each signal; the copy
                                    // put into output is a separate list, so this Clear does not
                                    // empty it.
                                    row.Clear();
                                    Signal signal = pdu.signals.ElementAt(b);
                                    // In the signal-name window, only signals whose name equals a
                                    // filter entry in a case-sensitive comparison get a row;
                                    // entries are cast to string.
                                    if (ProgramConfigData.newWindowType == ProgramConfigData.multiplexerId)
                                    {
                                        bool match_found = false;
                                        for (int r = 0; r < ProgramConfigData.filters.Count; r++)
                                        {
                                            if (String.Compare(signal.SIGNAL_NAME, (string)ProgramConfigData.filters[r]) == 0)
                                            {
                                                match_found = true;
                                                break;
                                            }
                                        }
                                        if (!match_found)
                                        {
                                            continue;
                                        }
                                    }
                                    row.Add(no);
                                    row.Add(timestamp);
                                    row.Add(src_ipv6);
                                    row.Add(dst_ipv6);
                                    row.Add(src_port);
                                    row.Add(dst_port);
                                    row.Add(pdu.PDU_NAME);
                                    row.Add(pdu.HEADER_ID);
                                    row.Add(pdu.LENGTH);
                                    row.Add(signal.SIGNAL_NAME);
                                    row.Add(signal.START_POSITION);
                                    row.Add(signal.LENGTH);
                                    row.Add(signal.DISPLAY_NAME);
                                    row.Add(signal.DATA);
                                    row.Add(roughPacket);
                                    P5_MyLittleExcel.AppendRow(targetDataGridView, row);
                                    output.Add(new List<object>());
                                    output[output.Count-1].AddRange(row);
                                }
                            }
                        }
                    }
                }
            }
            // Empty when the reply was "N/A" or when nothing passed the filters.
            return output;
        }
        #endregion
    }
}
