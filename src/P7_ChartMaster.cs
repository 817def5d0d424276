/*
 * Draws live samples on a WinForms chart. SetDataToGraph appends one point to the series named by
 * the signal viewer's selected signal, keeps a sliding window of recent points and rescales the
 * axes, marshalling to the chart's UI thread when needed. TimeToCoord turns a stopwatch reading
 * into seconds, a value suited to the X axis.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using static System.Math;


/*
	 * This library contains Functions for charting master, for collecting Delegate functions
	 * Delegate clas AppendDataToChartDelegate
	 * Functions:
	 * void SetDataToGraph(Chart chart, double xCoord, double yCoord, int history);
	 */

namespace AutoEthernetAnalyser
{
    public static class P7_ChartMaster
    {
        public delegate void AppendDataToChartDelegate(Chart chart, double xCoord, double yCoord, int history);
        public static void SetDataToGraph(Chart chart, double xCoord, double yCoord, int history)
	{
		if (chart.InvokeRequired)
		{
			var t = new AppendDataToChartDelegate(SetDataToGraph);
			chart.Invoke(t, new object[] { chart, xCoord, yCoord, history });
		}
		else
		{
            try
            { 
                chart.Series[ProgramConfigData.signalViewer.selectedSignalName].Points.AddXY(xCoord, yCoord);
                // Oldest points are removed until at most history remain, which gives a sliding
                // window.
                while (chart.Series[ProgramConfigData.signalViewer.selectedSignalName].Points.Count > history)
                {
                    chart.Series[ProgramConfigData.signalViewer.selectedSignalName].Points.RemoveAt(0);
                }
                // The X range spans from the floor of the oldest X to the ceiling of the newest:
                // points from 2.3 to 7.6 give 2..8 and an interval of 0.6, which is ten grid
                // steps; the Y maximum only ever grows.
                chart.ChartAreas[0].AxisX.Minimum = Floor(chart.Series[ProgramConfigData.signalViewer.selectedSignalName].Points[0].XValue);
                chart.ChartAreas[0].AxisX.Maximum = Ceiling(xCoord);
                if (chart.ChartAreas[0].AxisY.Maximum < yCoord)
                {
                    chart.ChartAreas[0].AxisY.Maximum = Ceiling(yCoord);
                }
                chart.ChartAreas[0].AxisX.Interval = (chart.ChartAreas[0].AxisX.Maximum - chart.ChartAreas[0].AxisX.Minimum) / 10;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

		}
	}
    public static double TimeToCoord(Stopwatch sw)
    {
        // Seconds with millisecond resolution: 1 minute 2.345 seconds gives 62.345.
        return sw.Elapsed.Days * 24 * 60 * 60 + sw.Elapsed.Hours * 60 * 60 + sw.Elapsed.Minutes * 60 + sw.Elapsed.Seconds + sw.Elapsed.Milliseconds / 1000.0;
    }
    }
}
