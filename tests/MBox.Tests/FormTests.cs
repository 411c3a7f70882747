using System;
using System.Drawing;
using System.IO;
using System.Reflection;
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
            TestProgram.QueuedCommands();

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

            TestProgram.EnterOffset(form, "lTempOffsetDoubleClick", "");
            TestProgram.EnterOffset(form, "lPressOffsetDoubleClick", "abc");

            Assert.Empty(TestProgram.QueuedCommands());
            form.Dispose();
        }

        [Fact]
        public void ChoicesSurviveSaveAndReloadIncludingThoseAtTheirDefault()
        {
            DeleteUserConfig();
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
                Assert.Equal("Не выбран", reloaded.ComPortSelected);
                Assert.Equal("Файл MBox USBRain", reloaded.DataSource);
            }
            finally
            {
                DeleteUserConfig();
            }
        }

        /// <summary>
        /// Mono keeps the user settings in (local application data)/(company)/(entry program)_(evidence)/user.config
        /// </summary>
        private static void DeleteUserConfig()
        {
            var data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var program = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "_*";
            foreach (var folder in Directory.GetDirectories(data, program, SearchOption.AllDirectories))
            {
                File.Delete(Path.Combine(folder, "user.config"));
            }
        }
    }
}
