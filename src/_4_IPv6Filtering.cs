namespace AutoEthernetAnalyser
{
    using System;

    /// <summary>
    /// Captures packets between the source and destination addresses of parameters 0 and 1. An
    /// empty address filters nothing; a refused one is reported and filters nothing.
    /// </summary>
    public class _4_IPv6Filtering : _0_MainWindowTemplate
    {
        private readonly string srcIp;
        private readonly string dstIp;
        private readonly int srcIsValid;
        private readonly int dstIsValid;

        public _4_IPv6Filtering()
        {
            this.Name = "IPv6Filtering";
            this.Text = "Analyser filter due to IPv6";
            this.srcIp = (ProgramConfigData.GetParam(0) as string ?? "").ToLower();
            this.dstIp = (ProgramConfigData.GetParam(1) as string ?? "").ToLower();
            this.srcIsValid = IsValid(this.srcIp);
            this.dstIsValid = IsValid(this.dstIp);
        }

        private static int IsValid(string ipv6)
        {
            return ipv6.Length > 0 && P4_NetworkSniffer.Ipv6Check(ipv6, true) ? 1 : 0;
        }

        public int getSrcIsValid() { return this.srcIsValid; }
        public int getDstIsValid() { return this.dstIsValid; }
        public string getSrcIp() { return this.srcIp; }
        public string getDstIp() { return this.dstIp; }

        /// <summary>
        /// Capture starts once the window is stored as ProgramConfigData.destFiltering, which the
        /// parsing threads read.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.StartSniffing();
        }
    }
}
