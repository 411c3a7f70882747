/// <summary>
/// Holds shared settings for a sensor chart: chart, axis, series and legend names, label formats,
/// file-dialog filters, default file names, an error message, colours and x-axis interval settings.
/// </summary>
public static class ChartProperties
{
   public const string ChartAreaName = "Sensor data";
   public const string ChartXAxisLabelStyle = "HH:mm";
   public const string ChartXAxisName = "Time";
   /// <summary>
   /// The format "{0:0}" shows values with no decimals, so 21.6 is labelled 22.
   /// </summary>
   public const string ChartY2AxisLabelStyle = "{0:0}";
   public const string ChartY2AxisName = "Pressure";
   public const string ChartYAxisLabelStyle = "{0:0}";
   public const string ChartYAxisName = "Temperature";

   /// <summary>
   /// The filter is made of description|pattern pairs joined by "|", the form Windows Forms file
   /// dialogs expect.
   /// </summary>
   public const string CSVFileFilter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
   public const string CSVFileName = "SensorData";

   public const string DewpLegendName = "DewpLegend";
   public const string DewpSeriesName = "Dew point";

   public const string FileSaveError = "Failed to save file";

   public const string GraphFileFilter = "JPG files (*.jpg)|*.jpg|All files (*.*)|*.*";
   public const string GraphFileName = "Graph.jpg";

   public const string HumiditySeriesName = "Humidity";

   public const string PressLegendName = "PressLegend";
   public const string PressSeriesName = "Pressure";

   public const string TempLegendName = "TempLegend";
   public const string TempSeriesName = "Temperature";

   public const int XAxisInterval = 3;
   /// <summary>
   /// Together with XAxisInterval, this puts an x-axis interval every 3 minutes.
   /// </summary>
   public const System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType XAxisIntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;

   #region Chart attributes

   /// <summary>
   /// Unlike the constants above, these fields are static and writable, so other code can change
   /// them at run time.
   /// </summary>
   public static System.Drawing.Color BackgroundColor = System.Drawing.Color.Black;

   public static System.Windows.Forms.DataVisualization.Charting.ChartColorPalette ColorPalette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;

   /// <summary>
   /// An alpha of 120 out of 255 makes this lime partly transparent.
   /// </summary>
   public static System.Drawing.Color DesignLineColor = System.Drawing.Color.FromArgb(120, System.Drawing.Color.Lime);

   public static System.Drawing.Color DewpSeriesColor = System.Drawing.Color.FromArgb(237, 246, 4);

   public static System.Drawing.Color PressSeriesColor = System.Drawing.Color.FromArgb(0, 128, 255);

   public static System.Drawing.Color TempSeriesColor = System.Drawing.Color.FromArgb(255, 64, 64);

   #endregion

   #region Chart data ranges

   public static short ChartRange = 15;

   public static short ChartRightBuffer = 2;

   #endregion
}
