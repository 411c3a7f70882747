/*
 * Tests of the main form's offset entry, of saving and reloading settings, and of how ASCOM is
 * detected. Offset tests first drain the sensor's static command queue, answer the modal offset
 * dialog through EnterOffset, and then compare what was queued. Settings tests delete the
 * user.config file before and after, so that a stale file can neither satisfy nor spoil the
 * reload. The ASCOM test writes keys under LocalMachine and removes the whole ASCOM tree in its
 * finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Norvetor.MBox.Properties;
using Xunit;

namespace Norvetor.MBox.Tests
{
    public class FormTests
    {
        [Fact]
        public void OffsetEntriesSendTheSensorCommandsInTenths()
        {
            var form = TestProgram.StartForm();
            // Drains whatever start-up queued, so only the entries below are compared.
            TestProgram.QueuedCommands();

            // The entries are formatted in the current culture, so they match the decimal
            // separator the dialog parses. Each is expected as an integer count of tenths: 1.5
            // gives 15, -2 gives -20 and 0.5 gives 5, queued in the order they were entered.
            TestProgram.EnterOffset(form, "lTempOffsetDoubleClick", 1.5.ToString());
            TestProgram.EnterOffset(form, "lPressOffsetDoubleClick", "-2");
            TestProgram.EnterOffset(form, "lHumidityOffsetDoubleClick", 0.5.ToString());

            Assert.Equal(new[] { "<AmbTemp15>", "<Press-20>", "<Humidity5>" }, TestProgram.QueuedCommands());
            form.Dispose();
        }

        [Fact]
        public void FahrenheitTemperatureOffsetIsSentInCelsius()
        {
            var form = TestProgram.StartForm();
            TestProgram.QueuedCommands();
            Settings.Default.UnitsIndex = 1;
            try
            {
                // An offset is a difference, so 2.7 °F converts as 2.7 × 5/9 = 1.5 °C with no 32
                // added, and is sent as 15 tenths.
                TestProgram.EnterOffset(form, "lTempOffsetDoubleClick", 2.7.ToString());

                Assert.Equal(new[] { "<AmbTemp15>" }, TestProgram.QueuedCommands());
            }
            finally
            {
                Settings.Default.UnitsIndex = 0;
                form.Dispose();
            }
        }

        [Fact]
        public void EmptyOrNonNumericEntrySendsNothing()
        {
            var form = TestProgram.StartForm();
            TestProgram.QueuedCommands();

            // An empty entry and a non-numeric entry are each expected to queue nothing.
            TestProgram.EnterOffset(form, "lTempOffsetDoubleClick", "");
            TestProgram.EnterOffset(form, "lPressOffsetDoubleClick", "abc");

            Assert.Empty(TestProgram.QueuedCommands());
            form.Dispose();
        }

        [Fact]
        public void ChoicesSurviveSaveAndReloadIncludingThoseAtTheirDefault()
        {
            DeleteUserConfig();
            // A fresh Settings instance is used rather than Settings.Default, so the reload below
            // reads the saved file instead of cached values.
            var settings = new Settings();
            settings.UnitsIndex = 1;
            settings.WriteBoltwoodFile = true;
            settings.Location = new Point(40, 50);
            settings.Save();
            try
            {
                var reloaded = new Settings();

                Assert.Equal(1, reloaded.UnitsIndex);
                Assert.True(reloaded.WriteBoltwoodFile);
                Assert.Equal(new Point(40, 50), reloaded.Location);
                // ComPortSelected and DataSource are never assigned here and stay at their
                // defaults. They must still come back after the reload, which is the case the
                // SettingsSaving handler in Settings covers.
                Assert.Equal("Не выбран", reloaded.ComPortSelected);
                Assert.Equal("Файл MBox USBRain", reloaded.DataSource);
            }
            finally
            {
                DeleteUserConfig();
            }
        }

        [Fact]
        public void SetupOkSavesATypedPortAndTheChosenUnits()
        {
            DeleteUserConfig();
            var form = TestProgram.StartForm();
            var setup = new SetupDialog(form);
            try
            {
                var port = (ComboBox)TestProgram.Field(setup, "cbComPort");
                // Clearing the selection makes the typed port, which is not in the list, the text
                // that OK has to save.
                port.SelectedIndex = -1;
                port.Text = "/dev/ttyUSB7";
                ((ComboBox)TestProgram.Field(setup, "cbUnits")).SelectedIndex = 1;

                TestProgram.Call(setup, "btnOk_Click", null, EventArgs.Empty);
                // The data source's write timer is stopped after OK, as StartForm does, so the
                // test keeps driving the ticks.
                TestProgram.StopTimer(form.GetDataSource());
                var reloaded = new Settings();

                Assert.Equal("/dev/ttyUSB7", reloaded.ComPortSelected);
                Assert.Equal(1, reloaded.UnitsIndex);
            }
            finally
            {
                DeleteUserConfig();
                // The file is gone by now, so Reload returns the shared default instance to
                // default values before later tests use it.
                Settings.Default.Reload();
                form.Dispose();
            }
        }

        [Fact]
        public void AscomSourceIsOfferedFromPlatformVersion65Build3234On()
        {
            var platform = Registry.LocalMachine.CreateSubKey(@"Software\ASCOM\Platform");
            platform.SetValue("Name", "Platform");
            platform.SetValue("Description", "ASCOM Platform, DriverHelper, Version=6.0.0.0");
            Registry.LocalMachine.CreateSubKey(@"Software\ASCOM\ObservingConditions Drivers\ASCOM.MBox.ObservingConditions");
            // 7.0.1.4161 is past version 6.5 build 3234, so ASCOM is expected to be offered.
            // 6.5.0.3200 has the same major and minor numbers but an earlier build, so it is not.
            platform.SetValue("CurrentDotNetPlatformVersion", "7.0.1.4161");
            var form = TestProgram.StartForm();
            try
            {
                Assert.True(form.AscomPresent);

                platform.SetValue("CurrentDotNetPlatformVersion", "6.5.0.3200");
                // The form was built while the first version value was set, so the check is called
                // again directly after the value is lowered.
                Assert.False((bool)TestProgram.Call(form, "MBoxAscomDriverPresent"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\ASCOM");
                form.Dispose();
            }
        }

        /// <summary>
        /// Mono keeps the user settings in (local application data)/(company)/(entry program)_(evidence)/user.config
        /// </summary>
        private static void DeleteUserConfig()
        {
            var data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The folder name begins with the entry program's file name and "_". Searching all
            // subdirectories of the local application data folder finds it under any company
            // folder, and File.Delete does nothing where there is no user.config.
            var program = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "_*";
            foreach (var folder in Directory.GetDirectories(data, program, SearchOption.AllDirectories))
            {
                File.Delete(Path.Combine(folder, "user.config"));
            }
        }
    }
}
