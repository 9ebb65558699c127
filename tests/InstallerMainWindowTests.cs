/*
 * Runs the installer window end to end against a Python HTTP server that serves the stubs folder
 * on the port of the versionsURL setting. The served setups append their own file names to
 * setup.log beside themselves in the temp install folder, so the log shows which setups ran and in
 * what order. Once the server is killed, a fresh window must show the fetch error and keep Install
 * disabled.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace simpleCustomerInstall
{
    public class InstallerMainWindowTests
    {
        [Fact]
        public void InstallsTheChosenVersionInOrderAndShowsAServerThatIsDown()
        {
            int port = new Uri(ConfigurationManager.AppSettings["versionsURL"]).Port;
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            string log = Path.Combine(Path.GetTempPath(), "simpleCustomerInstall", "setup.log");
            // Removing the old log makes the assertion see only this run's lines.
            if (File.Exists(log)) File.Delete(log);

            Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + stubs + "\"") { UseShellExecute = false });
            try
            {
                // Polls up to 100 times, 100 ms apart (about ten seconds), until the server
                // accepts connections.
                for (int tries = 0; !listening(port) && tries < 100; tries++) Thread.Sleep(100);

                using (InstallerMainWindow window = new InstallerMainWindow())
                {
                    window.Show();
                    // Show raises Load, which fills the list synchronously; index 1 picks the
                    // second version.
                    window.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                    // PerformClick runs the whole install synchronously, so the log is complete
                    // when it returns.
                    window.Controls.OfType<Button>().Single().PerformClick();
                }

                // Each line ends in a space because the setups get no arguments: file name, then a
                // space, then an empty join.
                Assert.Equal(new[] { "runtime-setup.exe ", "app-setup.exe " }, File.ReadAllLines(log));
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }

            using (InstallerMainWindow window = new InstallerMainWindow())
            {
                window.Show();
                Assert.False(window.Controls.OfType<Button>().Single().Enabled);
                Assert.StartsWith("The list of versions could not be fetched", (string)window.Controls.OfType<ListBox>().Single().Items[0]);
            }
        }

        private static bool listening(int port)
        {
            try
            {
                // A successful TCP connect means the server is up; a refused connection raises
                // SocketException.
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
