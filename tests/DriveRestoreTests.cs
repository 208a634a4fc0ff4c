/*
 * Checks the whole reconnect run and the share and server lists it reads. Each test starts from
 * the registry key and empty state folder that StubState sets up. It seeds any credential or
 * account files it needs, runs the code, and then reads back the state files and registry values
 * the run leaves.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace MyShares___C_.Tests
{
    public class DriveRestoreTests : StubState
    {
        [Fact]
        public void StartMapsEachShareAndStoresTheCredentialPerServer()
        {
            // The run logs on with the saved "MyShares" credential; an accounts line with the same
            // user and password lets that logon succeed.
            Seed("credentials/MyShares", "alice\nsecret\n");
            Seed("accounts", "alice secret\n");

            // Going through the assembly's entry point covers Main as well as TryConnectNoUI.
            typeof(MyShares).Assembly.EntryPoint.Invoke(null, null);

            // One drive line for each registry share, in list order; the trailing backslash of
            // \\localhost\home\ is gone.
            Assert.Equal("H: \\\\localhost\\home\nP: \\\\files.example\\proj\n", StateFile("drives"));
            // The credential is stored under each server name up to its first dot, so
            // files.example becomes "files".
            Assert.Equal("alice\nsecret\n", StateFile("credentials/localhost"));
            Assert.Equal("alice\nsecret\n", StateFile("credentials/files"));
        }

        /// <summary>
        /// A different password, or a third word "locked" on the line, both make the logon fail.
        /// </summary>
        [Theory]
        [InlineData("alice other\n")]
        [InlineData("alice secret locked\n")]
        public void FailedLogonStopsBeforeAnyDriveIsMapped(string accounts)
        {
            Seed("credentials/MyShares", "alice\nsecret\n");
            Seed("accounts", accounts);

            MyShares.TryConnectNoUI();

            Assert.Null(StateFile("drives"));
            Assert.Null(StateFile("credentials/localhost"));
        }

        [Fact]
        public void NoCredentialDoesNothing()
        {
            MyShares.TryConnectNoUI();

            Assert.Null(StateFile("drives"));
            // Without a credential the run leaves InstallChanged at 1.
            Assert.Equal(1, Registry.GetValue(Key, "InstallChanged", 0));
        }

        [Fact]
        public void ShareListIsRebuiltFromTheRegistryOnceAfterAnInstallChange()
        {
            File.WriteAllText(MyShares.workPath + "\\ShareList.txt", "Letter, Path\nX,\\\\old\\x\n");

            // The first call ignores the stale file's X share, takes the registry list, and clears
            // InstallChanged.
            Assert.Equal(new[] { "H", "P" }, MyShares.GetShareList().Select(s => s.Letter));
            Assert.Equal(0, Registry.GetValue(Key, "InstallChanged", 1));

            // With the flag cleared, a changed registry value is no longer read.
            Registry.SetValue(Key, "ShareList", @"Q,\\other\q");
            Assert.Equal(new[] { "H", "P" }, MyShares.GetShareList().Select(s => s.Letter));
        }

        [Fact]
        public void ServerListGivesDistinctLowerCasedServers()
        {
            Registry.SetValue(Key, "ShareList", @"H,\\SRV.dom\a;I,\\srv.dom\b;J,\\Other\c");

            // Servers are lower-cased, kept in first-seen order with their domain, and case-only
            // duplicates are merged.
            Assert.Equal(new[] { "srv.dom", "other" }, MyShares.serverList());
        }
    }
}
