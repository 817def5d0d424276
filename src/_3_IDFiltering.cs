/*
 * Sets up the base analyser window for filtering by PDU ID and seeds the shared
 * ProgramConfigData.filters list from the first program parameter. Sniffing starts only when that
 * parameter converts to an int. IDs typed into the text box later are appended to the same list.
 */
namespace AutoEthernetAnalyser
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    using System.Windows.Forms.DataVisualization.Charting;
    using System.Net.Sockets;

    public class _3_IDFiltering : _0_MainWindowTemplate
    {
        private System.ComponentModel.IContainer components = null;

        public _3_IDFiltering()
        {
            this.InitNewWindow();
            this.InitializeComponent();

            // The list is cleared first so IDs from an earlier window are not carried into this
            // one.
            ProgramConfigData.filters.Clear();
            if (Conversions.ConvertObjectToInt(ProgramConfigData.GetParam(0), out int pduId))
            {
                ProgramConfigData.filters.Add(pduId);
                this.StartSniffing();
            }
        }

        /// <summary>
        /// Sniffing is stopped only when the window is finalized; Dispose does not stop it.
        /// </summary>
        ~_3_IDFiltering()
        {
            this.StopSniffing();
        }

        protected override void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        protected override void button1_Click(object sender, EventArgs e)
        {
            // Text that does not convert to an int is ignored without a message.
            if (Conversions.ConvertObjectToInt(this.textBox1.Text, out int newPduId))
            {
                ProgramConfigData.filters.Add(newPduId);
            }
        }

        private void InitNewWindow()
        {
            this.Name = "IdFiltering";
            this.Text = "Anylyser filter due to ID";


            this.textBox1.Show();

            this.label1.Text = "PDU ID";
            this.label1.Show();

            this.button1.Text = "Add PDU ID";
            this.button1.Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {

        }
    }
}
