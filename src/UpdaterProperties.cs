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
            ChangeLogFileName = (string)ConcatStrings(GetTempDirectory(), LookupString(6928));
            ChangelogURL = (string)LookupString(6958);
            DownloadFileName = (string)ConcatStrings(GetTempDirectory(), LookupString(6980));
            DownloadURL = (string)LookupString(7002);
            Separator = '=';
            UpdateSourceHTTPS = (string)LookupString(7022);
            VersionInfo = (string)LookupString(7116);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TriggerInitialization()
        {
            App.Startup.Bootstrapper.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTempDirectory()
        {
            return System.IO.Path.GetTempPath();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupString(int c)
        {
            return ResourceLookup.ResourceStrings.GetString(c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object c, object e)
        {
            return string.Concat((string)c, (string)e);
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
