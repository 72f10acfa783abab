/*
 * Drives the dashboard window's PDF, image, CSV, print and mail exports through its page calls and
 * checks the files written, the calls logged and the scripts run. A PDF export here is one
 * setPDFExportOptions call and then one willExportToPDF/didExportToPDF pair for each page. The
 * merged file is read back with PdfSharpCore, and each page is identified by its footer text. The
 * image-and-mail test puts stub scripts first on PATH so that an address started as a program
 * leaves a record file. Each test restores the environment variables it changed and deletes its
 * temp files in finally.
 */
using System;
using System.IO;
using System.Linq;
using OneTierClientApp;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace OneTierClientApp.Tests
{
    /// <summary>
    /// xUnit runs classes of the same collection one after another, so the PATH and
    /// environment-variable changes made here cannot reach a test running at the same time.
    /// </summary>
    [Collection("Desktop program")]
    public class ExportTests
    {
        // No "range": the pages of all panels, and the keys after it still apply.
        private const string Options = "{\"pageOrientation\":1,\"overviewViz\":3,\"paperHeight\":\"8.27\",\"paperWidth\":\"11.69\","
            + "\"enableHeader\":1,\"enableFooter\":1,\"pdfPwd\":\"PWD\"}";

        /// <summary>
        /// Concatenates, in content-stream order, every string operand of a Tj operator on the
        /// page; the exported pages draw their footer this way, giving text such as "2 / 3". Text
        /// drawn with other operators is not collected.
        /// </summary>
        private static string Footer(PdfPage page)
        {
            return string.Concat(ContentReader.ReadContent(page).OfType<COperator>()
                .Where(o => o.OpCode.Name == "Tj").SelectMany(o => o.Operands.OfType<CString>()).Select(t => t.Value));
        }

        /// <summary>
        /// Opens with no password, so on the password-protected export this throws
        /// PdfReaderException, which the second test asserts.
        /// </summary>
        private static PdfDocument Read(string file)
        {
            return PdfReader.Open(file, PdfDocumentOpenMode.ReadOnly);
        }

        [Fact]
        public void PdfExport_CancelledSavesNothing_NoLayoutsGiveOnePage_AndAFailedPageEndsIt()
        {
            string file = Engine.TempPath(".pdf");
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);
                    // An empty pdfPwd, so each file this test saves opens with Read.
                    string options = Options.Replace("PWD", "");

                    // The save dialog is answered with Cancel, so setPDFExportOptions must stop
                    // before it goes to any layout; an empty goToPDFLayout list proves it.
                    Engine.AnswerDialog(window, "Cancel");
                    Engine.PageCall(window, browser, "setPDFExportOptions", options);
                    Assert.Empty(Engine.Calls(desktop.Log, "goToPDFLayout"));

                    // DSSCONTROLLER_LAYOUTS is not set in this test, so a single will/did pair
                    // makes the whole export, and its only page is numbered "1 / 1".
                    Engine.AnswerDialog(window, "Save", file);
                    Engine.PageCall(window, browser, "setPDFExportOptions", options);
                    Engine.PageCall(window, browser, "willExportToPDF", 0, "");
                    Engine.PageCall(window, browser, "didExportToPDF");
                    using (PdfDocument pdf = Read(file))
                        Assert.Equal("1 / 1", Footer(pdf.Pages[0]));
                    // Deleted here so that the File.Exists check after the failed run can only see
                    // a file that the failed run wrote.
                    File.Delete(file);

                    Engine.AnswerDialog(window, "Save", file);
                    Engine.PageCall(window, browser, "setPDFExportOptions", options);
                    Engine.PageCall(window, browser, "willExportToPDF", 0, "");
                    // Overwrites the first page file that willExportToPDF wrote with text that is
                    // not a PDF, so the merge in didExportToPDF fails. After that no output file
                    // may exist, and the last script sent to the page must be the one that hides
                    // the wait indicator.
                    File.WriteAllText(window.mPDFExportTask.mvPages[0].mPagePath, "not a page");
                    Engine.PageCall(window, browser, "didExportToPDF");
                    Assert.False(File.Exists(file));
                    Assert.Equal("evrelorApp.executeCommand(\"hideWait\")", browser.Scripts.Last());
                }
            }
            finally
            {
                // File.Delete does not throw when the file is absent, so this is harmless after
                // any of the runs above.
                File.Delete(file);
            }
        }

        [Fact]
        public void PdfExport_PrintsEachPanelOfEachLayout_AndMergesThemWithFootersAndAPassword()
        {
            // Layouts are separated by ';', and each layout name is followed by ':' and its
            // comma-separated panels. L1 holds P1 and P2 and L2 holds P3, so the export has three
            // pages.
            Environment.SetEnvironmentVariable("DSSCONTROLLER_LAYOUTS", "L1:P1,P2;L2:P3");
            string file = Engine.TempPath(".pdf");
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);
                    Engine.AnswerDialog(window, "Save", file);
                    Engine.PageCall(window, browser, "setPDFExportOptions", Options.Replace("PWD", "secret"));
                    // One will/did pair for each of the three panels.
                    for (int page = 0; page < 3; page++)
                    {
                        Engine.PageCall(window, browser, "willExportToPDF", 0, "");
                        Engine.PageCall(window, browser, "didExportToPDF");
                    }
                    // The trace is L1 for P1 and P2, then L2 for P3, then L1 again. Panels run P1,
                    // P2, P3 and then P1, so after the last page the window is back on the first
                    // layout and panel.
                    Assert.Equal(new[] { "goToPDFLayout L1", "goToPDFLayout L2", "goToPDFLayout L1" }, Engine.Calls(desktop.Log, "goToPDFLayout"));
                    Assert.Equal(new[] { "goToPDFVizPanel P1", "goToPDFVizPanel P2", "goToPDFVizPanel P3", "goToPDFVizPanel P1" }, Engine.Calls(desktop.Log, "goToPDFVizPanel"));
                    // The per-page temp folder must be gone once the merge has finished.
                    Assert.False(Directory.Exists(window.mPDFExportTask.mExportTmpFolder));
                }
                // Opening without a password fails, which shows that pdfPwd was applied; with
                // secret the three footers read 1 / 3 to 3 / 3 in page order.
                Assert.Throws<PdfReaderException>(() => Read(file));
                using (PdfDocument pdf = PdfReader.Open(file, "secret", PdfDocumentOpenMode.ReadOnly))
                {
                    Assert.Equal(new[] { "1 / 3", "2 / 3", "3 / 3" }, pdf.Pages.Cast<PdfPage>().Select(Footer).ToArray());
                }
            }
            finally
            {
                // Setting the variable to null removes it, so later tests run with no layouts.
                Environment.SetEnvironmentVariable("DSSCONTROLLER_LAYOUTS", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void ImageCsvPrintAndMail_GoWhereTheUserOrThePageAsks()
        {
            // Holds the stub mail script, its record file and the exported files; the whole folder
            // is deleted in finally.
            string folder = Directory.CreateDirectory(Engine.TempPath()).FullName;
            // Mono starts an address as a program found on PATH; this one records that it ran.
            Engine.Script(Path.Combine(folder, "mailto:ann@example.org?subject=Sales"), "echo $0 > " + Path.Combine(folder, "mail"));
            string path = Environment.GetEnvironmentVariable("PATH");
            // The old PATH is kept so that finally can restore it. The folder goes first, so its
            // script is found before any other match. The ':' separator is the Unix one.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);

                    // Mono captures only what lies on the screen: the placement an earlier run left may not.
                    desktop.Ui(() => { window.Location = System.Drawing.Point.Empty; return 0; });
                    string png = Path.Combine(folder, "view.png");
                    // The dialog opens in this folder, not in one whose pictures Mono's dialog would make thumbnails of.
                    desktop.Main.GetControllerManager().SetIMGPath(folder);
                    Engine.AnswerDialog(window, "Save", png);
                    Assert.True(DashboardTests.Key(desktop, window, System.Windows.Forms.Keys.I, CefSharp.CefEventFlags.ControlDown | CefSharp.CefEventFlags.ShiftDown));
                    Engine.WaitFor("the image", () => File.Exists(png));
                    // An empty round trip to the UI thread, so that what it had queued before has
                    // run before the PNG is opened.
                    desktop.Ui(() => 0);
                    using (var image = System.Drawing.Image.FromFile(png))
                        Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);
                    // Mono's next file dialog would make its thumbnail on a thread that waits on the closing dialog.
                    File.Delete(png);
                    string capture = (string)Engine.PageCall(window, browser, "getScreenCapture");
                    // getScreenCapture returns Base64. A PNG file starts with byte 0x89 and then
                    // the ASCII letters PNG, so the bytes at offsets 1 to 3 decode to "PNG".
                    Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(capture), 1, 3));

                    string csv = Path.Combine(folder, "grid.csv");
                    Engine.AnswerDialog(window, "Save", csv);
                    // Only two things are checked: the export request carries the file chosen in
                    // the dialog and K1 as options.enk.
                    Engine.PageCall(window, browser, "doExport", "3", "", "K1", "");
                    // Single fails unless exactly one mojoRWExport request was logged. The logged
                    // line is the prefix "processRequestWithBytes exprt export " followed by JSON,
                    // and Substring cuts that prefix off before parsing.
                    string request = Engine.Requests(desktop.Log, "mojoRWExport").Single();
                    var export = Newtonsoft.Json.Linq.JObject.Parse(request.Substring("processRequestWithBytes exprt export ".Length));
                    Assert.Equal(csv, (string)export["params"]["filename"]);
                    Assert.Equal("K1", (string)export["params"]["options"]["enk"]);

                    var print = Engine.AnswerDialog(window, "Cancel");
                    Engine.PageCall(window, browser, "print", capture);
                    // The task from AnswerDialog completes with "Print" only when the print call
                    // opened the print dialog and Cancel closed it.
                    Assert.Equal("Print", Engine.WaitFor("the print dialog", () => print.IsCompleted ? print.Result : null));

                    Engine.PageCall(window, browser, "mailService", "https://example.org/");
                    // No script on PATH matches the https address, so only the mailto call can
                    // write the record. The script echoes $0, its own path, which ends with the
                    // mailto name; the wait returns that text once it contains mailto.
                    Engine.PageCall(window, browser, "mailService", "mailto:ann@example.org?subject=Sales");
                    Assert.EndsWith("mailto:ann@example.org?subject=Sales", Engine.WaitFor("the mail program", () => File.Exists(Path.Combine(folder, "mail")) && File.ReadAllText(Path.Combine(folder, "mail")).Contains("mailto") ? File.ReadAllText(Path.Combine(folder, "mail")).Trim() : null));
                }
            }
            finally
            {
                // PATH is restored before the folder holding the stub script is removed
                // recursively.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
