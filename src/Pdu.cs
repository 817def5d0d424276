/*
 * Builds one PDU and its signals from the text of a parent message node. The constructor narrows
 * that text to "PDUi", reads the name, header ID, length and signal count, then creates one Signal
 * per index from the PDU's own text. ToString renders the PDU fields followed by numbered signal
 * blocks.
 */
using System;
using System.Collections.Generic;

namespace AutoEthernetAnalyser {
    public class Pdu {

        public string PDU_NAME { get; set; }
        public uint HEADER_ID { get; set; }
        public uint LENGTH { get; set; }
        public float TIME_OFFSET { get; set; }
        public float TIME_PERIOD { get; set; }
        public float MINIMUM_DELAY { get; set; }
        public string PDU_COLLECTION_TRIGGER { get; set; }
        public string COMMUNICATION_DIRECTION { get; set; }

        public List<Signal> signals { get; set; }

        public Pdu( ) {
            this.PDU_NAME = "";
            this.HEADER_ID = 0;
            this.LENGTH = 0;
            this.TIME_OFFSET = 0;
            this.TIME_PERIOD = 0;
            this.MINIMUM_DELAY = 0;
            this.PDU_COLLECTION_TRIGGER = "";
            this.COMMUNICATION_DIRECTION = "";

            this.signals = new List<Signal>();
        }

        /// <summary>
        /// Only PDU_NAME, HEADER_ID, LENGTH and the signals are read. This constructor does not run
        /// the parameterless one, so the timing fields stay 0 and PDU_COLLECTION_TRIGGER and
        /// COMMUNICATION_DIRECTION stay null.
        /// </summary>
        public Pdu( int pduNumber, string roughData ) {
            string rough_data_pdu;

            P3_ArxmlParser.GetNodeValueWithParams("PDU" + pduNumber, roughData, out rough_data_pdu);


            string pdu_name;
            P3_ArxmlParser.GetParamValue("NAME", rough_data_pdu, out pdu_name);
            this.PDU_NAME = pdu_name;


            string param_val;
            P3_ArxmlParser.GetParamValue("H_ID", rough_data_pdu, out param_val);
            this.HEADER_ID = Convert.ToUInt32(param_val);

            P3_ArxmlParser.GetParamValue("LEN", rough_data_pdu, out param_val);
            this.LENGTH = Convert.ToUInt32(param_val);


            uint tmp_size = 0;

            // SZ counts signals inside this PDU: "2" builds signals from nodes "SIG0" and "SIG1"
            // in rough_data_pdu, so signals of sibling PDUs are not searched.
            P3_ArxmlParser.GetParamValue("SZ", rough_data_pdu, out param_val);
            tmp_size = Convert.ToUInt32(param_val);


            this.signals = new List<Signal>();


            //---------- GET SIGNALS ------------
            for( int i = 0; i < tmp_size; i++ ) {

                Signal tempSignal = new Signal(i, rough_data_pdu);

                this.signals.Add(tempSignal);
            }
        }


        public override string ToString( ) {
            string ret = "";

            ret += "PDU-NAME=" + PDU_NAME + "\n";
            ret += "HEADER-ID=" + HEADER_ID + "\n";

            // Float values are concatenated using the current culture's number format, so the
            // decimal separator can differ between machines.
            ret += "TIME-PERIOD=" + TIME_PERIOD + " [s]\n";
            ret += "TIME-OFFSET=" + TIME_OFFSET + " [s]\n";
            ret += "MINIMUM-DELAY=" + MINIMUM_DELAY + " [s]\n";

            ret += "LENGTH=" + LENGTH + " [B]\n";
            ret += "PDU-COLLECTION-TRIGGER=" + PDU_COLLECTION_TRIGGER + " [B]\n";
            ret += "COMMUNICATION-DIRECTION=" + COMMUNICATION_DIRECTION + " [B]\n";

            // Signal headers count from one, for example (1/3) for the first of three.
            for( int i = 0; i < signals.Count; i++ ) {
                ret += "-----<SIGNAL (" + (i + 1) + "/" + signals.Count + ")>-----\n";
                ret += signals[i].ToString();
                ret += "-----</SIGNAL>-----\n";
            }

            return ret;
        }
    }
}
