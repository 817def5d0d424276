using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoEthernetAnalyser.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void ListsThisMachinesDevicesWithTheirAddresses()
        {
            Ui.Run(() =>
            {
                var items = ProgramConfigData.mainWindow.connectionsList.Items.Cast<string>().ToList();
                // Each entry is expected to start with the device name and a space and to contain
                // its addresses.
                Assert.Contains(items, item => item.StartsWith("lo ") && item.Contains("127.0.0.1") && item.Contains("::1"));
                Assert.Contains(items, item => item.StartsWith("eth0 "));
            });
        }

        [Fact]
        public void OpensEachWindowWithItsParametersAndClosingShowsTheMainWindow()
        {
            Ui.Run(() =>
            {
                // Relies on the window values from NO_FILT_WINDOW to SIG_VIEW_WINDOW being
                // consecutive, as Ui.Open also does when it turns them into list indexes.
                for (var window = ProgramConfigData.WINDOWS.NO_FILT_WINDOW; window <= ProgramConfigData.WINDOWS.SIG_VIEW_WINDOW; window++)
                {
                    // Each window gets a parameter of the kind it uses: a PDU id for the id
                    // filter, an IPv6 address for the IPv6 filter, and a signal name for every
                    // other window.
                    string parameter = window == ProgramConfigData.WINDOWS.ID_FILT_WINDOW ? "256"
                        : window == ProgramConfigData.WINDOWS.IPV6_FILT_WINDOW ? "0000:0000:0000:0000:0000:0000:0000:0001" : "EngineSpeed";
                    Form opened = Ui.Open(window, parameter);
                    Assert.False(ProgramConfigData.mainWindow.Visible);
                    Assert.Equal((ushort)window, ProgramConfigData.newWindowType);
                    Assert.Equal(new[] { "lo", "127.0.0.1", "::1", "N/A" }, ProgramConfigData.actualConnection);
                    Assert.Equal(parameter, ProgramConfigData.GetParam(0));
                    Assert.True(Ui.Boxes.Count == 0, window + ": " + string.Join(", ", Ui.Boxes));
                    opened.Close();
                    // Closing is expected to show the main window again; Pump lets the close
                    // events run first.
                    Assert.True(Ui.Pump(() => ProgramConfigData.mainWindow.Visible), window + " did not give the main window back.");
                }
                Assert.Empty(Ui.Boxes);
            });
        }

        [Fact]
        public void KeepsTheChosenConnectionAndArxmlPathInProgramData()
        {
            Ui.Run(() =>
            {
                _1_MainWindow main = ProgramConfigData.mainWindow;
                main.connectionsList.SelectedIndex = main.connectionsList.Items.Cast<string>().ToList().FindIndex(item => item.StartsWith("lo "));
                main.arxmlPathBox.Text = "chosen.arxml";
                // Closing the main window is expected to write the chosen path into the settings
                // file.
                main.Close();
                Assert.Contains("<xmlPath>chosen.arxml</xmlPath>", File.ReadAllText(_1_MainWindow.settingsFile));

                // Clearing the shared data first shows that the new window restores both values
                // from the file, not from memory.
                ProgramConfigData.actualConnection.Clear();
                ProgramConfigData.xmlPath = "";
                _1_MainWindow next = new _1_MainWindow();
                Assert.StartsWith("lo ", (string)next.connectionsList.SelectedItem);
                Assert.Equal("chosen.arxml", next.arxmlPathBox.Text);
                // Deleted so the next main window built by Ui.Run does not start from these
                // choices.
                File.Delete(_1_MainWindow.settingsFile);
                next.Dispose();
            });
        }
    }
}
