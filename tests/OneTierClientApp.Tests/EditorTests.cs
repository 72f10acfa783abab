/*
 * Tests the editor windows that OneTierSingleInstance creates for an outside host, driving them
 * through page calls and checking what reaches the test Host, the engine log and the browser
 * scripts. Each test builds an Editors object, which starts its own UI thread with a message loop.
 * The Host, the factory and a marshalling control are created on that thread, so every window call
 * goes through Ui. Results arrive asynchronously, so most checks wait on a Host call or a script
 * with Engine.WaitFor. Disposing Editors closes the forms and the factory on that thread, ends the
 * loop and removes the temporary home.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using OneTierClientApp;
using OneTierWorkstation;
using Workstation_Integration;
using Xunit;

namespace OneTierClientApp.Tests
{
    /// <summary>
    /// The editors created through IOnetierSingleInstance, with the tests' own plain host.
    /// </summary>
    [Collection("Desktop program")]
    public class EditorTests
    {
        private class Editors : IDisposable
        {
            public Host Host;
            public readonly string Log = Engine.NewLog();
            public IOnetierSingleInstance Factory;
            /// <summary>
            /// The UI thread's task, waited on at dispose so the message loop has ended before the
            /// home is removed.
            /// </summary>
            private readonly Task ui;
            private readonly TestHome home = new TestHome(Engine.NewHome());
            /// <summary>
            /// Never shown; created on the UI thread so its Invoke runs code there from the test
            /// thread.
            /// </summary>
            private Control marshal;

            public Editors()
            {
                // The constructor blocks until the UI thread has built the host and factory,
                // because Application.Run does not return until ExitThread.
                var started = new System.Threading.ManualResetEventSlim();
                ui = UiThread.Run(() =>
                {
                    marshal = new Control();
                    // CreateControl gives the control a handle, which Invoke needs.
                    marshal.CreateControl();
                    Host = new Host();
                    Factory = new OneTierSingleInstance();
                    started.Set();
                    Application.Run();
                });
                started.Wait();
            }

            /// <summary>
            /// Runs the function on the UI thread and waits for it. The cast restores the type that
            /// Invoke returns as object.
            /// </summary>
            public T Ui<T>(Func<T> action)
            {
                return (T)marshal.Invoke(action);
            }

            public DashboardWindow Shown(IOnetierEditor editor)
            {
                // Every editor here is a DashboardWindow. It counts as shown once the host holds
                // it, it is visible and its browser has finished its first load.
                DashboardWindow window = (DashboardWindow)editor;
                Engine.WaitFor("the editor on the host", () => Ui(() => Host.Editors.Contains(window) && window.Visible && !window.mIsFirstLoadingBrowser));
                return window;
            }

            public string HostCall(string start)
            {
                // Waits for the first Host call that begins with the given text and returns the
                // whole call, so tests can check its arguments.
                return Engine.WaitFor(start, () => Host.Calls.FirstOrDefault(c => c.StartsWith(start)));
            }

            public void Dispose()
            {
                Ui(() =>
                {
                    // Only forms that do not need Invoke belong to this UI thread, so only those
                    // are disposed here, before the factory.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray()) form.Dispose();
                    Factory.Dispose();
                    Application.ExitThread();
                    return 0;
                });
                // The wait is capped at 30 seconds so a stuck loop cannot hang the run. The home
                // is removed after it.
                ui.Wait(TimeSpan.FromSeconds(30));
                home.Dispose();
            }
        }

        /// <summary>
        /// Calls a page method in the window's own browser.
        /// </summary>
        private static object Page(DashboardWindow window, string method, params object[] args)
        {
            return Engine.PageCall(window, Engine.Browser(window), method, args);
        }

        [Fact]
        public void Factory_CreatesEachEditorInItsMode_AndHandsItToTheHost()
        {
            using (Editors editors = new Editors())
            {
                // true with Default status gives a local Workstation window. The JSON text with
                // ReadonlyMode gives a read-only live window, and the empty string gives a data
                // import window.
                IDossierEditor local = editors.Ui(() => editors.Factory.CreateDashboardWindow(editors.Host, editors.Host, true, DossierEditorStatus.Default));
                IDossierEditor live = editors.Ui(() => editors.Factory.CreateLiveDossierWindow(editors.Host, editors.Host, "{\"n\":\"d\"}", DossierEditorStatus.ReadonlyMode));
                IDatasetEditor import = editors.Ui(() => editors.Factory.CreateDataImportWindow(editors.Host, editors.Host, ""));

                Assert.Equal(DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstation, editors.Shown(local).mWindowMode);
                Assert.Equal(DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive, editors.Shown(live).mWindowMode);
                Assert.True(((DashboardWindow)live).mReadonlyMode);
                Assert.Equal(DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowDataImport, editors.Shown(import).mWindowMode);
                // Without the _VisBuilder plug-in folder, the factory reports the builder
                // unavailable.
                Assert.False(editors.Factory.IsVisBuilderAvailable());
            }
        }

        [Fact]
        public void LiveDossier_SendsThePagesRequestsToTheHost_SavesThroughIt_AndInsertsObjectsAsJson()
        {
            using (Editors editors = new Editors())
            {
                DashboardWindow live = editors.Shown(editors.Ui(() => editors.Factory.CreateLiveDossierWindow(editors.Host, editors.Host, "{\"n\":\"d\"}", DossierEditorStatus.Default)));

                // The arguments are request id r1, the body, query id q1 and callback cb. The host
                // receives SendAsync with q1 and the body, and the success answer names them back
                // as q1, cb, r1.
                Page(live, "processLiveRequest", "r1", "{\"taskId\":\"docRefresh\"}", "q1", "cb");
                editors.HostCall("SendAsync q1 {\"taskId\":\"docRefresh\"}");
                string answer = Engine.WaitFor("the answer on the page", () => Engine.Browser(live).Scripts.FirstOrDefault(s => s.StartsWith("evrelorApp.serverResponse(\"q1\",\"cb\",\"r1\",\"success\",")));
                // The answer includes the host's reply, which holds the call text.
                Assert.Contains("\"call\":\"SendAsync q1", answer);

                // A save through the host ends in the done command and a reset of the undo stack.
                Page(live, "saveAsDossier", "done", "failed", "");
                editors.HostCall("SaveAs");
                Engine.WaitFor("the saved answer", () => Engine.Browser(live).Scripts.Contains("evrelorApp.executeCommand(\"done\", \"\")"));
                Assert.Contains("evrelorApp.executeCommand(\"resetUndoStack\")", Engine.Browser(live).Scripts);

                // Pause mode set by the page and presentation mode from Shift+F5 both reach the
                // host as editor status changes.
                Page(live, "setPauseMode", 1);
                editors.HostCall("SetDossierEditorStatus PauseMode");
                var browser = Engine.Browser(live);
                editors.Ui(() => browser.KeyboardHandler.OnKeyEvent(browser, browser, CefSharp.KeyType.RawKeyDown, (int)Keys.F5, 0, CefSharp.CefEventFlags.ShiftDown, false));
                editors.HostCall("SetDossierEditorStatus PresentationMode");

                // Two objects, A1 of type 3 and B2 of type 55, become one mojoRWManipulation with
                // two actions. The ,] check rejects a trailing comma in the built array.
                Assert.True(editors.Ui(() => live.InsertDossier(new Dictionary<string, int> { { "A1", 3 }, { "B2", 55 } })));
                string insert = editors.HostCall("SendAsync mojoRWManipulation");
                Assert.DoesNotContain(",]", insert);
                Assert.Equal(2, Newtonsoft.Json.Linq.JObject.Parse(insert.Substring("SendAsync mojoRWManipulation ".Length))["actions"].Count());

                // A page's manipulation becomes the REST body: actions, flattened filters, nodes, updates.
                string[,] conversions =
                {
                    { "{'actions':[{'a':1}],'partialRetrieval':{'filters':{'F1':{'v':1,'w':2}},'nodes':['N1']},'partialUpdate':{'u':1}}",
                      "{'pageState':{'widgetState':{'actions':[{'a':1}]}},'dataOptions':{'partialRetrieval':{'filter':[{'key':'F1','v':1,'w':2}],'nodes':['N1']},'partialUpdate':{'u':1}}}" },
                    { "{'actions':[],'partialRetrieval':{}}", "{'pageState':{'widgetState':{'actions':[]}},'dataOptions':{}}" },
                    { "{'actions':[]}", "{'pageState':{'widgetState':{'actions':[]}},'dataOptions':{}}" },
                };
                // Each row pairs a page's params with the expected REST body. In the first row,
                // filter F1 becomes a list entry with key F1 plus v and w. An empty or missing
                // partialRetrieval gives empty dataOptions. Output is compared in compact form, so
                // spacing does not matter.
                for (int i = 0; i < conversions.GetLength(0); i++)
                {
                    string converted = null;
                    // Single quotes become double quotes, and params is embedded as a JSON string
                    // inside the request rather than as a nested object.
                    string request = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("taskId", "mojoRWManipulation"), new Newtonsoft.Json.Linq.JProperty("params", conversions[i, 0].Replace('\'', '"'))).ToString();
                    Assert.True(live.ConvertToRestRequest(request, ref converted));
                    Assert.Equal(conversions[i, 1].Replace('\'', '"'), Newtonsoft.Json.Linq.JObject.Parse(converted).ToString(Newtonsoft.Json.Formatting.None));
                }
            }
        }

        [Fact]
        public void DataImport_SendsItsRequestsToTheHost_OpensItsNativeWindows_AndSetsTheTitle()
        {
            using (Editors editors = new Editors())
            {
                IDatasetEditor import = editors.Ui(() => editors.Factory.CreateDataImportWindow(editors.Host, editors.Host, ""));
                DashboardWindow window = editors.Shown(import);

                // Data import requests reach the host as DataImportRequest with the body.
                Page(window, "serverDIRequest", "r2", "{\"DITask\":\"1\"}", "q2", "cb");
                editors.HostCall("SendAsync DataImportRequest {\"DITask\":\"1\"}");
                Engine.WaitFor("the answer on the page", () => Engine.Browser(window).Scripts.FirstOrDefault(s => s.StartsWith("evrelorApp.serverResponse(\"q2\",\"cb\",\"r2\",\"success\",")));

                // Kind 2 with did D1 opens the role window on the host. Kinds 1 and 3 answer the
                // page directly.
                Page(window, "openNativeWindow", "{\"did\":\"D1\"}", 2, "r3", "q3");
                editors.HostCall("OpenDBRoleACLWindow D1");
                Page(window, "openNativeWindow", "", 1, "r4", "q4");
                Page(window, "openNativeWindow", "", 3, "r5", "q5");
                // The response scripts come in call order: kind 2 gives result 1, kind 1 merged,
                // kind 3 saved. Only the text after the last comma is compared.
                Assert.Equal(new[] { "{result:\"1\"})", "{\"merged\":1})", "{\"saved\":1})" },
                    Engine.Browser(window).Scripts.Where(s => s.Contains(",\"response\",")).Select(s => s.Substring(s.LastIndexOf(',') + 1)).ToArray());

                // The title is passed on to the host.
                editors.Ui(() => { import.SetWindowTitle("Import"); return 0; });
                editors.HostCall("SetWindowTitle Import");
            }
        }

        [Fact]
        public void LiveExports_WriteThePdfAndTheCsvTheHostReturns()
        {
            // A fresh folder holds all exports and is deleted recursively in finally.
            string folder = Directory.CreateDirectory(Engine.TempPath()).FullName;
            try
            {
                using (Editors editors = new Editors())
                {
                    DashboardWindow live = editors.Shown(editors.Ui(() => editors.Factory.CreateLiveDossierWindow(editors.Host, editors.Host, "{\"n\":\"d\"}", DossierEditorStatus.Default)));

                    string pdf = Path.Combine(folder, "d.pdf");
                    Engine.AnswerDialog(live, "Save", pdf);
                    // Setting PDF options with range 1 asks for a path and writes the PDF there.
                    // Range 1 appears in the file as the CURRENT page option.
                    Page(live, "setPDFExportOptions", "{\"range\":1}");
                    string written = Engine.WaitFor("the PDF", () => File.Exists(pdf) ? File.ReadAllText(pdf) : null);
                    Assert.StartsWith("%PDF-1.4", written);
                    Assert.Contains("\"pageOption\":\"CURRENT\"", written);

                    string csv = Path.Combine(folder, "d.csv");
                    Engine.AnswerDialog(live, "Save", csv);
                    // Export kind 3 with key K1 writes the host's CSV as UTF-16 little-endian,
                    // starting with the byte order mark FF FE.
                    Page(live, "doExport", "3", "", "K1", "");
                    Engine.WaitFor("the CSV", () => File.Exists(csv) && new FileInfo(csv).Length > 0);
                    Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(csv).Take(2).ToArray());
                    Assert.Equal("key\nK1\n", File.ReadAllText(csv, Encoding.Unicode));

                    // A failed retrieval writes nothing and is not shown as saved.
                    editors.Host.ErrorCode = -2147467259;
                    // Scripts are counted on the UI thread. A new hideWait marks the export's end,
                    // while engineShowWait must not rise.
                    Func<string, int> count = text => editors.Ui(() => Engine.Browser(live).Scripts.Count(s => s.Contains(text)));
                    int[] before = { count("hideWait"), count("engineShowWait") };
                    string failed = Path.Combine(folder, "failed.csv");
                    Engine.AnswerDialog(live, "Save", failed);
                    Page(live, "doExport", "3", "", "K1", "");
                    Engine.WaitFor("the failed export's end", () => count("hideWait") > before[0]);
                    Assert.Equal(before[1], count("engineShowWait"));
                    Assert.False(File.Exists(failed));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LocalDossier_BinaryGoesThroughTheEngine_AndADossierTooLargeIsRefused()
        {
            using (Editors editors = new Editors())
            {
                IDossierEditor local = editors.Ui(() => editors.Factory.CreateDashboardWindow(editors.Host, editors.Host, true, DossierEditorStatus.Default));
                DashboardWindow window = editors.Shown(local);

                // Binary text given to ReloadWindow reaches the engine as SetBinaryToBeLoaded, and
                // the page loads from binary. GetDossierBinary then returns the same text.
                editors.Ui(() => { local.ReloadWindow("BIN123", false); return 0; });
                Assert.Contains("SetBinaryToBeLoaded BIN123", File.ReadAllLines(editors.Log));
                Assert.NotEmpty(Engine.Requests(editors.Log, "loadFromBinary"));
                Assert.Equal("BIN123", editors.Ui(() => local.GetDossierBinary("d", false)));
                // Inserting type 3 with id DS1 reloads from binary with a dataset insert of 1.
                Assert.True(editors.Ui(() => local.InsertDossier(3, "DS1")));
                Assert.Contains(Engine.Requests(editors.Log, "loadFromBinary"), l => l.Contains("\"dataset\"") && l.Contains("\"insert\":1"));

                // A maximum of 10 makes the 22-character dossier text too long. The variable is
                // cleared in finally before the checks run.
                Environment.SetEnvironmentVariable("DSSCONTROLLER_MAX_LENGTH", "10");
                try
                {
                    editors.Ui(() => { local.ReloadWindow("{\"n\":\"a long dossier\"}", true); return 0; });
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DSSCONTROLLER_MAX_LENGTH", null);
                }
                // The refusal is a notification with exitApp, and the window keeps Workstation
                // mode.
                Assert.Contains(Engine.Browser(window).Scripts, s => s.Contains("showNotification") && s.Contains("exitApp"));
                Assert.Equal(DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstation, window.mWindowMode);
            }
        }

        [Fact]
        public void LiveRequests_AFailedAnswerReachesThePageAsAnError_AndNoHostMeansNoSave()
        {
            using (Editors editors = new Editors())
            {
                DashboardWindow live = editors.Shown(editors.Ui(() => editors.Factory.CreateLiveDossierWindow(editors.Host, editors.Host, "{\"n\":\"d\"}", DossierEditorStatus.Default)));
                // With this error code set on the host, the page gets an error answer instead of
                // success.
                editors.Host.ErrorCode = -2147440605;
                Page(live, "processLiveRequest", "r1", "{}", "q1", "cb");
                Engine.WaitFor("the error on the page", () => Engine.Browser(live).Scripts.FirstOrDefault(s => s.StartsWith("evrelorApp.serverResponse(\"q1\",\"cb\",\"r1\",\"error\"")));

                // Created with null for both host arguments and shown through GetForm. save then
                // sends nothing to the engine, while pause mode is still stored on the window.
                IDossierEditor orphan = editors.Ui(() => editors.Factory.CreateDashboardWindow(null, null, true, DossierEditorStatus.Default));
                editors.Ui(() => { orphan.GetForm().Show(); return 0; });
                DashboardWindow window = (DashboardWindow)orphan;
                Engine.WaitFor("the page", () => editors.Ui(() => !window.mIsFirstLoadingBrowser));
                Page(window, "save", false);
                Page(window, "setPauseMode", 1);
                Assert.Equal(1, window.mPauseMode);
                Assert.Empty(Engine.Requests(editors.Log, "saveToEVRELOR"));
            }
        }

        [Fact]
        public void VisBuilder_OpensTheBuilderPageWithItsBase_WhenThePlugInIsThere()
        {
            // The builder is available only when code/plugins/_VisBuilder/html exists beside the
            // program. The test writes a minimal index.html there and deletes the whole
            // _VisBuilder folder in finally.
            string html = Path.Combine(Path.GetDirectoryName(typeof(MainAppForm).Assembly.Location), "code", "plugins", "_VisBuilder", "html");
            Directory.CreateDirectory(html);
            File.WriteAllLines(Path.Combine(html, "index.html"), new[] { "<html>", "<head>", "<title>builder</title>", "</head>", "</html>" });
            try
            {
                using (Editors editors = new Editors())
                {
                    Assert.True(editors.Factory.IsVisBuilderAvailable());
                    var builder = (DashboardWindow)editors.Ui(() => editors.Factory.CreateVisBuilderWindow(editors.Host));
                    Assert.Equal(DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowVisBuilder, builder.mWindowMode);
                    // The window opens a generated indexTemp.html that holds a base href element,
                    // which in HTML sets the base for relative links.
                    Assert.EndsWith("indexTemp.html", Engine.Browser(builder).Address);
                    Assert.Contains("<base href=", File.ReadAllText(Path.Combine(html, "indexTemp.html")));
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(html), true);
            }
        }
    }
}
