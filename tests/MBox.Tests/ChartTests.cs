/*
 * Tests of the chart that drive it without timers. Each test starts the main form with
 * TestProgram.StartForm and reaches the private chart-functions object by reflection. It then sets
 * the shared static readings with TestProgram.SetReadings and calls AddDataPoint itself.
 * Settings.Default.UnitsIndex is global state, so a test that changes it puts 0 back in its
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Norvetor.MBox.ChartingSpace;
using Norvetor.MBox.Properties;
using Xunit;

namespace Norvetor.MBox.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// The four series the chart is expected to hold, in the order the export header lists
        /// them.
        /// </summary>
        private static readonly string[] SeriesNames = { "Temperature", "Pressure", "Dew Point", "Humidity" };

        [Fact]
        public void PointsAreAddedOnlyWithValidReadingsAndHumidityStaysAPercentage()
        {
            var form = TestProgram.StartForm();
            var chart = form.GetChart();
            var functions = (ChartFunctions)TestProgram.Field(form, "theChart");
            // With UnitsIndex 1 the temperature is shown in Fahrenheit, so 20 °C is expected as 20
            // × 9/5 + 32 = 68, while pressure and humidity are expected unconverted.
            Settings.Default.UnitsIndex = 1;
            try
            {
                TestProgram.SetReadings(20, 1013.25, 45, 8);
                functions.AddDataPoint();
                // A reading carrying the invalid temperature marker must add no point to any
                // series, so every series is expected to keep exactly one point.
                TestProgram.SetReadings(SensorData.invalid_temperature, 1013.25, 45, 8);
                functions.AddDataPoint();

                Assert.All(SeriesNames, name => Assert.Equal(1, chart.Series[name].Points.Count));
                Assert.Equal(68, chart.Series["Temperature"].Points[0].YValues[0]);
                Assert.Equal(1013.25, chart.Series["Pressure"].Points[0].YValues[0]);
                Assert.Equal(45, chart.Series["Humidity"].Points[0].YValues[0]);
            }
            finally
            {
                Settings.Default.UnitsIndex = 0;
                form.Dispose();
            }
        }

        [Fact]
        public void MouseWheelZoomsBetweenTheRangesAndTheLabelFollows()
        {
            var form = TestProgram.StartForm();
            var functions = (ChartFunctions)TestProgram.Field(form, "theChart");
            // OnMouseWheel is protected on Control, so it is reached by reflection and invoked on
            // the chart control itself.
            var wheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal("15 Minutes range", form.SetChartRange);
            // A delta of -120 is one wheel notch and is expected to widen the range from index 0
            // (15 minutes) to index 1 (30 minutes).
            wheel.Invoke(form.GetChart(), new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120) });
            Assert.Equal(1, functions.ChartRangeIndex);
            Assert.Equal("30 Minutes range", form.SetChartRange);

            // Index 6 is the 24 hours range; one more notch must leave it at 6, so the range stops
            // at its widest end.
            functions.ChartRangeIndex = 6;
            wheel.Invoke(form.GetChart(), new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120) });
            Assert.Equal(6, functions.ChartRangeIndex);
            Assert.Equal("24 Hours range", form.SetChartRange);
            form.Dispose();
        }

        [Fact]
        public void ExportWritesAHeaderNamingTheSeriesAndARowPerPointAndClearEmptiesTheChart()
        {
            var form = TestProgram.StartForm();
            var chart = form.GetChart();
            var functions = (ChartFunctions)TestProgram.Field(form, "theChart");
            var file = Path.GetTempFileName();
            form.Show();
            try
            {
                TestProgram.SetReadings(21.5, 1013.25, 45, 8.9);
                functions.AddDataPoint();
                TestProgram.SetReadings(22.5, 1012.5, 46, 9.1);
                functions.AddDataPoint();

                // ExportChartSeries has a DoWork-style signature, so the target path goes in as
                // the DoWorkEventArgs argument.
                TestProgram.Call(functions, "ExportChartSeries", null, new System.ComponentModel.DoWorkEventArgs(file));
                var lines = File.ReadAllLines(file);

                Assert.Equal("Time;Temperature;Time;Pressure;Time;Dew Point;Time;Humidity", lines[0]);
                // Two points give the header plus two rows, where row i holds point i of every
                // series. A value cell is framed as " | value | ", and the time cell must equal
                // the chart point's XValue.
                Assert.Equal(3, lines.Length);
                Assert.Contains(" | 21.5 | ", lines[1]);
                Assert.Contains(" | 1012.5 | ", lines[2]);
                Assert.Contains(" | " + chart.Series["Pressure"].Points[1].XValue + " | ", lines[2]);

                // Readings are made invalid before clearing, so any point added after the clear is
                // rejected, as in the first test, and the counts can be checked at zero.
                TestProgram.SetReadings(SensorData.invalid_temperature, 1013.25, 45, 8);
                // Clearing goes through the "Clear chart" context-menu item; Single throws when
                // there is no such item or more than one.
                chart.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Clear chart").PerformClick();
                Assert.Equal(0, chart.Series["Temperature"].Points.Count);
                Assert.Equal(0, chart.Series["Pressure"].Points.Count);
                Assert.Equal(0, chart.Series["Humidity"].Points.Count);
            }
            finally
            {
                File.Delete(file);
                form.Dispose();
            }
        }
    }
}
