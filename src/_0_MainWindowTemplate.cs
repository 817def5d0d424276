namespace AutoEthernetAnalyser
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Base of the grid windows: the 15-column packet table, a tool bar with textBox1, label1 and
    /// button1 (hidden until a window shows them) and Save, and the capture of this window.
    /// </summary>
    public class _0_MainWindowTemplate : Form
    {
        protected internal DataGridView dataGridView1;
        protected internal TextBox textBox1;
        protected internal Label label1;
        protected internal Button button1;
        private Button saveButton;
        protected internal FlowLayoutPanel toolBar;

        private readonly P4_NetworkSniffer sniffer = new P4_NetworkSniffer();

        public _0_MainWindowTemplate()
        {
            this.InitializeComponent();
        }

        protected virtual void button1_Click(object sender, EventArgs e)
        {
        }

        protected virtual void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Loads the ARXML, then captures on the chosen connection into dataGridView1.
        /// </summary>
        public void StartSniffing()
        {
            if (LoadArxml())
            {
                sniffer.StartSniffer(ProgramConfigData.actualConnection[0], dataGridView1);
            }
        }

        public void StopSniffing()
        {
            StopSniffer(sniffer);
        }

        /// <summary>
        /// KillSniffer joins the parsing threads, which may be waiting for this window's thread to
        /// append a row, so that thread keeps handling its messages until the kill is done.
        /// </summary>
        internal static void StopSniffer(P4_NetworkSniffer sniffer)
        {
            Thread killer = new Thread(sniffer.KillSniffer);
            killer.Start();
            while (!killer.Join(10))
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// True when xmlPath names a file; otherwise the user picks one, and false means cancelled.
        /// </summary>
        public static bool UpdateArxmlPath()
        {
            return File.Exists(ProgramConfigData.xmlPath) || PickArxmlPath();
        }

        internal static bool PickArxmlPath()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "ARXML|*.arxml;*.xml|All files|*.*" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                ProgramConfigData.xmlPath = dialog.FileName;
                return true;
            }
        }

        internal static bool LoadArxml()
        {
            if (!UpdateArxmlPath())
            {
                return false;
            }
            if (P3_ArxmlParser.loadArxml(ProgramConfigData.xmlPath) != 0)
            {
                P6_Errors.showErr(P6_Errors.ARXML_LOAD_ERROR[1], P6_Errors.ARXML_LOAD_ERROR[0]);
                return false;
            }
            return true;
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Text|*.txt|CSV|*.csv|Pcap|*.pcap|BLF|*.blf" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SaveTable(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Writes the table by the file's extension: .csv, .pcap and .blf, and text otherwise.
        /// </summary>
        internal void SaveTable(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".pcap" || extension == ".blf")
            {
                P5_MyLittleExcel.GetRoughPackets(dataGridView1, out int packetsCount, out string packets);
                int result = extension == ".pcap" ? P4_NetworkManager.savePcap(packets, packetsCount, path) : P4_NetworkManager.saveBlf(packets, packetsCount, path);
                if (result != 0)
                {
                    P6_Errors.showErr("Cannot save file", "ERROR! Problem while saving " + path + ".");
                }
            }
            else if (extension == ".csv")
            {
                File.WriteAllText(path, P5_MyLittleExcel.AllDataToCsv(dataGridView1).ToString());
            }
            else
            {
                P5_MyLittleExcel.GetAllTableData(dataGridView1, out var tableData);
                File.WriteAllText(path, P5_MyLittleExcel.AllDataToString(tableData));
            }
        }

        /// <summary>
        /// Capture stops while the grid still takes the rows in flight; CloseWindow then disposes
        /// the window.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            this.StopSniffing();
            ProgramConfigData.CloseWindow(ProgramConfigData.newWindowType);
            ProgramConfigData.OpenWindow((ushort)ProgramConfigData.WINDOWS.MAIN_WINDOW);
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView();
            this.textBox1 = new TextBox();
            this.label1 = new Label();
            this.button1 = new Button();
            this.saveButton = new Button();
            this.toolBar = new FlowLayoutPanel();

            string[] headers = { "No.", "Time", "Source", "Destination", "Source port", "Destination port", "PDU name", "PDU ID", "PDU length", "Signal", "Start bit", "Length", "Unit", "Data", "Raw packet" };
            foreach (string header in headers)
            {
                this.dataGridView1.Columns.Add(header.Replace(" ", ""), header);
            }
            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.CellContentClick += (s, e) => this.dataGridView1_CellContentClick(s, e);

            this.label1.AutoSize = true;
            this.label1.Margin = new Padding(3, 8, 3, 3);
            this.label1.Visible = false;
            this.textBox1.Width = 200;
            this.textBox1.Visible = false;
            this.button1.AutoSize = true;
            this.button1.Visible = false;
            this.button1.Click += (s, e) => this.button1_Click(s, e);
            this.saveButton.Text = "Save";
            this.saveButton.AutoSize = true;
            this.saveButton.Click += this.saveButton_Click;

            this.toolBar.Dock = DockStyle.Top;
            this.toolBar.Height = 34;
            this.toolBar.Controls.AddRange(new Control[] { this.label1, this.textBox1, this.button1, this.saveButton });

            this.ClientSize = new System.Drawing.Size(1100, 600);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.toolBar);
        }
    }
}
