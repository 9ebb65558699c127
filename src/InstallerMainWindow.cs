/*
 * Fetches a JSON list of versions from the versionsURL app setting when the window loads and fills
 * the drop-down with them. Install is enabled only if that fetch succeeds. Clicking Install takes
 * the selected version and works through its dependencies in list order: for each one it downloads
 * the setup into a shared temp folder, starts it, and waits for it to exit before moving on. All
 * progress and errors reach the user through status, which appends a line to the list box. Every
 * step runs on the UI thread, one after another.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace simpleCustomerInstall
{
    /// <summary>
    /// Lists the versions of the manifest and installs the chosen one by downloading and running each dependency's setup in order.
    /// </summary>
    public class InstallerMainWindow : Form
    {
        private ComboBox versionList = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "versionNumber", Location = new Point(12, 12), Width = 260 };
        private Button installButton = new Button { Text = "Install", Enabled = false, Location = new Point(280, 11) };
        private ListBox statusList = new ListBox { HorizontalScrollbar = true, Location = new Point(12, 44), Size = new Size(343, 200) };

        public InstallerMainWindow()
        {
            Text = "Customer Install";
            ClientSize = new Size(367, 256);
            Controls.AddRange(new Control[] { versionList, installButton, statusList });
            installButton.Click += installButton_Click;
            Load += InstallerMainWindow_Load;
        }

        private void InstallerMainWindow_Load(object sender, EventArgs e)
        {
            try
            {
                string json = new WebClient().DownloadString(ConfigurationManager.AppSettings["versionsURL"]);
                // DisplayMember makes each item show its versionNumber. A null or malformed
                // payload throws here and is caught below, so the button stays disabled.
                versionList.Items.AddRange(new JavaScriptSerializer().Deserialize<downloadVersions>(json).versions.ToArray());
                installButton.Enabled = true;
                status("Choose a version to install.");
            }
            catch (Exception ex)
            {
                status("The list of versions could not be fetched: " + ex.Message);
            }
        }

        private void installButton_Click(object sender, EventArgs e)
        {
            // as yields null when nothing is selected, which the check below turns into a prompt
            // instead of an install.
            downloadVersionItem version = versionList.SelectedItem as downloadVersionItem;

            if (version == null)
            {
                status("Choose a version first.");
                return;
            }

            string folder = Path.Combine(Path.GetTempPath(), "simpleCustomerInstall");
            // Does nothing when the folder already exists. A setup with the same exeName from an
            // earlier run is overwritten by the next download.
            Directory.CreateDirectory(folder);

            foreach (dependencyItem dependency in version.dependencies)
            {
                try
                {
                    string setup = Path.Combine(folder, dependency.exeName);
                    new WebClient().DownloadFile(dependency.downloadURL, setup);
                    status(dependency.displayName + " downloaded, running its setup.");

                    Process process = Process.Start(setup);
                    process.WaitForExit();
                    // The exit code is only reported. A nonzero code does not stop the loop; only
                    // an exception does.
                    status(dependency.displayName + " setup ended with exit code " + process.ExitCode + ".");
                }
                catch (Exception ex)
                {
                    // Any exception in downloading, starting or waiting ends the whole install, so
                    // later dependencies never run after an earlier one failed.
                    status(dependency.displayName + " failed, install stopped: " + ex.Message);
                    return;
                }
            }

            // Reached only when no step threw; a version with an empty dependency list gets here
            // straight away.
            status("Version " + version.versionNumber + " is installed.");
        }

        private void status(string line)
        {
            statusList.Items.Add(line);
            // The click handler runs synchronously on the UI thread, so Update repaints the list
            // now rather than after the whole install.
            statusList.Update();
        }
    }
}
