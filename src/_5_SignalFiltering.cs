/*
 * Keeps the signal names in the shared ProgramConfigData.filters list, which the constructor
 * empties first so that names from an earlier window are dropped.
 */
namespace AutoEthernetAnalyser
{
    using System;

    /// <summary>
    /// Captures the rows of the named signals: parameter 0 first, more with textBox1 and button1.
    /// Capture starts with the first name.
    /// </summary>
    public class _5_SignalFiltering : _0_MainWindowTemplate
    {
        public _5_SignalFiltering()
        {
            this.Name = "SignalFiltering";
            this.Text = "Analyser filter due to signal name";
            this.label1.Text = "Signal name";
            this.label1.Show();
            this.textBox1.Show();
            this.button1.Text = "Add signal";
            this.button1.Show();

            ProgramConfigData.filters.Clear();
            this.AddFilter(ProgramConfigData.GetParam(0) as string);
        }

        protected override void button1_Click(object sender, EventArgs e)
        {
            this.AddFilter(this.textBox1.Text);
        }

        private void AddFilter(string signalName)
        {
            if (string.IsNullOrEmpty(signalName))
            {
                return;
            }
            ProgramConfigData.filters.Add(signalName);
            // Count is 1 only for the first name added, so later clicks extend the list without
            // starting a second capture; an empty parameter 0 leaves capture waiting for the
            // button.
            if (ProgramConfigData.filters.Count == 1)
            {
                this.StartSniffing();
            }
        }
    }
}
