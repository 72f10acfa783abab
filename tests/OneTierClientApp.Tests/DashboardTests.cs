using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using OneTierClientApp;
using Xunit;

namespace OneTierClientApp.Tests
{
    [Collection("Desktop program")]
    public class DashboardTests
    {
        internal static bool Key(Desktop desktop, DashboardWindow window, Keys key, CefEventFlags modifiers)
        {
            CefSharp.WinForms.ChromiumWebBrowser browser = Engine.Browser(window);
            return desktop.Ui(() => browser.KeyboardHandler.OnKeyEvent(browser, browser, KeyType.RawKeyDown, (int)key, 0, modifiers, false));
        }

        [Fact]
        public void Keys_OpenANewDashboard_AndSwitchPresentationMode_AndClosingAWindowKeepsItsPlacement()
        {
            using (Desktop desktop = new Desktop())
            {
                DashboardWindow first = desktop.ShownDashboard();

                Assert.True(Key(desktop, first, Keys.N, CefEventFlags.ControlDown));
                Engine.WaitFor("the new window", () => desktop.Ui(() => desktop.Main.mvDashboardWindow.Count == 2));

                Assert.True(Key(desktop, first, Keys.F5, CefEventFlags.ShiftDown));
                Assert.True(first.mPresentationModeOn);
                Assert.True(Key(desktop, first, Keys.Escape, CefEventFlags.None));
                Assert.False(first.mPresentationModeOn);

                desktop.Ui(() => { first.Close(); return 0; });
                Assert.DoesNotContain(first, desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                Assert.Single(Engine.Calls(desktop.Log, "SetWindowState"));
                Assert.Single(Engine.Calls(desktop.Log, "SetWindowLocation"));
            }
        }
    }
}
