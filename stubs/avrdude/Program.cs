// Stand-in for avrdude, the AVR programmer that MBox runs to write the sensor's firmware:
// it checks the arguments, the configuration file, the port and the Intel HEX file, and
// prints what avrdude would do. It programs no device.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Norvetor.MBox.Stubs
{
    /// <summary>
    /// Run parses the arguments, then checks the configuration file with ReadConf and the Intel HEX
    /// file with ReadHex, printing avrdude-like progress to standard error; a failed Check throws,
    /// and Main reports it with exit code 1.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Only these five options are accepted and each must be given, while real avrdude accepts
        /// many more and has defaults for several of them.
        /// </summary>
        private const string Options = "CcpPU";

        private static int Main(string[] args)
        {
            try
            {
                Run(args);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("avrdude: error: " + e.Message);
                return 1;
            }
        }

        private static void Check(bool ok, string error)
        {
            if (!ok)
            {
                throw new Exception(error);
            }
        }

        private static void Run(string[] args)
        {
            string[] values = new string[Options.Length];
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // Any run of v's sets one flag, whereas real avrdude raises its verbosity for each
                // -v.
                if (Regex.IsMatch(arg, "^-v+$"))
                {
                    verbose = true;
                    continue;
                }
                int option = Regex.IsMatch(arg, "^-[" + Options + "]") ? Options.IndexOf(arg[1]) : -1;
                Check(option >= 0, "unknown option \"" + arg + "\"");
                Check(arg.Length > 2 || i + 1 < args.Length, "option " + arg + " needs a value");
                values[option] = arg.Length > 2 ? arg.Substring(2) : args[++i];
            }
            int missing = Array.IndexOf(values, null);
            Check(missing < 0, "option -" + Options[Math.Max(missing, 0)] + " is missing");
            string conf = values[0], programmer = values[1], part = values[2], port = values[3];
            int flashSize = ReadConf(conf, programmer, part);
            // The port is never opened, so any COMn name or existing path passes, unlike real
            // avrdude, which fails when it cannot open it.
            Check(Regex.IsMatch(port, @"^COM\d+$", RegexOptions.IgnoreCase) || File.Exists(port),
                  "can't open port \"" + port + "\": no such device");
            // Only a flash write in auto-detected format is accepted, unlike real avrdude, whose
            // -U also reads and verifies other memories.
            Match u = Regex.Match(values[4], "^flash:w:(.+):a$");
            Check(u.Success, "unsupported -U operation \"" + values[4] + "\" (expected flash:w:<file>:a)");
            string file = u.Groups[1].Value.Trim('"');
            if (verbose)
            {
                Console.Error.WriteLine("avrdude: stand-in for avrdude (checks its input, programs no device)\n" +
                    "         System wide configuration file is \"{0}\"\n         Using Port         : {1}\n" +
                    "         Using Programmer   : {2}\n         AVR Part           : {3} ({4} bytes of flash)",
                    conf, port, programmer, part, flashSize);
            }
            Console.Error.WriteLine("avrdude: AVR device initialized and ready to accept instructions");
            Console.Error.WriteLine("avrdude: reading input file \"" + file + "\"");
            int size = ReadHex(file, flashSize);
            Console.Error.WriteLine("avrdude: writing flash (" + size + " bytes)");
            Console.Error.WriteLine("avrdude: " + size + " bytes of flash written");
            Console.Error.WriteLine("avrdude done.  Thank you.");
        }

        // Reads "programmer" and "part" blocks holding id = "..."; lines, a part's memory "flash"
        // block holding size = N; each block closed by a line ";". Returns the part's flash size.
        private static int ReadConf(string path, string programmer, string part)
        {
            Check(File.Exists(path), "configuration file \"" + path + "\" not found");
            string block = null, memory = null, id = null;
            bool programmerFound = false, partFound = false;
            int flashSize = 0, n = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                Match m = Regex.Match(line, "^(\\w+)\\s*=\\s*(\"[^\"]*\"|[^\";]+?)\\s*;$");
                Match mem = Regex.Match(line, "^memory\\s+\"(\\w+)\"$");
                n++;
                if (line == ";" && block != null)
                {
                    block = memory != null ? block : null;
                    memory = null;
                }
                else if (block == null && (line == "programmer" || line == "part"))
                {
                    block = line;
                    id = null;
                }
                else if (block == "part" && memory == null && mem.Success)
                {
                    memory = mem.Groups[1].Value;
                }
                else if (block != null && m.Success)
                {
                    string key = m.Groups[1].Value, value = m.Groups[2].Value.Trim('"');
                    id = key == "id" && memory == null ? value : id;
                    bool isPart = block == "part" && string.Equals(id, part, StringComparison.OrdinalIgnoreCase);
                    programmerFound |= block == "programmer" && string.Equals(id, programmer, StringComparison.OrdinalIgnoreCase);
                    partFound |= isPart;
                    if (isPart && key == "size" && memory == "flash")
                    {
                        flashSize = value.StartsWith("0x") ? Convert.ToInt32(value, 16) : int.Parse(value, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    Check(line.Length == 0, path + ":" + n + ": cannot read \"" + line + "\"");
                }
            }
            Check(block == null, path + ": " + block + " block not closed with \";\"");
            Check(programmerFound, "programmer \"" + programmer + "\" not found in \"" + path + "\"");
            Check(partFound, "part \"" + part + "\" not found in \"" + path + "\"");
            Check(flashSize > 0, "no flash size for part \"" + part + "\" in \"" + path + "\"");
            return flashSize;
        }

        // Checks an Intel HEX file of data (00) records ended by an end-of-file (01) record and
        // returns the size of the flash image (highest address written + 1).
        private static int ReadHex(string path, int flashSize)
        {
            Check(File.Exists(path), "input file \"" + path + "\" not found");
            string[] lines = File.ReadAllLines(path);
            int size = 0;
            bool end = false;
            for (int n = 1; n <= lines.Length; n++)
            {
                string line = lines[n - 1].Trim(), where = path + ":" + n + ": ";
                if (line.Length == 0)
                {
                    continue;
                }
                Check(!end, where + "record after the end-of-file record");
                Check(Regex.IsMatch(line, "^:([0-9A-Fa-f]{2}){5,}$"), where + "not an Intel HEX record");
                byte[] b = new byte[(line.Length - 1) / 2];
                int sum = 0;
                for (int i = 0; i < b.Length; i++)
                {
                    b[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                    sum += b[i];
                }
                int count = b[0], address = b[1] << 8 | b[2], type = b[3];
                Check(b.Length == count + 5, where + "byte count " + count + " does not match the record length");
                Check((sum & 0xFF) == 0, where + "checksum mismatch");
                // Extended address records are rejected here, though real avrdude accepts them.
                Check(type == 0 || type == 1, where + "unsupported record type " + type.ToString("X2"));
                Check(type == 0 || count == 0, where + "end-of-file record with data");
                Check(type == 1 || address + count <= flashSize, string.Format(
                    "{0}data at 0x{1:X4} ({2} bytes) is beyond the {3} bytes of flash", where, address, count, flashSize));
                size = type == 0 ? Math.Max(size, address + count) : size;
                end = type == 1;
            }
            Check(end, path + ": no end-of-file record");
            return size;
        }
    }
}
