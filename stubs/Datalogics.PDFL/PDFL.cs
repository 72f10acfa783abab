// Stand-in for the Datalogics PDF library, which is not to be had here. It holds only the members that
// the PDF export of OneTierClientApp calls and hands the work on to PdfSharpCore: documents are opened,
// merged page by page, given a text footer, secured with a user password and permissions, and saved.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Pdf.Security;

namespace Datalogics.PDFL
{
    [Flags]
    public enum SaveFlags { Full = 1, Linearized = 4 }
    [Flags]
    public enum PermissionFlags { None = 0, All = -1 }
    [Flags]
    public enum PageInsertFlags { None = 0 }
    [Flags]
    public enum FontCreateFlags { None = 0, Embedded = 1, Subset = 2 }

    /// <summary>The library's lifetime object.</summary>
    public class Library : IDisposable
    {
        /// <summary>
        /// Does nothing; the Datalogics Library object initialises and shuts down the library
        /// itself.
        /// </summary>
        public void Dispose() { }
    }

    public class Document : IDisposable
    {
        internal PdfDocument pdf;

        public Document() { pdf = new PdfDocument(); }

        public Document(string path) { pdf = PdfReader.Open(path, PdfDocumentOpenMode.Modify); }

        public Page GetPage(int index) { return new Page(pdf.Pages[index]); }

        /// <summary>Inserts pages [first, first + count) of source; -2 after the last page.</summary>
        public void InsertPages(int after, Document source, int first, int count, PageInsertFlags flags)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                source.pdf.Save(copy, false);
                using (PdfDocument imported = PdfReader.Open(copy, PdfDocumentOpenMode.Import))
                {
                    int at = after == -2 ? pdf.PageCount : after + 1;
                    for (int i = 0; i < count; i++)
                    {
                        pdf.InsertPage(at + i, imported.Pages[first + i]);
                    }
                }
            }
        }

        /// <summary>
        /// Only None and All exist here: any value but All turns every permission off, while the
        /// library grants permissions bit by bit.
        /// </summary>
        public void Secure(PermissionFlags permissions, string ownerPassword, string userPassword)
        {
            PdfSecuritySettings settings = pdf.SecuritySettings;
            settings.UserPassword = userPassword;
            settings.OwnerPassword = ownerPassword ?? userPassword;
            settings.PermitPrint = settings.PermitFullQualityPrint = settings.PermitModifyDocument = settings.PermitAssembleDocument =
                settings.PermitExtractContent = settings.PermitAccessibilityExtractContent = settings.PermitAnnotations =
                settings.PermitFormsFill = permissions == PermissionFlags.All;
        }

        /// <summary>
        /// The flags are ignored, so Linearized still writes an ordinary file.
        /// </summary>
        public void Save(SaveFlags flags, string path) { pdf.Save(path); }

        public void Dispose() { pdf.Dispose(); }
    }

    public class Rect
    {
        public Rect(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public class Page
    {
        private readonly PdfPage page;

        internal Page(PdfPage page) { this.page = page; Content = new Content(); }

        /// <summary>Page bounds in points.</summary>
        public Rect MediaBox { get { return new Rect(page.Width.Point, page.Height.Point); } }

        public Content Content { get; }

        /// <summary>Draws the content's text runs onto the page.</summary>
        public void UpdateContent()
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(page))
            {
                foreach (Text text in Content.elements)
                {
                    foreach (TextRun run in text.runs)
                    {
                        Color c = run.GraphicState.FillColor ?? new Color(0, 0, 0);
                        XBrush brush = new XSolidBrush(XColor.FromArgb((int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255)));
                        // Only A serves as font size and H, V as position; B, C, D, the TextState
                        // and the font flags are ignored.
                        XFont font = new XFont(run.Font.Name, run.Matrix.A, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                        // The matrix places the baseline in PDF space, whose origin is the bottom left.
                        graphics.DrawString(run.Text, font, brush, run.Matrix.H, page.Height.Point - run.Matrix.V, XStringFormats.BaseLineLeft);
                    }
                }
            }
            Content.elements.Clear();
        }
    }

    public class Content
    {
        internal readonly List<Text> elements = new List<Text>();
        public void AddElement(Text element) { elements.Add(element); }
    }

    public class Text
    {
        internal readonly List<TextRun> runs = new List<TextRun>();
        public void AddRun(TextRun run) { runs.Add(run); }
    }

    public class TextRun
    {
        public TextRun(string text, Font font, GraphicState graphicState, TextState textState, Matrix matrix)
        {
            Text = text; Font = font; GraphicState = graphicState; Matrix = matrix;
        }
        public string Text { get; }
        public Font Font { get; }
        public GraphicState GraphicState { get; }
        public Matrix Matrix { get; }
    }

    public class Font
    {
        public Font(string name, FontCreateFlags flags) { Name = name; }
        public string Name { get; }
    }

    public class Color
    {
        public Color(double r, double g, double b) { R = r; G = g; B = b; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
    }

    public class GraphicState
    {
        public Color FillColor { get; set; }
    }

    public class TextState { }

    public class Matrix
    {
        public Matrix(double a, double b, double c, double d, double h, double v) { A = a; B = b; C = c; D = d; H = h; V = v; }
        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }
        public double H { get; }
        public double V { get; }
    }
}
