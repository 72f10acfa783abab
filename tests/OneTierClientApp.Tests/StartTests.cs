/*
 * Runs Program.Main on its own UI thread with a fresh log and home, then follows the start. The
 * controller manager is logged while the welcome screen shows, the dashboard appears and creates
 * its controller once the welcome closes, and Main returns 0 when that dashboard closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OneTierClientApp;
using Xunit;

namespace OneTierClientApp.Tests
{
    [Collection("Desktop program")]
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheWelcomeScreenThenTheFirstDashboard_AndEndsWhenItCloses()
        {
            string log = Engine.NewLog();
            using (new TestHome(Engine.NewHome()))
            {
                // Starts at -1, so a Main that never returned fails the final equality.
                int exitCode = -1;
                System.Threading.Tasks.Task ui = UiThread.Run(() => exitCode = Program.Main(new string[0]));

                WelcomeScreenForm welcome = Engine.WaitFor("the welcome screen", () => Application.OpenForms.OfType<WelcomeScreenForm>().FirstOrDefault());
                Assert.Contains("createControllerManager", File.ReadAllLines(log).Select(l => l.Split(' ')[0]));

                welcome.Invoke(new MethodInvoker(welcome.Close));
                DashboardWindow dashboard = Engine.WaitFor("the dashboard window", () => Application.OpenForms.OfType<DashboardWindow>().FirstOrDefault(w => w.Visible));
                Engine.WaitFor("the controller", () => Engine.Calls(log, "createController").Any());

                // The dashboard is closed only after its first page load has finished.
                Engine.WaitFor("the page load", () => !dashboard.mIsFirstLoadingBrowser);
                dashboard.Invoke(new MethodInvoker(dashboard.Close));
                // Fails if Main has not returned within 30 seconds of the close.
                Assert.True(ui.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(0, exitCode);
            }
        }
    }
}
