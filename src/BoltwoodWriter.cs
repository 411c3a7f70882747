/*
 * Formats the current date and time plus the shared SensorData temperature, humidity and dew point
 * into one fixed-layout, comma-separated line. It prints the line to the console and also writes
 * it to aag.dat in the user's Personal folder.
 */
using System;
using System.Globalization;
using System.IO;

namespace Norvetor.MBox
{
   internal class BoltwoodWriter
   {
      public BoltwoodWriter(double temperature, double pressure, double humidity)
      {
         this.pressure = pressure;
         this.humidity = humidity;
         this.temperature = temperature;
      }

      private readonly double temperature;
      private readonly double pressure;
      private readonly double humidity;

      public void Write()
      {
         // Sensor values are turned into text with the current culture, and any comma is replaced
         // by a dot, so 12,5 becomes 12.5. All other columns are fixed literals padded to width.
         string LineData = string.Format(
            "{0,8}, {1, 9} C, {2, 1}, {3, 1},watts={4,6}, {5,6} C,wind={6, 1}, {7,6}%, {8,3} C,{9, 3} C,{10, 1},rain={11,1}, {12, 1}, {13, 5},{14,5}, {15, 1}, {16,1}, {17,1}, {18,1}, {19,1}, {20,1}",
            DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture).PadLeft(10),
            DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture).PadLeft(11), "0", "1",
            "0.0".PadLeft(6), SensorData.SensorTemp.ToString().Replace(",", ".").PadLeft(6),
            "0.0".PadLeft(7), "0.0".PadLeft(6), SensorData.SensorHumidity.ToString().Replace(",", ".").PadLeft(3),
            SensorData.SensorDewpoint.ToString().Replace(",", ".").PadLeft(6), "7.0".PadLeft(3),
            "0", "0", "0".PadLeft(5), "0".PadLeft(12),
            "0", "0", "0", "0", "0", "0");

         Console.WriteLine(LineData);
         // WriteAllLines replaces any existing file, so aag.dat holds only the latest line.
         File.WriteAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\aag.dat", new string[] { LineData });
      }
   }
}
