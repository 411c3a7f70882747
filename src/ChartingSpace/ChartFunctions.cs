using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Norvetor.MBox.UtilitySpace;

namespace Norvetor.MBox.ChartingSpace
{
    public class ChartFunctions
    {
        private Chart DataChart;
        private Form1 mainForm;
        private BackgroundWorker ExportChartThread;
        private Int32[] IndexNumbers;
        private Int32 Zoomindex;
        private Double[] ZoomValues;

        /// <summary>
        /// Builds the chart area and the sensor series on the main form's chart and hands on the chart's events
        /// </summary>
        public ChartFunctions(Form1 parent)
        {
            mainForm = parent;
            DataChart = parent.GetChart();

            // Seconds shown to the left of now for each zoom step: ChartRange minutes, then 30
            // min, 1 h, 2 h, 4 h, 12 h and 24 h. Zoomindex indexes both this array and
            // IndexNumbers, so the two must keep the same length.
            ZoomValues = new Double[] { ChartProperties.ChartRange * 60, 1800, 3600, 7200, 14400, 43200, 86400 };
            // X-axis label interval for the zoom step with the same index in ZoomValues.
            IndexNumbers = new Int32[] { ChartProperties.XAxisInterval, 5, 10, 20, 30, 120, 240 };

            // Every lookup below finds the area by this name, and each series is bound to it.
            ChartArea area = new ChartArea("CursorArea");
            area.BackColor = ChartProperties.BackgroundColor;
            area.AxisX.LabelStyle.Format = ChartProperties.ChartXAxisLabelStyle;
            area.AxisX.IntervalType = ChartProperties.XAxisIntervalType;
            area.AxisX.Interval = ChartProperties.XAxisInterval;
            area.AxisY.LabelStyle.Format = ChartProperties.ChartYAxisLabelStyle;
            area.AxisY2.LabelStyle.Format = ChartProperties.ChartY2AxisLabelStyle;
            area.CursorX.LineColor = ChartProperties.DesignLineColor;
            area.CursorY.LineColor = ChartProperties.DesignLineColor;
            DataChart.ChartAreas.Add(area);
            DataChart.BackColor = ChartProperties.BackgroundColor;
            DataChart.Palette = ChartProperties.ColorPalette;

            foreach (String name in new String[] { "Temperature", "Pressure", "Dew Point", "Humidity" })
            {
                Series series = new Series(name);
                series.ChartType = SeriesChartType.Line;
                series.ChartArea = "CursorArea";
                DataChart.Series.Add(series);
            }
            DataChart.Series["Temperature"].Color = ChartProperties.TempSeriesColor;
            DataChart.Series["Pressure"].Color = ChartProperties.PressSeriesColor;
            // Pressure is drawn against the secondary Y axis, which uses ChartY2AxisLabelStyle.
            DataChart.Series["Pressure"].YAxisType = AxisType.Secondary;
            DataChart.Series["Dew Point"].Color = ChartProperties.DewpSeriesColor;
            DataChart.Series["Humidity"].Enabled = false; // kept for the export, not drawn on the temperature axis

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Export data points (CSV)", null, ExportDataPoints);
            menu.Items.Add("Save chart as image", null, SaveChartAsJPG);
            menu.Items.Add("Clear chart", null, ClearChart);
            DataChart.ContextMenuStrip = menu;
            // The chart only receives wheel events while it has focus, which MouseEnter gives it.
            DataChart.MouseEnter += MouseEnter;
            DataChart.MouseLeave += MouseLeave;
            DataChart.MouseWheel += Mousewheel;
        }

        /// <summary>
        /// Get-Set Implicit Property of (int)ChartRangeIndex
        /// </summary>
        public Int32 ChartRangeIndex
        {
            get => Zoomindex;
            // No range check here: a value outside 0 to 6 makes GetValue throw
            // IndexOutOfRangeException.
            set { Zoomindex = value; SetChartZoom(); }
        }

        // Adds data points to the chart

