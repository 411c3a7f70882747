using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace Norvetor.MBox.AutoUpdaterSpace
{
    /// <summary>
    /// Checks the update source for a newer version in the background and offers to install it
    /// </summary>
    public class AutoUpdater
    {
        private Form1 mainForm;
        private bool silentCheck;
        private BackgroundWorker UpdateThread;

        public AutoUpdater(Form1 parent, bool silent)
        {
            mainForm = parent;
            silentCheck = silent;
            UpdateThread = new BackgroundWorker();
            // Runs on a worker thread. GetNewerVersion catches every exception itself, so DoWork
            // never throws and reading e.Result in OfferUpdate does not rethrow.
            UpdateThread.DoWork += (sender, e) => e.Result = GetNewerVersion(silentCheck);
            UpdateThread.RunWorkerCompleted += OfferUpdate;
            UpdateThread.RunWorkerAsync();
        }

        /// <summary>
        /// Returns the version the update source offers when it is newer than the running one, else null.
        /// Unless silent, says so when the running version is current or the source can't be reached.
        /// </summary>
        public static Version GetNewerVersion(bool silent)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    foreach (string line in client.DownloadString(UpdaterProperties.UpdateSourceHTTPS).Split('\n'))
                    {
                        string[] pair = line.Split(UpdaterProperties.Separator);
                        // Lines without exactly one separator, or with another key, are skipped.
                        // The first line with the version key decides, and a missing key counts as
                        // up to date.
                        if (pair.Length != 2 || pair[0].Trim() != UpdaterProperties.VersionInfo) continue;
                        // A malformed version text throws here and is reported through the catch
                        // below.
                        Version offered = new Version(pair[1].Trim());
                        if (offered > Assembly.GetExecutingAssembly().GetName().Version) return offered;
                        break;
                    }
                }
                if (!silent) MessageBox.Show("MBox is up to date.", AppProperties.Info, MessageBoxButtons.OK);
            }
            catch (Exception e)
            {
                if (!silent) MessageBox.Show("Unable to check for updates: " + e.Message, AppProperties.Error, MessageBoxButtons.OK);
            }
            return null;
        }

        /// <summary>
        /// Shows the changelog of the newer version; on Yes downloads and starts its setup and closes the program
        /// </summary>
        private async void OfferUpdate(object sender, RunWorkerCompletedEventArgs e)
        {
            // Null both when the running version is current and when the check failed.
            if (e.Result == null) return;
            try
            {
                using (WebClient client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(UpdaterProperties.ChangelogURL, UpdaterProperties.ChangeLogFileName);
                    string question = "MBox " + e.Result + " is available.\n\n" + File.ReadAllText(UpdaterProperties.ChangeLogFileName) + "\n\nDownload and install it now?";
                    if (MessageBox.Show(question, AppProperties.Info, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                    await client.DownloadFileTaskAsync(UpdaterProperties.DownloadURL, UpdaterProperties.DownloadFileName);
                }
                // The form closes only after the setup has started. If starting fails, the catch
                // reports it and the form stays open.
                Process.Start(UpdaterProperties.DownloadFileName);
                mainForm.Close();
            }
            catch (Exception error)
            {
                MessageBox.Show("Unable to install the update: " + error.Message, AppProperties.Error, MessageBoxButtons.OK);
            }
        }
    }
}
