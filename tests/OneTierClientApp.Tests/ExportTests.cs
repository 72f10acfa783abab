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
    [Collection("Desktop program")]
    public class ExportTests
    {
        private const string Options = "{\"range\":0,\"pageOrientation\":1,\"overviewViz\":3,\"paperHeight\":\"8.27\",\"paperWidth\":\"11.69\","
            + "\"enableHeader\":1,\"enableFooter\":1,\"pdfPwd\":\"PWD\"}";

        private static string Footer(PdfPage page)
        {
            return string.Concat(ContentReader.ReadContent(page).OfType<COperator>()
                .Where(o => o.OpCode.Name == "Tj").SelectMany(o => o.Operands.OfType<CString>()).Select(t => t.Value));
        }

        [Fact]
        public void PdfExport_PrintsEachPanelOfEachLayout_AndMergesThemWithFootersAndAPassword()
        {
            Environment.SetEnvironmentVariable("DSSCONTROLLER_LAYOUTS", "L1:P1,P2;L2:P3");
            string file = Path.Combine(Path.GetTempPath(), "callavia-" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                using (Desktop desktop = new Desktop())
                {
                    DashboardWindow window = desktop.ShownDashboard();
                    var browser = Engine.Browser(window);
                    Engine.AnswerDialog(window, "Save", file);
                    Engine.PageCall(window, browser, "setPDFExportOptions", Options.Replace("PWD", "secret"));
                    for (int page = 0; page < 3; page++)
                    {
                        Engine.PageCall(window, browser, "willExportToPDF", 0, "");
                        Engine.PageCall(window, browser, "didExportToPDF");
                    }
                    Assert.Equal(new[] { "goToPDFLayout L1", "goToPDFLayout L2", "goToPDFLayout L1" }, Engine.Calls(desktop.Log, "goToPDFLayout"));
                    Assert.Equal(new[] { "goToPDFVizPanel P1", "goToPDFVizPanel P2", "goToPDFVizPanel P3", "goToPDFVizPanel P1" }, Engine.Calls(desktop.Log, "goToPDFVizPanel"));
                }
                Assert.Throws<PdfReaderException>(() => PdfReader.Open(file, PdfDocumentOpenMode.ReadOnly));
                using (PdfDocument pdf = PdfReader.Open(file, "secret", PdfDocumentOpenMode.ReadOnly))
                {
                    Assert.Equal(new[] { "1 / 3", "2 / 3", "3 / 3" }, pdf.Pages.Cast<PdfPage>().Select(Footer).ToArray());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DSSCONTROLLER_LAYOUTS", null);
                File.Delete(file);
            }
        }
    }
}
