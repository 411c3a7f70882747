using System.IO;
using System.Runtime.CompilerServices;


namespace Norvetor.MBox.AutoUpdaterSpace
{
    public static class UpdaterProperties
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static UpdaterProperties()
        {
            TriggerInitialization();
            ChangeLogFileName = ConcatStrings(GetTempDirectory(), LookupString(6928));
            ChangelogURL = LookupString(6958);
            DownloadFileName = ConcatStrings(GetTempDirectory(), LookupString(6980));
            DownloadURL = LookupString(7002);
            Separator = '=';
            UpdateSourceHTTPS = LookupString(7022);
            VersionInfo = LookupString(7116);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TriggerInitialization()
        {
            App.Startup.Bootstrapper.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetTempDirectory()
        {
            return System.IO.Path.GetTempPath();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string LookupString(int id)
        {
            return ResourceLookup.ResourceStrings.GetString(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ConcatStrings(string directory, string fileName)
        {
            return string.Concat(directory, fileName);
        }

        public static string DownloadURL;

        public static string DownloadFileName;

        public static string ChangelogURL;

        public static string ChangeLogFileName;

        public static string UpdateSourceHTTPS;

        public static string VersionInfo;

        public static char Separator;
    }
}
