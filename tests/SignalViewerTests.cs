/*
 * Checks that the signal viewer charts the named signal from datagrams sent on lo. It should add
 * one point per datagram whose PDU carries data and keep as many points as the history setting
 * allows. A signal the description lacks gives an empty series and no message box.
 */
using System.Linq;
using Xunit;

namespace AutoEthernetAnalyser.Tests
{
    public class SignalViewerTests
    {
        [Fact]
        public void ChartsOnePointPerDatagramAndKeepsHistoryPoints()
        {
            Ui.Run(() =>
            {
                var viewer = (_8_SignalViewer)Ui.Open(ProgramConfigData.WINDOWS.SIG_VIEW_WINDOW, "EngineSpeed");
                // Keeps only the newest two points.
                viewer.historyBox.Value = 2;
                // A PDU with no data draws no point, before and after the signal is known.
                Ui.Send(Ui.Payload((256, "")), Ui.Payload((256, "03E85A32")), Ui.Payload((512, "005030"), (256, "07D05A32")), Ui.Payload((256, "")), Ui.Payload((256, "0BB85A32")));
                // Of 1000, 2000 and 3000 (03E8, 07D0, 0BB8), the newest two remain; PDU 512 adds
                // nothing to this series.
                var points = viewer.chart.Series["EngineSpeed"].Points;
                Assert.True(Ui.Pump(() => points.Count == 2 && points[1].YValue == 3000), string.Join(",", points.Select(p => p.YValue)));
                Assert.Equal(2000, points[0].YValue);
                // X values must not fall as points are added, and the last one must lie between
                // 0.5 and 10.
                Assert.InRange(points[0].XValue, 0, points[1].XValue);
                Assert.InRange(points[1].XValue, 0.5, 10);
                viewer.Close();
                Assert.True(ProgramConfigData.mainWindow.Visible);
                // Closing the viewer is expected to stop its stopwatch.
                Assert.False(viewer.sw.IsRunning);
            });
        }

        [Fact]
        public void SignalThatTheDescriptionLacksDrawsNothing()
        {
            Ui.Run(() =>
            {
                var viewer = (_8_SignalViewer)Ui.Open(ProgramConfigData.WINDOWS.SIG_VIEW_WINDOW, "NoSuchSignal");
                Ui.Send(Ui.Payload((256, "03E85A32")));
                Ui.Wait(500);
                Assert.Empty(viewer.chart.Series["NoSuchSignal"].Points);
                Assert.Empty(Ui.Boxes);
            });
        }
    }
}
