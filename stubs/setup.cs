// Stand-in for a dependency's real setup, served by the stand-in update server (see README).
// It installs nothing: it appends its own file name and its arguments to setup.log beside itself.
using System;
using System.IO;
using System.Reflection;

namespace simpleCustomerInstall
{
    internal static class setup
    {
        private static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "setup.log"), Path.GetFileName(self) + " " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
