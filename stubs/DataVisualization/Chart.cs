// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's copy throws
// NotImplementedException as soon as a Series is added). Only the members that
// AutoEthernetAnalyser calls: a Chart is a Control that keeps series of points and axes,
// and paints each series as a polyline scaled to its chart area's axes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AutoEthernetAnalyser.Tests")]

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
        public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();

        public Chart()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Series.Changed += (s, e) => Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle area = new Rectangle(50, 10, Math.Max(1, Width - 60), Math.Max(1, Height - 40));
            e.Graphics.DrawRectangle(Pens.Black, area);
            if (ChartAreas.Count == 0)
            {
                return;
            }
            List<DataPoint> all = Series.SelectMany(s => s.Points).ToList();
            if (all.Count == 0)
            {
                return;
            }
            double xMin = Limit(ChartAreas[0].AxisX.Minimum, all.Min(p => p.XValue));
            double xMax = Limit(ChartAreas[0].AxisX.Maximum, all.Max(p => p.XValue));
            double yMin = Limit(ChartAreas[0].AxisY.Minimum, all.Min(p => p.YValue));
            double yMax = Limit(ChartAreas[0].AxisY.Maximum, all.Max(p => p.YValue));
            double xSpan = xMax > xMin ? xMax - xMin : 1;
            double ySpan = yMax > yMin ? yMax - yMin : 1;
            e.Graphics.DrawString(yMax.ToString(), Font, Brushes.Black, 2, area.Top);
            e.Graphics.DrawString(yMin.ToString(), Font, Brushes.Black, 2, area.Bottom - Font.Height);
            e.Graphics.DrawString(xMin.ToString(), Font, Brushes.Black, area.Left, area.Bottom + 2);
            e.Graphics.DrawString(xMax.ToString(), Font, Brushes.Black, area.Right - 40, area.Bottom + 2);
            foreach (Series series in Series)
            {
                // Each series is drawn as a blue polyline with dots; the library's Series has a
                // ChartType, Column by default, which this stub neither has nor uses.
                PointF[] line = series.Points.Select(p => new PointF(
                    (float)(area.Left + (p.XValue - xMin) / xSpan * area.Width),
                    (float)(area.Bottom - (p.YValue - yMin) / ySpan * area.Height))).ToArray();
                if (line.Length > 1)
                {
                    e.Graphics.DrawLines(Pens.Blue, line);
                }
                foreach (PointF point in line)
                {
                    e.Graphics.FillEllipse(Brushes.Blue, point.X - 2, point.Y - 2, 4, 4);
                }
            }
        }

        // An axis limit left unset (NaN) follows the data.
        private static double Limit(double axisValue, double dataValue)
        {
            return double.IsNaN(axisValue) ? dataValue : axisValue;
        }
    }

    public class ChartArea
    {
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        /// <summary>
        /// Stored, but OnPaint ignores it and labels only the minimum and maximum; the library uses
        /// Interval to space labels, ticks and grid lines.
        /// </summary>
        public double Interval { get; set; }
    }

    public class SeriesCollection : Collection<Series>
    {
        internal event EventHandler Changed;

        public Series this[string name]
        {
            get { return this.First(s => s.Name == name); }
        }

        protected override void InsertItem(int index, Series item)
        {
            base.InsertItem(index, item);
            item.Points.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();

        public Series(string name)
        {
            Name = name;
        }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        /// <summary>
        /// The library's DataPoint exposes Y as the public array YValues; this stub keeps a single
        /// internal YValue.
        /// </summary>
        internal double YValue { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        internal event EventHandler Changed;

        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValue = yValue });
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
