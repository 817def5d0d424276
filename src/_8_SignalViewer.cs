/*
 * A chart window that is not a _0_MainWindowTemplate: it owns its own P4_NetworkSniffer and hands
 * it the chart in place of a grid. The constructor only builds the controls; capture and the
 * stopwatch start when StartSigViewer is called, so elapsed seconds count from that call. Points
 * kept is a user setting in history, written under a lock on the form.
 */
namespace AutoEthernetAnalyser
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    /// <summary>
    /// Charts the value of one signal (parameter 0) against seconds since the start, keeping the
    /// last history points.
    /// </summary>
    public class _8_SignalViewer : Form
    {
        public string selectedSignalName;
        /// <summary>
        /// Started in StartSigViewer, not at construction, so its time starts when capture does.
        /// </summary>
        public Stopwatch sw = new Stopwatch();
        public int history = 100;
        protected internal Chart chart;
        protected internal NumericUpDown historyBox;

        private readonly P4_NetworkSniffer sniffer = new P4_NetworkSniffer();

        public _8_SignalViewer()
        {
            this.selectedSignalName = ProgramConfigData.GetParam(0) as string ?? "";
            this.Name = "SignalViewer";
            this.Text = "Signal viewer: " + this.selectedSignalName;
            this.ClientSize = new System.Drawing.Size(900, 500);

            this.chart = new Chart { Dock = DockStyle.Fill };
            ChartArea area = new ChartArea();
            // Y is fixed to the range 0 to 1, while both X limits stay unset and follow the data.
            area.AxisY.Minimum = 0;
            area.AxisY.Maximum = 1;
            this.chart.ChartAreas.Add(area);
            // Named after the signal, so chart.Series[name] finds it; an absent parameter 0 gives
            // a series named "".
            this.chart.Series.Add(new Series(this.selectedSignalName));

            // The user can keep from 1 to 100000 points; it starts at the field's 100.
            this.historyBox = new NumericUpDown { Minimum = 1, Maximum = 100000, Value = this.history };
            // The new limit is stored under a lock on this form, the object that code holding the
            // same lock shares with this handler.
            this.historyBox.ValueChanged += (s, e) => { lock (this) { this.history = (int)this.historyBox.Value; } };
            FlowLayoutPanel toolBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            toolBar.Controls.Add(new Label { Text = "Points kept", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            toolBar.Controls.Add(this.historyBox);

            this.Controls.Add(this.chart);
            this.Controls.Add(toolBar);
        }

        public void StartSigViewer()
        {
            // A cancelled picker or a failed load means no capture, and the stopwatch stays
            // stopped.
            if (_0_MainWindowTemplate.LoadArxml())
            {
                this.sw.Start();
                // Index 0 is the connection NAME that the main window stored.
                this.sniffer.StartSniffer(ProgramConfigData.actualConnection[0], this.chart);
            }
        }

        public void StopSniffing()
        {
            // Uses the template's stop routine, which keeps this thread handling messages until
            // the kill thread ends.
            _0_MainWindowTemplate.StopSniffer(this.sniffer);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Names SIG_VIEW_WINDOW directly; the template uses newWindowType instead.
            ProgramConfigData.CloseWindow((ushort)ProgramConfigData.WINDOWS.SIG_VIEW_WINDOW);
            ProgramConfigData.OpenWindow((ushort)ProgramConfigData.WINDOWS.MAIN_WINDOW);
        }
    }
}
