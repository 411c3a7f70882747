/*
 * Tests the auto-updater's version check, its handling of a failed update download and the bundled
 * avrdude resources. Offered writes version text to a uniquely named temp file and points the
 * static update source at that file's URI. It then calls GetNewerVersion(true) and deletes the
 * file. The tests change static UpdaterProperties values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Norvetor.MBox.AutoUpdaterSpace;
using Norvetor.MBox.Properties;
using Xunit;

namespace Norvetor.MBox.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void OnlyANewerVersionIsOffered()
        {
            var running = typeof(Form1).Assembly.GetName().Version;
            var newer = new Version(running.Major, running.Minor + 1, 0, 0);

            // The text has another key and CRLF line ends around the version line, so the version
            // must be picked out from among other lines.
            Assert.Equal(newer, Offered("Product=MBox\r\nMBoxVersion=" + newer + "\r\n"));
            // The same version as the running one, with no trailing newline, must give null.
            Assert.Null(Offered("MBoxVersion=" + running));
            Assert.Null(Offered("MBoxVersion=1.0.0.0"));
        }

        /// <summary>
        /// The version the updater offers when the update source holds the given text
        /// </summary>
        private static Version Offered(string versionFile)
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(source, versionFile);
            UpdaterProperties.UpdateSourceHTTPS = new Uri(source).AbsoluteUri;
            try
            {
                return AutoUpdater.GetNewerVersion(true);
            }
            finally
            {
                File.Delete(source);
            }
        }

        [Fact]
        public void UnreachableSourceStaysSilentAtStart()
        {
            UpdaterProperties.UpdateSourceHTTPS = "http://127.0.0.1:9/version.txt";

            // The check runs on a worker task, so a dialog that blocks it can't hang the test past
            // the 20-second wait.
            var check = Task.Run(() => AutoUpdater.GetNewerVersion(true));

            Assert.True(check.Wait(TimeSpan.FromSeconds(20)), "the check waited for an answer (a message box)");
            Assert.Null(check.Result);
        }

        [Fact]
        public void AFailedDownloadOfTheNewerVersionIsReported()
        {
            var form = TestProgram.StartForm();
            var changelog = UpdaterProperties.ChangelogURL;
            // The changelog URL names a temp file that is never created; the original value is
            // restored in finally.
            UpdaterProperties.ChangelogURL = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt")).AbsoluteUri;
            try
            {
                var offered = new RunWorkerCompletedEventArgs(new Version(99, 0), null, false);
                string caption = null;

                // Reflection calls OfferUpdate on the form's theUpdater field, and the callback
                // records the dialog caption and closes it.
                TestProgram.AnswerDialog(() => TestProgram.Call(TestProgram.Field(form, "theUpdater"), "OfferUpdate", null, offered),
                    box => { caption = box.Text; box.Close(); });

                Assert.Equal(AppProperties.Error, caption);
            }
            finally
            {
                UpdaterProperties.ChangelogURL = changelog;
                form.Dispose();
            }
        }

        [Fact]
        public void ResourcesHoldTheAvrdudeProgramAndItsConfiguration()
        {
            Assert.Equal("avrdude", System.Reflection.Assembly.Load(Resources.avrdudeexe).GetName().Name);
            // The configuration is read as ASCII text and must name the usbtiny programmer and the
            // attiny2313 part.
            var configuration = System.Text.Encoding.ASCII.GetString(Resources.avrdudeconf);
            Assert.Contains("\"usbtiny\"", configuration);
            Assert.Contains("\"attiny2313\"", configuration);
        }
    }
}
