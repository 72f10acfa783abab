using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using CefSharp;
using OneTierDashboardWindow;

namespace OneTierClientApp
{
    /// <summary>
    /// The splash screen shown while the program starts; it is closed once the first dashboard is
    /// ready.
    /// </summary>
    public static class SplashScreenWindow
    {
        private static Form sForm;

        public static bool IsLive()
        {
            return sForm != null && !sForm.IsDisposed;
        }

        public static void HideForm()
        {
            if (IsLive()) sForm.Hide();
        }

        public static void CloseForm()
        {
            if (IsLive()) sForm.Close();
            sForm = null;
        }
    }

    /// <summary>
    /// The About window: the product name and version, and a button that checks for updates.
    /// </summary>
    public class AboutWindow : Form
    {
        public event RunCheckUpdateDelegate runCUDelegate;

        public AboutWindow(ControllerProxy iController)
        {
            StringBuilder title = new StringBuilder(255);
            iController.getLocaledString((1 << 30) | 40525, title, title.Capacity);
            Text = "CallaVia Desktop " + title.ToString();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 140);

            Label version = new Label { Text = "CallaVia Desktop " + Application.ProductVersion, AutoSize = true, Location = new Point(16, 16) };
            Button checkUpdate = new Button { Text = "Check for updates", AutoSize = true, Location = new Point(16, 96) };
            Button close = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(270, 96) };
            checkUpdate.Click += (sender, e) => { if (runCUDelegate != null) runCUDelegate(); };
            Controls.AddRange(new Control[] { version, checkUpdate, close });
            AcceptButton = close;
        }
    }

    public partial class MessageBoxExW
    {
        /// <summary>
        /// A hidden owner for a message box, holding the captions its buttons should carry.
        /// </summary>
        public class DummyForm : Form
        {
            public MessageBoxButtons Buttons { get; }
            public string[] ButtonTexts { get; }
            public bool WatchForActivate { get; set; }

            public DummyForm(MessageBoxButtons iButtons, string[] iButtonTexts)
            {
                Buttons = iButtons;
                ButtonTexts = iButtonTexts;
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.None;
                Size = new Size(1, 1);
                Opacity = 0;
            }
        }
    }

    /// <summary>
    /// Handles the browser's requests for a dashboard window.
    /// </summary>
    public class ClientRequestHandler : IRequestHandler
    {
        private DashboardWindow mDashboardWindow;
        private ControllerProxy mController;

        public ClientRequestHandler(DashboardWindow iDashboardWindow, ControllerProxy iController)
        {
            mDashboardWindow = iDashboardWindow;
            mController = iController;
        }
    }

    /// <summary>
    /// Handles the browser's load events for a dashboard window.
    /// </summary>
    public class ClientLoadHandler : ILoadHandler
    {
    }

    public partial class ScreenCapture
    {
        /// <summary>
        /// Captures the client area of the window as it is on the screen.
        /// </summary>
        public Image CaptureWindow(IntPtr handle)
        {
            Control control = Control.FromHandle(handle);
            Size size = control.ClientSize;
            Bitmap image = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, size);
            }
            return image;
        }
    }
}
