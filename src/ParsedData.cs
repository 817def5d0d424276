/*
 * Reads a flat list of parsed PDU records from a "PARSED_DATA" node. It reads a count SZ, then one
 * "P_DATAi" node per index, and turns that node's P_ID, P_LEN and P_DATA parameters into a
 * ParsedAtomicData. ToString prints the records one per line between a header and a dashed footer.
 */
using System;
using System.Collections.Generic;

namespace AutoEthernetAnalyser {
    public class ParsedData {

        public List<ParsedAtomicData> PARSED_DATA;

        public ParsedData( ) {
            this.PARSED_DATA = new List<ParsedAtomicData>();
            }

        public ParsedData( string data ) {

            this.PARSED_DATA = new List<ParsedAtomicData>();


            string rough_data;
            string param_val;

            //========================PARSED DATA PARSING===============================
            {

                P3_ArxmlParser.GetNodeValueWithParams("PARSED_DATA", data, out rough_data);

                //get size

                P3_ArxmlParser.GetParamValue("SZ", rough_data, out param_val);

                // Convert.ToInt32 returns 0 for null, so a missing SZ yields an empty list. A
                // negative count also skips the loop.
                int p_data_size = Convert.ToInt32(param_val);

                for( int i = 0; i < p_data_size; i++ ) {
                    string rough_data_msg;

                    //get protocol data
                    P3_ArxmlParser.GetNodeValueWithParams("P_DATA" + i, rough_data, out rough_data_msg);

                    string p_id;
                    P3_ArxmlParser.GetParamValue("P_ID", rough_data_msg, out p_id);

                    string p_len;
                    P3_ArxmlParser.GetParamValue("P_LEN", rough_data_msg, out p_len);

                    string p_data;
                    // The record's payload parameter has the same name, P_DATA, as its enclosing
                    // node prefix. It is kept as raw text and not converted.
                    P3_ArxmlParser.GetParamValue("P_DATA", rough_data_msg, out p_data);


                    // P_ID and P_LEN must parse as unsigned integers; otherwise Convert throws and
                    // the remaining records are not read.
                    ParsedAtomicData act = new ParsedAtomicData(Convert.ToUInt32(p_id), Convert.ToUInt32(p_len), p_data);

                    PARSED_DATA.Add(act);

                }
            }

        }

        public override string ToString( ) {
            string ret = "---PARSED DATA---\n";

            for( int i = 0; i < PARSED_DATA.Count; i++ ) {
                ret += PARSED_DATA[i].ToString();
            }

            ret += "----------------\n";

            return ret;
        }
    }

    /// <summary>
    /// Plain holder for one record. PDU_LEN is stored as given and is not checked against the
    /// length of PDU_DATA.
    /// </summary>
    public class ParsedAtomicData {
        public uint PDU_ID { get; set; }

        public uint PDU_LEN { get; set; }

        public string PDU_DATA { get; set; }


        public ParsedAtomicData( ) {

            this.PDU_ID = 0;
            this.PDU_LEN = 0;
            this.PDU_DATA = "";

        }

        public ParsedAtomicData( uint PDU_ID, uint PDU_LEN, string PDU_DATA ) {

            this.PDU_ID = PDU_ID;
            this.PDU_LEN = PDU_LEN;
            this.PDU_DATA = PDU_DATA;

        }

        public override string ToString( ) {

            return "PDU-ID=" + PDU_ID + " PDU-LEN=" + PDU_LEN + " PDU-DATA=" + PDU_DATA + "\n";
        }
    }
}
