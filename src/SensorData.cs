/// <summary>
/// Holds the latest sensor readings, update times and calibration offsets as shared static state.
/// Each field starts at its matching value from the invalidity flags until code assigns it.
/// </summary>
public static class SensorData
{
   #region Invalidity flags

   /// <summary>
   /// The float literals are widened to double, so this field holds the nearest float value to
   /// -273.15, not exactly -273.15.
   /// </summary>
   public static double invalid_dewpoint = -273.15f;
   public static double invalid_firmware = 0.0f;
   public static double invalid_humidity = 0.0f;
   public static double invalid_pressure = 0.0f;
   public static double invalid_temperature = -273.15f;
   public static double invalid_value = -1000000.0f;

   #endregion

   #region Sensor data

   public static System.DateTime LastCalibrationUpdate;
   public static System.DateTime LastSensorUpdate;

   public static double SensorDewpoint = invalid_dewpoint;
   public static double SensorFirmware = invalid_firmware;
   public static double SensorHumidity = invalid_humidity;
   public static double SensorPress = invalid_pressure;
   public static double SensorTemp = invalid_temperature;

   #endregion

   #region Sensor calibration data

   public static double SensorHumOffset = invalid_value;
   public static double SensorPressOffset = invalid_value;
   public static double SensorTempOffset = invalid_value;

   #endregion
}