        /// <summary>
        /// Function that uses data given by the sensor to upload points to the graph
        /// </summary>
        public void AddDataPoint()
        {
            Double x;
            Int32 temp_int; // Used for storing the index returned by the Chart when adding a data point

            // The points are uploaded to the graph only if every reading is a valid number
            if (SensorData.SensorTemp == SensorData.invalid_temperature) { return; }
            // Humidity is not checked, so an invalid humidity still lands in the hidden series.
            if (SensorData.SensorPress == SensorData.invalid_pressure) { return; }
            if (SensorData.SensorDewpoint == SensorData.invalid_dewpoint) { return; }

            // Only Temperature's count is checked. All four series gain a point together in this
            // method, so Pressure has a first point as well.
            if (DataChart.Series["Temperature"].Points.Count > 0)
            {
                // Removes the empty points at the start of the series
                if (DataChart.Series["Temperature"].Points[0].IsEmpty)
                {
                    DataChart.Series["Temperature"].Points.RemoveAt(0);
                }
                if (DataChart.Series["Pressure"].Points[0].IsEmpty)
                {
                    DataChart.Series["Pressure"].Points.RemoveAt(0);
                }
            }

            DateTime now = DateTime.Now; // For determining the added data point's X-Axis value
            // Days as a double, so one second is 1/86400, about 0.0000116.
            x = now.ToOADate();

            // All four series get the same x, so the rows of ExportSeriesValues line up across
            // series. Only temperature and dew point pass through the unit conversion.
            temp_int = DataChart.Series["Temperature"].Points.AddXY(x, GetSensorValueTempDouble(SensorData.SensorTemp));
            DataChart.Series["Temperature"].Points[temp_int].Color = ChartProperties.TempSeriesColor;

            temp_int = DataChart.Series["Pressure"].Points.AddXY(x, SensorData.SensorPress); // Uploads value to the graph
            DataChart.Series["Pressure"].Points[temp_int].Color = ChartProperties.PressSeriesColor;

            temp_int = DataChart.Series["Dew Point"].Points.AddXY(x, GetSensorValueTempDouble(SensorData.SensorDewpoint));
            DataChart.Series["Dew Point"].Points[temp_int].Color = ChartProperties.DewpSeriesColor;

            temp_int = DataChart.Series["Humidity"].Points.AddXY(x, SensorData.SensorHumidity);

            SetChartXAxisMaximumMinimum(); // Sets the graph's X-Axis to the current viewing range
        }

        /// <summary>
        /// Cleanup for the procedures inside this class
        /// </summary>
        public void Cleanup()
        {
            // MouseMove checks mainForm for null, so it stops acting once this has run.
            DataChart = null;
            mainForm = null;
            GC.Collect();
        }

        /// <summary>
        /// Gets the sensor value in a double. If the user is in Imperial degrees, it will return the value in Fahrenheit.
        /// </summary>
        /// <param name="val">Value to change to Fahrenheit</param>
        /// <returns>Value in Celsius or Fahrenheit</returns>
        public double GetSensorValueTempDouble(double val)
        {
            // Index 1 selects Fahrenheit; any other index keeps Celsius.
            if (Norvetor.MBox.Properties.Settings.Default.UnitsIndex == 1)
            {
                return Utility.ConvertCelsiusToFahrenheit(val);
            }
            return val;
        }

        // Exports the chart in a .csv file.

