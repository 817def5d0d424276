/*
 * Starts the Windows Forms message loop on a new main window, which is first stored in
 * ProgramConfigData.mainWindow.
 */
namespace AutoEthernetAnalyser
{
    using System;
    using System.Windows.Forms;

    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            ProgramConfigData.mainWindow = new _1_MainWindow();
            Application.Run(ProgramConfigData.mainWindow);
        }
    }
}
