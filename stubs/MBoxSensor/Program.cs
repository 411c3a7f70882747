// Stand-in for the MBox sensor device: speaks the device's serial protocol on
// stdin/stdout, meant to run behind socat on a pty.
// Usage: MBoxSensor.exe <temperature °C> <pressure Pa> <humidity %> [firmware]
// e.g.   socat pty,raw,echo=0,link=/dev/ttyUSB9 EXEC:"mono MBoxSensor.exe 21.5 101325 45"
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Norvetor.MBox.Stubs
{
    internal static class Program
    {
        private const string SensorName = "MBox Series Origin Easy used Northfield Optics";
        private const string CalibrationName = "AAG CloudWatcher Origin Easy";

        private static readonly object sync = new object();
        private static readonly Stream output = Console.OpenStandardOutput();
        private static double temperature, pressure, humidity, firmware = 2.15;
        private static int tempOffset, pressOffset, humOffset;

        private static int Main(string[] args)
        {
            var inv = CultureInfo.InvariantCulture;
            if (args.Length < 3 || args.Length > 4
                || !double.TryParse(args[0], NumberStyles.Float, inv, out temperature)
                || !double.TryParse(args[1], NumberStyles.Float, inv, out pressure)
                || !double.TryParse(args[2], NumberStyles.Float, inv, out humidity)
                || (args.Length == 4 && !double.TryParse(args[3], NumberStyles.Float, inv, out firmware)))
            {
                Console.Error.WriteLine("Usage: MBoxSensor.exe <temperature °C> <pressure Pa> <humidity %> [firmware]");
                return 1;
            }

            var reader = new Thread(ReadInput) { IsBackground = true };
            reader.Start();
            while (!reader.Join(2000))
                SendSensor();
            return 0;
        }

        private static void ReadInput()
        {
            var input = Console.OpenStandardInput();
            var buffer = new byte[256];
            var text = new StringBuilder();
            var token = new Regex(@"HelloCloudWatcherV3|C!|<(AmbTemp|Press|Humidity)(-?\d+)>");
            int n;
            while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                text.Append(Encoding.ASCII.GetString(buffer, 0, n));
                string s = text.ToString();
                int consumed = 0;
                for (Match m = token.Match(s); m.Success; m = m.NextMatch())
                {
                    Handle(m);
                    consumed = m.Index + m.Length;
                }
                text.Remove(0, consumed);
                if (text.Length > 1024)
                    text.Remove(0, text.Length - 64);
            }
        }

        private static void Handle(Match m)
        {
            Console.Error.WriteLine("MBoxSensor: got " + m.Value);
            if (m.Value == "HelloCloudWatcherV3")
            {
                SendSensor();
                return;
            }
            if (m.Value != "C!")
            {
                int val = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                lock (sync)
                {
                    switch (m.Groups[1].Value)
                    {
                        case "AmbTemp": tempOffset = val; break;
                        case "Press": pressOffset = val; break;
                        default: humOffset = val; break;
                    }
                }
            }
            SendCalibration();
        }

        private static void SendSensor()
        {
            double t, p, h;
            lock (sync)
            {
                t = temperature + tempOffset / 10.0;
                p = pressure + pressOffset * 10.0;
                h = humidity + humOffset / 10.0;
            }
            double g = Math.Log(Math.Max(h, 0.1) / 100.0) + 17.62 * t / (243.12 + t);
            double dew = 243.12 * g / (17.62 - g);
            var f = new string[17];
            for (int i = 0; i < f.Length; i++)
                f[i] = "0";
            f[1] = Num(p);
            f[5] = Num(t);
            f[9] = Num(h);
            f[13] = Num(dew);
            f[16] = Num(firmware);
            Send(SensorName + "," + string.Join(",", f));
        }

        private static void SendCalibration()
        {
            lock (sync)
                Send(string.Format(CultureInfo.InvariantCulture, "{0},0,{1},0,{2},0,{3}",
                    CalibrationName, pressOffset, tempOffset, humOffset));
        }

        private static string Num(double v)
        {
            return v.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ' ');
        }

        private static void Send(string body)
        {
            string sentence = "$" + body + "*";
            byte[] bytes = Encoding.ASCII.GetBytes(sentence + GetChecksum(sentence) + "\r\n");
            lock (output)
            {
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        // Same calculation as the program: XOR of the chars between '$' and '*'.
        private static string GetChecksum(string sentence)
        {
            int start = sentence.IndexOf('$') + 1, end = sentence.IndexOf('*');
            int sum = sentence[start];
            for (int i = start + 1; i < end; i++)
                sum ^= sentence[i];
            return sum.ToString("X4");
        }
    }
}
