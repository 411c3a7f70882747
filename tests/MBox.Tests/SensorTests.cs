/*
 * Tests of MBox_Sensor's handling of the device's '$'-framed lines, its serial link and its ASCOM
 * source. ProcessTicket is fed whole lines ending in '\r', and the results are read from
 * SensorData's static fields, which every test shares. The serial test joins two pty ends with
 * socat and plays the device on one end. The ASCOM test writes the file that the driver stub reads
 * from the temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norvetor.MBox.MBox_SensorSpace;
using Norvetor.MBox.Properties;
using Xunit;

namespace Norvetor.MBox.Tests
{
    public class SensorTests
    {
        /// <summary>
        /// Values use a space in place of the decimal point. "101325 0" Pa is expected as 1013.25
        /// hPa, "21 5" as 21.5 °C and "2 15" as firmware 2.15. The four hex digits after '*' are
        /// the XOR checksum of the characters between '$' and '*'.
        /// </summary>
        private const string SensorLine = "$MBox Series Origin Easy used Northfield Optics,0,101325 0,0,0,0,21 5,0,0,0,45 0,0,0,0,8 9,0,0,2 15*0029\r";
        /// <summary>
        /// Calibration offsets are in tenths: pressure -20, temperature 15 and humidity 5 are
        /// expected as -2, 1.5 and 0.5.
        /// </summary>
        private const string CalibrationLine = "$AAG CloudWatcher Origin Easy,0,-20,0,15,0,5*005C\r";

        [Fact]
        public void SensorAndCalibrationLinesSetTheReadings()
        {
            // Invalidates the readings first, so values left by an earlier test cannot make the
            // assertions pass.
            MBox_Sensor.InvalidateTicket();

            Assert.True(MBox_Sensor.ProcessTicket(SensorLine));
            Assert.True(MBox_Sensor.ProcessTicket(CalibrationLine));

            Assert.Equal(1013.25, SensorData.SensorPress);
            Assert.Equal(21.5, SensorData.SensorTemp);
            Assert.Equal(45, SensorData.SensorHumidity);
            Assert.Equal(8.9, SensorData.SensorDewpoint);
            Assert.Equal(2.15, SensorData.SensorFirmware);
            Assert.Equal(-2, SensorData.SensorPressOffset);
            Assert.Equal(1.5, SensorData.SensorTempOffset);
            Assert.Equal(0.5, SensorData.SensorHumOffset);
        }

        [Fact]
        public void WrongChecksumInvalidatesTheReadings()
        {
            MBox_Sensor.ProcessTicket(SensorLine);

            // Changing "21 5" to "31 5" keeps the old checksum, so the check fails. ProcessTicket
            // then returns false and resets the readings and the offsets to their invalid markers.
            Assert.False(MBox_Sensor.ProcessTicket(SensorLine.Replace("21 5", "31 5")));

            Assert.Equal(SensorData.invalid_temperature, SensorData.SensorTemp);
            Assert.Equal(SensorData.invalid_pressure, SensorData.SensorPress);
            Assert.Equal(SensorData.invalid_value, SensorData.SensorTempOffset);
        }

        [Fact]
        public void SoloAndIgnoredRepliesAreAcceptedAndChangeNothing()
        {
            MBox_Sensor.ProcessTicket(SensorLine);

            // A Solo line, even with checksum FFFF, and an unrecognised reply are both expected to
            // return true and leave the earlier readings as they were.
            Assert.True(MBox_Sensor.ProcessTicket("$AAG CloudWatcher Solo,1,2*FFFF\r"));
            Assert.True(MBox_Sensor.ProcessTicket("IGNORED_REPLY\r"));

            Assert.Equal(21.5, SensorData.SensorTemp);
            Assert.Equal(1013.25, SensorData.SensorPress);
        }

        /// <summary>
        /// The sensor's port is one end of a pty pair made by socat; the test writes the device's lines into the other end
        /// </summary>
        [Fact]
        public void SerialLinkReadsTicketsAndAPartialLineDoesNotHoldTheTimer()
        {
            var port = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // socat joins two ptys whose links are the sensor's port and the device end; the
            // process is killed in the finally block.
            var link = Process.Start("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={port}-device");
            var sensor = new MBox_Sensor(null);
            TestProgram.StopTimer(sensor);
            try
            {
                // Waits up to 5 s for socat to create both links before opening the device end.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(port) && File.Exists(port + "-device"), 5000));
                using (var device = new FileStream(port + "-device", FileMode.Open))
                {
                    Assert.Equal("", sensor.GetComPortName());
                    sensor.Connect(port);
                    // Writes one complete line, then the start of a second line with no '\r',
                    // which reading must not wait on.
                    var lines = Encoding.ASCII.GetBytes(SensorLine + "\n$MBox Series");
                    device.Write(lines, 0, lines.Length);
                    device.Flush();
                    Thread.Sleep(200);

                    // The two ticks run on another task, so a tick blocked on the partial line
                    // shows up as the 5 s wait timing out instead of hanging the test run.
                    var ticks = Task.Run(() => { sensor.TimerEvent(null, null); sensor.TimerEvent(null, null); });

                    Assert.True(ticks.Wait(TimeSpan.FromSeconds(5)), "a partial line held the timer");
                    Assert.Equal(21.5, SensorData.SensorTemp);
                    Assert.Equal(port, sensor.GetComPortName());
                }
            }
            finally
            {
                sensor.Cleanup();
                link.Kill();
                File.Delete(port);
                File.Delete(port + "-device");
            }
            // After Cleanup the sensor is expected to report no port again.
            Assert.Equal("", sensor.GetComPortName());
        }

        [Fact]
        public void AscomSourceReadsTheDriverAndSendsItOffsets()
        {
            // The AlpycaDevice setting names the file that the ASCOM driver stub reads.
            var deviceFile = Path.Combine(Path.GetTempPath(), Settings.Default.AlpycaDevice + ".txt");
            File.WriteAllLines(deviceFile, new[] { "Temperature=12.5", "Pressure=1013.2", "Humidity=55", "DewPoint=3.6", "Firm=2.15" });
            var sensor = new MBox_Sensor(null);
            TestProgram.StopTimer(sensor);
            try
            {
                sensor.Init(Settings.Default.ComboBoxData[Settings.Default.AlpycaIndex], Settings.Default.ComPortSelected);
                sensor.TimerEvent(null, null);

                Assert.True(sensor.IsConnected());
                Assert.Equal(12.5, SensorData.SensorTemp);
                Assert.Equal(1013.2, SensorData.SensorPress);
                Assert.Equal(55, SensorData.SensorHumidity);
                Assert.Equal(3.6, SensorData.SensorDewpoint);
                Assert.Equal(2.15, SensorData.SensorFirmware);
                Assert.Equal(0, SensorData.SensorTempOffset);

                // On the next tick the offset is expected back through the driver: 12.5 + 2 = 14.5
                // for the temperature, with SensorTempOffset reading 2.
                sensor.SetTempOffset(2);
                sensor.TimerEvent(null, null);

                Assert.Equal(2, SensorData.SensorTempOffset);
                Assert.Equal(14.5, SensorData.SensorTemp);
            }
            finally
            {
                sensor.Cleanup();
                File.Delete(deviceFile);
            }
        }
    }
}
