/*
 * Builds a tree of CAN messages from nested text using P3_ArxmlParser lookups. CanMessages reads a
 * message count and creates one CanMessage per index. Each CanMessage extracts its own node and
 * builds one Pdu per index from that node's text. Each level passes down only the text it
 * extracted, so child lookups stay inside their parent node. ToString walks the same tree back
 * into a bracketed report.
 */
using System;
using System.Collections.Generic;

namespace AutoEthernetAnalyser {
    public class CanMessage {
        public uint MSG_ID { get; set; }

        public uint FRAME_LEN { get; set; }

        public uint START_POSITION { get; set; }

        public string COMMUNICATION_DIRECTION { get; set; }

        public string RX_CAN_TYPE { get; set; }

        public string TX_CAN_TYPE { get; set; }

        public List<Pdu> pdus { get; set; }

        /// <summary>
        /// Empty message with zero numbers, empty strings and an empty PDU list, so ToString works
        /// without parsing.
        /// </summary>
        public CanMessage( ) {
            this.MSG_ID = 0;
            this.FRAME_LEN = 0;
            this.START_POSITION = 0;
            this.COMMUNICATION_DIRECTION = "";
            this.RX_CAN_TYPE = "";
            this.TX_CAN_TYPE = "";
            this.pdus = new List<Pdu>();
        }

        /// <summary>
        /// Messages are addressed by zero-based index, so msgNumber 2 selects the node named
        /// "MSG2", and every later lookup runs only on that node's text. Convert.ToUInt32 throws on
        /// non-numeric or negative text, so one malformed field aborts the whole message.
        /// </summary>
        public CanMessage( int msgNumber, string roughData ) {
            string rough_data_msg;

            P3_ArxmlParser.GetNodeValueWithParams("MSG" + msgNumber, roughData, out rough_data_msg);


            string param_val;


            P3_ArxmlParser.GetNodeValueWithParams("ID", rough_data_msg, out param_val);
            this.MSG_ID = Convert.ToUInt32(param_val);


            P3_ArxmlParser.GetNodeValueWithParams("DLC", rough_data_msg, out param_val);
            this.FRAME_LEN = Convert.ToUInt32(param_val);


            P3_ArxmlParser.GetNodeValueWithParams("START_POS", rough_data_msg, out param_val);
            this.START_POSITION = Convert.ToUInt32(param_val);


            P3_ArxmlParser.GetNodeValueWithParams("COM_DIR", rough_data_msg, out param_val);
            this.COMMUNICATION_DIRECTION = param_val;


            P3_ArxmlParser.GetNodeValueWithParams("TX", rough_data_msg, out param_val);
            this.RX_CAN_TYPE = param_val;


            P3_ArxmlParser.GetNodeValueWithParams("RX", rough_data_msg, out param_val);
            this.TX_CAN_TYPE = param_val;


            // PDU_SIZE is a count, not a byte size: "2" builds Pdu 0 and Pdu 1 from nodes "PDU0"
            // and "PDU1" of this message.
            uint tmp_size = 0;
            P3_ArxmlParser.GetNodeValueWithParams("PDU_SIZE", rough_data_msg, out param_val);
            tmp_size = Convert.ToUInt32(param_val);


            this.pdus = new List<Pdu>();

            for( int i = 0; i < tmp_size; i++ ) {
                Pdu tempPdu = new Pdu(i, rough_data_msg);
                this.pdus.Add(tempPdu);
            }

        }


        public override string ToString( ) {
            string ret = "---------------<CAN-MSG>---------------\n";


            ret += "ID=" + MSG_ID + "\n";
            ret += "FRAME_DLC=" + FRAME_LEN + " [B]\n";
            ret += "RX-CAN-TYPE=" + RX_CAN_TYPE + "\n";
            ret += "TX-CAN-TYPE=" + TX_CAN_TYPE + "\n";
            ret += "COMMUNICATION-DIRECTION=" + COMMUNICATION_DIRECTION + "\n";


            // Headers are numbered from one, so two PDUs print as (1/2) and (2/2).
            for( int i = 0; i < pdus.Count; i++ ) {
                ret += "----------<PDU (" + (i + 1) + "/" + pdus.Count + ")>----------\n";
                ret += pdus[i].ToString();
                ret += "----------</PDU>---------\n";
            }

            // The closing tag has no trailing newline, so callers joining several messages must
            // add their own separator.
            ret += "---------------</CAN-MSG>---------------";
            return ret;
        }
    }


    public class CanMessages {

        public List<CanMessage> msgs { get; set; }

        public CanMessages( ) { }

        /// <summary>
        /// Each CanMessage receives the full roughData rather than a sub-node, so "MSG_SIZE" and
        /// the "MSGi" nodes are read from the same level. A count of 0 gives an empty list.
        /// </summary>
        public CanMessages( string roughData ) {

            string param_val;

            uint tmp_size = 0;

            P3_ArxmlParser.GetNodeValueWithParams("MSG_SIZE", roughData, out param_val);
            tmp_size = Convert.ToUInt32(param_val);

            this.msgs = new List<CanMessage>();

            for( int i = 0; i < tmp_size; i++ ) {

                CanMessage tempCanMessage = new CanMessage(i, roughData);

                this.msgs.Add(tempCanMessage);
            }
        }

    }
}
