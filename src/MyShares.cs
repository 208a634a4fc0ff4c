/*
 * Restores a user's mapped drives without showing any UI. A share list of drive letters and UNC
 * paths is rebuilt from the registry when needed and read from a file next to the executable. Its
 * server names drive updates to Windows stored credentials through cmdkey, and each share is then
 * remapped through the mpr.dll connection calls. TryConnectNoUI runs the whole sequence and acts
 * only when a credential stored under "MyShares" has both a user name and a password. Each
 * server's logon is probed with NetUseAdd before its credential is stored, and a bad-password or
 * locked-out result stops the run before any drive is remapped. Other helpers build a pair of
 * read-only text boxes for one mapping, read the current user's name, and report whether the
 * stAgentSvc service is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using CsvHelper;
using System.IO;
using CsvHelper.TypeConversion;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.ComponentModel;
using CredentialManagement;

namespace MyShares___C_
{
    /// <summary>
    /// Every member is static; the file ShareList.txt in workPath is the state that GetShareList,
    /// serverList and TryConnectNoUI share.
    /// </summary>
    public class MyShares
    {
        /// <summary>
        /// Drive letters A, B and H through Z; C to G are left out of the list.
        /// </summary>
        public static string[] allowedMappings = { "A", "B", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        public static string exeFilePath = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Folder of the running executable; ShareList.txt is created and read here, so rebuilding
        /// it needs write access to that folder.
        /// </summary>
        public static string workPath = Path.GetDirectoryName(exeFilePath);
        /// <summary>
        /// Address of the version file that Updater checks: the registry value SharePage, or the
        /// default address when that value is absent.
        /// </summary>
        public static string SharePage = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\MyShares", @"SharePage", null) ?? "https://updates.example/MyShares/VersionCheck";
        /// <summary>
        /// Returns the text of the DescriptionAttribute on an enum value, or the value's name when
        /// it has none; for example ErrorCodes.ERROR_ACCESS_DENIED gives "Access is denied.".
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return value.ToString();
        }
        /// <summary>
        /// Escapes a value for use inside double quotes on a command line. Backslashes that precede
        /// a quote are doubled and the quote becomes \", so a"b becomes a\"b. Trailing backslashes
        /// are doubled too, so C:\dir\ becomes C:\dir\\ and cannot escape the closing quote the
        /// caller appends.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }
        /// <summary>
        /// Works in three passes: all old cmdkey entries are removed first, then each server is
        /// probed and given a fresh entry, and drives are remapped only after every server has
        /// passed.
        /// </summary>
        public static void TryConnectNoUI()
        {
            UserPass sharesCredentials = CredentialUtil.GetCredential("MyShares");

            if(sharesCredentials != null && !string.IsNullOrEmpty(sharesCredentials.Username) && !string.IsNullOrEmpty(sharesCredentials.Password))
            {
                // With no share file this is an empty array, so both server loops are skipped and
                // GetShareList below returns null as well.
                string[] shareServers = serverList() ?? new string[0];

                foreach(string shareServer in shareServers)
                {
                    // Entries are removed under both the full server name and its short name. Each
                    // cmdkey call gets up to three seconds, and the loop moves on even if it has
                    // not exited.
                    ProcessStartInfo cmdDelete = new ProcessStartInfo();
                    cmdDelete.FileName = "cmdkey.exe";
                    cmdDelete.Arguments = "/delete:\"" + EscapeArgument(shareServer) + "\"";
                    cmdDelete.RedirectStandardOutput = true;
                    cmdDelete.RedirectStandardError = true;
                    cmdDelete.UseShellExecute = false;
                    cmdDelete.WindowStyle = ProcessWindowStyle.Hidden;
                    cmdDelete.CreateNoWindow = true;

                    Process procCmd = Process.Start(cmdDelete);
                    procCmd.WaitForExit(3000);
                    procCmd.Dispose();

                    // Keeps the text before the first dot, so "srv.dom" gives "srv" and a name
                    // with no dot is kept whole.
                    string shareServerNoDomain = Regex.Match(shareServer, @"(?<=^)(.*?)(?=([.]|$))", RegexOptions.IgnoreCase).Value;
                    cmdDelete.Arguments = "/delete:\"" + EscapeArgument(shareServerNoDomain) + "\"";

                    procCmd = Process.Start(cmdDelete);
                    procCmd.WaitForExit(3000);
                    procCmd.Dispose();
                }

                foreach(string shareServer in shareServers)
                {
                    int test = NetworkDrive.TestCredentials(shareServer, sharesCredentials.Username, sharesCredentials.Password);

                    // Code 1 (logon failure) and code 2 (locked out) end the run before any drive
                    // is remapped. Servers earlier in the list keep the entries already added for
                    // them, and no further logons are tried with these credentials.
                    if(test == 1)
                    {
                        // bad credentials!
                        return;
                    }
                    else if(test == 2)
                    {
                        // account locked out!
                        return;
                    }

                    string shareServerNoDomain = Regex.Match(shareServer, @"(?<=^)(.*?)(?=([.]|$))", RegexOptions.IgnoreCase).Value;

                    ProcessStartInfo cmdAdd = new ProcessStartInfo();
                    cmdAdd.FileName = "cmdkey.exe";
                    // The credential is stored only under the short server name, with the user and
                    // password each quoted and escaped.
                    cmdAdd.Arguments = "/add:\"" + EscapeArgument(shareServerNoDomain) + "\" /user:\"" + EscapeArgument(sharesCredentials.Username) + "\" /pass:\"" + EscapeArgument(sharesCredentials.Password) + "\"";
                    cmdAdd.RedirectStandardOutput = true;
                    cmdAdd.RedirectStandardError = true;
                    cmdAdd.UseShellExecute = false;
                    cmdAdd.WindowStyle = ProcessWindowStyle.Hidden;
                    cmdAdd.CreateNoWindow = true;

                    Process procCmd = Process.Start(cmdAdd);
                    procCmd.WaitForExit(3000);
                    procCmd.Dispose();
                }

                // Each share whose letter is in use is disconnected first, with a short pause, and
                // then mapped. The result of MapNetworkDrive is not checked, so one failing share
                // does not stop the others.
                var shareList = MyShares.GetShareList();
                if (shareList != null)
                {
                    foreach (var item in shareList)
                    {
                        if (NetworkDrive.IsDriveMapped(item.Letter))
                        {
                            NetworkDrive.DisconnectNetworkDrive(item.Letter, true);
                            Thread.Sleep(75);
                        }
                        // The path is trimmed because CSV lines may carry a space after the comma,
                        // as the header "Letter, Path" does.
                        NetworkDrive.MapNetworkDrive(item.Letter, item.Path.Trim());
                    }
                }
            }
        }
        /// <summary>
        /// Derives the distinct server names from the share paths: the text after the leading \\ up
        /// to the next backslash, trimmed and lower-cased. For example, \\SRV.dom\a and \\srv.dom\b
        /// give one entry, "srv.dom". A path without a leading \\ yields an empty string, and the
        /// method returns null when there is no share file.
        /// </summary>
        public static string[] serverList()
        {
            var shareList = MyShares.GetShareList();
            if (shareList != null)
            {
                List<string> stringShares = new List<string>();

                foreach (var item in shareList)
                {
                    Match pathStub = Regex.Match(item.Path, @"(?<=\\\\)(.*?)(?=(\\|$))", RegexOptions.IgnoreCase);
                    stringShares.Add(pathStub.Value.Trim().ToLower());
                }

                return stringShares.Distinct().ToArray();
            } 
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Win32 network error codes with readable texts for GetEnumDescription;
        /// ERROR_LOGON_FAILURE (0x52E, 1326) is the same code TestCredentials checks.
        /// </summary>
        public enum ErrorCodes
        {
            [Description("Sucess.")]
            ERROR_SUCCESS = 0x0,
            [Description("Access is denied.")]
            ERROR_ACCESS_DENIED = 0x5,
            [Description("The local device name is already in use.")]
            ERROR_ALREADY_ASSIGNED = 0x55,
            [Description("The local device name is not compatible with the network resource.")]
            ERROR_BAD_DEV_TYPE = 0x42,
            [Description("The local device name is invalid.")]
            ERROR_BAD_DEVICE = 0x4B0,
            [Description("The network name cannot be found.")]
            ERROR_BAD_NET_NAME = 0x43,
            [Description("The user profile is in an incorrect format.")]
            ERROR_BAD_PROFILE = 0x4B6,
            [Description("The specified network provider name is not valid.")]
            ERROR_BAD_PROVIDER = 0x4B4,
            [Description("The specified user name is not valid.")]
            ERROR_BAD_USERNAME = 0x89A,
            [Description("The router or provider is busy, possibly initializing. The caller should retry.")]
            ERROR_BUSY = 0xAA,
            [Description("The attempt to make the connection was canceled by the user through a dialog box from one of the network resource providers, or by a called resource.")]
            ERROR_CANCELLED = 0x4C7,
            [Description("The system is unable to open the user profile to process persistent connections")]
            ERROR_CANNOT_OPEN_PROFILE = 0x4B5,
            [Description("The local device name has a remembered connection to another network resource.")]
            ERROR_DEVICE_ALREADY_REMEMBERED = 0x4B2,
            [Description("A network-specific error occurred.")]
            ERROR_EXTENDED_ERROR = 0x4B8,
            [Description("An attempt was made to access an invalid address.")]
            ERROR_INVALID_ADDRESS = 0x1E7,
            [Description("A parameter is incorrect.")]
            ERROR_INVALID_PARAMETER = 0x57,
            [Description("The specified password is invalid.")]
            ERROR_INVALID_PASSWORD = 0x56,
            [Description("A logon failure because of an unknown user name or a bad password.")]
            ERROR_LOGON_FAILURE = 0x52E,
            [Description("No network provider accepted the given network path.")]
            ERROR_NO_NET_OR_BAD_PATH = 0x4B3,
            [Description("The network is unavailable.")]
            ERROR_NO_NETWORK = 0x4C6,
        }
        /// <summary>
        /// Returns the share records from ShareList.txt, first rebuilding that file from the
        /// registry when it is missing or InstallChanged is 1. Records are read in full and the file
        /// is closed before they are returned, so parsing errors appear here.
        /// </summary>
        public static IEnumerable<ShareList> GetShareList()
        {
            // InstallChanged counts as 0 when the value or the key is absent.
            int ic = (int)(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\MyShares", @"InstallChanged", 0) ?? 0);
            bool shareListFile = File.Exists(workPath + "\\ShareList.txt");

            if (!shareListFile || ic == 1)
            {
                // NEW INSTALL OR INSTALL CHANGED, NEW FILE CREATED FROM SETTINGS...
                object valueObj = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\MyShares", @"ShareList", "") ?? "";
                if (!string.IsNullOrEmpty(valueObj.ToString()))
                {
                    // Entries are separated by semicolons and each becomes one CSV line under the
                    // header; "H,\\srv\home;P,\\srv\proj" becomes the header plus the lines
                    // H,\\srv\home and P,\\srv\proj.
                    string[] shareList = valueObj.ToString().Split(';');

                    string shareCSV = "Letter, Path\n";

                    foreach (string shareItem in shareList)
                    {
                        shareCSV += shareItem.Trim();
                        shareCSV += "\n";
                    }

                    byte[] shareCSVtoByteArray = System.Text.Encoding.UTF8.GetBytes(shareCSV);

                    // File.Create overwrites an existing file, so a rebuild replaces any earlier
                    // list; when the registry list is empty, the old file is kept.
                    FileStream ShareListFileStream = File.Create(workPath + "\\ShareList.txt", 4096);
                    ShareListFileStream.Write(shareCSVtoByteArray, 0, shareCSVtoByteArray.Length);
                    ShareListFileStream.Close();
                }

                // The flag is cleared even when the registry list was empty, so the rebuild runs
                // once per change.
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\MyShares", @"InstallChanged", 0);
            }


            if (File.Exists(workPath + "\\ShareList.txt"))
            {
                StreamReader fileReadSharesCsv = new StreamReader(workPath + "\\ShareList.txt");
                CsvReader csv = new CsvReader(fileReadSharesCsv, System.Globalization.CultureInfo.InvariantCulture, false);

                csv.Context.RegisterClassMap<ShareListMap>();

                IEnumerable<ShareList> shareList = csv.GetRecords<ShareList>().ToList();
                csv.Dispose();

                return shareList;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Builds the two read-only labels for one mapping and returns them as [path box, letter
        /// box]. The path box is named after the letter, keeps the trimmed path in Tag and shows ":
        /// " plus the path. The letter box is named letter + "1" and right-aligned, so the pair
        /// reads like "H: \\srv\home".
        /// </summary>
        public static TextBox[] NewShareTextBox(string letter, string path)
        {
            letter = letter.Trim();
            path = path.Trim();

            TextBox txtlabel = new TextBox();
            txtlabel.Name = letter;
            txtlabel.Tag = path;
            txtlabel.Text = ": " + path;
            txtlabel.BackColor = SystemColors.Window;
            txtlabel.BorderStyle = BorderStyle.None;
            txtlabel.ReadOnly = true;
            txtlabel.Size = new Size(339, 16);
            txtlabel.Font = new Font("Segoe UI", 10);
            txtlabel.Margin = new Padding(0, 0, 3, 0);

            TextBox txtlabelLetter = new TextBox();
            txtlabelLetter.Name = letter + "1";
            txtlabelLetter.Text = letter ?? "";
            txtlabelLetter.BackColor = SystemColors.Window;
            txtlabelLetter.BorderStyle = BorderStyle.None;
            txtlabelLetter.ReadOnly = true;
            txtlabelLetter.Size = new Size(17, 16);
            txtlabelLetter.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            txtlabelLetter.Margin = new Padding(0, 0, 0, 0);
            txtlabelLetter.TextAlign = HorizontalAlignment.Right;

            return new TextBox[2] { txtlabel, txtlabelLetter };
        }
    }

    public class WhoAmI
    {
        [DllImport("secur32.dll", CharSet = CharSet.Unicode)]
        extern static byte GetUserNameEx(int nameFormat, StringBuilder userName, ref int userNameSize);

        /// <summary>
        /// Filled once, when WhoAmI is first used, with name format 8; it is null if that call
        /// fails.
        /// </summary>
        public static string UserPrincipal = UserProperty(8);

        /// <summary>
        /// Passes a 1024-character buffer and its size; a result of 1 means success and the name is
        /// returned, and any other result gives null.
        /// </summary>
        public static string UserProperty(int property)
        {
            StringBuilder Name = new StringBuilder(1024);
            int size = Name.Capacity;
            Byte result = GetUserNameEx(property, Name, ref size);
            if (result == 1)
            {
                return Name.ToString();
            }
            else
            {
                return null;
            }
        }
    }

    public class NetSkope
    {
        /// <summary>
        /// True only when stAgentSvc reports Running; ServiceController throws instead of returning
        /// false when that service is not installed.
        /// </summary>
        public static bool IsStagentRunning()
        {
            ServiceController stagentSvc = new ServiceController("stAgentSvc");
            if (stagentSvc.Status == ServiceControllerStatus.Running)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Wrappers over the mpr.dll and NetApi32.dll connection calls; drives are addressed by their
    /// letter alone, without the colon.
    /// </summary>
    public class NetworkDrive
    {
        private enum ResourceScope
        {
            RESOURCE_CONNECTED = 0x00000001,
            RESOURCE_GLOBALNET = 0x00000002,
            RESOURCE_REMEMBERED = 0x00000003,
            RESOURCE_RECENT = 0x00000004,
            RESOURCE_CONTEXT = 0x00000005
        }

        private enum ResourceType
        {
            RESOURCETYPE_ANY = 0x00000000,
            RESOURCETYPE_DISK = 0x00000001,
            RESOURCETYPE_PRINT = 0x00000002,
            RESOURCETYPE_RESERVED = 0x00000003
        }

        private enum ResourceUsage
        {
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER = 0x00000002,
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
            RESOURCEUSAGE_SIBLING = 0x00000008,
            RESOURCEUSAGE_ATTACHED = 0x00000010,
        }

        private enum ResourceDisplayType
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
            RESOURCEDISPLAYTYPE_TREE = 0x0000000A,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000B
        }
        /// <summary>
        /// Passed by reference to WNetAddConnection2, so the field order must stay as declared to
        /// match the native layout. Only the type, local name and remote name are set; the rest
        /// stay zero or null.
        /// </summary>
        private struct NETRESOURCE
        {
            public ResourceScope oResourceScope;
            public ResourceType oResourceType;
            public ResourceDisplayType oDisplayType;
            public ResourceUsage oResourceUsage;
            public string sLocalName;
            public string sRemoteName; // Это путь до расшаренной папки
            public string sComments;
            public string sProvider;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct USE_INFO_2
        {
            public string ui2_local;
            public string ui2_remote;
            public string ui2_password;
            public uint ui2_status;
            public uint ui2_asg_type;
            public uint ui2_refcount;
            public uint ui2_usecount;
            public string ui2_username;
            public string ui2_domainname;
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(ref NETRESOURCE oNetworkResource, string sPassword, string sUserName, int iFlags);
        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string sLocalName, uint iFlags, int iForce);
        [DllImport("NetApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern uint NetUseAdd(string UncServerName, uint Level, ref USE_INFO_2 Buf, out uint ParmError);


        /// <summary>
        /// Maps a letter such as "H" to a UNC path after dropping one trailing backslash, so
        /// \\srv\share\ becomes \\srv\share. An existing mapping on that letter is
        /// force-disconnected first. User and password are passed as null, so the connection relies
        /// on credentials Windows already holds, such as those stored by TryConnectNoUI. Returns
        /// the native result code.
        /// </summary>
        public static int MapNetworkDrive(string sDriveLetter, string sNetworkPath)
        {
            // An empty path throws here, since Substring would start at -1.
            if (sNetworkPath.Substring(sNetworkPath.Length - 1, 1) == @"\")
            {
                sNetworkPath = sNetworkPath.Substring(0, sNetworkPath.Length - 1);
            }

            NETRESOURCE oNetworkResource = new NETRESOURCE();

            oNetworkResource.oResourceType = ResourceType.RESOURCETYPE_DISK;
            oNetworkResource.sLocalName = sDriveLetter + ":";
            oNetworkResource.sRemoteName = sNetworkPath;

            if (IsDriveMapped(sDriveLetter))
            {
                DisconnectNetworkDrive(sDriveLetter, true);
            }

            int iReturn = WNetAddConnection2(
                ref oNetworkResource, null,
                null,
                1);

            return iReturn;
        }

        /// <summary>
        /// Cancels the connection on "letter:". bForceDisconnect becomes the native force argument,
        /// 1 or 0, while the flags value is the same in both branches; the native result code is
        /// returned.
        /// </summary>
        public static int DisconnectNetworkDrive(string sDriveLetter, bool bForceDisconnect)
        {
            if (bForceDisconnect)
            {
                return WNetCancelConnection2(sDriveLetter + ":", 0x00000001, 1);
            }
            else
            {
                return WNetCancelConnection2(sDriveLetter + ":", 0x00000001, 0);
            }
        }

        /// <summary>
        /// True when "letter:\" is among the logical drives, which include local disks as well as
        /// network drives. The comparison is exact, so the letter must be in the same case the
        /// system reports.
        /// </summary>
        public static bool IsDriveMapped(string sDriveLetter)
        {
            string[] drives = System.Environment.GetLogicalDrives();
            for (int i = 0; i < drives.Length; ++i)
            {
                if (sDriveLetter + ":\\" == drives[i].ToString())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes a logon without mapping a drive: NetUseAdd connects to the fixed share name
        /// MySharesCredTest on the host's first resolved address with the given user and password.
        /// Only the result is inspected: 1326 gives 1, 1909 gives 2, and any other outcome, success
        /// or another error, gives 0 so the caller carries on.
        /// </summary>
        public static int TestCredentials(string hostname, string username, string password)
        {
            IPAddress[] addresses;
            try
            {
                // A host that cannot be resolved counts as passing and returns 0.
                addresses = Dns.GetHostAddresses(hostname);
            }
            catch
            {
                // assume Cloud share
                return 0;
            }

            String serverName = String.Format(@"\\{0}\MySharesCredTest", addresses[0]);

            USE_INFO_2 useInfo;
            useInfo = new USE_INFO_2();

            useInfo.ui2_remote = serverName;
            useInfo.ui2_password = password;
            useInfo.ui2_asg_type = 0;
            useInfo.ui2_usecount = 12;
            useInfo.ui2_username = username;
            useInfo.ui2_domainname = "";

            uint errorCode;

            uint result = NetUseAdd(null, 2, ref useInfo, out errorCode);

            if (result == (uint)MyShares.ErrorCodes.ERROR_LOGON_FAILURE)
            {
                return 1;

            }
            else if (result == (uint)ErrorUtil.ErrorCodes.ERROR_ACCOUNT_LOCKED_OUT)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }
    }
}
