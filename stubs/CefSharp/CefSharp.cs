// Stand-in for CefSharp, the embedded Chromium browser (a renderer, not rebuilt here). It holds only the
// types and members that OneTierClientApp uses. It runs no page: loading an address raises the main
// frame's FrameLoadStart/FrameLoadEnd, scripts are kept in order (one asked for when the page has loaded
// is kept once the main frame has loaded), registered objects are kept by name,
// key presses go to the KeyboardHandler, and PrintToPdfAsync writes a blank one-page PDF of the page size.
// When the environment variable CEFSHARP_LOG names a file, each address loaded and each script run
// appends one line to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public enum LogSeverity { Default, Verbose, Info, Warning, Error, Disable = 99 }
    public enum CefState { Default, Enabled, Disabled }
    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }
    [Flags]
    public enum CefEventFlags { None = 0, ShiftDown = 2, ControlDown = 4, AltDown = 8 }
    public enum CefMenuCommand { NotFound = -1 }
    public enum CefFileDialogMode { Open, OpenMultiple, OpenFolder, Save }
    [Flags]
    public enum CefFileDialogFlags { None = 0 }
    public enum CefPdfPrintMarginType { Default, None, Minimum, Custom }

    public static class CefSharpSettings
    {
        public static TimeSpan WcfTimeout { get; set; }
    }

    public abstract class CefSettingsBase
    {
        public string Locale { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Only sets the flag and ignores the settings; CefSharp's Initialize starts the Chromium
        /// runtime.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings) { return IsInitialized = true; }
        public static void Shutdown() { IsInitialized = false; }
        public static void EnableHighDPISupport() { }
    }

    public class BrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
    }

    public class PdfPrintSettings
    {
        public bool BackgroundsEnabled { get; set; }
        public CefPdfPrintMarginType MarginType { get; set; }
        /// <summary>Page size in micrometres.</summary>
        public int PageHeight { get; set; }
        public int PageWidth { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
    }

    public interface IFrame { bool IsMain { get; } }
    public interface IBrowser
    {
        void CloseBrowser(bool forceClose);
        void ShowDevTools();
    }
    public interface IContextMenuParams { }
    public interface IMenuModel { }
    public interface IRunContextMenuCallback { }
    public interface IFileDialogCallback { void Continue(int selectedAcceptFilter, List<string> filePaths); }
    public interface IRequestHandler { }
    public interface ILoadHandler { }
    public interface IDialogHandler
    {
        bool OnFileDialog(IWebBrowser browserControl, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback);
    }
    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }
    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IFrame frame, string url) { Frame = frame; Url = url; }
        public IFrame Frame { get; }
        public string Url { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame, string url) { Frame = frame; Url = url; }
        public IFrame Frame { get; }
        public string Url { get; }
    }

    public interface IWebBrowser
    {
        string Address { get; }
        List<string> Scripts { get; }
        Dictionary<string, object> JsObjects { get; }
        IBrowser GetBrowser();
    }

    public static class WebBrowserExtensions
    {
        /// <summary>
        /// Only records and logs the script; CefSharp runs it in the page's main frame.
        /// </summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            ((WinForms.ChromiumWebBrowser)browser).AddScript(script);
            Log("script " + script);
        }

        /// <summary>
        /// Always waits for the next FrameLoadEnd, even when the page has already loaded; CefSharp
        /// runs the script at once in that case.
        /// </summary>
        public static void ExecuteScriptAsyncWhenPageLoaded(this IWebBrowser browser, string script)
        {
            WinForms.ChromiumWebBrowser control = (WinForms.ChromiumWebBrowser)browser;
            EventHandler<FrameLoadEndEventArgs> loaded = null;
            loaded = (sender, args) =>
            {
                control.FrameLoadEnd -= loaded;
                browser.ExecuteScriptAsync(script);
            };
            control.FrameLoadEnd += loaded;
        }

        public static void RegisterJsObject(this IWebBrowser browser, string name, object objectToBind)
        {
            // Only stores the object, a repeated name replacing the earlier one; CefSharp exposes
            // it to the page's JavaScript.
            browser.JsObjects[name] = objectToBind;
        }

        /// <summary>Writes a blank one-page PDF of the page size in the settings.</summary>
        public static Task<bool> PrintToPdfAsync(this IWebBrowser browser, string path, PdfPrintSettings settings)
        {
            // Unlike CefSharp, which prints the rendered page, this writes an empty page and
            // ignores margins and backgrounds; micrometres become points, so 210000 wide gives
            // 210000 / 25400 * 72 = 595.28, and 0 falls back to 612 by 792.
            double width = settings.PageWidth > 0 ? settings.PageWidth / 25400.0 * 72 : 612;
            double height = settings.PageHeight > 0 ? settings.PageHeight / 25400.0 * 72 : 792;
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                FormattableString.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width:0.##} {height:0.##}] /Contents 4 0 R /Resources << >> >>"),
                "<< /Length 0 >>\nstream\n\nendstream",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            Log("print " + path);
            return Task.FromResult(true);
        }

        internal static void Log(string line)
        {
            string log = Environment.GetEnvironmentVariable("CEFSHARP_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                lock (typeof(WebBrowserExtensions)) File.AppendAllText(log, line.Replace("\n", " ") + Environment.NewLine);
            }
        }
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase { }

    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IFrame
    {
        public ChromiumWebBrowser(string address) { Address = address; }

        public string Address { get; private set; }
        /// <summary>The scripts run so far; a new list for each script, so a reader on any thread sees a whole one.</summary>
        public List<string> Scripts { get; private set; } = new List<string>();
        public Dictionary<string, object> JsObjects { get; } = new Dictionary<string, object>();
        public BrowserSettings BrowserSettings { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }
        public bool IsBrowserInitialized { get { return IsHandleCreated; } }
        public bool IsMain { get { return true; } }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        internal void AddScript(string script)
        {
            lock (this) Scripts = new List<string>(Scripts) { script };
        }

        public IBrowser GetBrowser() { return this; }
        /// <summary>
        /// Both do nothing here; in CefSharp they close the browser and open the developer tools.
        /// </summary>
        public void CloseBrowser(bool forceClose) { }
        public void ShowDevTools() { }

        public void Load(string url)
        {
            Address = url;
            if (IsHandleCreated) BeginInvoke(new Action(RaiseLoad));
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke(new Action(RaiseLoad));
        }

        /// <summary>
        /// Raises start then end at once, with no page fetched, on the control's own thread;
        /// CefSharp raises these on its CEF UI thread after a real load.
        /// </summary>
        private void RaiseLoad()
        {
            WebBrowserExtensions.Log("load " + Address);
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(this, Address));
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(this, Address));
        }

        /// <summary>Key presses go to the KeyboardHandler, as the browser would hand them on.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (KeyboardHandler != null)
            {
                CefEventFlags modifiers = ((keyData & Keys.Shift) != 0 ? CefEventFlags.ShiftDown : 0)
                    | ((keyData & Keys.Control) != 0 ? CefEventFlags.ControlDown : 0)
                    | ((keyData & Keys.Alt) != 0 ? CefEventFlags.AltDown : 0);
                int keyCode = (int)(keyData & Keys.KeyCode);
                bool isShortcut = false;
                // Only RawKeyDown is sent, with the Windows key code reused as the native code and
                // isSystemKey false; CEF also reports key-up and character events.
                if (KeyboardHandler.OnPreKeyEvent(this, this, KeyType.RawKeyDown, keyCode, keyCode, modifiers, false, ref isShortcut)
                    || KeyboardHandler.OnKeyEvent(this, this, KeyType.RawKeyDown, keyCode, keyCode, modifiers, false))
                {
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
