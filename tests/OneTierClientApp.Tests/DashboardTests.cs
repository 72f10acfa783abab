/*
 * Drives the whole desktop program through a Desktop created and disposed in each test, and checks
 * dashboard windows by what reaches the engine log and the embedded browser. Key presses go
 * straight to the CefSharp keyboard handler, and menus are clicked on the UI thread through
 * Desktop.Ui. Dialogs are answered by Engine.AnswerDialog calls made before the action that opens
 * them. Results are read back through Engine.Requests on the log, the browser's Scripts list or
 * the main form's mvDashboardWindow list. The Desktop program collection keeps these tests from
 * running in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using OneTierClientApp;
using Workstation_Integration;
using Xunit;

namespace OneTierClientApp.Tests
{
    [Collection("Desktop program")]
    public class DashboardTests
    {
        /// <summary>
        /// Sends a raw key-down on the UI thread with native key code 0 and returns the handler's
        /// result. In CefSharp, true means the window handled the key itself.
        /// </summary>
        internal static bool Key(Desktop desktop, DashboardWindow window, Keys key, CefEventFlags modifiers)
        {
            CefSharp.WinForms.ChromiumWebBrowser browser = Engine.Browser(window);
            return desktop.Ui(() => browser.KeyboardHandler.OnKeyEvent(browser, browser, KeyType.RawKeyDown, (int)key, 0, modifiers, false));
        }

        [Fact]
        public void Keys_OpenANewDashboard_FollowPresentationAndPauseModes_AndClosingAWindowKeepsItsPlacement()
        {
            using (Desktop desktop = new Desktop())
            {
                DashboardWindow first = desktop.ShownDashboard();

                // Ctrl+N opens the second window asynchronously, so the count is polled rather
                // than checked at once.
                Assert.True(Key(desktop, first, Keys.N, CefEventFlags.ControlDown));
                Engine.WaitFor("the new window", () => desktop.Ui(() => desktop.Main.mvDashboardWindow.Count == 2));

                // Shift+F5 turns presentation mode on and Escape turns it off. Both are checked on
                // the window's own flag.
                Assert.True(Key(desktop, first, Keys.F5, CefEventFlags.ShiftDown));
                Assert.True(first.mPresentationModeOn);
                Assert.True(Key(desktop, first, Keys.Escape, CefEventFlags.None));
                Assert.False(first.mPresentationModeOn);

                // With pause mode set to 1 through the page, Ctrl+Shift+P is not handled; with 0
                // it is.
                Engine.PageCall(first, Engine.Browser(first), "setPauseMode", 1);
                Assert.False(Key(desktop, first, Keys.P, CefEventFlags.ControlDown | CefEventFlags.ShiftDown));
                Engine.PageCall(first, Engine.Browser(first), "setPauseMode", 0);
                Assert.True(Key(desktop, first, Keys.P, CefEventFlags.ControlDown | CefEventFlags.ShiftDown));

                // Read on the UI thread before closing: the window state, client size and position
                // that the controller manager must hold once the window is gone.
                int[] placement = desktop.Ui(() => new[] { (int)first.WindowState, first.ClientSize.Width, first.ClientSize.Height, first.Left, first.Top });
                desktop.Ui(() => { first.Close(); return 0; });
                Assert.DoesNotContain(first, desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                ControllerManagerProxy engine = desktop.Main.GetControllerManager();
                Assert.Equal(placement, new[] { engine.GetWindowState(), engine.GetWindowWidth(), engine.GetWindowHeight(), engine.GetWindowLeft(), engine.GetWindowRight() });
            }
        }

        /// <summary>
        /// Clicks the item on the UI thread. The 0 is returned only because Ui takes a function
        /// with a result.
        /// </summary>
        private static void Menu(Desktop desktop, DashboardWindow window, DesktopMenus menu)
        {
            desktop.Ui(() => { window.GetMenuItem(menu).PerformClick(); return 0; });
        }

        /// <summary>
        /// Creates a file with a fresh temporary path and the given extension. The text only makes
        /// the file exist and be non-empty.
        /// </summary>
        private static string TempFile(string extension)
        {
            string file = Engine.TempPath(extension);
            File.WriteAllText(file, "dashboard");
            return file;
        }

        [Fact]
        public void Open_LoadsTheChosenFileInAnEmptyWindow_ElseInANewOne_AsDoDroppedRecentAndSampleFiles()
        {
            string file = TempFile(".evrelor");
            using (Desktop desktop = new Desktop())
            {
                DashboardWindow window = desktop.ShownDashboard();

                // A cancelled open dialog must send no loadFromEVRELOR request.
                Engine.AnswerDialog(window, "Cancel");
                Menu(desktop, window, DesktopMenus.OpenDashboard);
                Assert.Empty(Engine.Requests(desktop.Log, "loadFromEVRELOR"));

                // The first window is still empty, so the chosen file loads into it and no window
                // is added.
                Engine.AnswerDialog(window, "Open", file);
                Menu(desktop, window, DesktopMenus.OpenDashboard);
                Assert.Contains(file, Engine.Requests(desktop.Log, "loadFromEVRELOR").Single());
                Assert.Single(desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));

                // The first window now holds a dashboard, so Ctrl+O loads the file in a new
                // window. Among createDocInstance requests without the istup marker, exactly one
                // must appear.
                Engine.AnswerDialog(window, "Open", file);
                Assert.True(Key(desktop, window, Keys.O, CefEventFlags.ControlDown));
                Engine.WaitFor("the dashboard in a new window", () => Engine.Requests(desktop.Log, "loadFromEVRELOR").Length == 2);
                Assert.Equal(2, desktop.Ui(() => desktop.Main.mvDashboardWindow.Count));
                Assert.Single(Engine.Requests(desktop.Log, "createDocInstance").Where(l => l.Contains("\"istup\"") == false));

                // OnDragDrop is protected on Control, so reflection raises the drop of one file on
                // the window. That drop is the third load.
                desktop.Ui(() =>
                {
                    var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link);
                    typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(window, new object[] { drop });
                    return 0;
                });
                Assert.Equal(3, Engine.Requests(desktop.Log, "loadFromEVRELOR").Length);

                var browser = Engine.Browser(window);
                // loadRecentEVRELORFile answers true for an existing file and false for a missing
                // one. Only the existing file adds a load, making four.
                Assert.True((bool)Engine.PageCall(window, browser, "loadRecentEVRELORFile", file));
                Assert.False((bool)Engine.PageCall(window, browser, "loadRecentEVRELORFile", file + ".gone"));
                Assert.Equal(4, Engine.Requests(desktop.Log, "loadFromEVRELOR").Length);

                // The sample is copied into the program's own samples folder and asked for by a
                // relative name without extension. The last request must then carry the full path
                // of that .evrelor file.
                string sample = Path.Combine(Path.GetDirectoryName(typeof(MainAppForm).Assembly.Location), "samples", "open-test.evrelor");
                Directory.CreateDirectory(Path.GetDirectoryName(sample));
                File.Copy(file, sample, true);
                Assert.True((bool)Engine.PageCall(window, browser, "loadSampleEVRELORFile", "samples/open-test"));
                File.Delete(sample);
                Assert.Contains(sample, Engine.Requests(desktop.Log, "loadFromEVRELOR").Last());
            }
            File.Delete(file);
        }

        [Fact]
        public void Save_FromMenuKeysAndPage_SavesThroughTheEngineToTheChosenPath_AndTheClosePromptOffersIt()
        {
            // Typed without an extension: the dialog adds the one that Open reads.
            string saved = Engine.TempPath();
            string prompted = Engine.TempPath();
            // The close steps below expect a save prompt, which this variable switches on for the
            // engine. It is cleared in finally.
            Environment.SetEnvironmentVariable("DSSCONTROLLER_CHANGED", "1");
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);

                    // Ctrl+S only runs the page's dSave command. The save itself starts when the
                    // page calls save, which shows the dialog answered just before.
                    Assert.True(Key(desktop, window, Keys.S, CefEventFlags.ControlDown));
                    Assert.Contains("evrelorApp.executeCommand(\"dSave\")", browser.Scripts);
                    Engine.AnswerDialog(window, "Save", saved);
                    Engine.PageCall(window, browser, "save", false);
                    // The path typed without an extension comes back with .evrelor, followed by
                    // the closing quote of its JSON string.
                    Assert.Contains(saved + ".evrelor\"", Engine.Requests(desktop.Log, "saveToEVRELOR").Single());

                    // Ctrl+Shift+S runs the page's save command. A cancelled Save As leaves only
                    // the one earlier saveToEVRELOR.
                    Assert.True(Key(desktop, window, Keys.S, CefEventFlags.ControlDown | CefEventFlags.ShiftDown));
                    Assert.Contains("evrelorApp.executeCommand(\"save\")", browser.Scripts);
                    Engine.AnswerDialog(window, "Cancel");
                    Engine.PageCall(window, browser, "saveas", false);
                    Assert.Single(Engine.Requests(desktop.Log, "saveToEVRELOR"));

                    Menu(desktop, window, DesktopMenus.NewDashboard);
                    Menu(desktop, window, DesktopMenus.NewDashboard);
                    // Polls until three windows are visible and loaded, then takes the two after
                    // the first. Returning null keeps WaitFor waiting.
                    DashboardWindow[] changed = Engine.WaitFor("two new windows", () => desktop.Ui(() => desktop.Main.mvDashboardWindow.Count(w => w.Visible && !w.mIsFirstLoadingBrowser) == 3 ? desktop.Main.mvDashboardWindow.Skip(1).ToArray() : null));

                    // Answering No to the close prompt closes the window without saving.
                    Engine.AnswerDialog(window, "No");
                    desktop.Ui(() => { changed[0].Close(); return 0; });
                    Assert.Single(Engine.Requests(desktop.Log, "saveToEVRELOR"));

                    // Yes, then a cancelled save dialog: nothing is saved and the window stays.
                    Engine.AnswerDialog(window, "Yes").ContinueWith(yes => Engine.AnswerDialog(window, "Cancel"));
                    desktop.Ui(() => { changed[1].Close(); return 0; });
                    Assert.Contains(changed[1], desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                    Assert.Single(Engine.Requests(desktop.Log, "saveToEVRELOR"));

                    // Yes followed by a Save dialog with a path saves there and lets the window
                    // close, leaving only the first window.
                    Engine.AnswerDialog(window, "Yes");
                    Engine.AnswerDialog(window, "Save", prompted);
                    desktop.Ui(() => { changed[1].Close(); return 0; });
                    Assert.Contains(prompted + ".evrelor\"", Engine.Requests(desktop.Log, "saveToEVRELOR").Last());
                    Assert.Single(desktop.Ui(() => desktop.Main.mvDashboardWindow.ToList()));
                }
            }
            finally
            {
                // Cleared even on failure, so later tests in the collection do not get the save
                // prompt.
                Environment.SetEnvironmentVariable("DSSCONTROLLER_CHANGED", null);
            }
        }

        /// <summary>
        /// Counts the answers to the page's load request in this window's own Scripts list, which
        /// keeps each window's answers apart.
        /// </summary>
        private static int LoadAnswers(DashboardWindow window)
        {
            return Engine.Browser(window).Scripts.Count(script => script.StartsWith("evrelorApp.serverResponse(\"load\",\"evrelorApp.start\""));
        }

        [Fact]
        public void TwoWindows_EachGetsTheAnswersToItsOwnRequests()
        {
            string file = TempFile(".evrelor");
            using (Desktop desktop = new Desktop())
            {
                DashboardWindow first = desktop.ShownDashboard();
                Menu(desktop, first, DesktopMenus.NewDashboard);
                // Waits for a window other than the first that is visible and has finished its
                // first browser load.
                DashboardWindow second = Engine.WaitFor("the second window", () => desktop.Ui(() => desktop.Main.mvDashboardWindow.FirstOrDefault(w => w != first && w.Visible && !w.mIsFirstLoadingBrowser)));

                foreach (DashboardWindow asking in new[] { first, second })
                {
                    // Counts are taken on both windows before each call, so only the asking
                    // window's count may rise, and by exactly one.
                    int[] before = { LoadAnswers(first), LoadAnswers(second) };
                    Assert.True((bool)Engine.PageCall(asking, Engine.Browser(asking), "loadRecentEVRELORFile", file));
                    Assert.Equal(new[] { before[0] + (asking == first ? 1 : 0), before[1] + (asking == second ? 1 : 0) }, new[] { LoadAnswers(first), LoadAnswers(second) });
                }
            }
            File.Delete(file);
        }

        /// <summary>Measures and paints a menu's popup as Mono's popup window does when it opens.</summary>
        private static void DrawPopup(Menu menu)
        {
            // ThemeEngine is not public, so reflection fetches its Current theme. An 800 by 800
            // bitmap gives the drawing a surface without showing anything on screen.
            object theme = typeof(Form).Assembly.GetType("System.Windows.Forms.ThemeEngine").GetProperty("Current", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            using (Bitmap bitmap = new Bitmap(800, 800))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Rectangle area = new Rectangle(Point.Empty, bitmap.Size);
                theme.GetType().GetMethod("CalcPopupMenuSize").Invoke(theme, new object[] { graphics, menu });
                // The whole bitmap area is passed as both drawing rectangles.
                theme.GetType().GetMethod("DrawPopupMenu").Invoke(theme, new object[] { graphics, menu, area, area });
            }
        }

        [Fact]
        public void Menus_ShowThePanelsTheEngineReports_AndThemesPalettesAndFilesGoByTheirIds()
        {
            // The engine reports panels 5 and 1, plus two palette records separated by a literal
            // backslash-n, each record split by #. Both variables are cleared in finally.
            Environment.SetEnvironmentVariable("DSSCONTROLLER_PANELS", "5,1");
            Environment.SetEnvironmentVariable("DSSCONTROLLER_PALETTES", "Ocean#P1#1#C_0\\nSunset#P2#2#C_1");
            string file = TempFile(".csv");
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);

                    // The third top-level menu is opened through its protected OnPopup, which must
                    // check the first and third items and leave the second unchecked.
                    MenuItem view = desktop.Ui(() => window.Menu.MenuItems[2]);
                    desktop.Ui(() => typeof(MenuItem).GetMethod("OnPopup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view, new object[] { EventArgs.Empty }));
                    Assert.Equal(new[] { true, false, true }, desktop.Ui(() => view.MenuItems.Cast<MenuItem>().Take(3).Select(m => m.Checked).ToArray()));
                    Menu(desktop, window, DesktopMenus.DatasetPanel);
                    Assert.Contains("evrelorApp.togglePanel(\"datasetsPanel\")", browser.Scripts);
                    // Every top-level menu's popup is measured and painted once, so drawing any of
                    // them must not throw.
                    desktop.Ui(() => { foreach (MenuItem menu in window.Menu.MenuItems) DrawPopup(menu); return 0; });

                    Menu(desktop, window, DesktopMenus.DarkTheme);
                    Assert.EndsWith(",\"F1FED8AC42B57AC1B0E9518FED0F89D6\")", browser.Scripts.Last());
                    // GetMenuItems must give a single entry here. Clicking it sends P1, the id
                    // field of the Ocean record, not the name.
                    IDesktopMenu palette = desktop.Ui(() => window.GetMenuItems(DesktopMenus.ThemesFromPallete).Single());
                    desktop.Ui(() => { palette.PerformClick(); return 0; });
                    Assert.Equal("evrelorApp.setPalette(\"P1\")", browser.Scripts.Last());
                    // The copy handed to the host is measured with its name: a swatch as high as a line.
                    using (Bitmap bitmap = new Bitmap(1, 1))
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        MeasureItemEventArgs measure = new MeasureItemEventArgs(graphics, 0);
                        typeof(MenuItem).GetMethod("OnMeasureItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(palette, new object[] { measure });
                        // Height above 6 and width above 126 pixels are the lower bounds accepted
                        // for a swatch with its name.
                        Assert.True(measure.ItemHeight > 6 && measure.ItemWidth > 126);
                    }

                    // Chosen gathers the paths the dialog handler passes to Continue, so the pick
                    // can be compared.
                    var chosen = new List<string>();
                    Engine.AnswerDialog(window, "Open", file);
                    // An open request runs on the UI thread and passes the answered file to the
                    // callback before Ui returns.
                    desktop.Ui(() => browser.DialogHandler.OnFileDialog(browser, null, CefFileDialogMode.Open, CefFileDialogFlags.None, "", "", new List<string> { ".csv" }, 0, new Chosen(chosen)));
                    Assert.Equal(new[] { file }, chosen);

                    // A page asking where to save gets a save dialog, and the new file's path.
                    chosen.Clear();
                    string saveTo = Engine.TempPath(".csv");
                    Engine.AnswerDialog(window, "Save", saveTo);
                    // The save request is posted with BeginInvoke and its result polled, so the
                    // test thread does not block on it while the save dialog is open.
                    desktop.Main.BeginInvoke(new MethodInvoker(() => browser.DialogHandler.OnFileDialog(browser, null, CefFileDialogMode.Save, CefFileDialogFlags.None, "", "", new List<string> { ".csv" }, 0, new Chosen(chosen))));
                    Assert.Equal(new[] { saveTo }, Engine.WaitFor("the chosen path", () => desktop.Ui(() => chosen.Count > 0 ? chosen.ToArray() : null)));
                    // RunContextMenu returns false with all arguments null.
                    Assert.False(browser.MenuHandler.RunContextMenu(browser, null, null, null, null, null));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_PANELS", null);
                Environment.SetEnvironmentVariable("DSSCONTROLLER_PALETTES", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void CustomVisualisations_AreImportedExportedAndRemoved()
        {
            string viz = TempFile(".zip");
            string exported = Path.ChangeExtension(viz, ".exported.zip");
            // A Sankey folder under the program's code/plugins path gives doVisRemove something to
            // delete. finally removes it if the test did not.
            string plugin = Path.Combine(Path.GetDirectoryName(typeof(MainAppForm).Assembly.Location), "code", "plugins", "Sankey");
            Directory.CreateDirectory(plugin);
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);

                    // Two answers are set up: the zip for the Open dialog, then OK for the next
                    // dialog. The import is checked by the ImportVisualization line in the log.
                    Engine.AnswerDialog(window, "Open", viz);
                    Engine.AnswerDialog(window, "OK");
                    Menu(desktop, window, DesktopMenus.ImportVisualization);
                    Assert.Contains("ImportVisualization " + viz, File.ReadAllLines(desktop.Log));

                    Engine.AnswerDialog(window, "Save", exported);
                    // The export finishes asynchronously, so the log is polled for a VisExport
                    // line naming the chosen path.
                    Engine.PageCall(window, browser, "doVisExport", "plugins.viz.Sankey");
                    Engine.WaitFor("the export", () => Engine.Requests(desktop.Log, "VisExport").Any(l => l.Contains(exported)));

                    Engine.AnswerDialog(window, "OK");
                    // After OK to the next dialog, the removal must delete the plug-in folder.
                    Engine.PageCall(window, browser, "doVisRemove", "Sankey", "Sankey");
                    Assert.False(Directory.Exists(plugin));
                }
            }
            finally
            {
                File.Delete(viz);
                if (Directory.Exists(plugin)) Directory.Delete(plugin);
            }
        }

        /// <summary>
        /// Adds the paths a file dialog hands to Continue into the caller's list. The selected
        /// filter index is ignored.
        /// </summary>
        private class Chosen : IFileDialogCallback
        {
            private readonly List<string> chosen;
            public Chosen(List<string> chosen) { this.chosen = chosen; }
            public void Continue(int selectedAcceptFilter, List<string> filePaths) { chosen.AddRange(filePaths); }
        }
    }
}
