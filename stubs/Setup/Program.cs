// Stand-in for MBoxSetup.exe, the MBox installer that MBox's updater downloads and starts:
// it says what it would install and where, and changes nothing.
using System;
using System.IO;
using System.Reflection;

namespace Norvetor.MBox.Stubs
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var version = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(), typeof(AssemblyInformationalVersionAttribute));
            string target = args.Length == 0 ? "the MBox program folder"
                : Directory.Exists(args[0]) ? args[0] : Path.GetDirectoryName(Path.GetFullPath(args[0]));
            Console.WriteLine("MBox Setup (stand-in): would install MBox " + version.InformationalVersion);
            Console.WriteLine("Target folder: " + target);
            Console.WriteLine("Nothing was changed.");
            return 0;
        }
    }
}
