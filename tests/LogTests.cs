/*
 * Checks that captures and logs load into the log interpreter window and that their rows decode
 * against the description. It also checks saving grids as pcap, blf, txt and csv and loading them
 * back. Real captures come from tcpdump listening on lo while Ui.Send sends datagrams from port
 * 50000 to 30490, and tcpdump also reads a saved pcap back. Loaded packet rows hold the raw
 * payload in column 13, and after ReinterpretDataGridView the grid holds one row per signal
 * instead. Ui.Boxes must stay empty wherever no error is expected.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoEthernetAnalyser.Tests
{
    public class LogTests
    {
        private const string Loopback = "0000:0000:0000:0000:0000:0000:0000:0001";

        /// <summary>A .pcap of datagrams written by tcpdump on lo.</summary>
        private static string TcpdumpLog(params byte[][] payloads)
        {
            // Resolved in the test directory that Ui sets as current, and overwritten by each
            // call.
            string path = Path.GetFullPath("tcpdump.pcap");
            // -U writes each packet as it arrives, and -c stops tcpdump after as many packets as
            // there are payloads, so its exit shows that all were captured. The port filter keeps
            // other loopback traffic out.
            Process tcpdump = Process.Start(new ProcessStartInfo("tcpdump", "-i lo -U -w " + path + " -c " + payloads.Length + " udp port 30490") { UseShellExecute = false, RedirectStandardError = true });
            // Gives tcpdump time to start listening; datagrams sent before then would be missed
            // and WaitForExit would time out.
            Ui.Wait(1000);
            Ui.Send(payloads);
            Assert.True(tcpdump.WaitForExit(5000));
            return path;
        }

        [Fact]
        public void InterpretsALoadedPcapAndSavesTheDecodedRows()
        {
            Ui.Run(() =>
            {
                string log = TcpdumpLog(Ui.Payload((256, "0BB85A32")), Ui.Payload((512, "005030")));
                var window = (_7_LogInterpreter)Ui.Open(ProgramConfigData.WINDOWS.LOG_INT_WINDOW);
                window.LoadLog(log);
                // Each loaded row shows the whole payload: 00000100 is id 256, 00000004 the
                // length, then the four data bytes.
                Assert.Equal(new[] { "00000100000000040BB85A32", "0000020000000003005030" }, Ui.Rows(window.dataGridView1).Select(r => r[13]));
                Assert.True(P3_ArxmlParser.ReinterpretDataGridView(window.dataGridView1));
                var rows = Ui.Rows(window.dataGridView1);
                Assert.Equal(new[] { "EngineSpeed", "EngineTemperature", "ThrottlePosition", "VehicleSpeed", "Gear" }, rows.Select(r => r[9]));
                // Column 10 starts again at 0 for each PDU: 0, 16, 24 for the three signals of 256
                // and 0, 16 for the two of 512.
                Assert.Equal(new[] { "0", "16", "24", "0", "16" }, rows.Select(r => r[10]));
                Assert.Equal(new[] { "0BB8", "5A", "32", "0050", "03" }, rows.Select(r => r[13]));
                Assert.All(rows, r => Assert.Equal(new[] { Loopback, Loopback, "50000", "30490" }, r.Skip(2).Take(4)));

                // The decoded rows share packet numbers and carry no raw packet, so they add no frame.
                foreach (string extension in new[] { "pcap", "blf" })
                {
                    window.SaveTable(Path.GetFullPath("decoded." + extension));
                }
                foreach (string extension in new[] { "pcap", "blf" })
                {
                    window.LoadLog("decoded." + extension);
                    Assert.Empty(Ui.Rows(window.dataGridView1));
                }
                // None of the saves and loads above raised a message box.
                Assert.Empty(Ui.Boxes);

                // A row with a payload but no PDU id and no addresses is decoded from the payload.
                File.WriteAllText("payload.txt", "[row=0]   7" + string.Concat(Enumerable.Repeat("   N/A", 12)) + "   00000100000000040BB85A32");
                window.LoadLog("payload.txt");
                Assert.True(P3_ArxmlParser.ReinterpretDataGridView(window.dataGridView1));
                // Every decoded row keeps the 7 from column 0.
                Assert.Equal(new[] { "7:EngineSpeed:0BB8", "7:EngineTemperature:5A", "7:ThrottlePosition:32" }, Ui.Rows(window.dataGridView1).Select(r => r[0] + ":" + r[9] + ":" + r[13]));
            });
        }

        [Fact]
        public void SavedCaptureLoadsAgainInEachFormat()
        {
            Ui.Run(() =>
            {
                // The IPv6 filter window is opened with ::1 as both parameters, so it shows the
                // datagrams Ui.Send sends on lo.
                var capture = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.IPV6_FILT_WINDOW, Loopback, Loopback);
                Ui.Send(Ui.Payload((256, "0BB85A32")), Ui.Payload((256, "0FA05A33"), (512, "005030")));
                // Eight rows: three signals for the first datagram, then three for PDU 256 and two
                // for PDU 512 in the second.
                Assert.True(Ui.Pump(() => Ui.Rows(capture.dataGridView1).Count == 8));
                capture.dataGridView1.Rows[0].Cells[6].Value = "{EngineData}"; // as a user may type it
                var captured = Ui.Rows(capture.dataGridView1);
                foreach (string extension in new[] { "pcap", "blf", "txt", "csv" })
                {
                    capture.SaveTable(Path.GetFullPath("saved." + extension));
                }
                // Saving under a directory that is absent fails. Exactly one box is expected, and
                // its caption is the text before the first colon.
                capture.SaveTable("/missing/saved.pcap");
                Assert.Equal("Cannot save file", Assert.Single(Ui.Boxes).Split(':')[0]);
                capture.Close();

                Process tcpdump = Process.Start(new ProcessStartInfo("tcpdump", "-nr saved.pcap") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                // tcpdump prints one line per datagram, so two lines are expected even though the
                // grid held eight rows.
                Assert.Equal(2, tcpdump.StandardOutput.ReadToEnd().Split('\n').Count(line => line.Contains("IP6 ::1.50000 > ::1.30490")));

                var window = (_7_LogInterpreter)Ui.Open(ProgramConfigData.WINDOWS.LOG_INT_WINDOW);
                foreach (string extension in new[] { "pcap", "blf" })
                {
                    window.LoadLog("saved." + extension);
                    var packets = Ui.Rows(window.dataGridView1);
                    // Column 14 is expected to repeat per datagram, so the eight captured rows
                    // give two distinct values, one per loaded packet.
                    Assert.Equal(captured.Select(r => r[14]).Distinct(), packets.Select(r => r[14]));
                    // The second datagram's payload is both PDUs end to end: 256 with length 4,
                    // then 512 with length 3.
                    Assert.Equal(new[] { "00000100000000040BB85A32", "00000100000000040FA05A330000020000000003005030" }, packets.Select(r => r[13]));
                    Assert.All(packets, r => Assert.Equal(new[] { Loopback, Loopback, "50000", "30490" }, r.Skip(2).Take(4)));
                }
                foreach (string extension in new[] { "txt", "csv" })
                {
                    window.LoadLog("saved." + extension);
                    // Text formats keep every row, so the first 14 columns of all eight rows,
                    // including the typed {EngineData} cell, come back unchanged.
                    Assert.Equal(captured.Select(r => r.Take(14)), Ui.Rows(window.dataGridView1).Take(8).Select(r => r.Take(14)));
                }
            });
        }

        [Fact]
        public void FileThatIsNotALogGivesAnErrorAndLeavesTheGrid()
        {
            Ui.Run(() =>
            {
                var window = (_7_LogInterpreter)Ui.Open(ProgramConfigData.WINDOWS.LOG_INT_WINDOW);
                // A real capture is loaded first so the grid has rows that the failed loads must
                // leave as they are.
                window.LoadLog(TcpdumpLog(Ui.Payload((256, "0BB85A32"))));
                var before = Ui.Rows(window.dataGridView1);
                File.WriteAllText("notalog.pcap", "not a capture");
                File.WriteAllText("notalog.blf", "not a capture");
                File.WriteAllText("notalog.txt", "not a log");
                foreach (string file in new[] { "notalog.pcap", "notalog.blf", "notalog.txt", "missing.csv" })
                {
                    window.LoadLog(file);
                }
                // Each of the four files gives one Cannot load file box: three whose contents are
                // not logs, and one path with no file.
                Assert.Equal(4, Ui.Boxes.Count(box => box.StartsWith("Cannot load file")));
                Assert.Equal(before, Ui.Rows(window.dataGridView1));
            });
        }
    }
}
