/*
 * Runs each capture window on live traffic and checks the rows of its grid. Column indices follow
 * the template's headers: r[0] is No., r[6] the PDU name, r[7] the PDU ID, r[9] the signal and
 * r[13] the data. The tests cover unfiltered capture over IPv6 and IPv4, ID, IPv6 and signal
 * filters, bad parameters and restarting capture after stopped ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace AutoEthernetAnalyser.Tests
{
    /// <summary>Capture on lo (root), with datagrams from [::1]:50000 to [::1]:30490.</summary>
    public class CaptureTests
    {
        /// <summary>
        /// The expanded form of ::1, which is how the grid shows IPv6 addresses; the short form is
        /// refused by the IPv6 window.
        /// </summary>
        private const string Loopback = "0000:0000:0000:0000:0000:0000:0000:0001";
        private static readonly byte[] Engine = Ui.Payload((256, "0BB85A32"));
        /// <summary>
        /// PDU 256 with 4 data bytes and PDU 512 with 3; the tests expect three signal rows from
        /// the first and two from the second.
        /// </summary>
        private static readonly byte[] Both = Ui.Payload((256, "0BB85A32"), (512, "005030"));

        /// <summary>Decoded rows (with a PDU name) of the window's grid.</summary>
        private static List<List<string>> Decoded(_0_MainWindowTemplate window, int count)
        {
            // Decoded rows are those whose PDU name column (index 6) is not "N/A".
            Ui.Pump(() => Ui.Rows(window.dataGridView1).Count(r => r[6] != "N/A") >= count);
            Ui.Wait(300);
            // The list is read again after Wait rather than taken from the condition, so it may
            // hold more than count rows.
            return Ui.Rows(window.dataGridView1).Where(r => r[6] != "N/A").ToList();
        }

        [Fact]
        public void NoFilterShowsEveryDatagramAsNumberedSignalRows()
        {
            Ui.Run(() =>
            {
                var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.NO_FILT_WINDOW);
                Ui.Send(Both);
                var rows = Decoded(window, 5);
                Assert.Equal(new[] { "EngineSpeed", "EngineTemperature", "ThrottlePosition", "VehicleSpeed", "Gear" }, rows.Select(r => r[9]));
                // All five rows carry one number, that of the single datagram holding both PDUs.
                Assert.Single(rows.Select(r => r[0]).Distinct());
                // Seconds with exactly six decimals, such as "12.345678".
                Assert.Matches(@"^\d+\.\d{6}$", rows[0][1]);
                // Source through Data; EngineSpeed starts at bit 0 and is 16 bits long, so its
                // data is the first two payload bytes, "0BB8".
                Assert.Equal(new[] { Loopback, Loopback, "50000", "30490", "EngineData", "256", "4", "EngineSpeed", "0", "16", "rpm", "0BB8" }, rows[0].Skip(2).Take(12));
                // 28 hex digits are 14 bytes: two all-zero six-byte MAC addresses, as on loopback,
                // then EtherType 86DD, which is IPv6.
                Assert.StartsWith("00000000000000000000000086DD", rows[0][14]);

                // An IPv4 datagram puts its dotted addresses in the same columns.
                using (var client = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 50000)))
                {
                    client.Send(Engine, Engine.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 30490));
                }
                // 8 is the 5 rows from Both plus the 3 signals of this IPv4 EngineData datagram,
                // whose rows come last.
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.1", "50000", "30490", "EngineData" }, Decoded(window, 8).Last().Skip(2).Take(5));
            });
        }

        [Fact]
        public void IdFilterShowsOnlyItsIdsAndTakesMoreFromTheButton()
        {
            Ui.Run(() =>
            {
                var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.ID_FILT_WINDOW, "256");
                Ui.Send(Both);
                // Three rows are the three signals of PDU 256; PDU 512 from the same datagram is
                // left out.
                Assert.Equal(new[] { "256" }, Decoded(window, 3).Select(r => r[7]).Distinct());
                window.textBox1.Text = "512";
                window.button1.PerformClick();
                Ui.Send(Ui.Payload((512, "007830")));
                // 5 is the earlier 3 plus 2 from PDU 512, which the id added by the button now
                // lets through.
                Assert.Equal(new[] { "0078", "03" }, Decoded(window, 5).Where(r => r[7] == "512").Select(r => r[13]));
            });
        }

        [Fact]
        public void CaptureStoppedWhileParsersHoldDatagramsStartsAgain()
        {
            Ui.Run(() =>
            {
                // Three parsers, as on a machine with seven cores: closing stops two of them while
                // they wait their turn, and the next capture must not wait on them.
                int parsers = Ui.Parsers(3);
                try
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Form busy = Ui.Open(ProgramConfigData.WINDOWS.ID_FILT_WINDOW, "256");
                        Ui.Burst(Engine, 20);
                        busy.Close();
                        // Each close brings the main window back, through the template's
                        // OnFormClosed.
                        Assert.True(ProgramConfigData.mainWindow.Visible);
                    }
                    var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.ID_FILT_WINDOW, "256");
                    Ui.Send(Engine);
                    // The fresh capture numbers from 1, so no datagram sent to the closed windows
                    // shows here; the three "1"s are the three signals of one datagram.
                    Assert.Equal(new[] { "1", "1", "1" }, Decoded(window, 3).Select(r => r[0]));
                }
                finally
                {
                    // Passes back the value that the first call returned, even when an assertion
                    // fails.
                    Ui.Parsers(parsers);
                }
            });
        }

        [Fact]
        public void IdFilterWithoutANumberGivesAnErrorAndNoCapture()
        {
            Ui.Run(() =>
            {
                var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.ID_FILT_WINDOW, "x");
                Ui.Send(Both);
                // Decoded asks for one row, but the test expects none, and exactly one message box
                // that quotes the parameter.
                Assert.Empty(Decoded(window, 1));
                Assert.StartsWith("ERROR: Inserted number (\"x\")", Assert.Single(Ui.Boxes));
            });
        }

        [Fact]
        public void Ipv6FilterShowsOnlyPacketsBetweenItsAddresses()
        {
            Ui.Run(() =>
            {
                // An upper-case source still matches, as the window lower-cases both parameters.
                var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.IPV6_FILT_WINDOW, Loopback.ToUpper(), Loopback);
                Ui.Send(Engine);
                // Counts every row, not only decoded ones, and the next line checks every row.
                Ui.Pump(() => Ui.Rows(window.dataGridView1).Count >= 3);
                Assert.All(Ui.Rows(window.dataGridView1), r => Assert.Equal(new[] { Loopback, Loopback }, r.Skip(2).Take(2)));
                window.Close();

                // An empty source filters nothing, so destination ::2 alone keeps the loopback
                // datagram out.
                window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.IPV6_FILT_WINDOW, "", "0000:0000:0000:0000:0000:0000:0000:0002");
                Ui.Send(Engine);
                Assert.Empty(Decoded(window, 1));
                window.Close();

                // Only parameter 0 is given, in short form; it is refused with exactly one message
                // box.
                Ui.Open(ProgramConfigData.WINDOWS.IPV6_FILT_WINDOW, "::1");
                Assert.True(Ui.Pump(() => Ui.Boxes.Count == 1));
                Assert.StartsWith("Wrong IPv6 address: ERROR! Inserted IPv6 must have 7x ':'", Ui.Boxes[0]);
            });
        }

        [Fact]
        public void SignalFilterShowsTheNamedSignalWithEachNewValue()
        {
            Ui.Run(() =>
            {
                var window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.SIG_FILT_WINDOW, "EngineSpeed");
                Ui.Send(Both);
                Decoded(window, 1);
                Ui.Send(Ui.Payload((256, "0FA05A32")));
                var rows = Decoded(window, 2);
                Assert.Equal(new[] { "EngineSpeed", "EngineSpeed" }, rows.Select(r => r[9]));
                Assert.Equal(new[] { "0BB8", "0FA0" }, rows.Select(r => r[13]));
                // One row from each datagram, numbered per datagram: 1, then 2.
                Assert.Equal(new[] { "1", "2" }, rows.Select(r => r[0]));
                window.Close();

                // A PDU without signals is passed over, and the named signal after it still shows.
                File.WriteAllText("nosignals.arxml", new Regex("<I-SIGNAL-TO-PDU-MAPPINGS>.*?</I-SIGNAL-TO-PDU-MAPPINGS>", RegexOptions.Singleline).Replace(File.ReadAllText(Ui.Arxml), "", 1));
                // Replace with count 1 above removes only the first mapping block in the ARXML,
                // and the copy is written to the working directory.
                window = (_0_MainWindowTemplate)Ui.Open(ProgramConfigData.WINDOWS.SIG_FILT_WINDOW, "VehicleSpeed");
                // The edited copy is loaded after the window has opened, and loading it must
                // return 0.
                Assert.Equal(0, P3_ArxmlParser.loadArxml(Path.GetFullPath("nosignals.arxml")));
                Ui.Send(Both);
                // Picks the Signal (9) and Data (13) columns; Single expects exactly one decoded
                // row.
                Assert.Equal(new[] { "VehicleSpeed", "0050" }, Decoded(window, 1).Single().Where((c, i) => i == 9 || i == 13));
            });
        }
    }
}
