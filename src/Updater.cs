/*
 * Fetches a JSON version record from MyShares.SharePage. If it names a different version and the
 * user agrees, it downloads the MSI from the record's link into the temp folder. It then passes
 * the current share list and install directory to a hidden cmd.exe chain that installs the MSI and
 * restarts the program, and it exits so the installer can replace files. Each failed step shows a
 * message box and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

namespace MyShares___C_
{
    public class UpdateJson
    {
        public string Version { get; set; }
        public string Link { get; set; }
    }
    public class Updater
    {
        public static async Task CheckUpdatesAsync()
        {
            var curVer = Application.ProductVersion;
            var VerCheckPage = MyShares.SharePage;
            UpdateJson versionJson;
            // One HttpClient serves both the version request and the MSI download.
            using (HttpClient client = new HttpClient())
            {
                bool success = false;
                string json;
                try
                {
                    // Any exception here, such as a network failure or a non-success HTTP status,
                    // is swallowed and becomes null, which the check below reports.
                    json = await client.GetStringAsync(VerCheckPage);
                    success = true;
                }
                catch
                {
                    json = null;
                    success = false;
                }
                if (json == null)
                {
                    MessageBox.Show($"Failed to check for updates\nCouldn't reach '{MyShares.SharePage}' or response was blank", "Failed to check for updates", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    // System.Text.Json matches property names case-sensitively by default, so the
                    // JSON must use exactly "Version" and "Link".
                    versionJson = System.Text.Json.JsonSerializer.Deserialize<UpdateJson>(json);
                }
                catch (Exception e)
                {
                    MessageBox.Show($"Failed to check for updates\nInvalid response recieved from '{MyShares.SharePage}'\n" + e.ToString(), "Failed to check for updates", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string version = versionJson.Version;
                // The version is compared as a plain string with ProductVersion. Any different
                // non-empty value, higher or lower, triggers the prompt; an empty or missing one
                // falls to the up-to-date message.
                if (success && !string.IsNullOrEmpty(version) && version != curVer)
                {
                    DialogResult result = MessageBox.Show("A new version of MyShares is available, do you want to download and install it now?", "new version detected", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        // GetTempPath ends with a backslash, so plain concatenation yields a valid
                        // file path.
                        var dlpath = Path.GetTempPath() + "MySharesSetup.msi";
                        try
                        {
                            // FileMode.CreateNew below throws if the file still exists, so a
                            // failed delete surfaces as a download error rather than reusing an
                            // old installer.
                            File.Delete(dlpath);
                        }
                        catch
                        {

                        } //delete existing file, ignore error
                        bool dlsuccess;
                        try
                        {
                            // Result waits synchronously for the response stream, which is then
                            // copied to the new file.
                            using (var s = client.GetStreamAsync(versionJson.Link))
                            {
                                using (var fs = new FileStream(dlpath, FileMode.CreateNew))
                                using (var rs = s.Result)
                                {
                                    rs.CopyTo(fs);
                                }
                                dlsuccess = true;
                            }
                        }
                        catch (Exception e)
                        {
                            dlsuccess = false;
                            MessageBox.Show("Error downloading file '" + dlpath + "'\n" + e.ToString(), "error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        if (dlsuccess)
                        {
                            //INSTALL
                            var sharelist = MyShares.GetShareList();
                            // Each row becomes "LETTER,path" with whitespace trimmed and the
                            // letter upper-cased. For example, " z" and "\\server\share " give
                            // "Z,\\server\share". Rows are then joined with "; " for the SHARELIST
                            // property.
                            var sharelistList = new List<string>();
                            foreach (var row in sharelist)
                            {
                                sharelistList.Add(row.Letter.Trim().ToUpper() + "," + row.Path.Trim());
                            }
                            var sharelistString = String.Join("; ", sharelistList.ToArray());

                            // The installer targets the running program's own directory, and the
                            // new MyShares.exe is started from there.
                            var targetdir = MyShares.workPath;
                            //https://docs.microsoft.com/en-us/windows/win32/msi/command-line-options
                            //https://docs.microsoft.com/en-us/windows/win32/msi/standard-installer-command-line-options
                            var args = "" +
                                "/C Timeout /T 4 /NoBreak>NUL " +
                                "& msiexec.exe /i \"" + dlpath + "\" " +
                                         "SHARELIST=\"" + sharelistString + "\" " +
                                         "TARGETDIR=\"" + targetdir + "\" " +
                                         "/q " + //install quietly
                                "& Timeout /T 1 /NoBreak>NUL " +
                                "& start \"\" \"" + targetdir + "\\MyShares.exe\"";
                            //MyShares install dir got locked by msiexec in some lower circumstances, so we let instance close, install, start new instance

                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            // cmd /C runs the chain built above: wait 4 seconds, install quietly
                            // with msiexec, wait 1 second, then start the installed exe. Each "&"
                            // step runs whatever the previous step's result.
                            startInfo.FileName = "cmd.exe";
                            startInfo.Arguments = args;
                            startInfo.RedirectStandardOutput = false;
                            startInfo.RedirectStandardError = false;
                            // With shell execution, the Hidden window style keeps the console from
                            // showing.
                            startInfo.UseShellExecute = true;
                            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            startInfo.CreateNoWindow = false;
                            Process.Start(startInfo);

                            Application.Exit(); //close; installer will wait for us to do so
                        }
                    }
                }
                else
                {
                    // Also reached when the fetched record has an empty or missing version.
                    MessageBox.Show("MyShares is already up to date","Already up to date",MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
                }
            }
        }
    }
}
