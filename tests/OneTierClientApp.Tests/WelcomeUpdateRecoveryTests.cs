/*
 * Tests the welcome screen, the update check and dashboard recovery, each against a Desktop
 * instance or Program.Main with environment variables set for the test. Welcome tests call the
 * page methods the same way the page would, and watch which forms are open and which lines are
 * logged. Update tests point DSSCONTROLLER_UPDATE_DIR at a folder holding an update.txt and a stub
 * installer script. They reach private fields and handlers by reflection to check the tray
 * balloon, the download and the Retry path. Recovery feeds a cache file through
 * DSSCONTROLLER_RECOVERY_FILE.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using OneTierClientApp;
using Xunit;

namespace OneTierClientApp.Tests
{
    [Collection("Desktop program")]
    public class WelcomeTests
    {
        private static object Page(WelcomeScreenForm welcome, string method, params object[] args)
        {
            // Calls a method the welcome page exposes, on the welcome screen's own browser.
            return Engine.PageCall(welcome, Engine.Browser(welcome), method, args);
        }

        [Fact]
        public void FirstRun_WelcomeOverTheHiddenDashboard_NewBlankDashboardShowsIt()
        {
            // A new home counts as a first run, so the welcome screen shows while the dashboard
            // stays hidden.
            using (Desktop desktop = new Desktop(home: Engine.NewHome()))
            {
                WelcomeScreenForm welcome = desktop.Ui(() => desktop.Main.GetWelcomeForm());
                Assert.True(desktop.Ui(() => welcome.Visible && !desktop.Main.mCurrentDashboardWindow.Visible));

                Page(welcome, "newBlankDashboard");

                desktop.ShownDashboard();
                Engine.WaitFor("the welcome screen to close", () => desktop.Ui(() => desktop.Main.GetWelcomeForm() == null));
                // Exactly one window, so newBlankDashboard showed the hidden dashboard rather than
                // making a second one.
                Assert.Single(desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
            }
        }

        [Fact]
        public void Samples_ShowAtStartup_AndWebPages_GoWhereThePageAsks()
        {
            // The samples folder sits next to the program assembly; finally deletes it with
            // everything in it.
            string samples = Path.Combine(Path.GetDirectoryName(typeof(MainAppForm).Assembly.Location), "samples");
            Directory.CreateDirectory(samples);
            File.WriteAllText(Path.Combine(samples, "sales.evrelor"), "sample");
            string opened = Engine.TempPath();
            // Mono starts an address as a program found on PATH; this one records that it ran.
            string bin = Directory.CreateDirectory(opened + ".bin").FullName;
            Directory.CreateDirectory(Path.Combine(bin, "https:", "help.example.org"));
            // Each stub script appends one word to the opened file, so the file's contents tell
            // which addresses were started.
            Engine.Script(Path.Combine(bin, "https:", "help.example.org", "start"), "echo started >> " + opened);
            Directory.CreateDirectory(Path.Combine(bin, "file:", "etc"));
            Engine.Script(Path.Combine(bin, "file:", "etc", "passwd"), "echo passwd >> " + opened);
            string home = Engine.NewHome();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The stub folder goes first on PATH; the old value is restored in finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (Desktop desktop = new Desktop(home: home))
                {
                    WelcomeScreenForm welcome = desktop.Ui(() => desktop.Main.GetWelcomeForm());

                    Page(welcome, "setShowWelcome", false);
                    Assert.False((bool)Page(welcome, "getShowAtStartup"));
                    // Contains on the array of lines needs a line exactly equal to SetShowWelcome.
                    Assert.Contains("SetShowWelcome", File.ReadAllLines(desktop.Log));

                    Page(welcome, "openPage", "file:///etc/passwd");
                    Page(welcome, "openPage", "https://help.example.org/start");
                    // The wait ends once started appears, and the text must then be exactly
                    // started, so the file address wrote no passwd line.
                    Assert.Equal("started", Engine.WaitFor("the browser", () => File.Exists(opened) && File.ReadAllText(opened).Contains("started") ? File.ReadAllText(opened).Trim() : null));

                    Page(welcome, "loadEVRELORFile", "samples/nothing");
                    // A sample name that has no file makes the page show an alert.
                    Assert.Contains("alert(\"Sample is not found.\")", Engine.Browser(welcome).Scripts);

                    // The page calls in on the browser's thread, not the form's; forms refuse calls
                    // from other threads, as they do on Windows under a debugger.
                    object wrapper = Engine.Browser(welcome).JsObjects["FormWrapper"];
                    // Turned on only for this call and set back to false in finally.
                    Control.CheckForIllegalCrossThreadCalls = true;
                    try
                    {
                        // Runs on a pool thread, as the page's calls would. Wait rethrows any
                        // exception from the call, so a refused cross-thread call fails the test.
                        Task.Run(() => wrapper.GetType().GetMethod("loadEVRELORFile").Invoke(wrapper, new object[] { "samples/sales" })).Wait();
                    }
                    finally
                    {
                        Control.CheckForIllegalCrossThreadCalls = false;
                    }
                    // The log holds the load request as JSON, so the sample path is matched in its
                    // escaped form.
                    string fp = JsonPath(Path.Combine(samples, "sales.evrelor"));
                    Engine.WaitFor("the sample to load", () => Engine.Requests(desktop.Log, "loadFromEVRELOR").Any(l => l.Contains(fp)));
                    Engine.WaitFor("the welcome screen to close", () => desktop.Ui(() => desktop.Main.GetWelcomeForm() == null));
                    Assert.Single(desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                }

                // The next start in the same home is no first run and keeps the choice.
                using (Desktop desktop = new Desktop(home: home))
                {
                    // The same home, so the saved choice hides the welcome screen, and none must
                    // exist once the dashboard shows.
                    desktop.ShownDashboard();
                    Assert.Null(desktop.Ui(() => desktop.Main.GetWelcomeForm()));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(samples, true);
            }
        }

        /// <summary>
        /// Builds the "fp" member as JSON text, doubling each backslash: C:\a\b becomes
        /// "fp":"C:\\a\\b". Paths without backslashes are unchanged.
        /// </summary>
        public static string JsonPath(string path)
        {
            return "\"fp\":\"" + path.Replace("\\", "\\\\") + "\"";
        }
    }

    [Collection("Desktop program")]
    public class UpdateTests
    {
        /// <summary>
        /// The three lines of update.txt are the version, the build and the installer's file name,
        /// which the window shows as "Version: 2.0 (Build:200)". The folder is found through
        /// DSSCONTROLLER_UPDATE_DIR.
        /// </summary>
        private static string UpdateFolder(string installer)
        {
            string folder = Directory.CreateDirectory(Engine.TempPath()).FullName;
            File.WriteAllText(Path.Combine(folder, "update.txt"), "2.0\n200\n" + installer + "\n");
            return folder;
        }

        /// <summary>Mono's tray balloon, a window of its own while it shows.</summary>
        private static Form Balloon()
        {
            // Found by type name among the open forms, and null while no balloon shows.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "BalloonWindow");
        }

        [Fact]
        public void ClickingTheTrayBalloon_ShowsTheUpdate_DownloadsIt_AndInstallStartsIt()
        {
            // A new name on every run, because downloads land in the shared temp folder and a file
            // left there by an earlier run would satisfy the waits.
            string installer = "callavia-setup-" + Guid.NewGuid().ToString("N") + ".sh";
            string folder = UpdateFolder(installer);
            string marker = Path.Combine(folder, "installed");
            // Running the installer writes the marker, which the end of the test waits for.
            Engine.Script(Path.Combine(folder, installer), "echo done > " + marker);
            Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", folder);
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    desktop.ShownDashboard();
                    // The automatic check at start has already downloaded it silently.
                    string local = Path.Combine(Path.GetTempPath(), installer);
                    Engine.WaitFor("the silent download", () => File.Exists(local));
                    // Removed so that the later wait sees only the download started by the button.
                    File.Delete(local);
                    Form balloon = Engine.WaitFor("the tray balloon", () => desktop.Ui(Balloon));
                    // The balloon belongs to the UI thread.
                    Assert.False(desktop.Ui(() => balloon.InvokeRequired));

                    // A click on the balloon closes it; the update window's thread starts only after that.
                    FieldInfo updateThread = typeof(MainAppForm).GetField("mCheckUpdateWindowThread", BindingFlags.NonPublic | BindingFlags.Instance);
                    bool startedBeforeClose = true;
                    desktop.Ui(() =>
                    {
                        // Records whether the update-window thread field was already set at the
                        // moment the balloon closed; the test requires that it was not.
                        balloon.FormClosed += delegate { startedBeforeClose = updateThread.GetValue(desktop.Main) != null; };
                        // OnMouseDown is protected, so a left click at (5, 5) is delivered through
                        // reflection.
                        typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(balloon, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                        return 0;
                    });
                    Assert.False(startedBeforeClose);
                    CheckUpdateWindow window = Engine.WaitFor("the update window", () => Application.OpenForms.OfType<CheckUpdateWindow>().FirstOrDefault(w => w.Visible));
                    Engine.WaitFor("the new version", () => (string)window.Invoke(new Func<string>(() => window.label1.Text)) == "Version: 2.0 (Build:200)");

                    // The first click downloads the installer into the temp folder.
                    window.Invoke(new MethodInvoker(window.AcceptButton.PerformClick));
                    Engine.WaitFor("the download", () => File.Exists(local));
                    // The progress shown while copying is handled before this call returns.
                    window.Invoke(new MethodInvoker(() => { }));
                    // Posted without waiting. The second click installs, and the program must then
                    // end within 30 seconds and run the installer.
                    window.BeginInvoke(new MethodInvoker(window.AcceptButton.PerformClick));

                    Assert.True(desktop.Ended(TimeSpan.FromSeconds(30)));
                    Engine.WaitFor("the installer to run", () => File.Exists(marker));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", null);
            }
        }

        [Fact]
        public void Main_ClosingTheLastWindow_WhileTheBalloonShows_DisposesTheTrayIcon()
        {
            string installer = "callavia-setup-" + Guid.NewGuid().ToString("N") + ".sh";
            string folder = UpdateFolder(installer);
            Engine.Script(Path.Combine(folder, installer), "true");
            string home = Engine.NewHome();
            // The home has this file before the start.
            File.WriteAllText(Path.Combine(home, ".callavia"), "0");
            Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", folder);
            Engine.NewLog();
            try
            {
                using (new TestHome(home))
                {
                    Task main = UiThread.Run(() => Program.Main(new string[0]));
                    DashboardWindow window = Engine.WaitFor("a shown dashboard window", () => Application.OpenForms.OfType<DashboardWindow>().FirstOrDefault(w => w.Visible));
                    // Both fields are private and are reached through reflection.
                    object mainForm = typeof(DashboardWindow).GetField("mMainAppForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                    NotifyIcon tray = (NotifyIcon)typeof(MainAppForm).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
                    bool trayDisposed = false;
                    // Subscribed before the close, so a disposal during shutdown sets the flag.
                    tray.Disposed += delegate { trayDisposed = true; };
                    // The window is closed only while the balloon is showing.
                    Engine.WaitFor("the tray balloon", Balloon);

                    window.Invoke(new MethodInvoker(window.Close));
                    Assert.True(main.Wait(TimeSpan.FromSeconds(30)));
                    // Main has returned by now, so its tray icon must have been disposed on the
                    // way out.
                    Assert.True(trayDisposed);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", null);
                File.Delete(Path.Combine(Path.GetTempPath(), installer));
            }
        }

        [Fact]
        public void CheckForUpdate_WithNoUpdate_SaysSo_AndAFailedDownloadOffersRetry()
        {
            using (Desktop desktop = new Desktop())
            {
                desktop.ShownDashboard();
                // The check is started directly; with no update folder set, the label's text is
                // the one checked below and the button stays hidden.
                desktop.Ui(() => { desktop.Main.run_checkupdate_thread(); return 0; });
                CheckUpdateWindow window = Engine.WaitFor("the update window", () => Application.OpenForms.OfType<CheckUpdateWindow>().FirstOrDefault(w => w.Visible));
                Engine.WaitFor("no update", () => (string)window.Invoke(new Func<string>(() => window.label1.Text)) == " () S41053");
                Assert.False((bool)window.Invoke(new Func<bool>(() => window.AcceptButton.Visible)));
                window.Invoke(new MethodInvoker(window.Close));
            }

            // update.txt names missing.sh, which is absent from the folder, so the download fails.
            string folder = UpdateFolder("missing.sh");
            Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", folder);
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    desktop.ShownDashboard();
                    desktop.Ui(() => { desktop.Main.run_checkupdate_thread(); return 0; });
                    CheckUpdateWindow window = Engine.WaitFor("the update window", () => Application.OpenForms.OfType<CheckUpdateWindow>().FirstOrDefault(w => w.Visible));
                    Engine.WaitFor("the new version", () => (string)window.Invoke(new Func<string>(() => window.label1.Text)) == "Version: 2.0 (Build:200)");
                    // Counted before the click, so the wait needs exactly one more download call.
                    int downloads = Engine.Calls(desktop.Log, "downloadFile").Length;

                    window.Invoke(new MethodInvoker(window.AcceptButton.PerformClick));
                    // After the failure the button is visible and enabled again, offering Retry.
                    Engine.WaitFor("the failure", () => Engine.Calls(desktop.Log, "downloadFile").Length == downloads + 1 && (bool)window.Invoke(new Func<bool>(() => window.AcceptButton.Visible && window.AcceptButton.Enabled)));
                    // A failed download leaves no file in the temp folder.
                    Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "missing.sh")));
                    window.Invoke(new MethodInvoker(window.Close));
                }

                // A failed check offers Retry; once the retried check finds the update, the button
                // only downloads it.
                File.WriteAllText(Path.Combine(folder, "update.txt"), "2.0\n");
                // update.txt now has only its first line, so this check fails and offers Retry.
                using (Desktop desktop = new Desktop())
                {
                    desktop.ShownDashboard();
                    desktop.Ui(() => { desktop.Main.run_checkupdate_thread(); return 0; });
                    CheckUpdateWindow window = Engine.WaitFor("the update window", () => Application.OpenForms.OfType<CheckUpdateWindow>().FirstOrDefault(w => w.Visible));
                    Engine.WaitFor("the failed check", () => (bool)window.Invoke(new Func<bool>(() => window.AcceptButton.Visible && window.AcceptButton.Enabled)));
                    // The full file is written back before Retry, so the retried check finds the
                    // update.
                    File.WriteAllText(Path.Combine(folder, "update.txt"), "2.0\n200\nmissing.sh\n");

                    window.Invoke(new MethodInvoker(window.AcceptButton.PerformClick));
                    Engine.WaitFor("the new version", () => (string)window.Invoke(new Func<string>(() => window.label1.Text)) == "Version: 2.0 (Build:200)");
                    ((System.Threading.Thread)typeof(CheckUpdateWindow).GetField("mCheckingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Join();
                    // Click handlers are stored in the component's private Events list under the
                    // static ClickEvent key; both are read by reflection, and the list is read on
                    // the window's thread.
                    object click = typeof(Control).GetField("ClickEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    var handlers = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component).GetProperty("Events", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window.AcceptButton);
                    // Exactly these two handlers, in this order, so the retry added only the
                    // download handler.
                    Assert.Equal(new[] { "AcceptButton_Click", "Download_Click" }, window.Invoke(new Func<string[]>(() => handlers[click].GetInvocationList().Select(h => h.Method.Name).ToArray())));
                    window.Invoke(new MethodInvoker(window.Close));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_UPDATE_DIR", null);
            }
        }
    }

    [Collection("Desktop program")]
    public class RecoveryTests
    {
        [Fact]
        public void Start_ReopensEachCachedDashboard_ThenClearsTheList()
        {
            string cache = Engine.TempPath();
            // Tab-separated lines, one for each dashboard to reopen, each starting with its id.
            File.WriteAllText(cache, "g1\tfirst\t2026-12-01\ng2\tsecond\t2026-12-02\n");
            // Removed in finally, so later starts read no cache.
            Environment.SetEnvironmentVariable("DSSCONTROLLER_RECOVERY_FILE", cache);
            try
            {
                using (Desktop desktop = new Desktop(home: Engine.NewHome()))
                {
                    Assert.Equal(2, desktop.Ui(() => desktop.Main.mvDashboardWindow.Count));
                    // The cache is emptied as soon as the start has read it.
                    Assert.Equal("", File.ReadAllText(cache));
                    string[] controllers = Engine.WaitFor("both controllers", () => Engine.Calls(desktop.Log, "createController").Length == 2 ? Engine.Calls(desktop.Log, "createController") : null);
                    // Sorted, because the two controller creations may be logged in either order.
                    Assert.Equal(new[] { "createController test g1", "createController test g2" }, controllers.OrderBy(c => c));

                    // The welcome screen of the first run hides them until it closes.
                    desktop.Ui(() => { desktop.Main.GetWelcomeForm().Close(); return 0; });
                    Engine.WaitFor("both windows shown", () => desktop.Ui(() => desktop.Main.mvDashboardWindow.All(w => w.Visible)));
                }

                using (Desktop desktop = new Desktop())
                {
                    // The emptied cache reopens nothing, so this start has only its own window.
                    Assert.Single(desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_RECOVERY_FILE", null);
            }
        }
    }
}