        /// <summary>
        /// Asynchronous function. Exports the current chart when opening a .csv file with it.
        /// </summary>
        private void ExportChartSeries(Object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread, so the series are read through Invoke on the chart's
            // UI thread.
            DataSet Data = (DataSet)DataChart.Invoke(new Func<DataSet>(DataChart.DataManipulator.ExportSeriesValues));
            StringBuilder s = new StringBuilder();

            // Header line, one caption for each column of every series
            for (int i = 0; i < Data.Tables.Count; i++)
            {
                int header_columns = Data.Tables[i].Columns.Count;
                // A series with no points gets no header captions.
                if (Data.Tables[i].Rows.Count <= 0)
                {
                    continue;
                }

                int column_number = 1;
                foreach (DataColumn column in Data.Tables[i].Columns)
                {
                    String header;
                    // The column named by this resource text takes the series name as its caption;
                    // all other columns share one caption.
                    if (column.ColumnName == LookupText(6162))
                    {
                        header = column.Table.TableName;
                    }
                    else
                    {
                        header = LookupText(6168);
                    }
                    s.Append(string.Format(LookupText(6190), header));

                    // Columns of one series are joined by one separator text and series by
                    // another. The last caption ends the line.
                    if (column_number < header_columns)
                    {
                        s.Append(LookupText(312));
                    }
                    else if (i < Data.Tables.Count - 1)
                    {
                        s.Append(LookupText(6204));
                    }
                    else
                    {
                        s.Append(Environment.NewLine);
                    }
                    column_number++;
                }
            }

            // Row and column counts come from the first series and are used for every series. This
            // holds because AddDataPoint adds one point to each series at the same x.
            int tables = Data.Tables.Count;
            int columns = Data.Tables[0].Columns.Count;
            int valid_rows = Data.Tables[0].Rows.Count;
            String append_string;

            for (int j = 0; j < valid_rows; j++)
            {
                append_string = string.Empty;
                for (int i = 0; i < tables; i++)
                {
                    for (int z = 0; z < columns; z++)
                    {
                        append_string = append_string + " | " + Data.Tables[i].Rows[j][z].ToString() + " | ";
                        if (z < columns - 1)
                        {
                            append_string = append_string + LookupText(312);
                        }
                        else if (i < tables - 1)
                        {
                            append_string = append_string + LookupText(6204);
                        }
                    }
                }
                s.Append(append_string + Environment.NewLine);
            }

            try
            {
                // false overwrites an existing file instead of appending to it.
                StreamWriter sw = new StreamWriter((string)e.Argument, false); // Name is selected in ExportDataPoints
                sw.Write(s.ToString());
                sw.Close();
            }
            catch (Exception exe)
            {
                // Shown from the worker thread.
                MessageBox.Show(string.Format(LookupText(4854) + exe.Message), "MBox || Chart Exporting", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Event for saving the open chart in a .csv file.
        /// </summary>
        private void ExportDataPoints(Object sender, EventArgs e)
        {
            SaveFileDialog SFDialog = new SaveFileDialog();
            SFDialog.Filter = "Chart Series|*.csv";
            SFDialog.FileName = "SensorData";
            if (SFDialog.ShowDialog() == DialogResult.OK)
            {
                ExportChartThread = new BackgroundWorker();
                ExportChartThread.DoWork += ExportChartSeries;
                // The chosen path reaches ExportChartSeries as e.Argument.
                ExportChartThread.RunWorkerAsync(SFDialog.FileName);
            }
        }

        // Saves the chart in a .jpg file.
        private void SaveChartAsJPG(Object Sender, EventArgs e)
        {
            SaveFileDialog SFDialog = new SaveFileDialog();
            while(true)
            {
                SFDialog.Filter = "Image File|*.jpg";
                SFDialog.FileName = "MBoxChart";
                if (SFDialog.ShowDialog() == DialogResult.OK)
                {
                    DataChart.SaveImage(SFDialog.FileName, ImageFormat.Png);
                    break;
                }
                else { break; }
            }
        }

        // Do NOT touch, this function is made so you can read the nice info messages about each Sensor data series :)
        public void GetToolTipText(Object sender, ToolTipEventArgs e)
        {
            // Gets the mouse location - if it's on a data point, proceed with the rest of the code
            if (e.HitTestResult.ChartElementType == ChartElementType.DataPoint)
            {
                // Gets the specific point
                DataPoint point = e.HitTestResult.Series.Points[e.HitTestResult.PointIndex];
                // Selects each series to output its nice info tooltip
                if (e.HitTestResult.Series.Name != "Humidity" && e.HitTestResult.Series.Name == "Pressure")
                {
                    e.Text = string.Format("X: {0}\nY: {1} hPa", DateTime.FromOADate(point.XValue).ToString("hh:mm:ss"), point.YValues[0]);
                }
                else if (e.HitTestResult.Series.Name == "Temperature")
                {
                    e.Text = string.Format("X: {0}\nY: {1} °C", DateTime.FromOADate(point.XValue).ToString("hh:mm:ss"), point.YValues[0]);
                }
                else if (e.HitTestResult.Series.Name == "Dew Point")
                {
                    e.Text = string.Format("X: {0}\nY: {1} °C", DateTime.FromOADate(point.XValue).ToString("hh:mm:ss"), point.YValues[0]);
                }
            }
        }

        /// <summary>
        /// Displays a crosshair in the chart to see the specific data points
        /// </summary>
        public void MouseMove(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Cleanup sets mainForm to null, and mouse moves after that are ignored.
            if (mainForm == null)
            {
                return;
            }
            try
            {
                var chart = sender as Chart;
                var hitTest = chart.HitTest(e.X, e.Y);
                var ca = chart.ChartAreas[0];

                if ((hitTest.ChartElementType == ChartElementType.Nothing
                    || hitTest.ChartElementType == ChartElementType.LegendHeader 
                    || hitTest.ChartElementType == ChartElementType.LegendTitle 
                    || hitTest.ChartElementType == ChartElementType.ScrollBarThumbTracker
                    || hitTest.ChartElementType == ChartElementType.ScrollBarSmallIncrement
                    || hitTest.ChartElementType == ChartElementType.ScrollBarLargeIncrement
                    || hitTest.ChartElementType == ChartElementType.ScrollBarLargeDecrement
                    || hitTest.ChartElementType == ChartElementType.LegendArea
                    || hitTest.ChartElementType == ChartElementType.LegendItem
                    || hitTest.ChartElementType == ChartElementType.ScrollBarSmallDecrement
                    || hitTest.ChartElementType == ChartElementType.ScrollBarZoomReset))
                {
                    // NaN hides the crosshair while the pointer is over the legend, a scroll bar
                    // or empty space.
                    ca.CursorX.Position = double.NaN;
                    ca.CursorY.Position = double.NaN;
                    mainForm.ChangeCursor(true);
                    DataChart.ChartAreas["CursorArea"].RecalculateAxesScale();
                }

                else
                {
                    // The crosshair follows the pointer only while a sensor is connected, but the
                    // cursor shape changes either way.
                    if (mainForm.SensorIsConnected())
                    {
                        ca.CursorX.Position = ca.AxisX.PixelPositionToValue(e.X);
                        ca.CursorY.Position = ca.AxisY.PixelPositionToValue(e.Y);
                    }
                    mainForm.ChangeCursor(false);
                    DataChart.ChartAreas["CursorArea"].RecalculateAxesScale();
                }
            }
            catch (Exception exe)
            {
                MessageBox.Show(string.Format(LookupText(4854) + exe.Message), "Form Closing Error", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sets the graph zoom according to the range value given
        /// </summary>
        public void SetChartZoom()
        {
            // The label interval follows the zoom step. For example, step 3 (2 h) labels every 20
            // units of XAxisIntervalType.
            DataChart.ChartAreas["CursorArea"].AxisX.Interval = (int)IndexNumbers.GetValue(Zoomindex);
            SetChartXAxisMaximumMinimum();
            DataChart.ChartAreas["CursorArea"].RecalculateAxesScale();
            DataChart.Update();
        }

        /// <summary>
        /// Cleans up the chart and sets the initial value for the X-Axis
        /// </summary>
        private void ClearChart(Object sender, EventArgs e)
        {
            // Cleans up the chart
            DataChart.Series["Temperature"].Points.Clear();
            DataChart.Series["Pressure"].Points.Clear();
            DataChart.Series["Dew Point"].Points.Clear();
            DataChart.Series["Humidity"].Points.Clear();

            // Updates the chart and adds the first point
            SetChartXAxisMaximumMinimum();
            // Adds a first point at once so the cleared chart is not empty. If any reading is
            // invalid, the chart stays empty until the next valid one.
            AddDataPoint();
            DataChart.ChartAreas["CursorArea"].RecalculateAxesScale();
        }

        /// <summary>
        /// Updates the label text in the graph indicating the viewing range
        /// </summary>
        private void GetChartRange()
        {
            String format = "";
            // For example, 1800 shows "30 Minutes range" and 7200 shows "2 Hours range".
            if ((double)ZoomValues.GetValue(Zoomindex) < 3600) // If value is smaller than one hour, minutes will be used
            {
                format = String.Format("{0} Minutes range", (double)ZoomValues.GetValue(Zoomindex) / 60);
            }
            else // Otherwise it will be shown in hours
            {
                format = String.Format("{0} Hours range", ((double)ZoomValues.GetValue(Zoomindex) / 60) / 60);
            }
            // Updates each text field with the current data
            mainForm.SetChartRange = format;
        }

        /// <summary>
        /// Sets the focus to the chart when the mouse enters its surface (used for scrolling the graph)
        /// </summary>
        private void MouseEnter(Object Sender, EventArgs e)
        {
            DataChart.Focus();
        }

        /// <summary>
        /// Removes the focus from the chart (used for scrolling the graph)
        /// </summary>
        private void MouseLeave(Object Sender, EventArgs e)
        {
            mainForm.Focus();
        }

        /// <summary>
        /// Event associated to whenever the user uses the mouse wheel to zoom in or out in the chart
        /// </summary>
        private void Mousewheel(Object Sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A positive delta zooms in to a shorter range. At either end of the array nothing
            // changes and nothing is redrawn.
            if (e.Delta > 0 && Zoomindex > ZoomValues.GetLowerBound(0))
            {
                Zoomindex--;
            }
            else if (e.Delta <= 0 && Zoomindex < ZoomValues.GetUpperBound(0))
            {
                Zoomindex++;
            }
            else
            {
                return;
            }
            SetChartZoom();
        }

        /// <summary>
        /// Interval in which the X-Axis will be updated
        /// </summary>
        private void SetChartXAxisMaximumMinimum()
        {
            DateTime temp = DateTime.Now;
            // The right edge lies ChartRightBuffer seconds after now, so the newest point is not
            // drawn on the border.
            temp = temp.AddSeconds(ChartProperties.ChartRightBuffer); // Extra space on the X-Axis for appending points
            DataChart.ChartAreas["CursorArea"].AxisX.Maximum = temp.ToOADate();

            temp = DateTime.Now;
            // The left edge is the zoom span before now, e.g. 3600 seconds at step 2.
            temp = temp.AddSeconds(-((double)ZoomValues.GetValue(Zoomindex)));
            DataChart.ChartAreas["CursorArea"].AxisX.Minimum = temp.ToOADate();

            GetChartRange(); // Change range
            DataChart.ChartAreas["CursorArea"].RecalculateAxesScale();
            DataChart.Update();
        }

        /// <summary>
        /// Gets a text stored in the program's resources
        /// </summary>
        private static string LookupText(int id)
        {
            return ResourceLookup.ResourceStrings.GetString(id);
        }
    }
}
