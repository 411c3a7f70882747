/*
 * Runs the main window of a weather-sensor display. The constructor builds an updater, a sensor
 * source and a chart helper from saved settings, then starts timer1, whose ticks drive everything
 * else. Each tick copies the static SensorData readings into labels, shows the connection state
 * and adds a chart point once the chart interval has passed. Roughly every 101st tick it requests
 * calibration data and writes a temp-folder data feed and an optional Boltwood-style file.
 * Double-clicking an offset label opens an input dialog and passes the value to the source, and
 * closing the form saves the location and zoom index before cleaning up.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Norvetor.MBox.AutoUpdaterSpace;
using Norvetor.MBox.ChartingSpace;
using Norvetor.MBox.MBox_SensorSpace;
using Norvetor.MBox.Properties;
using Norvetor.MBox.UtilitySpace;
using Microsoft.Win32;
using Chart = System.Windows.Forms.DataVisualization.Charting.Chart;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using SystemColors = System.Drawing.SystemColors;
using ToolTipEventArgs = System.Windows.Forms.DataVisualization.Charting.ToolTipEventArgs;

namespace Norvetor.MBox
{
    public class Form1 : Form
    {
        /// <summary>
        /// Set once in the constructor. It is true only when a qualifying platform registry entry
        /// and the named driver key are both found.
        /// </summary>
        public bool AscomPresent;
        /// <summary>
        /// Number of running processes named like this executable, counted once at startup and
        /// including this one. A value of 1 means this is the sole instance; higher values appear
        /// in the title and stop the file writes in timer1_Tick.
        /// </summary>
        private int InstanceCount;
        /// <summary>
        /// Earliest time the next chart point may be added. It starts at construction time, so the
        /// first valid reading is charted at once.
        /// </summary>
        private DateTime NextChartUpdate;
        /// <summary>
        /// Tick counter for the slow branch of timer1_Tick. It resets to 0 once it passes 100.
        /// </summary>
        private short TenSecondTimer;
        private ChartFunctions theChart;
        private MBox_Sensor theSource;
        private AutoUpdater theUpdater;
        /// <summary>
        /// Counts slow-branch passes while Boltwood output is enabled. The file is written on the
        /// 7th pass, and then the count restarts.
        /// </summary>
        private short WriteBoltwoodFile;
        private IContainer components;
        private Label label1;
        private Label lSensorTemperature;
        private Label label2;
        private Label lTemperatureOffset;
        private Timer timer1;
        private Label lPressureOffset;
        private Label lSensorPressure;
        private Label label3;
        private Label lHumidityOffset;
        private Label lSensorHumidity;
        private Label label8;
        private Label lSensorDewpoint;
        private Label label7;
        private Button btnSetup;
        private System.Windows.Forms.DataVisualization.Charting.Chart DataChart;
        private Button btnClose;
        private Label label4;
        private Label label5;
        private Label lSearchingMBox;
        private Label lComPort;
        private ToolTip toolTip;
        private Label lChartRange;

        /// <summary>
        /// Passes the range caption through to lChartRange, so code outside the form can change the
        /// label text.
        /// </summary>
        public string SetChartRange
        {
            get { return lChartRange.Text; }
            set { lChartRange.Text = value; }
        }

        /// <summary>
        /// Order matters here. The controls must exist before the sensor and chart helpers receive
        /// this form, and the timer starts last so the first tick already sees theSource and
        /// theChart set.
        /// </summary>
        public Form1()
        {
            NextChartUpdate = DateTime.Now;
            InitializeComponent();
            theUpdater = new AutoUpdater(this, true);
            theSource = new MBox_Sensor(this);
            AscomPresent = MBoxAscomDriverPresent();
            theSource.Init(Settings.Default.DataSource, Settings.Default.ComPortSelected);
            theChart = new ChartFunctions(this);
            theChart.ChartRangeIndex = Settings.Default.Zoomindex;
            // Process names carry no extension, hence GetFileNameWithoutExtension. With two copies
            // running the count is 2 and the title gains " (2)".
            InstanceCount = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count();
            // Substring(0, 7) keeps the first seven characters of the version string and needs at
            // least seven to be present.
            if (InstanceCount == 1) Text = Application.ProductName + " " + Application.ProductVersion.Substring(0, 7);
            else Text = Application.ProductName + " " + Application.ProductVersion.Substring(0, 7) + " (" + InstanceCount + ")";
            toolTip.AutoPopDelay = 8000;
            toolTip.InitialDelay = 1000;
            toolTip.ReshowDelay = 50;
            toolTip.ShowAlways = true;
            lChartRange.BackColor = ChartProperties.BackgroundColor;
            // Alpha 120 makes the range caption a semi-transparent green.
            lChartRange.ForeColor = Color.FromArgb(120, 0, 160, 0);
            timer1.Start();
        }

        /// <summary>
        /// Passing true restores the arrow cursor and false shows a cross; the form's own MouseMove
        /// handler always passes true.
        /// </summary>
        public void ChangeCursor(bool st)
        {
            Cursor = st ? Cursors.Arrow : Cursors.Cross;
        }

        public void DataSourceCloseConnection()
        {
            theSource?.CloseConnection();
        }

        public string DataSourceGetConnectionPort()
        {
            return theSource != null ? theSource.GetConnectionPort() : null;
        }

        public void DataSourceInvalidateData()
        {
            // Invalidation is a static call, so the instance check only decides whether it happens
            // at all.
            if (theSource != null) MBox_Sensor.InvalidateTicket();
        }

        /// <summary>
        /// Cleans up and drops any old source, forcing a collection, and then builds a fresh one
        /// from the current settings. When no source exists yet, this simply creates one.
        /// </summary>
        public void DataSourceReInitDataSource()
        {
            if (theSource != null)
            {
                theSource.Cleanup();
                theSource = null;
                GC.Collect();
            }
            theSource = new MBox_Sensor(this);
            theSource.Init(Settings.Default.DataSource, Settings.Default.ComPortSelected);
        }

        public Chart GetChart()
        {
            return DataChart;
        }

        public string GetComPort()
        {
            return Settings.Default.ComPortSelected;
        }

        public MBox_Sensor GetDataSource()
        {
            return theSource;
        }

        /// <summary>
        /// A form counts as on screen only if its whole rectangle fits inside a single screen's
        /// working area. A window straddling two monitors therefore returns false.
        /// </summary>
        public bool IsOnScreen(Form form)
        {
            foreach (var screen in Screen.AllScreens)
            {
                var formRectangle = new Rectangle(form.Left, form.Top, form.Width, form.Height);
                if (screen.WorkingArea.Contains(formRectangle)) return true;
            }
            return false;
        }

        public bool SensorIsConnected()
        {
            return theSource != null ? theSource.IsConnected() : false;
        }

        public void StartTimer()
        {
            timer1.Start();
        }

        public void StopTimer()
        {
            timer1.Stop();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Application.Exit raises FormClosing, so Form1_FormClosing still saves settings and
            // cleans up.
            Application.Exit();
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            var setupDialog = new SetupDialog(this);
            setupDialog.StartPosition = FormStartPosition.CenterParent;
            setupDialog.ShowDialog();
        }

        private void ChartGetToolTipText(object sender, ToolTipEventArgs e)
        {
            theChart.GetToolTipText(sender, e);
        }

        private void ChartMouseMove(object sender, MouseEventArgs e)
        {
            theChart.MouseMove(sender, e);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Settings are saved first. The timer is then stopped before the source and chart are
            // cleaned up, so no tick runs against nulled fields.
            Settings.Default.Location = Location;
            Settings.Default.Zoomindex = theChart.ChartRangeIndex;
            Settings.Default.Save();
            timer1.Stop();
            timer1.Dispose();
            if (theSource != null) theSource.Cleanup();
            theSource = null;
            if (theChart != null) theChart.Cleanup();
            theChart = null;
            GC.Collect();
        }

        /// <summary>
        /// Formats with two decimals and returns "N/A" for the invalid marker. When UnitsIndex is 1
        /// it converts to Fahrenheit. For offsets, 32 is subtracted after conversion so only the
        /// scale applies; with the standard formula, 1.0 °C gives 33.8 − 32 = 1.80.
        /// </summary>
        private string GetSensorValueTemp(double val, double invalid_value, bool offset = false)
        {
            if (val == invalid_value) return "N/A";
            if (Settings.Default.UnitsIndex != 1) return val.ToString("F2");
            val = Utility.ConvertCelsiusToFahrenheit(val);
            if (offset) val -= 32;
            return val.ToString("F2");
        }

        /// <summary>
        /// ID 0 means temperature, 1 pressure and 2 humidity. The current offset pre-fills the
        /// dialog, in Fahrenheit degrees when UnitsIndex is 1. An unknown ID leaves the caption
        /// empty and changes nothing.
        /// </summary>
        private void InputNewOffset(string text, int ID)
        {
            var caption = "";
            DialogInput dialog;
            double v;
            switch (ID)
            {
                case 0:
                    if (Settings.Default.UnitsIndex == 1) caption = (Utility.ConvertCelsiusToFahrenheit(SensorData.SensorTempOffset) - 32).ToString();
                    else caption = SensorData.SensorTempOffset.ToString();
                    break;
                case 1:
                    caption = SensorData.SensorPressOffset.ToString();
                    break;
                case 2:
                    caption = SensorData.SensorHumOffset.ToString();
                    break;
            }
            dialog = new DialogInput(text, caption);
            dialog.StartPosition = FormStartPosition.CenterParent;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                v = dialog.GetOffset();
                // A result equal to invalid_value is ignored, and so is any input when no source
                // exists.
                if (v != SensorData.invalid_value && theSource != null)
                {
                    switch (ID)
                    {
                        case 0:
                            theSource.SetTempOffset(v);
                            break;
                        case 1:
                            theSource.SetPressOffset(v);
                            break;
                        case 2:
                            theSource.SetHumidityOffset(v);
                            break;
                    }
                }
            }
            // The dialog is disposed whatever its result.
            dialog.Dispose();
        }

        private void lHumidityOffsetDoubleClick(object sender, MouseEventArgs e)
        {
            InputNewOffset("Enter new humidity offset [%]", 2);
        }

        private void lPressOffsetDoubleClick(object sender, MouseEventArgs e)
        {
            InputNewOffset("Enter new pressure offset [hPa]", 1);
        }

        private void lTempOffsetDoubleClick(object sender, MouseEventArgs e)
        {
            InputNewOffset("Enter new temperature offset " + (Settings.Default.UnitsIndex == 1 ? "[F]" : "[C]"), 0);
        }

        /// <summary>
        /// Searches HKLM Software\ASCOM, falling back to the WOW6432Node path, for a subkey with
        /// Name "Platform", a Description containing DriverHelper version 6, and a
        /// CurrentDotNetPlatformVersion of at least 6.5.0.3234. It then checks for the driver key.
        /// Any exception leaves the flags as they are, and that includes the one raised when
        /// OpenSubKey returns null for a missing driver key.
        /// </summary>
        private bool MBoxAscomDriverPresent()
        {
            var ascomPlatformVersionOk = false;
            var ascomDriverInstalled = false;
            try
            {
                var ascomHklm = Registry.LocalMachine.OpenSubKey(@"Software\ASCOM\");
                if (ascomHklm == null) ascomHklm = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432NODE\ASCOM\");
                if (ascomHklm == null) return false;
                var ascomSubKeys = ascomHklm.GetSubKeyNames();
                for (var i = 0; i < ascomSubKeys.Length; i++)
                {
                    var ascomSubKey = ascomHklm.OpenSubKey(ascomSubKeys[i]);
                    if (ascomSubKey == null) continue;
                    if (!Convert.ToString(ascomSubKey.GetValue("Name")).Equals("Platform", StringComparison.OrdinalIgnoreCase)) continue;
                    if (Convert.ToString(ascomSubKey.GetValue("Description")).IndexOf("DriverHelper, Version=6", StringComparison.CurrentCultureIgnoreCase) < 0) continue;
                    // An unparsable version string ends the whole check with false instead of
                    // trying further subkeys.
                    if (!Version.TryParse(Convert.ToString(ascomSubKey.GetValue("CurrentDotNetPlatformVersion")), out var version)) return false;
                    // For example, 6.5.0.3000 is skipped and the loop moves on, while 6.6 passes.
                    if (version < new Version(6, 5, 0, 3234)) continue;
                    ascomPlatformVersionOk = true;
                    break;
                }
                if (Registry.LocalMachine.OpenSubKey(@"Software\ASCOM\ObservingConditions Drivers\ASCOM.MBox.ObservingConditions").Name != null) ascomDriverInstalled = true;
            }
            catch (Exception)
            {
            }
            // Both flags must be true for the result to be true.
            return ascomPlatformVersionOk & ascomDriverInstalled;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Restores the saved location. The form is recentered when it isn't wholly on one
            // screen, or when both saved coordinates are at or below zero, such as the point
            // (0,0).
            Location = Settings.Default.Location;
            if (!IsOnScreen(this)) CenterToScreen();
            else
            {
                var point = Location;
                if (point.X <= 0 && point.Y <= 0) CenterToScreen();
            }
            WindowState = FormWindowState.Normal;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ChangeCursor(true);
        }

        /// <summary>
        /// Marshals the update to the UI thread when called from another thread. timer1 is a Forms
        /// timer, so its ticks already run on the UI thread and take the direct branch.
        /// </summary>
        private void SetText(Label label, string text)
        {
            void SetDelegate()
            {
                label.Text = text;
            }

            if (label.InvokeRequired) label.Invoke(new MethodInvoker(SetDelegate));
            else label.Text = text;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (theSource != null)
            {
                // Each reading shows "N/A" when it equals its invalid marker. Pressure must also
                // be above zero to be shown.
                if (SensorData.SensorTemp != SensorData.invalid_temperature)
                    SetText(lSensorTemperature, GetSensorValueTemp(SensorData.SensorTemp, SensorData.invalid_temperature));
                else SetText(lSensorTemperature, "N/A");
                if (SensorData.SensorPress != SensorData.invalid_pressure && SensorData.SensorPress > 0) SetText(lSensorPressure, SensorData.SensorPress.ToString("F2"));
                else SetText(lSensorPressure, "N/A");
                if (SensorData.SensorDewpoint != SensorData.invalid_dewpoint)
                    SetText(lSensorDewpoint, GetSensorValueTemp(SensorData.SensorDewpoint, SensorData.invalid_value));
                else SetText(lSensorDewpoint, "N/A");
                if (SensorData.SensorHumidity != SensorData.invalid_humidity) SetText(lSensorHumidity, SensorData.SensorHumidity.ToString("F2"));
                else SetText(lSensorHumidity, "N/A");
                if (SensorData.SensorTempOffset != SensorData.invalid_value)
                    SetText(lTemperatureOffset, GetSensorValueTemp(SensorData.SensorTempOffset, SensorData.invalid_value, true));
                else SetText(lTemperatureOffset, "N/A");
                if (SensorData.SensorPressOffset != SensorData.invalid_value) SetText(lPressureOffset, SensorData.SensorPressOffset.ToString("F2"));
                else SetText(lPressureOffset, "N/A");
                // The humidity offset is shown with four decimals, unlike the other values.
                if (SensorData.SensorHumOffset != SensorData.invalid_value) SetText(lHumidityOffset, SensorData.SensorHumOffset.ToString("F4"));
                else SetText(lHumidityOffset, "N/A");
            }
            else
            {
                SetText(lSensorTemperature, "N/A");
                SetText(lSensorPressure, "N/A");
                SetText(lPressureOffset, "N/A");
                SetText(lTemperatureOffset, "N/A");
            }

            // Shows one of three states: searching, connected, or not found.
            if (theSource.GetSearchingMBox())
            {
                lComPort.Visible = true;
                lSearchingMBox.Visible = true;
                // When the saved port is "Simulator", the label shows the port the source reports;
                // otherwise it shows the saved port. Data is invalidated on every searching tick.
                if (GetComPort() == "Simulator")
                {
                    lSearchingMBox.Text = "Searching Envir-o-Mote";
                    lComPort.Text = DataSourceGetConnectionPort();
                }
                else
                {
                    lSearchingMBox.Text = "Trying other Port";
                    lComPort.Text = GetComPort();
                }
                DataSourceInvalidateData();
            }
            else if (theSource.IsConnected())
            {
                lSearchingMBox.Visible = true;
                lComPort.Visible = true;
                lSearchingMBox.Text = @"Connected";
                // A firmware value of 0.0 or invalid_firmware means it hasn't been read yet, so
                // the label says "Connecting".
                if (SensorData.SensorFirmware != 0.0 && SensorData.SensorFirmware != SensorData.invalid_firmware)
                    lComPort.Text = string.Format("Connected @ {0} Firmware {1}", DataSourceGetConnectionPort(), SensorData.SensorFirmware.ToString("F2"));
                else lComPort.Text = string.Format("Connecting @ {0}..", DataSourceGetConnectionPort());
            }
            else
            {
                lSearchingMBox.Visible = true;
                lComPort.Visible = true;
                lSearchingMBox.Text = "Not Found";
                // Only the "Not Found" text stays visible, because the port label is hidden again.
                lComPort.Visible = false;
            }

            // A chart point needs a valid dew point, temperature and pressure, and the interval
            // must have passed. If Chartupdate_Seconds were 60, a point added at time t would
            // block further points until after t+60 s.
            if (SensorData.SensorDewpoint != SensorData.invalid_dewpoint && SensorData.SensorTemp != SensorData.invalid_temperature &&
                SensorData.SensorPress != SensorData.invalid_pressure && NextChartUpdate < DateTime.Now)
            {
                theChart.AddDataPoint();
                NextChartUpdate = DateTime.Now.AddSeconds(AppProperties.Chartupdate_Seconds);
            }

            // With the Forms timer's default 100 ms interval, which InitializeComponent leaves
            // unchanged, the code below runs on every 101st tick, about every 10 seconds.
            TenSecondTimer++;
            if (TenSecondTimer <= 100) return;
            TenSecondTimer = 0;

            // Calibration data is requested again while the source is connected and any of the
            // three offsets is still invalid.
            if (theSource != null && theSource.IsConnected() &&
                (SensorData.SensorPressOffset == SensorData.invalid_value || SensorData.SensorTempOffset == SensorData.invalid_value ||
                 SensorData.SensorHumOffset == SensorData.invalid_value))
                theSource.GetCalibrationData();

            // Only the sole running instance writes the files below.
            if (InstanceCount != 1) return;

            // Overwrites a single line in the temp folder: a "u"-format timestamp, the pressure
            // and the temperature, separated by "|". The numbers use the current culture's default
            // formatting.
            if (SensorData.SensorPress != SensorData.invalid_pressure && SensorData.SensorTemp != SensorData.invalid_temperature)
            {
                Console.WriteLine("Writing data feed");
                var directory = Path.GetTempPath();
                var file = Path.Combine(directory, "DataFeed.txt");
                var lines = new[]
                {
                    DateTime.Now.ToString("u") + "|" + SensorData.SensorPress + "|" + SensorData.SensorTemp
                };
                File.WriteAllLines(file, lines);
            }

            // Written on every 7th slow pass, roughly every 70 seconds, and only while the setting
            // is on.
            if (!Settings.Default.WriteBoltwoodFile) return;
            WriteBoltwoodFile++;
            if (WriteBoltwoodFile <= 6) return;
            Console.WriteLine("Writing Boltwood file");
            WriteBoltwoodFile = 0;
            // The seconds since the last sensor update are truncated toward zero by the cast.
            var secondsSinceUpdate = (long)DateTime.Now.Subtract(SensorData.LastSensorUpdate).TotalSeconds;
            // Builds one line of 21 space-separated fields, padded to fixed widths. Commas are
            // replaced with dots so cultures that use a decimal comma still produce dots. The
            // constant fields fill slots for which no reading is taken here.
            var boltwoodLine = string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13} {14} {15} {16} {17} {18} {19} {20}",
                DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture).PadLeft(10),
                DateTime.Now.ToString("HH:mm:ss.ff", CultureInfo.InvariantCulture).PadLeft(11),
                "C",
                "m",
                "0.0".PadLeft(6),
                SensorData.SensorTemp.ToString().Replace(",", ".").PadLeft(6),
                "0.0".PadLeft(7),
                "-1".PadLeft(6),
                SensorData.SensorHumidity.ToString().Replace(",", ".").PadLeft(3),
                SensorData.SensorDewpoint.ToString().Replace(",", ".").PadLeft(6),
                "0".PadLeft(3),
                "0",
                "0",
                secondsSinceUpdate.ToString().PadLeft(5),
                "0".PadLeft(12),
                "0",
                "0",
                "0",
                "0",
                "0",
                "0");
            // Overwrites Boltwood.txt in the user's Personal (Documents) folder with the single
            // line.
            File.WriteAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Boltwood.txt", new[] { boltwoodLine });
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container, which owns timer1 and toolTip, before the base
            // Form cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(Form1));
            label1 = new Label();
            lSensorTemperature = new Label();
            label2 = new Label();
            lTemperatureOffset = new Label();
            timer1 = new Timer(components);
            lPressureOffset = new Label();
            lSensorPressure = new Label();
            label3 = new Label();
            lHumidityOffset = new Label();
            lSensorHumidity = new Label();
            label8 = new Label();
            lSensorDewpoint = new Label();
            label7 = new Label();
            btnSetup = new Button();
            DataChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            btnClose = new Button();
            label4 = new Label();
            label5 = new Label();
            lSearchingMBox = new Label();
            lComPort = new Label();
            toolTip = new ToolTip(components);
            lChartRange = new Label();
            ((ISupportInitialize) (DataChart)).BeginInit();
            SuspendLayout();

            label1.Font = new Font("Arial Unicode MS", 10F);
            label1.ForeColor = SystemColors.ControlLight;
            label1.Location = new Point(24, 274);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(100, 17);
            label1.TabIndex = 0;
            label1.Text = "Temperature:";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            lSensorTemperature.Font = new Font("Arial Unicode MS", 14F);
            lSensorTemperature.ForeColor = SystemColors.ControlLight;
            lSensorTemperature.Location = new Point(24, 295);
            lSensorTemperature.Name = "lSensorTemperature";
            lSensorTemperature.Size = new System.Drawing.Size(100, 25);
            lSensorTemperature.TabIndex = 1;
            lSensorTemperature.Text = "? °";
            lSensorTemperature.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            label2.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label2.ForeColor = SystemColors.ControlLight;
            label2.Location = new Point(24, 325);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(100, 17);
            label2.TabIndex = 2;
            label2.Text = "temp. offset";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(label2, "Temperature Offset [°C] - doble click to change offset");
            label2.MouseDoubleClick += new MouseEventHandler(lTempOffsetDoubleClick);

            lTemperatureOffset.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lTemperatureOffset.ForeColor = SystemColors.ControlLight;
            lTemperatureOffset.Location = new Point(24, 343);
            lTemperatureOffset.Name = "lTemperatureOffset";
            lTemperatureOffset.Size = new System.Drawing.Size(100, 17);
            lTemperatureOffset.TabIndex = 3;
            lTemperatureOffset.Text = "-";
            lTemperatureOffset.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(lTemperatureOffset, "Temperature Offset [°C] - doble click to change offset");
            lTemperatureOffset.MouseDoubleClick += new MouseEventHandler(lTempOffsetDoubleClick);

            timer1.Tick += new EventHandler(timer1_Tick);

            lPressureOffset.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lPressureOffset.ForeColor = SystemColors.ControlLight;
            lPressureOffset.Location = new Point(127, 343);
            lPressureOffset.Name = "lPressureOffset";
            lPressureOffset.Size = new System.Drawing.Size(100, 17);
            lPressureOffset.TabIndex = 7;
            lPressureOffset.Text = "-";
            lPressureOffset.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(lPressureOffset, "Pressure Offset [hPa] - doble click to change offset");
            lPressureOffset.MouseDoubleClick += new MouseEventHandler(lPressOffsetDoubleClick);

            lSensorPressure.Font = new Font("Arial Unicode MS", 14F);
            lSensorPressure.ForeColor = SystemColors.ControlLight;
            lSensorPressure.Location = new Point(127, 295);
            lSensorPressure.Name = "lSensorPressure";
            lSensorPressure.Size = new System.Drawing.Size(100, 25);
            lSensorPressure.TabIndex = 5;
            lSensorPressure.Text = "? hPa";
            lSensorPressure.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            label3.Font = new Font("Arial Unicode MS", 10F);
            label3.ForeColor = SystemColors.ControlLight;
            label3.Location = new Point(127, 274);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(100, 17);
            label3.TabIndex = 4;
            label3.Text = "Pressure:";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            lHumidityOffset.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lHumidityOffset.ForeColor = SystemColors.ControlLight;
            lHumidityOffset.Location = new Point(230, 343);
            lHumidityOffset.Name = "lHumidityOffset";
            lHumidityOffset.Size = new System.Drawing.Size(100, 17);
            lHumidityOffset.TabIndex = 11;
            lHumidityOffset.Text = "-";
            lHumidityOffset.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(lHumidityOffset, "Humidity Offset [%] - doble click to change offset\r\n");
            lHumidityOffset.MouseDoubleClick += new MouseEventHandler(lHumidityOffsetDoubleClick);

            lSensorHumidity.Font = new Font("Arial Unicode MS", 14F);
            lSensorHumidity.ForeColor = SystemColors.ControlLight;
            lSensorHumidity.Location = new Point(230, 295);
            lSensorHumidity.Name = "lSensorHumidity";
            lSensorHumidity.Size = new System.Drawing.Size(100, 25);
            lSensorHumidity.TabIndex = 9;
            lSensorHumidity.Text = "? %";
            lSensorHumidity.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            label8.Font = new Font("Arial Unicode MS", 10F);
            label8.ForeColor = SystemColors.ControlLight;
            label8.Location = new Point(230, 274);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(100, 17);
            label8.TabIndex = 8;
            label8.Text = "Humidity:";
            label8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            lSensorDewpoint.Font = new Font("Arial Unicode MS", 14F);
            lSensorDewpoint.ForeColor = SystemColors.ControlLight;
            lSensorDewpoint.Location = new Point(333, 295);
            lSensorDewpoint.Name = "lSensorDewpoint";
            lSensorDewpoint.Size = new System.Drawing.Size(100, 25);
            lSensorDewpoint.TabIndex = 13;
            lSensorDewpoint.Text = "? °";
            lSensorDewpoint.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            label7.Font = new Font("Arial Unicode MS", 10F);
            label7.ForeColor = SystemColors.ControlLight;
            label7.Location = new Point(333, 274);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(100, 17);
            label7.TabIndex = 12;
            label7.Text = "Dew Point:";
            label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            btnSetup.Location = new Point(451, 308);
            btnSetup.Name = "btnSetup";
            btnSetup.Size = new System.Drawing.Size(75, 23);
            btnSetup.TabIndex = 1;
            btnSetup.Text = "Setup";
            btnSetup.UseVisualStyleBackColor = true;
            btnSetup.Click += new EventHandler(btnSetup_Click);

            DataChart.BackColor = SystemColors.Control;
            DataChart.Location = new Point(10, 12);
            DataChart.Name = "DataChart";
            DataChart.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.None;
            DataChart.Size = new System.Drawing.Size(516, 246);
            DataChart.TabIndex = 15;
            DataChart.Text = "DataChart";
            DataChart.GetToolTipText += new EventHandler<ToolTipEventArgs>(ChartGetToolTipText);
            DataChart.MouseMove += new MouseEventHandler(ChartMouseMove);

            btnClose.Location = new Point(451, 337);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(75, 23);
            btnClose.TabIndex = 2;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += new EventHandler(btnClose_Click);

            label4.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label4.ForeColor = SystemColors.ControlLight;
            label4.Location = new Point(127, 325);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(100, 17);
            label4.TabIndex = 17;
            label4.Text = "pres. offset";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(label4, "Pressure Offset [hPa] - doble click to change offset");
            label4.MouseDoubleClick += new MouseEventHandler(lPressOffsetDoubleClick);

            label5.Font = new Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label5.ForeColor = SystemColors.ControlLight;
            label5.Location = new Point(230, 325);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(100, 17);
            label5.TabIndex = 18;
            label5.Text = "hum. offset";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toolTip.SetToolTip(label5, "Humidity Offset [%] - doble click to change offset\r\n");
            label5.MouseDoubleClick += new MouseEventHandler(lHumidityOffsetDoubleClick);

            lSearchingMBox.ForeColor = SystemColors.ControlLight;
            lSearchingMBox.Location = new Point(328, 329);
            lSearchingMBox.Name = "lSearchingMBox";
            lSearchingMBox.Size = new System.Drawing.Size(111, 13);
            lSearchingMBox.TabIndex = 19;
            lSearchingMBox.Text = "Connected";
            lSearchingMBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lSearchingMBox.Visible = false;

            lComPort.ForeColor = SystemColors.ControlLight;
            lComPort.Location = new Point(328, 347);
            lComPort.Name = "lComPort";
            lComPort.Size = new System.Drawing.Size(111, 13);
            lComPort.TabIndex = 20;
            lComPort.Text = "Connected @ COM99";
            lComPort.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lComPort.Visible = false;

            lChartRange.AutoSize = true;
            lChartRange.BackColor = SystemColors.Control;
            lChartRange.Location = new Point(36, 229);
            lChartRange.Name = "lChartRange";
            lChartRange.Size = new System.Drawing.Size(25, 13);
            lChartRange.TabIndex = 21;
            lChartRange.Text = "24 hr";

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlDarkDark;
            ClientSize = new System.Drawing.Size(539, 369);
            Controls.Add(lChartRange);
            Controls.Add(lComPort);
            Controls.Add(lSearchingMBox);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(btnClose);
            Controls.Add(DataChart);
            Controls.Add(btnSetup);
            Controls.Add(lSensorDewpoint);
            Controls.Add(label7);
            Controls.Add(lHumidityOffset);
            Controls.Add(lSensorHumidity);
            Controls.Add(label8);
            Controls.Add(lPressureOffset);
            Controls.Add(lSensorPressure);
            Controls.Add(label3);
            Controls.Add(lTemperatureOffset);
            Controls.Add(label2);
            Controls.Add(lSensorTemperature);
            Controls.Add(label1);
            Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Mbox";
            Text = "Norvetor.MBOX 2.15";
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            Load += new EventHandler(OnLoad);
            MouseMove += new MouseEventHandler(OnMouseMove);
            ((ISupportInitialize) (DataChart)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
