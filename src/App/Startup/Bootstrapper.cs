/*
 * Builds ResourceStrings.Table once from the embedded Strings.txt resource, keyed by the number
 * before each line's first '='.
 */
using System.Collections.Generic;
using System.IO;
using Norvetor.MBox.ResourceLookup;

namespace Norvetor.MBox.App.Startup
{
    public static class Bootstrapper
    {
        /// <summary>
        /// Loads the string table ("id=text" lines) shipped in the program, once
        /// </summary>
        public static void Initialize()
        {
            if (ResourceStrings.Table != null) return;
            var table = new Dictionary<int, string>();
            using (var reader = new StreamReader(typeof(Bootstrapper).Assembly.GetManifestResourceStream("Norvetor.MBox.ResourceLookup.Strings.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf('=');
                    // Lines with no id before '=' are skipped, a repeated id keeps its last text,
                    // and a non-numeric id makes int.Parse throw.
                    if (separator > 0) table[int.Parse(line.Substring(0, separator))] = line.Substring(separator + 1);
                }
            }
            // Assigned last, so a failed load leaves Table null and a later call tries again.
            ResourceStrings.Table = table;
        }
    }
}
