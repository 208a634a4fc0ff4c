/*
 * Calls the program's public helpers directly and checks what each one returns or leaves behind.
 * Some results come back as values and some are read from the state folder. The DNS flush also
 * checks console output, so the console writer is swapped out and restored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CredentialManagement;
using Xunit;

namespace MyShares___C_.Tests
{
    public class PublicCallTests : StubState
    {
        [Fact]
        public void NewShareTextBoxBuildsThePathAndLetterPair()
        {
            // The padding shows that the letter and the path are both trimmed.
            var boxes = MyShares.NewShareTextBox(" H ", @" \\srv\home ");

            // The first box is named by the letter and the second by the letter plus "1".
            Assert.Equal(new[] { "H", "H1" }, new[] { boxes[0].Name, boxes[1].Name });
            // The path sits in Tag, and the first box shows it after ": ".
            Assert.Equal(@"\\srv\home", boxes[0].Tag);
            Assert.Equal(@": \\srv\home", boxes[0].Text);
            Assert.Equal("H", boxes[1].Text);
        }

        [Fact]
        public void CredentialsRoundTrip()
        {
            Assert.True(CredentialUtil.SetCredentials("srv", "alice", "secret", PersistanceType.LocalComputer));
            var stored = CredentialUtil.GetCredential("srv");
            Assert.Equal(new[] { "alice", "secret" }, new[] { stored.Username, stored.Password });

            Assert.True(CredentialUtil.RemoveCredentials("srv"));
            // After removal, a lookup gives null rather than an empty credential.
            Assert.Null(CredentialUtil.GetCredential("srv"));
        }

        [Fact]
        public void UserPrincipalNamesTheCurrentUser()
        {
            // Only the part before the @ is checked.
            Assert.StartsWith(Environment.UserName + "@", WhoAmI.UserPrincipal);
        }

        [Fact]
        public void FlushCacheFlushesTheFullAndTheShortName()
        {
            DnsUtils.FlushCache(new[] { "srv.dom" }, true);

            // With true, both the full name and the part before its first dot are flushed, one per
            // line.
            Assert.Equal("srv.dom\nsrv\n", StateFile("dns-flushed"));
        }

        [Fact]
        public async Task FlushCacheAsyncWritesWhatItCleared()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                await DnsUtils.FlushCacheAsync(new[] { "srv.dom" });
            }
            finally
            {
                // Restoring in finally keeps a failed await from leaving later tests writing into
                // this writer.
                Console.SetOut(console);
            }

            Assert.Contains("DNS clear: srv.dom, srv", output.ToString());
        }

        [Fact]
        public void NativeResultCodeGetsItsDescription()
        {
            // A raw native number cast to ErrorCodes still finds its description.
            Assert.Equal("The network is unavailable.", MyShares.GetEnumDescription((MyShares.ErrorCodes)1222));
        }
    }
}
