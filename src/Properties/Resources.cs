using System.IO;

namespace Norvetor.MBox.Properties
{
    /// <summary>
    /// The firmware updater's files embedded in the program: avrdude, its configuration and libusb
    /// </summary>
    internal static class Resources
    {
        internal static byte[] avrdudeexe => GetBytes("avrdude.exe");

        internal static byte[] avrdudeconf => GetBytes("avrdude.conf");

        internal static byte[] libusb => GetBytes("libusb0.dll");

        private static byte[] GetBytes(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Norvetor.MBox.Properties." + name))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
