/// <summary>
/// Compile-time constants: user-facing message texts, display formats for sensor readings, and
/// names of external files, processes and a driver identifier. Because they are const, each value
/// is copied into calling code at compile time, so any assembly that uses one must be recompiled
/// when it changes.
/// </summary>
public static class AppProperties
{
    
    public const int Chartupdate_Seconds = 5;

    public const string Info = "Information";
    public const string Error = "Error";


    public const string NotAvailable = "N/A";
    public const string Generic_Error = "Error occured";

    /// <summary>
    /// Custom numeric format: "0.0" rounds to one decimal place and the other characters print as
    /// literal text, so 21.46 becomes "21.5°C".
    /// </summary>
    public const string SensorTempFormat =      "0.0°C";
    public const string SensorTempFormatFahrenheit = "0.0°F";

    public const string SensorHumFormat =      "0'%";

    /// <summary>
    /// Same one-decimal rounding, so 1013.27 prints as "1013.3hPa".
    /// </summary>
    public const string SensorPressFormat =   "0.0hPa";

    public const string AscomDriverID = "ASCOM.MBox.ObservingConditions";
    public const string AscomName = "Ascom";
    public const string MBoxNotFound = "No MBox found";
    public const string SearchingMBox = "Waiting for MBox";
    public const string SearchingMBoxOnPort = "Waiting for MBox on" ;
    public const string MBoxConnectedOn = "Connected on";
    public const string AutoDetectName = "AutoDetect";

    public const string libusb = "libusb0.dll";

    public const string AVRDudeConf = "avrdude.conf";
    public const string AVRDudeProcessName = "avrdude";
    public const string AVRDudeExe = "avrdude.exe";

    public const string FWUpdateNotConnected = "MBox not connected, unable to update firmware";
    public const string FWUpdateFailed = "Error during Firmware update";
    public const string FWUpdateSuccess = "Firwmare updated successfully";

    public const string RefractionFile = "10micronRefraction.txt";

      public const string NewTempOffset = "Please enter new temperature offset (°C)";
    public const string NewTempOffsetFahrenheit = "Please enter new temperature offset (°F)";

    public const string NewPressOffset = "Please enter new pressure offset";

    public const string NewHumOffset = "Please enter new humidity offset";

    /// <summary>
    /// Uses the file-dialog filter syntax: display text, a pipe, then the match pattern.
    /// </summary>
    public const string HexFileFilter = "hex files (*.hex)|*.hex";

    public const string AscomConnectfailed = "Ascom connection failed";
}
