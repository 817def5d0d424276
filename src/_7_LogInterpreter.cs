/*
 * Load lets the user pick a file and checks, by its extension, that the text looks like a saved
 * table. Only then does it clear the grid and fill it with the P5_MyLittleExcel reader for that
 * format. Pcap and BLF files are first turned into text by P4_NetworkManager. Interpret hands the
 * grid as it stands to P3_ArxmlParser.
 */
namespace AutoEthernetAnalyser
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Loads a log (.txt, .csv, .pcap, .blf) into the grid and decodes it again against the ARXML.
    /// </summary>
    public class _7_LogInterpreter : _0_MainWindowTemplate
    {
        public _7_LogInterpreter()
        {
            this.Name = "LogInterpreter";
            this.Text = "Log interpreter";
            Button loadButton = new Button { Text = "Load", AutoSize = true };
            loadButton.Click += this.loadButton_Click;
            Button interpretButton = new Button { Text = "Interpret", AutoSize = true };
            // Unlike StartSniffing, this does not call LoadArxml first.
            interpretButton.Click += (s, e) => P3_ArxmlParser.ReinterpretDataGridView(this.dataGridView1);
            this.toolBar.Controls.Add(loadButton);
            this.toolBar.Controls.Add(interpretButton);
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Logs|*.txt;*.csv;*.pcap;*.blf" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.LoadLog(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Replaces the table with the log; a file that is not such a log leaves it as it was.
        /// </summary>
        internal void LoadLog(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Any other extension is read as plain text; a path that names no file gives "", which
            // fails each check below.
            string text = extension == ".pcap" ? P4_NetworkManager.loadPcap(path)
                : extension == ".blf" ? P4_NetworkManager.loadBlf(path)
                : File.Exists(path) ? File.ReadAllText(path) : "";
            // For .csv, the header line must have as many ';'-separated fields as the grid has
            // columns: the 15 headers need 14 semicolons, and 14 fields are refused. Any extension
            // other than .txt or .csv is held to the "<PACKETS" prefix.
            bool isLog = extension == ".txt" ? text.StartsWith("[row=")
                : extension == ".csv" ? text.Split('\n')[0].Split(';').Length == this.dataGridView1.ColumnCount
                : text.StartsWith("<PACKETS");
            if (!isLog)
            {
                P6_Errors.showErr("Cannot load file", "ERROR! " + path + " is not a log that can be loaded.");
                return;
            }
            P5_MyLittleExcel.DeleteTable(this.dataGridView1);
            if (extension == ".txt")
            {
                P5_MyLittleExcel.TxtDataToTable(this.dataGridView1, text);
            }
            else if (extension == ".csv")
            {
                P5_MyLittleExcel.CsvDataToTable(this.dataGridView1, text);
            }
            else
            {
                // Pcap and BLF share one reader, as both pass the same "<PACKETS" check.
                P5_MyLittleExcel.BlfOrPcapDataToTable(this.dataGridView1, text);
            }
        }
    }
}
