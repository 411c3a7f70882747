// Stand-in for Microsoft's chart control (System.Windows.Forms.DataVisualization),
// which Mono lacks. It has only the members the MBox program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>A line chart drawing the series of its first chart area.</summary>
    public class Chart : Control, ISupportInitialize
    {
        /// <summary>
        /// Here the plot rectangle keeps fixed pixel margins for axis labels (40 left, 45 right, 8
        /// top, 20 bottom), unlike the library, which sizes the inner plot area automatically.
        /// </summary>
        private const int MarginLeft = 40, MarginRight = 45, MarginTop = 8, MarginBottom = 20;
        private static readonly Color[] PaletteColors =
        {
            Color.SkyBlue, Color.LightGreen, Color.Plum, Color.LightSalmon,
            Color.Khaki, Color.LightSteelBlue, Color.PaleTurquoise, Color.Pink
        };

        private readonly ToolTip toolTip = new ToolTip();
        private string shownToolTip;
        private bool initializing;

        public Chart()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            DataManipulator = new DataManipulator(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; }
        public ChartColorPalette Palette { get; set; }
        public DataManipulator DataManipulator { get; }

        /// <summary>
        /// Raised here only while the pointer is over a data point; the library also raises it over
        /// other chart elements such as axes or the legend.
        /// </summary>
        public event EventHandler<ToolTipEventArgs> GetToolTipText;

        void ISupportInitialize.BeginInit() => initializing = true;

        void ISupportInitialize.EndInit()
        {
            initializing = false;
            Invalidate();
        }

        internal static Rectangle PlotRect(Size size) => new Rectangle(MarginLeft, MarginTop,
            Math.Max(1, size.Width - MarginLeft - MarginRight), Math.Max(1, size.Height - MarginTop - MarginBottom));

        // X range: the axis limits where set, else the extent of the enabled series.
        internal bool GetXRange(ChartArea area, out double min, out double max)
        {
            min = area.AxisX.Minimum;
            max = area.AxisX.Maximum;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                double lo = double.MaxValue, hi = double.MinValue;
                foreach (Series s in Series.List)
                {
                    for (int i = 0; s.Enabled && i < s.Points.Count; i++)
                    {
                        if (!s.Points[i].IsEmpty)
                        {
                            lo = Math.Min(lo, s.Points[i].XValue);
                            hi = Math.Max(hi, s.Points[i].XValue);
                        }
                    }
                }
                if (lo > hi)
                {
                    return false;
                }
                min = double.IsNaN(min) ? lo : min;
                max = double.IsNaN(max) ? hi : max;
            }
            return max > min;
        }

        // Automatic Y ranges: all of them when forced, else only those not computed yet.
        internal void UpdateRanges(ChartArea area, bool force)
        {
            double xMin, xMax;
            bool hasX = GetXRange(area, out xMin, out xMax);
            if (force || double.IsNaN(area.AxisY.AutoMin))
            {
                AutoRange(area.AxisY, AxisType.Primary, hasX, xMin, xMax);
            }
            if (force || double.IsNaN(area.AxisY2.AutoMin))
            {
                AutoRange(area.AxisY2, AxisType.Secondary, hasX, xMin, xMax);
            }
        }

        // Data min/max of the enabled series on one Y axis (points within the X range), padded 5%.
        private void AutoRange(Axis axis, AxisType type, bool hasX, double xMin, double xMax)
        {
            double lo = double.MaxValue, hi = double.MinValue;
            foreach (Series s in Series.List)
            {
                for (int i = 0; s.Enabled && s.YAxisType == type && i < s.Points.Count; i++)
                {
                    DataPoint p = s.Points[i];
                    if (p.IsEmpty || p.YValues.Length == 0 || double.IsNaN(p.YValues[0]) ||
                        (hasX && (p.XValue < xMin || p.XValue > xMax)))
                    {
                        continue;
                    }
                    lo = Math.Min(lo, p.YValues[0]);
                    hi = Math.Max(hi, p.YValues[0]);
                }
            }
            if (lo > hi)
            {
                axis.AutoMin = axis.AutoMax = double.NaN;
                return;
            }
            double pad = hi > lo ? (hi - lo) * 0.05 : 1;
            axis.AutoMin = lo - pad;
            axis.AutoMax = hi + pad;
        }

        private static float Map(double v, double min, double max, float from, float to)
        {
            double pixel = from + (v - min) / (max - min) * (to - from);
            return (float)Math.Max(-100000, Math.Min(100000, pixel));
        }

        private Color SeriesColor(Series series)
        {
            if (!series.Color.IsEmpty)
            {
                return series.Color;
            }
            return Palette == ChartColorPalette.None
                ? ForeColor : PaletteColors[Series.List.IndexOf(series) % PaletteColors.Length];
        }

        /// <summary>
        /// Only the first chart area is tested here, and the result is Nothing, PlottingArea or the
        /// nearest data point within 5.5 pixels; the library's HitTest also reports axes, legends,
        /// titles and other elements.
        /// </summary>
        public HitTestResult HitTest(int x, int y)
        {
            var result = new HitTestResult { ChartElementType = ChartElementType.Nothing, PointIndex = -1 };
            if (ChartAreas.List.Count == 0)
            {
                return result;
            }
            ChartArea area = ChartAreas.List[0];
            Rectangle plot = PlotRect(ClientSize);
            Rectangle near = Rectangle.Inflate(plot, 1, 1);
            double xMin, xMax, best = 5.5 * 5.5;
            if (GetXRange(area, out xMin, out xMax))
            {
                UpdateRanges(area, false);
                foreach (Series s in Series.List)
                {
                    double yMin, yMax;
                    Axis yAxis = s.YAxisType == AxisType.Secondary ? area.AxisY2 : area.AxisY;
                    if (!s.Enabled || !yAxis.GetRange(out yMin, out yMax))
                    {
                        continue;
                    }
                    for (int i = 0; i < s.Points.Count; i++)
                    {
                        DataPoint p = s.Points[i];
                        if (p.IsEmpty || p.XValue < xMin || p.XValue > xMax)
                        {
                            continue;
                        }
                        float px = Map(p.XValue, xMin, xMax, plot.Left, plot.Right);
                        float py = Map(p.YValues[0], yMin, yMax, plot.Bottom, plot.Top);
                        double d = (px - x) * (px - x) + (py - y) * (py - y);
                        if (d <= best && near.Contains((int)px, (int)py))
                        {
                            best = d;
                            result.ChartElementType = ChartElementType.DataPoint;
                            result.Series = s;
                            result.PointIndex = i;
                        }
                    }
                }
            }
            if (result.ChartElementType == ChartElementType.Nothing && plot.Contains(x, y))
            {
                result.ChartElementType = ChartElementType.PlottingArea;
            }
            return result;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            HitTestResult hit = HitTest(e.X, e.Y);
            string text = null;
            if (hit.ChartElementType == ChartElementType.DataPoint && GetToolTipText != null)
            {
                var args = new ToolTipEventArgs(e.X, e.Y, hit);
                GetToolTipText(this, args);
                text = args.Text;
            }
            if (!string.IsNullOrEmpty(text))
            {
                if (text != shownToolTip)
                {
                    toolTip.Show(text, this, e.X + 12, e.Y + 16);
                    shownToolTip = text;
                }
            }
            else
            {
                HideToolTip();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            HideToolTip();
            base.OnMouseLeave(e);
        }

        private void HideToolTip()
        {
            if (shownToolTip != null)
            {
                toolTip.Hide(this);
                shownToolTip = null;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!initializing)
            {
                Draw(e.Graphics, ClientSize);
            }
            base.OnPaint(e);
        }

        public void SaveImage(string fileName, ImageFormat format)
        {
            using (var bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    Draw(g, bitmap.Size);
                }
                bitmap.Save(fileName, format);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the first chart area is drawn here, and every enabled series goes into it as
        /// straight lines whatever its ChartArea or ChartType, with no legend or title; the library
        /// draws each area with its own series and chart type.
        /// </summary>
        private void Draw(Graphics g, Size size)
        {
            using (var back = new SolidBrush(BackColor))
            {
                g.FillRectangle(back, 0, 0, size.Width, size.Height);
            }
            if (ChartAreas.List.Count == 0)
            {
                return;
            }
            ChartArea area = ChartAreas.List[0];
            Rectangle plot = PlotRect(size);
            using (var areaBack = new SolidBrush(area.BackColor))
            {
                g.FillRectangle(areaBack, plot);
            }
            double xMin, xMax, yMin, yMax, y2Min, y2Max;
            if (!GetXRange(area, out xMin, out xMax))
            {
                return;
            }
            UpdateRanges(area, false);
            bool hasY = area.AxisY.GetRange(out yMin, out yMax);
            bool hasY2 = area.AxisY2.GetRange(out y2Min, out y2Max);

            using (var grid = new Pen(Color.DimGray))
            using (var label = new SolidBrush(Color.LightGray))
            using (var format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;
                Axis ax = area.AxisX;
                // Interval is used only when IntervalType is Minutes, and X values are always
                // labelled as OLE Automation dates; the library also handles other interval types
                // and plain numeric X axes.
                double step = ax.IntervalType == DateTimeIntervalType.Minutes && ax.Interval > 0
                    ? ax.Interval / 1440.0 : 0;
                foreach (double x in Ticks(xMin, xMax, step))
                {
                    float px = Map(x, xMin, xMax, plot.Left, plot.Right);
                    g.DrawLine(grid, px, plot.Top, px, plot.Bottom);
                    g.DrawString(DateLabel(x, ax.LabelStyle.Format), Font, label,
                        new RectangleF(px - 50, plot.Bottom, 100, MarginBottom), format);
                }
                format.Alignment = StringAlignment.Far;
                foreach (double y in hasY ? YTicks(area.AxisY, yMin, yMax) : new double[0])
                {
                    float py = Map(y, yMin, yMax, plot.Bottom, plot.Top);
                    g.DrawLine(grid, plot.Left, py, plot.Right, py);
                    g.DrawString(ValueLabel(y, area.AxisY.LabelStyle.Format), Font, label,
                        new RectangleF(0, py - 10, MarginLeft - 2, 20), format);
                }
                format.Alignment = StringAlignment.Near;
                foreach (double y in hasY2 ? YTicks(area.AxisY2, y2Min, y2Max) : new double[0])
                {
                    float py = Map(y, y2Min, y2Max, plot.Bottom, plot.Top);
                    g.DrawString(ValueLabel(y, area.AxisY2.LabelStyle.Format), Font, label,
                        new RectangleF(plot.Right + 2, py - 10, MarginRight - 2, 20), format);
                }
            }

            g.SetClip(plot);
            foreach (Series s in Series.List)
            {
                bool secondary = s.YAxisType == AxisType.Secondary;
                if (s.Enabled && (secondary ? hasY2 : hasY))
                {
                    DrawSeries(g, s, plot, xMin, xMax, secondary ? y2Min : yMin, secondary ? y2Max : yMax);
                }
            }
            DrawCursor(g, area.CursorX, true, plot, xMin, xMax);
            if (hasY)
            {
                DrawCursor(g, area.CursorY, false, plot, yMin, yMax);
            }
            g.ResetClip();
        }

        private void DrawSeries(Graphics g, Series s, Rectangle plot,
            double xMin, double xMax, double yMin, double yMax)
        {
            Color seriesColor = SeriesColor(s);
            PointF last = PointF.Empty;
            bool haveLast = false;
            for (int i = 0; i < s.Points.Count; i++)
            {
                DataPoint p = s.Points[i];
                if (p.IsEmpty || p.XValue < xMin || p.XValue > xMax ||
                    p.YValues.Length == 0 || double.IsNaN(p.YValues[0]))
                {
                    continue;
                }
                var pt = new PointF(Map(p.XValue, xMin, xMax, plot.Left, plot.Right),
                    Map(p.YValues[0], yMin, yMax, plot.Bottom, plot.Top));
                if (haveLast)
                {
                    using (var pen = new Pen(p.Color.IsEmpty ? seriesColor : p.Color))
                    {
                        g.DrawLine(pen, last, pt);
                    }
                }
                last = pt;
                haveLast = true;
            }
        }

        private static void DrawCursor(Graphics g, Cursor cursor, bool vertical, Rectangle plot,
            double min, double max)
        {
            if (double.IsNaN(cursor.Position) || cursor.Position < min || cursor.Position > max)
            {
                return;
            }
            using (var pen = new Pen(cursor.LineColor))
            {
                if (vertical)
                {
                    float px = Map(cursor.Position, min, max, plot.Left, plot.Right);
                    g.DrawLine(pen, px, plot.Top, px, plot.Bottom);
                }
                else
                {
                    float py = Map(cursor.Position, min, max, plot.Bottom, plot.Top);
                    g.DrawLine(pen, plot.Left, py, plot.Right, py);
                }
            }
        }

        // Multiples of step inside [min, max]; without a usable step, 6 ticks from min to max.
        private static double[] Ticks(double min, double max, double step)
        {
            double first = min;
            if (step > 0 && (max - min) / step <= 100)
            {
                first = Math.Ceiling(min / step - 1e-9) * step;
            }
            else
            {
                step = (max - min) / 5;
            }
            var ticks = new System.Collections.Generic.List<double>();
            for (int k = 0; first + k * step <= max + step * 1e-9; k++)
            {
                ticks.Add(first + k * step);
            }
            return ticks.ToArray();
        }

        // Y ticks: the axis interval if set, else a round step giving about 5 labels.
        private static double[] YTicks(Axis axis, double min, double max)
        {
            double step = axis.Interval;
            if (!(step > 0))
            {
                double raw = (max - min) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                double f = raw / mag;
                step = (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10) * mag;
            }
            return Ticks(min, max, step);
        }

        private static string DateLabel(double x, string format)
        {
            if (x < -657434 || x > 2958465)
            {
                return x.ToString();
            }
            return DateTime.FromOADate(x).ToString(format);
        }

        private static string ValueLabel(double v, string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return v.ToString("G6");
            }
            return format.Contains("{") ? string.Format(format, v) : v.ToString(format);
        }
    }
}
