namespace AutoEthernetAnalyser
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Looks an id up in the ARXML: an Ethernet PDU by its header id goes to the grid, one row
    /// per signal; otherwise a CAN frame by its identifier is shown as text.
    /// </summary>
    public class _6_SignalDictionary : _0_MainWindowTemplate
    {
        protected internal TextBox canInfoBox;

        public _6_SignalDictionary()
        {
            this.Name = "SignalDictionary";
            this.Text = "Signal dictionary";
            this.label1.Text = "PDU or CAN ID";
            this.label1.Show();
            this.textBox1.Show();
            this.button1.Text = "Find";
            this.button1.Show();
            this.canInfoBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Bottom, Height = 200 };
            this.Controls.Add(this.canInfoBox);
        }

        protected override void button1_Click(object sender, EventArgs e)
        {
            if (!Conversions.ConvertObjectToInt(this.textBox1.Text, out int id) || !LoadArxml())
            {
                return;
            }
            string ethernetInfo = P3_ArxmlParser.getEthernetInfo(id);
            if (ethernetInfo != "N/A")
            {
                P3_ArxmlParser.AppendPacketToDataGridView(this.dataGridView1, ethernetInfo);
                return;
            }
            string canInfo = P3_ArxmlParser.getCANinfo(id);
            if (canInfo != "N/A")
            {
                this.canInfoBox.Text = string.Join("\n", new CanMessages(canInfo).msgs).Replace("\n", "\r\n");
                return;
            }
            P6_Errors.showErr("Unknown ID", "ERROR! No PDU or CAN frame with ID " + id + " in " + ProgramConfigData.xmlPath + ".");
        }
    }
}
