/*
 * Describes one signal inside a PDU and fills it from the text of its "SIGi" node. Names, data and
 * byte-order text are kept as strings, while start position and length are converted to unsigned
 * integers. ToString prints the fields as a key=value block that Pdu.ToString places between
 * signal headers.
 */
using System;


namespace AutoEthernetAnalyser {
    public class Signal {
        public uint START_POSITION { get; set; }
        public uint LENGTH { get; set; }
        public uint LOWER_LIMIT { get; set; }
        public uint UPPER_LIMIT { get; set; }

        public float FACTOR_SI_TO_UNIT { get; set; }

        public string SIGNAL_NAME { get; set; }
        public string DISPLAY_NAME { get; set; }
        public string DATA { get; set; }

        public string msb { get; set; }

        /// <summary>
        /// All numbers start at zero and all strings empty, so an unparsed signal prints without
        /// nulls.
        /// </summary>
        public Signal( ) {
            this.START_POSITION = 0;
            this.LENGTH = 0;
            this.LOWER_LIMIT = 0;
            this.UPPER_LIMIT = 0;
            this.FACTOR_SI_TO_UNIT = 0;
            this.SIGNAL_NAME = "";
            this.DISPLAY_NAME = "";
            this.DATA = "";
            this.msb = "";
        }


        //if ROUGH-DATA = SIGi then we have PARAM_i 
        // S_NAME, U_NAME, DATA, MSB, ST_POS, LEN
        public Signal( int sigNumber, string roughData ) {


            // LOWER_LIMIT, UPPER_LIMIT and FACTOR_SI_TO_UNIT are not read here, so a parsed signal
            // prints Data_interval=<0,0> and Scale_factor=0.
            string rough_data_sig;

            P3_ArxmlParser.GetNodeValueWithParams("SIG" + sigNumber, roughData, out rough_data_sig);


            //get names
            string param_val;
            P3_ArxmlParser.GetParamValue("S_NAME", rough_data_sig, out param_val);
            this.SIGNAL_NAME = param_val;

            P3_ArxmlParser.GetParamValue("U_NAME", rough_data_sig, out param_val);
            this.DISPLAY_NAME = param_val;


            //get data
            P3_ArxmlParser.GetParamValue("DATA", rough_data_sig, out param_val);
            this.DATA = param_val;

            P3_ArxmlParser.GetParamValue("MSB", rough_data_sig, out param_val);
            this.msb = param_val;

            //get positions
            string sig_pos_val;

            // ST_POS and LEN are the only converted fields. Convert.ToUInt32 throws on non-numeric
            // or negative text, and the exception propagates out of the enclosing Pdu constructor.
            P3_ArxmlParser.GetParamValue("ST_POS", rough_data_sig, out sig_pos_val);

            this.START_POSITION = Convert.ToUInt32(sig_pos_val);


            P3_ArxmlParser.GetParamValue("LEN", rough_data_sig, out sig_pos_val);

            this.LENGTH = Convert.ToUInt32(sig_pos_val);
        }


        public override string ToString( ) {
            string ret = "";

            ret += "SIGNAL_NAME=" + SIGNAL_NAME + "\n";
            ret += "UNIT_NAME=" + DISPLAY_NAME + "\n";
            // Position and length are labelled in bits ([b]), unlike the byte-labelled ([B])
            // lengths in Pdu and CanMessage.
            ret += "START_BIT=" + START_POSITION + " [b]\n";
            ret += "signal_length=" + LENGTH + " [b]\n";
            ret += "Data_interval=<" + LOWER_LIMIT + "," + UPPER_LIMIT + ">\n";
            ret += "Scale_factor=" + FACTOR_SI_TO_UNIT + "\n";
            ret += "Byte_order:" + msb + "\n";

            return ret;
        }
    }
}
