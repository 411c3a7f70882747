using System.Collections.Generic;

namespace Norvetor.MBox.ResourceLookup
{
    /// <summary>
    /// The program's string table, loaded by Bootstrapper.Initialize from Strings.txt
    /// </summary>
    public static class ResourceStrings
    {
        internal static Dictionary<int, string> Table;

        /// <summary>
        /// Returns the text stored under the given id
        /// </summary>
        public static string GetString(int id)
        {
            // An unknown id throws KeyNotFoundException, and a Table not yet loaded throws
            // NullReferenceException.
            return Table[id];
        }
    }
}
