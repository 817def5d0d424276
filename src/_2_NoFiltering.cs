namespace AutoEthernetAnalyser
{
    /// <summary>
    /// Captures every packet on the chosen connection.
    /// </summary>
    public class _2_NoFiltering : _0_MainWindowTemplate
    {
        public _2_NoFiltering()
        {
            this.Name = "NoFiltering";
            this.Text = "Analyser without filter";
            this.StartSniffing();
        }
    }
}
