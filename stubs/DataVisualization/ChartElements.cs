// Stand-in for Microsoft's chart control (System.Windows.Forms.DataVisualization),
// which Mono lacks. It has only the members the MBox program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// This enum has fewer members than the library's, and HitTest here only returns Nothing,
    /// DataPoint or PlottingArea.
    /// </summary>
    public enum ChartElementType
    {
        Nothing, DataPoint, PlottingArea, LegendArea, LegendItem, LegendHeader, LegendTitle,
        ScrollBarThumbTracker, ScrollBarSmallIncrement, ScrollBarLargeIncrement,
        ScrollBarSmallDecrement, ScrollBarLargeDecrement, ScrollBarZoomReset
    }

    /// <summary>
    /// Only None and Pastel exist here; the library has further palettes such as BrightPastel.
    /// </summary>
    public enum ChartColorPalette { None, Pastel }

    /// <summary>
    /// Only two of the library's interval types exist here; Days, Hours and Seconds, for example,
    /// are missing.
    /// </summary>
    public enum DateTimeIntervalType { Auto, Minutes }

    public enum AxisType { Primary, Secondary }

    /// <summary>
    /// Line is the only chart type here, and drawing ignores ChartType; the library offers many
    /// types such as Column and Area.
    /// </summary>
    public enum SeriesChartType { Line }

    /// <summary>A plotting area with an X axis, two Y axes and two cursors.</summary>
    public class ChartArea
    {
        internal Chart Owner;

        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis(this, true);
            AxisY = new Axis(this, false);
            AxisY2 = new Axis(this, false);
            CursorX = new Cursor();
            CursorY = new Cursor();
        }

        public string Name { get; set; }
        public Color BackColor { get; set; }
        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
        public Axis AxisY2 { get; private set; }
        public Cursor CursorX { get; private set; }
        public Cursor CursorY { get; private set; }

        public void RecalculateAxesScale()
        {
            if (Owner != null)
            {
                Owner.UpdateRanges(this, true);
                Owner.Invalidate();
            }
        }
    }

    /// <summary>An axis; NaN limits mean the range is taken from the data.</summary>
    public class Axis
    {
        private readonly ChartArea area;
        private readonly bool isX;
        internal double AutoMin = double.NaN;
        internal double AutoMax = double.NaN;

        internal Axis(ChartArea area, bool isX)
        {
            this.area = area;
            this.isX = isX;
        }

        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();

        // Range of a Y axis: explicit limits first, else the computed automatic range.
        internal bool GetRange(out double min, out double max)
        {
            min = double.IsNaN(Minimum) ? AutoMin : Minimum;
            max = double.IsNaN(Maximum) ? AutoMax : Maximum;
            return !double.IsNaN(min) && !double.IsNaN(max) && max > min;
        }

        public double PixelPositionToValue(double position)
        {
            Chart chart = area.Owner;
            if (chart == null)
            {
                return double.NaN;
            }
            Rectangle plot = Chart.PlotRect(chart.ClientSize);
            double min, max;
            if (isX)
            {
                if (!chart.GetXRange(area, out min, out max))
                {
                    return double.NaN;
                }
                return min + (position - plot.Left) / plot.Width * (max - min);
            }
            chart.UpdateRanges(area, false);
            if (!GetRange(out min, out max))
            {
                return double.NaN;
            }
            return max - (position - plot.Top) / plot.Height * (max - min);
        }
    }

    public class LabelStyle
    {
        public string Format { get; set; }
    }

    /// <summary>A cursor line drawn at Position (NaN: no line).</summary>
    public class Cursor
    {
        public double Position { get; set; } = double.NaN;
        public Color LineColor { get; set; } = Color.Red;
    }

    /// <summary>A named line series of data points.</summary>
    public class Series
    {
        public Series(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public string ChartArea { get; set; } = "";
        public Color Color { get; set; }
        public AxisType YAxisType { get; set; }
        public bool Enabled { get; set; } = true;
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPoint
    {
        /// <summary>
        /// Points can only be created through AddXY here, unlike the library, whose DataPoint has
        /// public constructors.
        /// </summary>
        internal DataPoint(double x, double y)
        {
            XValue = x;
            YValues = new[] { y };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public Color Color { get; set; }
        public bool IsEmpty { get; set; }
    }

    public class DataPointCollection
    {
        private readonly List<DataPoint> list = new List<DataPoint>();

        public int Count => list.Count;
        public DataPoint this[int index] => list[index];

        public int AddXY(double x, double y)
        {
            list.Add(new DataPoint(x, y));
            return list.Count - 1;
        }

        public void RemoveAt(int index) => list.RemoveAt(index);
        public void Clear() => list.Clear();
    }

    public class ChartAreaCollection
    {
        private readonly Chart owner;
        internal readonly List<ChartArea> List = new List<ChartArea>();

        internal ChartAreaCollection(Chart owner)
        {
            this.owner = owner;
        }

        public ChartArea this[int index] => List[index];

        public ChartArea this[string name] =>
            List.Find(a => a.Name == name) ?? throw new ArgumentException("No chart area named '" + name + "'.");

        public void Add(ChartArea area)
        {
            area.Owner = owner;
            List.Add(area);
            owner.Invalidate();
        }
    }

    /// <summary>
    /// Series can be looked up only by name here, and there is no Remove; the library's collection
    /// can also index by position and remove series.
    /// </summary>
    public class SeriesCollection : IEnumerable<Series>
    {
        private readonly Chart owner;
        internal readonly List<Series> List = new List<Series>();

        internal SeriesCollection(Chart owner)
        {
            this.owner = owner;
        }

        public Series this[string name] =>
            List.Find(s => s.Name == name) ?? throw new ArgumentException("No series named '" + name + "'.");

        public void Add(Series series)
        {
            if (List.Exists(s => s.Name == series.Name))
            {
                throw new ArgumentException("A series named '" + series.Name + "' already exists.");
            }
            List.Add(series);
            owner.Invalidate();
        }

        public IEnumerator<Series> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();
    }

    public class HitTestResult
    {
        public ChartElementType ChartElementType { get; internal set; }
        public Series Series { get; internal set; }
        public int PointIndex { get; internal set; }
    }

    public class ToolTipEventArgs : EventArgs
    {
        internal ToolTipEventArgs(int x, int y, HitTestResult result)
        {
            X = x;
            Y = y;
            HitTestResult = result;
            Text = "";
        }

        public HitTestResult HitTestResult { get; }
        public int X { get; }
        public int Y { get; }
        public string Text { get; set; }
    }

    /// <summary>Exports the series data of a chart.</summary>
    public class DataManipulator
    {
        private readonly Chart owner;

        internal DataManipulator(Chart owner)
        {
            this.owner = owner;
        }

        public System.Data.DataSet ExportSeriesValues()
        {
            var set = new System.Data.DataSet();
            foreach (Series series in owner.Series)
            {
                var table = new System.Data.DataTable(series.Name);
                table.Columns.Add("X", typeof(double));
                table.Columns.Add("Y", typeof(double));
                for (int i = 0; i < series.Points.Count; i++)
                {
                    DataPoint p = series.Points[i];
                    table.Rows.Add(p.XValue, p.YValues.Length > 0 ? p.YValues[0] : double.NaN);
                }
                set.Tables.Add(table);
            }
            return set;
        }
    }
}
