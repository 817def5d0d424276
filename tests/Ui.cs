/*
 * Provides the harness all the test classes share. It runs each test on one STA background thread
 * that owns every form, closes message boxes as they appear and sends datagrams on the IPv6
 * loopback. Run queues a test to that thread, builds and shows a fresh main window, then closes
 * all forms and rethrows any exception on the calling thread. Pump and Wait keep that thread's
 * messages handled while a test waits, so timers, form events and invoked work can proceed. Tests
 * cannot run in parallel, since the queue, Boxes and the program's static data are shared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AutoEthernetAnalyser;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AutoEthernetAnalyser.Tests
{
    /// <summary>
    /// Runs each test on one window thread, as the program does, closes the message boxes it
    /// shows (their captions are kept in Boxes) and sends datagrams on the loopback.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Full path of the default description, resolved against the directory the static
        /// constructor sets.
        /// </summary>
        public static readonly string Arxml;
        /// <summary>
        /// Each entry is the caption, a colon and space, then the message text; the list is cleared
        /// at the start of each Run.
        /// </summary>
        public static readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// Actions run one at a time, in the order added, on the window thread.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Ui()
        {
            // Relative file names used by tests, and ARXML/default.arxml, then resolve next to the
            // test assembly.
            Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(typeof(Ui).Assembly.Location);
            Arxml = System.IO.Path.GetFullPath("ARXML/default.arxml");
            // The loop blocks while the queue is empty and never ends, so this thread serves every
            // test. As a background thread, it does not keep the process alive.
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            // Windows Forms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action test)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                Boxes.Clear();
                // A Windows Forms timer ticks on this thread even while a message box runs its own
                // modal loop, so boxes get closed and the test can go on.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
                closer.Tick += (s, e) => CloseBoxes();
                closer.Start();
                try
                {
                    // Set before the main window is built so it starts with the default
                    // description.
                    ProgramConfigData.xmlPath = Arxml;
                    ProgramConfigData.mainWindow = new _1_MainWindow();
                    ProgramConfigData.mainWindow.Show();
                    test();
                }
                catch (Exception e)
                {
                    // Kept so it can be rethrown on the calling thread once the forms are closed.
                    error = e;
                }
                finally
                {
                    try
                    {
                        // OrderBy puts the main window last, since false sorts before true; the
                        // list is copied because closing changes OpenForms.
                        foreach (Form form in Application.OpenForms.Cast<Form>().OrderBy(f => f is _1_MainWindow).ToList())
                        {
                            form.Close();
                        }
                    }
                    finally
                    {
                        closer.Dispose();
                        // Placed in the inner finally so the caller is released even if a close
                        // throws.
                        done.Set();
                    }
                }
            });
            // A test that blocks the window thread fails after two minutes instead of hanging the
            // run.
            if (!done.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The test did not end.");
            }
            if (error != null)
            {
                // Rethrows with the original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void CloseBoxes()
        {
            // Message boxes are found by the type name MessageBoxForm, and their text is read from
            // its private msgbox_text field. If that field is absent, the entry ends after the
            // separator.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                lock (Boxes)
                {
                    Boxes.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(form));
                }
                // The close is posted to the message queue rather than run inside the tick
                // handler.
                form.BeginInvoke((Action)form.Close);
            }
        }

        /// <summary>Handles this thread's messages until the condition holds or time runs out.</summary>
        public static bool Pump(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before each round of DoEvents and a 10 ms sleep, and once
            // more at the end. The result is whether it finally held, e.g. false after 5000 ms by
            // default.
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        public static void Wait(int milliseconds)
        {
            // The condition never holds, so this handles messages for the full time and its result
            // is ignored.
            Pump(() => false, milliseconds);
        }

        /// <summary>Opens a window from the main window, on lo, as a user does.</summary>
        public static Form Open(ProgramConfigData.WINDOWS window, string parameter0 = "", string parameter1 = "")
        {
            _1_MainWindow main = ProgramConfigData.mainWindow;
            // Chooses the lo entry, so windows open on the loopback device.
            main.connectionsList.SelectedIndex = main.connectionsList.Items.Cast<string>().ToList().FindIndex(item => item.StartsWith("lo "));
            main.arxmlPathBox.Text = Arxml;
            // The window list is indexed from NO_FILT_WINDOW, e.g. NO_FILT_WINDOW itself is index
            // 0.
            main.windowBox.SelectedIndex = (int)window - (int)ProgramConfigData.WINDOWS.NO_FILT_WINDOW;
            main.param0Box.Text = parameter0;
            main.param1Box.Text = parameter1;
            main.openButton.PerformClick();
            Wait(1000); // capture opens its device in the background
            // OpenForms keeps opening order, so the last visible form other than the main window
            // and message boxes is the one just opened.
            return Application.OpenForms.Cast<Form>().Last(f => f.Visible && f != main && f.GetType().Name != "MessageBoxForm");
        }

        /// <summary>A payload of socket-adaptor PDUs: header id, then data.</summary>
        public static byte[] Payload(params (uint id, string hex)[] pdus)
        {
            List<byte> bytes = new List<byte>();
            foreach (var (id, hex) in pdus)
            {
                // Two hex digits per byte; an odd final digit is dropped, and an empty string
                // gives a PDU of length 0.
                byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
                // Id and length are four bytes each in network order, so (256, "0BB85A32") gives
                // 00 00 01 00, 00 00 00 04, then 0B B8 5A 32.
                bytes.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)id)));
                bytes.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)));
                bytes.AddRange(data);
            }
            return bytes.ToArray();
        }

        /// <summary>Sends datagrams from [::1]:50000 to [::1]:30490, where a socket receives them.</summary>
        public static void Send(params byte[][] payloads)
        {
            // Binding port 30490 gives the datagrams a receiver. The client is bound to 50000 so
            // the source port is the 50000 that tests expect in column 4.
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, 30490)))
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, 50000)))
            {
                foreach (byte[] payload in payloads)
                {
                    client.Send(payload, payload.Length, new IPEndPoint(IPAddress.IPv6Loopback, 30490));
                    // Spaces the datagrams 100 ms apart while still handling this thread's
                    // messages.
                    Wait(100);
                }
            }
        }

        /// <summary>Sends the payload to [::1]:30490 count times at once, and lets the parsers take them
        /// while this thread handles no rows.</summary>
        public static void Burst(byte[] payload, int count)
        {
            // An unbound client, so the system picks the source port rather than 50000.
            using (UdpClient client = new UdpClient(AddressFamily.InterNetworkV6))
            {
                for (int i = 0; i < count; i++)
                {
                    client.Send(payload, payload.Length, new IPEndPoint(IPAddress.IPv6Loopback, 30490));
                }
            }
            // Thread.Sleep rather than Wait, so no messages are handled during the pause.
            Thread.Sleep(100);
        }

        /// <summary>Sets the number of parsing threads that the next capture starts, as on a machine
        /// with more cores, and gives the former number.</summary>
        public static int Parsers(int count)
        {
            // Reads and writes the private static arxmlThreadsCount by reflection; the returned
            // value lets a caller restore it.
            var field = typeof(P4_NetworkSniffer).GetField("arxmlThreadsCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int former = (int)field.GetValue(null);
            field.SetValue(null, count);
            return former;
        }

        public static List<List<string>> Rows(DataGridView grid)
        {
            // Skips the grid's new-row line and rows whose first cell is empty; cell values become
            // strings, and null stays null.
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && r.Cells[0].Value != null)
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToList()).ToList();
        }
    }
}
