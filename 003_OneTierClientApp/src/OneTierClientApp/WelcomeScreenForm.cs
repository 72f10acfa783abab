/*
 * Shows the welcome page, a local welcome.html, in a fixed-size Chromium browser window and lets
 * its script drive the application through a FormWrapper object registered on the page. The page's
 * calls open samples or blank dashboards, read settings and text from the host's controllers, and
 * open web pages or proxy settings. Leaving the welcome screen by skipWelcome, newBlankDashboard
 * or loading a sample closes the form; form_Closed then clears the host's reference to it, shows
 * the current dashboard window and, when the controller manager exists, clears its
 * hide-welcome-first-time flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using System.Drawing;

using CefSharp;
using CefSharp.WinForms;

namespace OneTierClientApp
{
    public class WelcomeScreenForm : Form
    {
        private MainAppForm mHost = null;
        private string mTitle = null;
        private ChromiumWebBrowser webBrowser;

        private delegate void ClickDelegate(object sender, EventArgs e);

        private double mBaseZoomFactor;

        private ClickDelegate mHideFormDelegate;

        public WelcomeScreenForm(MainAppForm iHost, string iTitle)
        {
            // If setup throws, the partly built form is disposed before the exception is passed
            // on.
            try
            {
                mHost = iHost;
                mTitle = iTitle;
                mBaseZoomFactor = 1.0;
                // mHost and mTitle must be set first: InitializeComponent reads the host's Icon
                // and uses the title as caption.
                InitializeComponent();
                mHideFormDelegate = new ClickDelegate(this.hideForm_Click);
                MenuHandler menuHandler = new MenuHandler();
                this.webBrowser.MenuHandler = menuHandler;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Builds no browser and no layout; mHost stays null until setMainAppForm.
        /// </summary>
        public WelcomeScreenForm()
        {

        }

        public void OnBrowserHandleCreated(object sender, EventArgs e)
        {
        }

        public void setMainAppForm(MainAppForm iHost)
        {
            mHost = iHost;
        }

        public double getBaseZoomFactor()
        {
            return (mBaseZoomFactor);
        }

        /// <summary>
        /// Object exposed to the page script, whose calls reach it through the browser; work that
        /// hides or closes the form is moved onto the form's thread with BeginInvoke.
        /// </summary>
        private class FormWrapper
        {
            private ChromiumWebBrowser webBrowser;

            private WelcomeScreenForm mWelcomeForm;

            public FormWrapper(ChromiumWebBrowser iWebBrowser, WelcomeScreenForm iWelcomeForm)
            {
                webBrowser = iWebBrowser;
                mWelcomeForm = iWelcomeForm;
            }

            public void skipWelcome()
            {
                Object[] lParams = new Object[2];
                lParams[0] = mWelcomeForm;
                lParams[1] = null;
                mWelcomeForm.BeginInvoke(mWelcomeForm.mHideFormDelegate, lParams);
            }

            public void setShowWelcome(bool ibShow)
            {
                mWelcomeForm.mHost.GetControllerManager().SetShowWelcome(ibShow);
            }

            public bool getShowAtStartup()
            {
                return (mWelcomeForm.mHost.GetControllerManager().ShowWelcome());
            }

            /// <summary>
            /// iPath is relative to the install folder and has no extension, so "samples/sales"
            /// opens samples/sales.evrelor in the install folder. An idle dashboard window is reused,
            /// otherwise a new one opens. A failure is shown in a message box.
            /// </summary>
            public void loadEVRELORFile(string iPath)
            {
                if (string.IsNullOrEmpty(iPath)) return;
                // The page calls in on the browser's thread; the forms are used on their own.
                if (mWelcomeForm.InvokeRequired)
                {
                    mWelcomeForm.BeginInvoke(new Action<string>(loadEVRELORFile), iPath);
                    return;
                }
                string pathEVRELOR;
                try
                {
                    iPath = iPath.Replace('/', Path.DirectorySeparatorChar);
                    pathEVRELOR = Path.Combine(mWelcomeForm.mHost.getInstallPath(), iPath + ".evrelor");
                    if (File.Exists(pathEVRELOR))
                    {
                        DashboardWindow dashboardWindow = mWelcomeForm.mHost.mCurrentDashboardWindow;
                        if ((dashboardWindow != null) && !dashboardWindow.hasActiveDashboard())
                        {
                            //if there is a dashboard window without an active dashboard, show the sample there instead of opening a new window
                            dashboardWindow.show_sample_form(pathEVRELOR);
                            mWelcomeForm.Close();
                        }
                        else
                        {
                            mWelcomeForm.mHost.LaunchNewWindow(pathEVRELOR, DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowReserved);
                            mWelcomeForm.Close();
                        }
                    }
                    else
                    {
                        // A missing file is reported by an alert in the page and the form stays
                        // open.
                        webBrowser.ExecuteScriptAsync("alert(\"Sample is not found.\")");
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }

            /// <summary>
            /// The cache must be loaded with LoadToStringCache(1) before getCachedString reads it.
            /// </summary>
            public string getSamplesData()
            {
                mWelcomeForm.mHost.GetController().LoadToStringCache(1);
                return (mWelcomeForm.mHost.GetController().getCachedString());
            }

            public string getMessageBundle()
            {
                // The builder's capacity, 10240000 characters, is passed as the buffer size the
                // controller may fill.
                StringBuilder messageBundle = new StringBuilder(10240000);
                mWelcomeForm.mHost.GetController().getLocaleMessage(messageBundle, messageBundle.Capacity);
                return messageBundle.ToString();
            }

            public void sendFeedback()
            {
            }

            public void openPage(string helpPage)
            {
                Uri pageUri;
                if (!Uri.TryCreate(helpPage, UriKind.Absolute, out pageUri)) return;
                if (pageUri.Scheme != Uri.UriSchemeHttp && pageUri.Scheme != Uri.UriSchemeHttps) return;
                System.Diagnostics.Process.Start(pageUri.AbsoluteUri);
            }

            public void loadVideo(string iPath)
            {
                webBrowser.ExecuteScriptAsync("alert(\"Video Tutorials are not implemented yet.\")");
            }

            public int testInternetConnection()
            {
                return mWelcomeForm.mHost.GetController().TestInternetConnection();
            }

            public void showProxyEditor()
            {
                // Clears the controller's proxy cache, then opens the Internet Options control
                // panel at page index 4 and runs openProxy.vbs through wscript.
                mWelcomeForm.mHost.GetController().ResetProxyCache();
                Process.Start("rundll32.exe", "shell32.dll,Control_RunDLL inetcpl.cpl,,4");
                Process.Start("wscript.exe", "openProxy.vbs");
            }

            public void newBlankDashboard()
            {
                if (mWelcomeForm.mHost != null)
                {
                    DashboardWindow dashboardWindow = mWelcomeForm.mHost.mCurrentDashboardWindow;
                    // The hidden current window is reused only while the controller manager
                    // reports the welcome as hidden for the first time; otherwise a new window
                    // opens with no file.
                    if (dashboardWindow != null && !dashboardWindow.Visible
                        && mWelcomeForm.mHost.GetControllerManager().IsHideWelcomeFirstTime())
                    {
                        mWelcomeForm.mHost.mCurrentDashboardWindow.AsyncWaitAndShow();
                    }
                    else
                    {
                        mWelcomeForm.mHost.LaunchNewWindow(null, DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowReserved);
                    }
                }

                // The form is hidden even when mHost is null.
                Object[] lParams = new Object[2];
                lParams[0] = mWelcomeForm;
                lParams[1] = null;
                mWelcomeForm.BeginInvoke(mWelcomeForm.mHideFormDelegate, lParams);
            }
        }
        #region designer Code

        /// <summary>
        /// Example of sizing: a 1920x1040 working area is wider than tall, so height is 728 and
        /// width 1112, and mBaseZoomFactor becomes 728/720, about 1.011; a 1080x1920 portrait area
        /// gives width 1080, height 702 and a factor of 0.975. FileAccessFromFileUrls lets the
        /// local page read other local files.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string uri = "file:///" + Path.Combine(directory, "code", "html", "welcome.html");

            BrowserSettings settings = new BrowserSettings();
            settings.FileAccessFromFileUrls = CefState.Enabled;

            // Create the webView.
            webBrowser = new ChromiumWebBrowser(uri);
            webBrowser.BrowserSettings = settings;

            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            int height;
            int width;
            if (workingArea.Width > workingArea.Height)
            {
                height = (int)(workingArea.Height * 0.7);
                width = (int)(workingArea.Height * 1.07);
            }
            else
            {
                width = workingArea.Width;
                height = (int)(workingArea.Width * 0.65);
            }
            mBaseZoomFactor = height / 720.0;

            // Setup the form self.
            this.AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(width, height);
            this.Controls.Add(webBrowser);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = true;
            MaximizeBox = false;
            ShowInTaskbar = true;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            SizeGripStyle = SizeGripStyle.Hide;
            Text = mTitle;
            Icon = mHost.Icon;
            FormClosed += new FormClosedEventHandler(this.form_Closed);

            // Setup the preview webView.
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Location = new System.Drawing.Point(0, 0);
            webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser.Name = "Welcome Web Browser";
            webBrowser.Size = new System.Drawing.Size(width, height);
            webBrowser.TabIndex = 0;
            webBrowser.RegisterJsObject("FormWrapper", new FormWrapper(webBrowser, this));

            webBrowser.FrameLoadEnd += this.webView_FrameLoadEnd;

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs after every close, including the ones from hideForm_Click and loadEVRELORFile.
        /// </summary>
        private void form_Closed(object sender, FormClosedEventArgs e)
        {
            if (mHost != null)
            {
                mHost.mWelcomeForm = null;
                DashboardWindow dashboardWindow = mHost.mCurrentDashboardWindow;
                if (dashboardWindow != null)
                {
                    dashboardWindow.AsyncWaitAndShow();
                }
                if (mHost.GetControllerManager() != null)
                {
                    mHost.GetControllerManager().SetHideWelcomeFirstTime(false);
                }
            }
        }

        /// <summary>
        /// Makes the current dashboard window visible at once; Close then triggers form_Closed,
        /// which also calls AsyncWaitAndShow on it.
        /// </summary>
        private void hideForm_Click(object sender, EventArgs e)
        {
            if (mHost != null)
            {
                DashboardWindow dashboardWindow = mHost.mCurrentDashboardWindow;
                if (dashboardWindow != null)
                {
                    dashboardWindow.Visible = true;
                }
            }
            Close();
        }

        /// <summary>
        /// Runs for each finished frame load; the splash screen is hidden only while IsLive reports
        /// it.
        /// </summary>
        private void webView_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (SplashScreenWindow.IsLive())
            {
                SplashScreenWindow.HideForm();
            }
        }
        #endregion
    }
}
