/*
 * Checks that the ARXML description decodes socket-adaptor payloads into one grid row per signal.
 * It also covers how the signal dictionary window looks up PDUs and CAN frames, and the helpers
 * that split payloads and filter IPv6 text. Payloads are built with Ui.Payload and turned into hex
 * text by Hex. They are then passed to the parser's query methods, whose results are appended to a
 * grid and read back with Ui.Rows. Grid tests run inside Ui.Run on its window thread, and the
 * message boxes they raise are checked through Ui.Boxes.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoEthernetAnalyser.Tests
{
    public class DecodingTests
    {
        /// <summary>
        /// Full eight-group form of ::1, the form expected in the address columns and the only form
        /// Ipv6Check accepts.
        /// </summary>
        private const string Loopback = "0000:0000:0000:0000:0000:0000:0000:0001";

        /// <summary>
        /// Two uppercase digits per byte with no separator, so { 0x0B, 0xB8 } gives "0BB8", the
        /// text form the query methods take.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void DictionaryShowsPdusCanFramesAndErrors()
        {
            Ui.Run(() =>
            {
                var window = (_6_SignalDictionary)Ui.Open(ProgramConfigData.WINDOWS.SIG_DICT_WINDOW);
                window.textBox1.Text = "512";
                window.button1.PerformClick();
                var rows = Ui.Rows(window.dataGridView1);
                Assert.Equal(new[] { "VehicleSpeed", "Gear" }, rows.Select(r => r[9]));
                // Columns 2 to 8 of both rows hold the addresses, ports 50000 and 30490, PDU name,
                // PDU id 512 and PDU length 3.
                Assert.All(rows, r => Assert.Equal(new[] { Loopback, Loopback, "50000", "30490", "VehicleData", "512", "3" }, r.Skip(2).Take(7)));
                // Gear's row expects 16 in column 10, 4 in column 11 and "-" in column 12, which
                // is the unit column.
                Assert.Equal(new[] { "16", "4", "-" }, rows[1].Skip(10).Take(3));

                // 291 is looked up as a CAN frame: its details go to canInfoBox, while the grid
                // still holds the two rows from the 512 lookup.
                window.textBox1.Text = "291";
                window.button1.PerformClick();
                Assert.Contains("ID=291", window.canInfoBox.Text);
                Assert.Contains("PDU-NAME=BrakeData", window.canInfoBox.Text);
                Assert.Contains("SIGNAL_NAME=BrakeActive", window.canInfoBox.Text);
                Assert.Equal(2, Ui.Rows(window.dataGridView1).Count);

                // An id the description lacks and an empty box each raise one message box. Pump
                // waits until the closer timer in Ui.Run has recorded both, in that order.
                window.textBox1.Text = "999";
                window.button1.PerformClick();
                window.textBox1.Text = "";
                window.button1.PerformClick();
                Assert.True(Ui.Pump(() => Ui.Boxes.Count == 2));
                Assert.StartsWith("Unknown ID", Ui.Boxes[0]);
                Assert.StartsWith("ERROR", Ui.Boxes[1]);
            });
        }

        [Fact]
        public void QueryDecodesEachPduIntoOneRowPerSignal()
        {
            Ui.Run(() =>
            {
                DataGridView grid = ((_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.LOG_INT_WINDOW)).dataGridView1;
                // loadArxml gives 0 when the description loads, and the query runs against what it
                // loaded.
                Assert.Equal(0, P3_ArxmlParser.loadArxml(Ui.Arxml));
                // Three PDUs in one payload: 256 with four bytes, 512 with three bytes, and 999,
                // which the description lacks.
                string payload = Hex(Ui.Payload((256, "0BB85A32"), (512, "005030"), (999, "AB")));
                P3_ArxmlParser.AppendPacketToDataGridView(grid, P3_ArxmlParser.arxmlQuerry(payload), 1);
                var rows = Ui.Rows(grid);
                // Exactly five rows are expected, three for 256 and two for 512, so here the 999
                // PDU adds no row, though alone in the next test it gives a raw one.
                Assert.Equal(new[] { "EngineSpeed", "EngineTemperature", "ThrottlePosition", "VehicleSpeed", "Gear" }, rows.Select(r => r[9]));
                // Column 13 holds each signal's slice of the PDU data, e.g. 0BB85A32 splits into
                // 0BB8, 5A and 32.
                Assert.Equal(new[] { "0BB8", "5A", "32", "0050", "03" }, rows.Select(r => r[13]));
                Assert.Equal(new[] { "rpm", "degC", "%", "km/h", "-" }, rows.Select(r => r[12]));
            });
        }

        [Fact]
        public void UnknownPduGivesARawRowAndQuery2DecodesOnlyTheNamedConnection()
        {
            Ui.Run(() =>
            {
                DataGridView grid = ((_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.LOG_INT_WINDOW)).dataGridView1;
                Assert.Equal(0, P3_ArxmlParser.loadArxml(Ui.Arxml));
                P3_ArxmlParser.AppendPacketToDataGridView(grid, P3_ArxmlParser.arxmlQuerry(Hex(Ui.Payload((999, "ABCD")))), 1);
                // Columns 6 to 13 of the raw row: N/A name, id 999, length 2 for the two data
                // bytes, N/A signal columns, then the data unsplit.
                Assert.Equal(new[] { "N/A", "999", "2", "N/A", "N/A", "N/A", "N/A", "ABCD" }, Ui.Rows(grid).Single().Skip(6).Take(8));

                string payload = Hex(Ui.Payload((256, "0BB85A32")));
                // Connection names use the address with colons turned into underscores, and the Rx
                // name also ends with the port.
                string tx = "Tx_" + Loopback.Replace(":", "_");
                string other = P3_ArxmlParser.arxmlQuerry2("Rx_" + Loopback.Replace(":", "_") + "_30491", tx, payload);
                // With port 30491 no message is expected; with 30490 exactly one message holding
                // one EngineData PDU is expected.
                Assert.Empty(new EthernetMessages(other).msgs);
                string named = P3_ArxmlParser.arxmlQuerry2("Rx_" + Loopback.Replace(":", "_") + "_30490", tx, payload);
                Assert.Equal("EngineData", new EthernetMessages(named).msgs.Single().pdus.Single().PDU_NAME);
            });
        }

        [Fact]
        public void Ipv6FilterTakesOnlyTheFullEightGroupForm()
        {
            // Only eight colon-separated groups of four hex digits pass: upper case is accepted,
            // while the :: short form, a five-digit group and non-hex digits fail.
            Assert.True(P4_NetworkSniffer.Ipv6Check("FE80:0000:0000:0000:0000:0000:0000:0001"));
            Assert.False(P4_NetworkSniffer.Ipv6Check("fe80::1"));
            Assert.False(P4_NetworkSniffer.Ipv6Check("fe80:0000:0000:0000:0000:0000:00001:001"));
            Assert.False(P4_NetworkSniffer.Ipv6Check("fe80:0000:0000:0000:0000:0000:0000:zzzz"));
        }

        [Fact]
        public void PayloadSplitsIntoPdusUntilTheRestIsTooShort()
        {
            Assert.Equal(0, P3_ArxmlParser.loadArxml(Ui.Arxml));
            // The appended text is PDU 512 declaring nine bytes with only AABB following, so
            // splitting stops there and only PDU 256 with 4 bytes of 0BB85A32 comes out.
            var parsed = new ParsedData(P4_NetworkManager.getParsedDataFromHex(Hex(Ui.Payload((256, "0BB85A32"))) + "0000020000000009AABB"));
            Assert.Equal("256:4:0BB85A32", string.Join(",", parsed.PARSED_DATA.Select(p => p.PDU_ID + ":" + p.PDU_LEN + ":" + p.PDU_DATA)));
            // The N/A text, as grids show an absent payload, gives no PDUs.
            Assert.Empty(new ParsedData(P4_NetworkManager.getParsedDataFromHex("N/A")).PARSED_DATA);
            // A PDU shorter than its signals gives its whole data, as ParsingJob cuts it.
            var signal = new EthernetMessages(P3_ArxmlParser.arxmlQuerry(Hex(Ui.Payload((512, "0050"))))).msgs[0].pdus[0].signals[1];
            Assert.Equal("0050", signal.DATA);
            // A path with no file makes loadArxml give a nonzero result.
            Assert.NotEqual(0, P3_ArxmlParser.loadArxml("missing.arxml"));
        }
    }
}
