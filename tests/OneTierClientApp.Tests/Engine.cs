using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using OneTierClientApp;

namespace OneTierClientApp.Tests
{
    /// <summary>
    /// The engine stand-in's log, and waiting for what the program does on its own threads.
    /// </summary>
    public static class Engine
    {
        public static string NewLog()
        {
            string log = TempPath(".log");
            File.WriteAllText(log, "");
            Environment.SetEnvironmentVariable("DSSCONTROLLER_LOG", log);
            return log;
        }

        /// <summary>A new empty folder, a home where the program has never run.</summary>
        public static string NewHome()
        {
            return Directory.CreateDirectory(TempPath()).FullName;
        }

        /// <summary>A new path in the temporary folder, ending in suffix.</summary>
        public static string TempPath(string suffix = "")
        {
            return Path.Combine(Path.GetTempPath(), "callavia-" + Guid.NewGuid().ToString("N") + suffix);
        }

        /// <summary>The requests for the engine's task of that name.</summary>
        public static string[] Requests(string log, string task)
        {
            return Calls(log, "processRequestWithBytes").Where(l => l.Contains("\"" + task + "\"")).ToArray();
        }

        /// <summary>The logged calls whose line starts with the export's name.</summary>
        public static string[] Calls(string log, string export)
        {
            return File.ReadAllLines(log).Where(l => l == export || l.StartsWith(export + " ")).ToArray();
        }

        /// <summary>Writes an executable shell script.</summary>
        public static void Script(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
        }

        public static T WaitFor<T>(string what, Func<T> probe)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            for (T value; ; Thread.Sleep(50))
            {
                value = probe();
                if (!Equals(value, default(T))) return value;
                if (DateTime.UtcNow > end) throw new TimeoutException("timed out waiting for " + what);
            }
        }

        /// <summary>
        /// Calls a method of the object a window registered for its page, by name, as the page does.
        /// </summary>
        public static object PageCall(Control owner, ChromiumWebBrowser browser, string method, params object[] args)
        {
            object wrapper = browser.JsObjects["FormWrapper"];
            MethodInfo call = wrapper.GetType().GetMethod(method);
            return owner.Invoke(new Func<object>(() => call.Invoke(wrapper, args)));
        }

        /// <summary>
        /// Answers the next modal dialog of the UI thread as a user would: types the file name into
        /// a file dialog when one is given, then clicks the button with that text. Gives the dialog's title.
        /// </summary>
        public static Task<string> AnswerDialog(Control owner, string button, string fileName = null)
        {
            TaskCompletionSource<string> answered = new TaskCompletionSource<string>();
            // Mono's file dialog opens in the desktop folder when its last folder is gone, and
            // refuses to save while the folder it shows does not exist.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            owner.Invoke(new MethodInvoker(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        Control[] controls = All(dialog).ToArray();
                        Button click = controls.OfType<Button>().FirstOrDefault(b => b.Text == button && b.Visible);
                        if (click == null) continue;
                        timer.Dispose();
                        if (fileName != null)
                            controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                        answered.SetResult(dialog.Text);
                        click.PerformClick();
                        return;
                    }
                };
                timer.Start();
            }));
            return answered.Task;
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static ChromiumWebBrowser Browser(Control window)
        {
            return window.Controls.OfType<ChromiumWebBrowser>().First();
        }
    }

    /// <summary>
    /// The one thread every run of the program in this process has as its UI thread: Mono posts
    /// Application.Exit's quit message to the first thread that used WinForms.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread()
        {
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static Task Run(Action action)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            work.Add(() =>
            {
                // A quit message left over from the last run would end this one at once.
                Application.DoEvents();
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }

    /// <summary>The home of one run of the program; the user's own comes back after it.</summary>
    public sealed class TestHome : IDisposable
    {
        private readonly string userHome = Environment.GetEnvironmentVariable("HOME");

        public TestHome(string home)
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", userHome);
        }
    }

    /// <summary>
    /// The desktop program started as Main starts it, on the UI thread, keeping the main form.
    /// </summary>
    public sealed class Desktop : IDisposable
    {
        public MainAppForm Main;
        public readonly string Log = Engine.NewLog();
        private readonly Task ui;
        private readonly TestHome testHome;

        /// <summary>
        /// Starts the program in that home as it stands; with none, in a new home where it has run
        /// before and the welcome screen is not shown at start-up.
        /// </summary>
        public Desktop(string file = "", string home = null)
        {
            testHome = new TestHome(home ?? Engine.NewHome());
            ManualResetEventSlim started = new ManualResetEventSlim();
            ui = UiThread.Run(() =>
            {
                ControllerManagerProxy manager = new ControllerManagerProxy(null, EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP);
                if (home == null)
                {
                    manager.SetFirstRun(false);
                    manager.SetShowWelcome(false);
                }
                Main = new MainAppForm(false, file, manager, false);
                started.Set();
                Application.Run();
            });
            if (!started.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the UI thread is still held by an earlier run");
        }

        public T Ui<T>(Func<T> action)
        {
            return (T)Main.Invoke(action);
        }

        public DashboardWindow ShownDashboard()
        {
            return Engine.WaitFor("a shown dashboard window", () => Ui(() => Main.mvDashboardWindow.FirstOrDefault(w => w.Visible && !w.mIsFirstLoadingBrowser)));
        }

        public bool Ended(TimeSpan timeout)
        {
            return ui.Wait(timeout);
        }

        /// <summary>
        /// Leaves no window behind: Application.Exit asks every open window of the process, and
        /// one left over would refuse.
        /// </summary>
        public void Dispose()
        {
            if (!ui.IsCompleted)
            {
                Main.Invoke(new MethodInvoker(() =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray()) form.Dispose();
                    Application.ExitThread();
                }));
                ui.Wait(TimeSpan.FromSeconds(30));
            }
            testHome.Dispose();
        }
    }
}
