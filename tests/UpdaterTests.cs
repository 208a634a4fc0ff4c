/*
 * Tests the update check end to end. An HttpListener on a free loopback port serves a JSON reply
 * with Version and Link, and serves the setup bytes at /setup.msi. Answer polls the open forms for
 * a visible message box, records its caption and text, and clicks the named button. CheckThread
 * runs Updater.CheckUpdatesAsync on its own STA thread and drains its continuations there. Each
 * test sets the version, points SharePage at the server, and starts Answer before the check runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace MyShares___C_.Tests
{
    /// <summary>
    /// Serves the version file and the setup file on 127.0.0.1, and answers the updater's message
    /// boxes as a user would.
    /// </summary>
    public class UpdaterTests : StubState
    {
        /// <summary>
        /// The downloaded file is compared against these bytes exactly.
        /// </summary>
        private static readonly byte[] Setup = { 1, 2, 3, 4 };
        /// <summary>
        /// Deleted in the constructor so the up-to-date test can show that nothing was downloaded.
        /// </summary>
        private static readonly string Download = Path.GetTempPath() + "MySharesSetup.msi";
        private readonly HttpListener server = new HttpListener();
        private readonly string address = "http://127.0.0.1:" + FreePort() + "/";
        /// <summary>
        /// Set by each test before the check, and read on the Serve thread when it builds the JSON
        /// reply.
        /// </summary>
        private string version;

        public UpdaterTests()
        {
            server.Prefixes.Add(address);
            server.Start();
            // Serving on a pool thread lets the constructor return while requests are answered.
            Task.Run(() => Serve());
            File.Delete(Download);
        }

        public override void Dispose()
        {
            // Closing makes GetContext throw, which ends the Serve loop.
            server.Close();
            base.Dispose();
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port; stopping the probe frees it for the
            // listener or, in one test, leaves it unanswered.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = server.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Every path other than /setup.msi gets the version JSON, whose Link points back
                // to this server's setup path.
                byte[] body = context.Request.Url.AbsolutePath == "/setup.msi" ? Setup
                    : Encoding.UTF8.GetBytes("{\"Version\": \"" + version + "\", \"Link\": \"" + address + "setup.msi\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Waits for the next message box and clicks its button; gives the box's caption and text.
        /// </summary>
        private static Task<string> Answer(string button)
        {
            return Task.Run(() =>
            {
                // 200 rounds of 50 ms give about ten seconds before the TimeoutException.
                for (int wait = 0; wait < 200; wait++)
                {
                    Thread.Sleep(50);
                    for (int i = 0; i < Application.OpenForms.Count; i++)
                    {
                        Form box = Application.OpenForms[i];
                        if (box.Visible)
                        {
                            // The message text isn't public on the box's form, so reflection reads
                            // the non-public msgbox_text field.
                            string text = box.Text + "\n" + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                            // Invoke runs the click on the thread that owns the box, which is the
                            // check thread.
                            box.Invoke((Action)(() => box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick()));
                            return text;
                        }
                    }
                }
                throw new TimeoutException("No message box was shown.");
            });
        }

        /// <summary>
        /// Runs the check on a thread of its own that also carries out its awaits, as the program's
        /// UI thread would, so that the updater's Application.Exit ends no other test's message box.
        /// </summary>
        private sealed class CheckThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                // Each continuation the check's awaits post is queued here and run by the loop in
                // Run.
                work.Add(() => callback(state));
            }

            public static void Run()
            {
                Exception failure = null;
                var thread = new Thread(() =>
                {
                    var context = new CheckThread();
                    SetSynchronizationContext(context);
                    Task check = Updater.CheckUpdatesAsync();
                    // Finishing the check completes the queue and ends the loop; the continuation
                    // runs on the pool, not through the queue being drained.
                    check.ContinueWith(done => context.work.CompleteAdding(), TaskScheduler.Default);
                    foreach (Action action in context.work.GetConsumingEnumerable())
                    {
                        action();
                    }
                    // The exception is captured inside the thread and rethrown after Join, so a
                    // failed check fails the test.
                    failure = check.Exception;
                });
                // Message boxes and forms need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                if (failure != null)
                {
                    throw failure;
                }
            }
        }

        [Fact]
        public async Task NewerVersionAnsweredYesDownloadsAndHandsTheShareListToTheInstaller()
        {
            version = "99.0";
            MyShares.SharePage = address + "version";
            // Answer starts first because the check waits on the box before it goes on.
            Task<string> question = Answer("Yes");

            CheckThread.Run();

            Assert.Contains("A new version of MyShares is available", await question);
            Assert.Equal(Setup, File.ReadAllBytes(Download));
            // Waits up to about five seconds, since the installer command may be written after the
            // check returns.
            for (int wait = 0; StateFile("cmd") == null && wait < 100; wait++)
            {
                Thread.Sleep(50);
            }
            // Mono splits the arguments as a POSIX shell does, so each \\ arrives as one backslash.
            string line = Assert.Single(StateFile("cmd").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // The registry shares are joined with "; " into SHARELIST, and TARGETDIR is workPath.
            Assert.Contains("& msiexec.exe /i " + Download + @" SHARELIST=H,\localhost\home\; P,\files.example\proj TARGETDIR=" + MyShares.workPath + " /q &", line);
        }

        [Fact]
        public async Task SameVersionIsAlreadyUpToDate()
        {
            // The server reports the running program's own version.
            version = Application.ProductVersion;
            MyShares.SharePage = address + "version";
            Task<string> message = Answer("OK");

            CheckThread.Run();

            Assert.StartsWith("Already up to date", await message);
            Assert.False(File.Exists(Download));
        }

        [Fact]
        public async Task AddressThatDoesNotAnswerNamesSharePage()
        {
            // A fresh port with no listener, so the request can't connect.
            MyShares.SharePage = "http://127.0.0.1:" + FreePort() + "/version";
            Task<string> message = Answer("OK");

            CheckThread.Run();

            // The error message quotes the address it tried.
            Assert.Contains("Couldn't reach '" + MyShares.SharePage + "'", await message);
        }
    }
}
