/*
 * Parses Ethernet messages and their PDUs from nested text using P3_ArxmlParser lookups and
 * renders them as a bracketed report. EthernetMessages extracts the "MSGS" node once and reads its
 * SZ count. It hands that node's text to each EthernetMessage, which narrows it to its own "MSGi"
 * node before building Pdu objects from it. Scalar fields come from GetParamValue, while message
 * and collection nodes come from GetNodeValueWithParams.
 */
using System;
using System.Collections.Generic;

namespace AutoEthernetAnalyser {
    public class EthernetMessage {
        public string SRC_PRIORITY { get; set; }

        public string DST_PRIORITY { get; set; }

        public string SRC_IPV_6_ADDRESS { get; set; }

        public string DST_IPV_6_ADDRESS { get; set; }

        public string SRC_PORT { get; set; }

        public string DST_PORT { get; set; }

        public List<Pdu> pdus { get; set; }

        /// <summary>
        /// Sets every string to empty and the PDU list to empty, so ToString prints a report with
        /// blank fields instead of failing.
        /// </summary>
        public EthernetMessage( ) {
            this.SRC_PRIORITY = "";
            this.DST_PRIORITY = "";
            this.SRC_IPV_6_ADDRESS = "";
            this.DST_IPV_6_ADDRESS = "";
            this.SRC_PORT = "";
            this.DST_PORT = "";

            this.pdus = new List<Pdu>();
        }

        /// <summary>
        /// Only ports, addresses and the PDU count are read here. SRC_PRIORITY and DST_PRIORITY are
        /// not assigned and keep the string default of null, which prints as nothing.
        /// </summary>
        public EthernetMessage( int msgNumber, string roughData ) {
            string rough_data_msg;

            P3_ArxmlParser.GetNodeValueWithParams("MSG" + msgNumber, roughData, out rough_data_msg);

            string param_val;

            P3_ArxmlParser.GetParamValue("S_P", rough_data_msg, out param_val);
            this.SRC_PORT = param_val;

            P3_ArxmlParser.GetParamValue("D_P", rough_data_msg, out param_val);
            this.DST_PORT = param_val;

            P3_ArxmlParser.GetParamValue("S_IP", rough_data_msg, out param_val);
            this.SRC_IPV_6_ADDRESS = param_val;

            P3_ArxmlParser.GetParamValue("D_IP", rough_data_msg, out param_val);
            this.DST_IPV_6_ADDRESS = param_val;



            // SZ gives the number of PDU nodes, so "3" builds PDU0 through PDU2. Convert.ToUInt32
            // returns 0 for a null string, giving no PDUs, and throws on non-numeric text.
            uint tmp_size = 0;
            P3_ArxmlParser.GetParamValue("SZ", rough_data_msg, out param_val);
            tmp_size = Convert.ToUInt32(param_val);



            this.pdus = new List<Pdu>();

            for( int i = 0; i < tmp_size; i++ ) {

                Pdu tempPdu = new Pdu(i, rough_data_msg);

                this.pdus.Add(tempPdu);
            }

        }

        public override string ToString( ) {
            string ret = "---------------<ETHERNET-MESSAGE>---------------\n";

            ret += "SRC-PRIORITY=" + SRC_PRIORITY + "\n";
            ret += "DST-PRIORITY=" + DST_PRIORITY + "\n";
            ret += "SRC-PORT-NUMBER=" + SRC_PORT + "\n";
            ret += "DST-PORT-NUMBER=" + DST_PORT + "\n";
            ret += "SRC-IPV-6-ADDRESS=" + SRC_IPV_6_ADDRESS + "\n";
            ret += "DST-IPV-6-ADDRESS=" + DST_IPV_6_ADDRESS + "\n";

            for( int i = 0; i < pdus.Count; i++ ) {
                ret += "----------<PDU (" + (i + 1) + "/" + pdus.Count + ")>----------\n";
                ret += pdus[i].ToString();
                ret += "----------</PDU>---------\n";
            }

            ret += "---------------</ETHERNET-MESSAGE>---------------\n";
            return ret;
        }
    }

    public class EthernetMessages {

        public List<EthernetMessage> msgs { get; set; }

        /// <summary>
        /// Leaves msgs null, so ToString throws until msgs is assigned.
        /// </summary>
        public EthernetMessages( ) { }

        public EthernetMessages( string roughData ) {



            uint tmp_size = 0;
            string param_val;
            string size_val;

            // The SZ count is read from inside the MSGS node. Each message then searches that same
            // node text, not roughData, for its "MSGi" node.
            P3_ArxmlParser.GetNodeValueWithParams("MSGS", roughData, out param_val);

            P3_ArxmlParser.GetParamValue("SZ", param_val, out size_val);

            tmp_size = Convert.ToUInt32(size_val);

            this.msgs = new List<EthernetMessage>();

            for( int i = 0; i < tmp_size; i++ ) {

                EthernetMessage tempEthernetMessage = new EthernetMessage(i, param_val);

                this.msgs.Add(tempEthernetMessage);
            }

        }

        public override string ToString( ) {
            string ret = "---------------<ETHERNET-MESSAGES>---------------\n";

            for( int i = 0; i < msgs.Count; i++ ) {
                ret += msgs[i].ToString();
            }

            ret += "---------------</ETHERNET-MESSAGES>---------------\n";
            return ret;
        }
    }
}
