/*
 * At construction the window restores saved settings, lists the connections that P4_NetworkManager
 * reports and preselects the saved one. Open copies the selection, the path box and both parameter
 * boxes into ProgramConfigData, then opens the chosen window type and closes this one. Closing the
 * window puts the current choices into ProgramConfigData again before they are serialized to the
 * settings file.
 */
namespace AutoEthernetAnalyser
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    /// <summary>
    /// Chooses the connection, the ARXML path and the window to open with its two parameters.
    /// The connection and path are kept in ProgramData.xml: loaded at start, saved on exit.
    /// </summary>
    public class _1_MainWindow : Form
    {
        /// <summary>
        /// A relative name, so the file is read and written in the current working directory.
        /// </summary>
        public const string settingsFile = "ProgramData.xml";

        protected internal ListBox connectionsList;
        protected internal TextBox arxmlPathBox;
        protected internal ComboBox windowBox;
        protected internal TextBox param0Box;
        protected internal TextBox param1Box;
        protected internal Button openButton;

        /// <summary>
        /// Kept in the same order as connectionsList's items, so one SelectedIndex indexes both.
        /// </summary>
        private List<Connection> connections;

        public _1_MainWindow()
        {
            this.InitializeComponent();
            // With no file, ProgramConfigData keeps its defaults; a file that is not valid
            // P2_ProgramData XML makes Deserialize throw out of this constructor.
            if (File.Exists(settingsFile))
            {
                using (FileStream stream = File.OpenRead(settingsFile))
                {
                    ((P2_ProgramData)new XmlSerializer(typeof(P2_ProgramData)).Deserialize(stream)).Load();
                }
            }
            this.connections = P4_NetworkManager.getAvailableConnections();
            foreach (Connection connection in this.connections)
            {
                this.connectionsList.Items.Add(connection.NAME + "   IPv4: " + connection.IPv4 + "   IPv6: " + connection.IPv6 + "   " + connection.DESCRIPTION);
            }
            // Index 0 of actualConnection is the saved NAME: if it matches the third listed
            // device, chosen is 2; if there is no saved name or no match, chosen is -1.
            int chosen = ProgramConfigData.actualConnection.Count > 0 ? this.connections.FindIndex(c => c.NAME == ProgramConfigData.actualConnection[0]) : -1;
            // Math.Min(0, Count - 1) is 0 for a non-empty list and -1 for an empty one, so the
            // saved device wins, else the first one, else no selection (-1).
            this.connectionsList.SelectedIndex = Math.Max(chosen, Math.Min(0, this.connections.Count - 1));
            this.arxmlPathBox.Text = ProgramConfigData.xmlPath;
        }

        /// <summary>
        /// Stores the chosen connection (NAME, IPv4, IPv6, DESCRIPTION) and the ARXML path.
        /// </summary>
        private void StoreChoice()
        {
            // With nothing selected, the stored connection is left as it was.
            if (this.connectionsList.SelectedIndex >= 0)
            {
                Connection connection = this.connections[this.connectionsList.SelectedIndex];
                ProgramConfigData.actualConnection.Clear();
                // Index 0 (NAME) is what the capture windows pass to StartSniffer and what the
                // constructor matches on.
                ProgramConfigData.actualConnection.AddRange(new[] { connection.NAME, connection.IPv4, connection.IPv6, connection.DESCRIPTION });
            }
            // The typed text is taken as is; a path that names no file makes UpdateArxmlPath show
            // the picker when a capture loads the ARXML.
            ProgramConfigData.xmlPath = this.arxmlPathBox.Text;
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            if (this.connectionsList.SelectedIndex < 0)
            {
                P6_Errors.showErr("No connection", "ERROR! Please choose a connection.");
                return;
            }
            this.StoreChoice();
            ProgramConfigData.ClearParams();
            ProgramConfigData.SetParam(0, this.param0Box.Text);
            ProgramConfigData.SetParam(1, this.param1Box.Text);
            // Combo index 0 gives NO_FILT_WINDOW and index 2 gives NO_FILT_WINDOW + 2, so the
            // combo's items must stay in the order of the WINDOWS values that follow
            // NO_FILT_WINDOW.
            ushort windowType = (ushort)(this.windowBox.SelectedIndex + (ushort)ProgramConfigData.WINDOWS.NO_FILT_WINDOW);
            // The capture template's OnFormClosed closes newWindowType, so it must name the window
            // that opens here.
            ProgramConfigData.newWindowType = windowType;
            ProgramConfigData.oldWindowType = windowType;
            ProgramConfigData.OpenWindow(windowType);
            ProgramConfigData.CloseWindow((ushort)ProgramConfigData.WINDOWS.MAIN_WINDOW);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // PickArxmlPath writes xmlPath itself on OK; cancelling leaves both the path and the
            // box unchanged.
            if (_0_MainWindowTemplate.PickArxmlPath())
            {
                this.arxmlPathBox.Text = ProgramConfigData.xmlPath;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Runs before data.Save, so ProgramConfigData holds the final selection and the typed
            // path when Save is called.
            this.StoreChoice();
            P2_ProgramData data = new P2_ProgramData();
            data.Save();
            // File.Create replaces any existing settings file.
            using (FileStream stream = File.Create(settingsFile))
            {
                new XmlSerializer(typeof(P2_ProgramData)).Serialize(stream, data);
            }
        }

        private void InitializeComponent()
        {
            this.connectionsList = new ListBox { Dock = DockStyle.Fill };
            this.arxmlPathBox = new TextBox { Width = 500 };
            this.windowBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            this.windowBox.Items.AddRange(new object[] { "No filtering", "ID filtering", "IPv6 filtering", "Signal filtering", "Signal dictionary", "Log interpreter", "Signal viewer" });
            this.windowBox.SelectedIndex = 0;
            this.param0Box = new TextBox { Width = 300 };
            this.param1Box = new TextBox { Width = 300 };
            this.openButton = new Button { Text = "Open", AutoSize = true };
            this.openButton.Click += this.openButton_Click;
            Button browseButton = new Button { Text = "Browse...", AutoSize = true };
            browseButton.Click += this.browseButton_Click;

            TableLayoutPanel choices = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 150, ColumnCount = 3 };
            choices.Controls.Add(new Label { Text = "ARXML", AutoSize = true }, 0, 0);
            choices.Controls.Add(this.arxmlPathBox, 1, 0);
            choices.Controls.Add(browseButton, 2, 0);
            choices.Controls.Add(new Label { Text = "Window", AutoSize = true }, 0, 1);
            choices.Controls.Add(this.windowBox, 1, 1);
            choices.Controls.Add(new Label { Text = "Parameter 1", AutoSize = true }, 0, 2);
            choices.Controls.Add(this.param0Box, 1, 2);
            choices.Controls.Add(new Label { Text = "Parameter 2", AutoSize = true }, 0, 3);
            choices.Controls.Add(this.param1Box, 1, 3);
            choices.Controls.Add(this.openButton, 2, 3);

            this.Name = "MainWindow";
            this.Text = "AutoEthernetAnalyser";
            this.ClientSize = new System.Drawing.Size(900, 450);
            this.Controls.Add(this.connectionsList);
            this.Controls.Add(new Label { Text = "Connection", Dock = DockStyle.Top });
            this.Controls.Add(choices);
        }
    }
}
