// Stand-in for the ASCOM Platform's ObservingConditions driver access (Windows/COM, not available here) and
// the MBox ASCOM driver behind it. The device's readings come from a text file named after the device id in
// the temp folder, e.g. /tmp/ASCOM.MBox.ObservingConditions.txt with the lines
//   Temperature=12.5  Pressure=1013.2  Humidity=55  DewPoint=3.6  Firm=2.15
// Offsets sent with CommandBlind ("<AmbTempN>", "<PressN>", "<HumidityN>", N in tenths) are stored in the
// same file (AmbTempOffset=N ...), as the device keeps them, and apply to its readings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Norvetor.MBox.MBox_SensorSpace
{
    public class AscomDriver
    {
        private readonly string deviceFile;
        private bool connected;

        public AscomDriver(string device)
        {
            deviceFile = Path.Combine(Path.GetTempPath(), device + ".txt");
        }

        public bool Connected
        {
            get { return connected && File.Exists(deviceFile); }
            set
            {
                if (value && !File.Exists(deviceFile)) throw new InvalidOperationException("ASCOM device not available: " + deviceFile);
                connected = value;
            }
        }

        public double Temperature => Read("Temperature") + Read("AmbTempOffset") / 10;

        public double Pressure => Read("Pressure") + Read("PressOffset") / 10;

        public double Humidity => Read("Humidity") + Read("HumidityOffset") / 10;

        public double DewPoint => Read("DewPoint");

        public double TimeSinceLastUpdate(string property)
        {
            return DateTime.Now.Subtract(File.GetLastWriteTime(deviceFile)).TotalSeconds;
        }

        /// <summary>
        /// "<AmbTemp>", "<Press>", "<Humidity>": the stored offset; "<Firm>": the firmware version
        /// </summary>
        public string CommandString(string command, bool raw)
        {
            string name = command.Trim('<', '>');
            return name == "Firm" ? Read(name).ToString() : (Read(name + "Offset") / 10).ToString();
        }

        /// <summary>
        /// "<AmbTempN>", "<PressN>", "<HumidityN>": stores the offset N (tenths)
        /// </summary>
        public void CommandBlind(string command, bool raw)
        {
            string text = command.Trim('<', '>');
            int number = text.IndexOfAny("-0123456789".ToCharArray());
            Dictionary<string, string> values = ReadAll();
            values[text.Substring(0, number) + "Offset"] = text.Substring(number);
            File.WriteAllLines(deviceFile, values.Select(pair => pair.Key + "=" + pair.Value));
        }

        private double Read(string name)
        {
            string value;
            return ReadAll().TryGetValue(name, out value) ? double.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        private Dictionary<string, string> ReadAll()
        {
            return File.ReadAllLines(deviceFile).Select(line => line.Split('=')).Where(pair => pair.Length == 2)
                       .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
        }
    }
}
