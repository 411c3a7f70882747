/*
 * Holds update settings in public static fields, filled once by a static constructor that first
 * runs startup initialization and then reads each string from a resource table by numeric id,
 * placing both file names under the temp folder.
 */
using System.IO;


namespace Norvetor.MBox.AutoUpdaterSpace
{
    public static class UpdaterProperties
    {
        static UpdaterProperties()
        {
            // Runs before any lookup, so the bootstrap step finishes before the resource table is
            // read.
            TriggerInitialization();
            ChangeLogFileName = ConcatStrings(GetTempDirectory(), LookupString(6928));
            ChangelogURL = LookupString(6958);
            DownloadFileName = ConcatStrings(GetTempDirectory(), LookupString(6980));
            DownloadURL = LookupString(7002);
            Separator = '=';
            UpdateSourceHTTPS = LookupString(7022);
            VersionInfo = LookupString(7116);
        }

        internal static void TriggerInitialization()
        {
            App.Startup.Bootstrapper.Initialize();
        }

        internal static string GetTempDirectory()
        {
            return System.IO.Path.GetTempPath();
        }

        internal static string LookupString(int id)
        {
            return ResourceLookup.ResourceStrings.GetString(id);
        }

        internal static string ConcatStrings(string directory, string fileName)
        {
            // Plain concatenation adds no separator, so it relies on GetTempPath returning a path
            // that ends with one.
            return string.Concat(directory, fileName);
        }

        public static string DownloadURL;

        public static string DownloadFileName;

        public static string ChangelogURL;

        public static string ChangeLogFileName;

        public static string UpdateSourceHTTPS;

        public static string VersionInfo;

        /// <summary>
        /// These fields are mutable, so any caller can overwrite the values the constructor set.
        /// </summary>
        public static char Separator;
    }
}
