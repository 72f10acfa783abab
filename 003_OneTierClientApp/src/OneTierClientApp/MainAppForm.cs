/*
 * Runs the program's hidden main window, which owns the controller manager and every open
 * dashboard window. Each constructor calls Init, which sets up the browser engine and the tray
 * icon. In desktop mode Init then reopens recovered work or opens a new window, shows the windows
 * (after the welcome screen when one is due) and queues the automatic update check; in workstation
 * mode it stops after the setup, and windows are opened later through the Launch methods. Those
 * methods and the other public entry points may be called from any thread and re-run themselves on
 * the form's thread. Closing the form force-closes the remaining windows, stops the update thread,
 * starts any downloaded update file, releases the manager and exits the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using CefSharp;
using CefSharp.WinForms;
using Workstation_Integration;
using System.Runtime.ExceptionServices;

namespace OneTierClientApp
{
    [ComVisible(true)]
    public partial class MainAppForm : Form
    {
        /// <summary>
        /// Each delegate type matches the signature of the method that creates it, so that method
        /// can re-run itself on the form's thread through Invoke or BeginInvoke with its own
        /// arguments.
        /// </summary>
        public delegate int ActivationResponseDelegate(object sender, EventArgs e, string iPath);
        private delegate void CheckActivatedDelegate();
        private delegate void CloseAppForUpdateDelegate();
        private delegate void EnOrDisableMenuDelegate();
        private delegate DashboardWindow LaunchLiveDossierWindowDelegate(IWorkstationDossierApi iWSDossierApi, IDossierRestApi iDossierRestApi, string iDocumentJson, DossierEditorStatus iDisplayMode);
        private delegate DashboardWindow LaunchLocalDossierWindowDelegate(IWorkstationDossierApi iWSDossierApi, IDossierRestApi iDossierRestApi, bool iCreateNew, DossierEditorStatus iDisplayMode, string filePath);
        private delegate DashboardWindow LaunchNewDIWindowDelegate(IWorkstationDatasetApi iWorkstationDatasetApi, IDatasetRestApi iDatasetRestApi, string iDIParams, DashboardWindow.EnumDashboardWindowMode iWindow);
        private delegate DashboardWindow LaunchNewWindowDelegate(string iFilePath, DashboardWindow.EnumDashboardWindowMode iWindowMode);
        private delegate DashboardWindow LaunchVizBuilderWindowDelegate(IWorkstationDossierApi iWSDossierApi, string iDashboardBinary, DashboardWindow.EnumDashboardWindowMode iWindowMode, IDossierRestApi iDossierRestApi);
        private delegate void ManageFormStatusDelegate(object sender, System.Timers.ElapsedEventArgs e);
        public delegate void MenuItemClickDelegate(object sender, EventArgs e);
        public delegate void SaveDelegate();
        private delegate void ShowMainFormDelegate();
        public delegate void ShowRestoreMessageDelegate(object sender, EventArgs e);

        //Windows Data
        public bool mbShowActivationForm = false;
        private IContainer components;
        /// <summary>
        /// Set by the update window through setUpdateFilePath; form_Closed starts this file after
        /// the dashboard windows have closed, and does nothing when it is null or empty.
        /// </summary>
        private string mUpdateFilePath = null;
        private ControllerManagerProxy controllerManager;
        private NotifyIcon notifyIcon;
        /// <summary>
        /// The background thread that shows the update dialog; it stays alive while ShowDialog is
        /// blocking it, which is how run_checkupdate_thread tells that the dialog is already open.
        /// </summary>
        private Thread mCheckUpdateWindowThread = null;
        private CheckUpdateWindow updateWindow = null;
        private FormWindowState mLastWindowState;
        public WelcomeScreenForm mWelcomeForm = null;
        public ActivationForm mActivationForm = null;
        /// <summary>
        /// Every open dashboard window. Recovery and the Launch methods append to it, and
        /// DashboardWindowClosed and form_Closed remove from it.
        /// </summary>
        public List<DashboardWindow> mvDashboardWindow;
        private bool mShuttingDown;
        /// <summary>
        /// The window most recently made by recovery or a Launch method; it is not changed when
        /// that window closes.
        /// </summary>
        public DashboardWindow mCurrentDashboardWindow;

        /// <summary>
        /// Both are set in Init. The first also closes the welcome form before closing this form;
        /// the second only closes this form.
        /// </summary>
        public MenuItemClickDelegate mExitItemDelegate;
        public MenuItemClickDelegate mExitItemDelegateFromWelcome;
        public SaveDelegate mSaveDelegate;
        public SaveDelegate mSaveAsDelegate;
        public ActivationResponseDelegate mActivateDelegate;
        public ShowRestoreMessageDelegate mShowRestoreMessageDelegate;
        public ImportCustomVisualizationDelegate mImportCustomVisualizationDelegate;

        /// <summary>
        /// True when a host opens the windows through the Launch methods; Init then opens and shows
        /// nothing itself, and LaunchNewWindow does not show its window.
        /// </summary>
        private bool mIsWorkstation;

        /// <summary>
        /// Answers the end-session query and notice with result 1, which tells Windows the form
        /// agrees to the session ending; the message still goes on to the base handler afterwards.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            const Int32 WM_QUERYENDSESSION = 0x11;
            const Int32 WM_ENDSESSION = 0x16;

            switch (m.Msg)
            {
                case WM_QUERYENDSESSION:
                    {
                        m.Result = new IntPtr(1);
                        break;
                    }
                case WM_ENDSESSION:
                    {
                        m.Result = new IntPtr(1);
                        break;
                    }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Builds a hidden, minimized 1x1 form and reads the locale and the localized strings
        /// through controllerManager, so that field must be set before this runs. The browser
        /// engine is initialized only once per process, with logging off and a larger JavaScript
        /// heap; when the manager reports locale 1041 its UI locale is set to Japanese. The tray
        /// icon gets its click, double-click and balloon handlers but is left hidden until
        /// showNotifyIcon makes it visible.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("OneTierDashboardWindow.MainAppForm", System.Reflection.Assembly.GetExecutingAssembly());

            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

            CefSharpSettings.WcfTimeout = TimeSpan.Zero;
            if (!Cef.IsInitialized)
            {
                CefSharp.WinForms.CefSettings settings = new CefSharp.WinForms.CefSettings();
                if (controllerManager.GetLanguageLocale() == 1041)
                {
                    settings.Locale = "ja";
                }
                settings.LogSeverity = LogSeverity.Disable;
                settings.CefCommandLineArgs.Add("js-flags", "--max-old-space-size=8000");
                Cef.Initialize(settings);
            }
            Cef.EnableHighDPISupport();

            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(1F, 1F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1, 1);

            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

            StringBuilder iScratchBuff = new StringBuilder(255);
            components = new System.ComponentModel.Container();
            this.notifyIcon = new NotifyIcon(components);
            components.Add(notifyIcon);

            notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            controllerManager.getLocaledString((1 << 30) | 40525, iScratchBuff, iScratchBuff.Capacity);
            notifyIcon.Text = "CallaVia Desktop " + iScratchBuff.ToString();
            notifyIcon.Visible = true;

            notifyIcon.DoubleClick += new EventHandler(notifyIcon_Click);
            notifyIcon.Click += new EventHandler(notifyIcon_ShowUpdateBalloon);
            notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_Click);

            notifyIcon.Visible = false;

            this.Visible = false;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Uses the manager and mode the caller gives; the second constructor builds its own
        /// workstation-mode manager instead.
        /// </summary>
        public MainAppForm(bool skipRecovery, String fileName, ControllerManagerProxy iControllerManager, bool iWorkstationMode)
        {
            try
            {
                Init(skipRecovery, fileName, iControllerManager, iWorkstationMode);
            }
            catch
            {
                // If Init fails, the partly built form is disposed before the exception goes on to
                // the caller. Calling base.Dispose runs the Form version directly, so DisposeCore
                // does not run here and the manager is not disposed.
                base.Dispose(true);
                throw;
            }
        }

        public MainAppForm(bool skipRecovery, String fileName)
        {
            try
            {
                ControllerManagerProxy iControllerManager = new ControllerManagerProxy(this, EnumControllerManagerMode.Enum_CONTROLLER_MODE_WORKSTATION);

                Init(skipRecovery, fileName, iControllerManager, true);
                
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Leaves every field at its default: there is no manager and no window list, and Init
        /// never runs.
        /// </summary>
        public MainAppForm()
        {
        }

        /// <summary>
        /// Sets the manager, the window list and the exit delegates, builds the form and, in the
        /// desktop program, opens the first dashboard window: the cached work of the last run when
        /// there is some and recovery is not skipped, else a window for fileName (a new dashboard
        /// when it is empty).
        /// </summary>
        private void Init(bool skipRecovery, String fileName, ControllerManagerProxy iControllerManager, bool iWorkstationMode)
        {
            // The manager has to be in place before InitializeComponent, which reads strings and
            // the locale through it.
            controllerManager = iControllerManager;
            controllerManager.SetMainForm(this);
            mIsWorkstation = iWorkstationMode;
            mShuttingDown = false;
            mvDashboardWindow = new List<DashboardWindow>();
            mExitItemDelegate = new MenuItemClickDelegate(exitMenuItem_Click);
            mExitItemDelegateFromWelcome = new MenuItemClickDelegate(exitMenuFromWelcomeItem_Click);

            InitializeComponent();
            this.Load += new EventHandler(MainAppForm_Load);
            this.FormClosing += new FormClosingEventHandler(form_Closing);
            this.FormClosed += new FormClosedEventHandler(form_Closed);

            if (iWorkstationMode)
            {
                // In workstation mode no window is opened or shown here, no handle is created and
                // no automatic update check is queued.
                return;
            }

            // A window for fileName is opened only when recovery is skipped or there was nothing
            // to recover. While the form has no handle InvokeRequired is false, so this call runs
            // directly.
            if (skipRecovery || !recoverDashboardWindows())
            {
                LaunchNewWindow(fileName, DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowReserved);
            }

            // The windows are shown later from other threads through Invoke, which needs their
            // handles made here, on this thread.
            mvDashboardWindow.ForEach(window => window.Handle.ToInt64());

            // On a first run the welcome screen opens over the hidden dashboards: it shows the
            // current one when it closes or asks for a new blank one, and the others with it.
            showWelcomeForm(this, EventArgs.Empty);
            if (mWelcomeForm != null)
            {
                controllerManager.SetHideWelcomeFirstTime(true);
                // The list is copied now. When the welcome form closes, only those windows still
                // in mvDashboardWindow are shown, so a window closed meanwhile is not shown again.
                // Windows opened later are not in the copy and are shown by LaunchNewWindow
                // instead.
                List<DashboardWindow> hidden = new List<DashboardWindow>(mvDashboardWindow);
                mWelcomeForm.FormClosed += (sender, e) => hidden.FindAll(mvDashboardWindow.Contains).ForEach(window => window.AsyncWaitAndShow());
                mWelcomeForm.Show();
            }
            else
            {
                mvDashboardWindow.ForEach(window => window.AsyncWaitAndShow());
            }
            // BeginInvoke needs a handle. Once the handle exists, later LaunchNewWindow calls also
            // take their own show branch.
            CreateHandle();
            // The update check is posted to the message loop, so it runs only after construction
            // has ended and the loop has started.
            BeginInvoke(new MethodInvoker(run_auto_check_update));
        }

        /// <summary>
        /// Reopens a window for each item of the engine's cached command list, then clears the
        /// list. Returns false when there was nothing to recover.
        /// </summary>
        private bool recoverDashboardWindows()
        {
            // All entries are read before the list is cleared, and only then are windows opened.
            // The count is read again on every pass; for a count of 2, items 0 and 1 are read.
            List<AutoRecoveryEntry> entries = new List<AutoRecoveryEntry>();
            for (UInt64 i = 0; i < controllerManager.GetCachedXMLCmdListCount(); i++)
            {
                entries.Add(new AutoRecoveryEntry(controllerManager.GetCachedXMLCmdListItemID(i), controllerManager.GetCachedXMLCmdListItemName(i),
                                                  controllerManager.GetCachedXMLCmdListItemModificationTime(i)));
            }
            controllerManager.ClearXMLCmdList();

            foreach (AutoRecoveryEntry entry in entries)
            {
                // The entry's name and GUID are passed to the window with true.
                // mCurrentDashboardWindow ends up as the window for the last entry.
                DashboardWindow window = new DashboardWindow(this, controllerManager, entry.getName(), entry.getGUID(), true);
                mCurrentDashboardWindow = window;
                mvDashboardWindow.Add(window);
                window.EnsureControllerAndShow();
            }
            // Returns true when at least one entry was read, even if opening its window did
            // nothing visible.
            return entries.Count > 0;
        }

        /// <summary>
        /// The folder the program is installed in: the folder of this executable.
        /// </summary>
        public string getInstallPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The vis builder can be opened when its plug-in folder is in the install folder.
        /// </summary>
        public bool isVisBuilderAvailable()
        {
            return Directory.Exists(Path.Combine(getInstallPath(), "code", "plugins", "_VisBuilder"));
        }

        public ControllerManagerProxy GetControllerManager()
        {
            return controllerManager;
        }

        public WelcomeScreenForm GetWelcomeForm()
        {
            return mWelcomeForm;
        }

        /// <summary>
        /// Does nothing when the window is no longer in the list, for example after form_Closed has
        /// already taken it out.
        /// </summary>
        public void DashboardWindowClosed(DashboardWindow iWindow)
        {
            mvDashboardWindow.Remove(iWindow);
        }

        public bool showActivationDialog()
        {
            // Always reports false.
            return false;
        }

        public void activationWorker(Object paramObj)
        {
        }        

        /// <summary>
        /// Makes the welcome form once, hidden and titled with a localized string; later calls keep
        /// the existing form. It is shown elsewhere.
        /// </summary>
        public void getWelcomeWindow()
        {
            if (mWelcomeForm == null)
            {
                StringBuilder iScratchBuff = new StringBuilder(255);
                controllerManager.getLocaledString((1 << 30) | 40512, iScratchBuff, iScratchBuff.Capacity);

                mWelcomeForm = new WelcomeScreenForm(this, iScratchBuff.ToString());
                mWelcomeForm.Visible = false;
            }
        }

        public bool checkWelcomeWindow()
        {
            if (mWelcomeForm == null)
                return false;
            return true;
        }

        public void showFrontWelcome()
        {
            if (mWelcomeForm != null)
            {
                mWelcomeForm.Show();
                mWelcomeForm.BringToFront();
            }
        }

        public void closeWelcomeForm()
        {
            if (mWelcomeForm != null)
            {
                mWelcomeForm.Close();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            if (!disposing)
            {
                base.Dispose(false);
            }
            else
            {
                try
                {
                    DisposeCore();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeCore()
        {
            hRelease();
        }

        public void welcomeItem_Click(object sender, EventArgs e)
        {
            // This runs on the calling thread and runs again when the method re-enters itself on
            // the form's thread through Invoke.
            GetControllerManager().SetHideWelcomeFirstTime(false);

            if (this.InvokeRequired)
            {
                EventHandler d = new EventHandler(welcomeItem_Click);
                this.Invoke(d, new object[] { sender, e });
            }
            else
            {
                // The welcome form is made on the form's thread if none exists. A visible one is
                // restored from minimized and brought to front; a hidden one is shown.
                if (mWelcomeForm == null)
                {
                    StringBuilder iScratchBuff = new StringBuilder(255);
                    controllerManager.getLocaledString((1 << 30) | 40512, iScratchBuff, iScratchBuff.Capacity);

                    mWelcomeForm = new WelcomeScreenForm(this, iScratchBuff.ToString());
                    mWelcomeForm.Visible = false;
                }
                if (mWelcomeForm.Visible)
                {
                    mWelcomeForm.WindowState = FormWindowState.Normal;
                    mWelcomeForm.BringToFront();
                }
                else
                {
                    mWelcomeForm.Show();
                }
            }
        }

        /// <summary>
        /// Each member is set to null after disposal, so a second call finds nothing to release.
        /// The method runs from form_Closed and again from Dispose.
        /// </summary>
        protected void hRelease() 
        {
            if (components != null)
            {
                components.Dispose();
                components = null;
            }
            if (controllerManager != null)
            {
                controllerManager.Dispose();
                controllerManager = null;
            }

        }

        public void setUpdateFilePath(String path)
        {
            mUpdateFilePath = path;
        }

        public ControllerProxy GetController() 
        {
            return controllerManager.getController();
        }

        public DashboardWindow LaunchNewWindow(String iFilePath, DashboardWindow.EnumDashboardWindowMode iWindow)
        {
            // From another thread the call is re-run on the form's thread with Invoke, which
            // blocks until the window is built and then returns it to the caller.
            if (this.InvokeRequired)
            {
                Object[] iParams = { iFilePath, iWindow };
                LaunchNewWindowDelegate iDelegate = new LaunchNewWindowDelegate(LaunchNewWindow);
                return (DashboardWindow)this.Invoke(iDelegate, iParams);
            }
            else
            {
                // The window gets fileName, no GUID and false; the other Launch methods differ
                // only in the constructor used and in the step that follows it.
                DashboardWindow iDashboardWindow = new DashboardWindow(this, controllerManager, iFilePath, null, false, iWindow);
                mCurrentDashboardWindow = iDashboardWindow;
                if (iDashboardWindow == null)
                    return null;
                mvDashboardWindow.Add(iDashboardWindow);

                mCurrentDashboardWindow.EnsureControllerAndShow();
                if (!mIsWorkstation && IsHandleCreated)
                {
                    // No host shows the desktop program's window: once the program has started
                    // (Init shows its first windows itself), a new one is shown when its
                    // controller exists, through the handle made on this thread.
                    iDashboardWindow.Handle.ToInt64();
                    iDashboardWindow.AsyncWaitAndShow();
                }
                return mCurrentDashboardWindow;
            }
        }

        /// <summary>
        /// Works like LaunchNewWindow with the dossier APIs, but never shows the window itself.
        /// </summary>
        public DashboardWindow LaunchLocalDossierWindow(IWorkstationDossierApi iWSDossierApi, IDossierRestApi dossierRestAPI, bool iCreateNew, 
                                                            DossierEditorStatus iDisplayMode, String filePath)
        {
            if (this.InvokeRequired)
            {
                Object[] iParams = { iWSDossierApi, dossierRestAPI, iCreateNew, iDisplayMode, filePath };
                LaunchLocalDossierWindowDelegate iDelegate = new LaunchLocalDossierWindowDelegate(LaunchLocalDossierWindow);
                return (DashboardWindow)this.Invoke(iDelegate, iParams);
            }
            else
            {
                DashboardWindow iDashboardWindow = new DashboardWindow(this, controllerManager, iWSDossierApi, dossierRestAPI, iCreateNew, iDisplayMode, filePath);
                mCurrentDashboardWindow = iDashboardWindow;
                if (iDashboardWindow == null)
                    return null;
                mvDashboardWindow.Add(iDashboardWindow);

                mCurrentDashboardWindow.EnsureControllerAndShow();
                return mCurrentDashboardWindow;
            }
        }
        /// <summary>
        /// Unlike the other Launch methods, this one calls SetWindowToWS on the window instead of
        /// EnsureControllerAndShow.
        /// </summary>
        public DashboardWindow LaunchLiveDossierWindow(IWorkstationDossierApi iWSDossierApi, IDossierRestApi dossierRestAPI, String iDocumentJson, DossierEditorStatus iDisplayMode)
        {
            if (this.InvokeRequired)
            {
                Object[] iParams = { iWSDossierApi, dossierRestAPI, iDocumentJson, iDisplayMode };
                LaunchLiveDossierWindowDelegate iDelegate = new LaunchLiveDossierWindowDelegate(LaunchLiveDossierWindow);
                return (DashboardWindow)this.Invoke(iDelegate, iParams);
            }
            else
            {
                DashboardWindow iDashboardWindow = new DashboardWindow(this, controllerManager, iWSDossierApi, dossierRestAPI, iDocumentJson, iDisplayMode);
                mCurrentDashboardWindow = iDashboardWindow;
                if (iDashboardWindow == null)
                    return null;
                mvDashboardWindow.Add(iDashboardWindow);

                mCurrentDashboardWindow.SetWindowToWS();
                return mCurrentDashboardWindow;
            }
        }
        /// <summary>
        /// Builds the window from a dashboard binary with the dossier APIs, then runs
        /// EnsureControllerAndShow like LaunchNewWindow.
        /// </summary>
        public DashboardWindow LaunchVizBuilderWindow(IWorkstationDossierApi iWorkstationAPI,
                                                        String iDashboardBinary, DashboardWindow.EnumDashboardWindowMode iWindow, IDossierRestApi dossierRestAPI)
        {
            if (this.InvokeRequired)
            {
                Object[] iParams = { iWorkstationAPI, iDashboardBinary, iWindow, dossierRestAPI };
                LaunchVizBuilderWindowDelegate iDelegate = new LaunchVizBuilderWindowDelegate(LaunchVizBuilderWindow);
                return (DashboardWindow)this.Invoke(iDelegate, iParams);
            }
            else
            {
                DashboardWindow iDashboardWindow = new DashboardWindow(this, controllerManager, iWorkstationAPI, iDashboardBinary, iWindow, dossierRestAPI);
                mCurrentDashboardWindow = iDashboardWindow;
                if (iDashboardWindow == null)
                    return null;
                mvDashboardWindow.Add(iDashboardWindow);

                mCurrentDashboardWindow.EnsureControllerAndShow();
                return mCurrentDashboardWindow;
            }
        }

        /// <summary>
        /// Like LaunchLiveDossierWindow, this ends with SetWindowToWS and passes the dataset APIs
        /// and the parameter string to the window.
        /// </summary>
        public DashboardWindow LaunchNewDIWindow(IWorkstationDatasetApi iWorkstationDatasetAPI, IDatasetRestApi datasetRestAPI, string iDIParams, DashboardWindow.EnumDashboardWindowMode iWindow)
        {
            if (this.InvokeRequired)
            {
                Object[] iParams = { iWorkstationDatasetAPI, datasetRestAPI, iDIParams, iWindow };
                LaunchNewDIWindowDelegate iDelegate = new LaunchNewDIWindowDelegate(LaunchNewDIWindow);
                return (DashboardWindow)this.Invoke(iDelegate, iParams);
            }
            else
            {
                DashboardWindow iDashboardWindow = new DashboardWindow(this, controllerManager, iWorkstationDatasetAPI, datasetRestAPI, iDIParams, iWindow);
                mCurrentDashboardWindow = iDashboardWindow;
                if (iDashboardWindow == null)
                    return null;
                mvDashboardWindow.Add(iDashboardWindow);

                mCurrentDashboardWindow.SetWindowToWS();
                return mCurrentDashboardWindow;
            }
        }

        /// <summary>
        /// Restores a minimized form to normal but leaves a maximized one maximized, then shows it
        /// if hidden and brings it to front.
        /// </summary>
        public void show_main_form()
        {
            if (this.InvokeRequired)
            {
                ShowMainFormDelegate d = new ShowMainFormDelegate(show_main_form);
                this.Invoke(d, null);
            }
            else
            {
                if (this.WindowState != FormWindowState.Maximized)
                    this.WindowState = FormWindowState.Normal;

                if (!this.Visible)
                    this.Show();

                this.BringToFront();
            }
        }

        public void run_checkupdate_thread()
        {
            // While the dialog's thread is alive, the open window is asked to show itself and no
            // second thread starts. updateWindow is set by then unless the thread found no
            // controller.
            if (mCheckUpdateWindowThread != null && mCheckUpdateWindowThread.IsAlive)
            {
                updateWindow.show_checkupdate_window();
                return;
            }
            mCheckUpdateWindowThread = new System.Threading.Thread(new ThreadStart(this.create_checkupdate_window));
            // As a background thread it does not keep the process running after the form has
            // closed.
            mCheckUpdateWindowThread.IsBackground = true;
            mCheckUpdateWindowThread.Start();
        }        

        public  void InitProxyInUserRuntime()
        {
            
        }

        private void MainAppForm_Load(object sender, EventArgs e)
        {
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            if (mWelcomeForm != null)
            {
                mWelcomeForm.Close();
            }
            exitMenuFromWelcomeItem_Click(sender, e);
        }

        private void exitMenuFromWelcomeItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on the dialog thread. It reuses the window made by run_auto_check_update if there
        /// is one, and builds a window only when a controller exists. With neither, the thread ends
        /// without showing anything.
        /// </summary>
        private void create_checkupdate_window()
        {
            if (updateWindow == null)
            {
                if (controllerManager.getController() != null)
                {
                    CheckUpdateProxy checkUpdateProxy = new CheckUpdateProxy(controllerManager.getController().getController());
                    updateWindow = new OneTierClientApp.CheckUpdateWindow(checkUpdateProxy);
                    updateWindow.setUpdateFileInMain += new SetFriendVariableUpdateFile(setUpdateFilePath);
                    updateWindow.exitFromMainDelegate += new ExitFromMainDelegate(CloseAppForUpdate);
                }
            }
            // ShowDialog blocks this thread until the dialog closes.
            updateWindow?.ShowDialog();
        }

        /// <summary>
        /// BeginInvoke lets the update window's callback return without waiting for the form to
        /// close. Closing leads to form_Closed, which starts the update file.
        /// </summary>
        private void CloseAppForUpdate()
        {
            if (this.InvokeRequired)
            {
                CloseAppForUpdateDelegate del = new CloseAppForUpdateDelegate(this.CloseAppForUpdate);
                this.BeginInvoke(del);
            }
            else
            {
                this.Close();
            }
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            // A clicked balloon closes after this returns; the update window's thread starts
            // once it has, as its ShowDialog goes through the open forms.
            this.BeginInvoke(new MethodInvoker(run_checkupdate_thread));
        }
        /// <summary>
        /// From another thread the call is posted with BeginInvoke and returns at once. The icon
        /// must be visible for the balloon to appear, and it stays visible afterwards.
        /// </summary>
        private void showNotifyIcon(int iTime, string title, string desc)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ShowNotifyIconDelegate(showNotifyIcon), iTime, title, desc);
                return;
            }
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(iTime, title, desc, ToolTipIcon.Info);
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// The icon becomes visible only through showNotifyIcon, which is wired only in
        /// run_auto_check_update after updateWindow has been built, so updateWindow is set when
        /// this runs. The text is built from three localized strings, with %1 replaced by the new
        /// version from the proxy, and the balloon is requested for 9000 ms.
        /// </summary>
        private void notifyIcon_ShowUpdateBalloon(object sender, EventArgs e)
        {            
            StringBuilder iScratchBuff = new StringBuilder(255);
            controllerManager.getLocaledString((1 << 30) | 40525, iScratchBuff, iScratchBuff.Capacity);
            StringBuilder strUpdateMessageDetails = new StringBuilder(255);
            controllerManager.getLocaledString((1 << 30) | 41057, strUpdateMessageDetails, strUpdateMessageDetails.Capacity);
            strUpdateMessageDetails.Replace("%1", updateWindow.getProxy().mNewVersion);
            StringBuilder strRunUpdate = new StringBuilder(255);
            controllerManager.getLocaledString((1 << 30) | 41056, strRunUpdate, strRunUpdate.Capacity);
            notifyIcon.ShowBalloonTip(9000,"CallaVia Desktop " + iScratchBuff.ToString(), strUpdateMessageDetails.ToString() + " " + strRunUpdate.ToString(), ToolTipIcon.Info);
        }
        private void run_auto_check_update()
        {
            // Runs on the form's thread, posted from Init. Without a controller nothing happens
            // and updateWindow stays null.
            ControllerProxy controller = controllerManager.getController();

            if (controller != null)
            {
                CheckUpdateProxy checkUpdateProxy = new CheckUpdateProxy(controller.getController());
                updateWindow = new OneTierClientApp.CheckUpdateWindow(checkUpdateProxy);
                updateWindow.showNotifyIconDelegate += new ShowNotifyIconDelegate(showNotifyIcon);
                updateWindow.setUpdateFileInMain += new SetFriendVariableUpdateFile(setUpdateFilePath);
                updateWindow.exitFromMainDelegate += new ExitFromMainDelegate(CloseAppForUpdate);
                // This window alone gets the balloon callback, so only this automatic check can
                // make the tray icon visible.
                updateWindow.auto_check_update();
            }
        }

        private void updateMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the same update dialog as a click on the balloon, but without the deferral
            // through BeginInvoke.
            run_checkupdate_thread();
        }

        private void ManageFormStatus(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                ManageFormStatusDelegate iManageFormStatusDelegate = new ManageFormStatusDelegate(ManageFormStatus);
                Object[] iParams = { sender, e };
                this.Invoke(iManageFormStatusDelegate, iParams);
            }
        }

        private void form_Closing(object sender, FormClosingEventArgs e)
        {
        }

        private void form_Closed(object sender, FormClosedEventArgs e)
        {
            // Each window is taken out of the list before ForceClose runs, so the loop never picks
            // the same window twice, and a later DashboardWindowClosed for it finds nothing to
            // remove.
            if(mvDashboardWindow.Count>0)
            {
                do
                {
                    DashboardWindow window = mvDashboardWindow[0];
                    mvDashboardWindow.Remove(window);
                    if(window != null)
                        window.ForceClose();

                } while(mvDashboardWindow.Count>0);
            }

            if (mCheckUpdateWindowThread != null && mCheckUpdateWindowThread.IsAlive)
            {
                mCheckUpdateWindowThread.Abort();
            }
            mCheckUpdateWindowThread = null;

            // The update file starts only after every window has closed. If starting it throws,
            // the exception's message is shown under a localized title.
            if (!String.IsNullOrEmpty(mUpdateFilePath))
            {
                try
                {
                    Process.Start(mUpdateFilePath);
                }
                catch (Exception x)
                {
                    if (x != null)
                    {
                        StringBuilder iFileNotExistMsg = new StringBuilder(1024);
                        controllerManager.getLocaledString((1 << 30) | 43008, iFileNotExistMsg, iFileNotExistMsg.Capacity);

                        String title = iFileNotExistMsg.ToString();
                        MessageBox.Show(x.Message, title, MessageBoxButtons.OK);
                    }
                }
            }

            // The manager is released only after the localized title above has been read through
            // it.
            hRelease();
            Application.Exit();
        }

        private void showWelcomeForm(object sender, EventArgs e)
        {
            // The welcome form is only made here, never shown. Init shows it, and a non-null
            // mWelcomeForm is how Init knows one is due.
            if (controllerManager.IsFirstRun() || controllerManager.ShowWelcome())
            {
                this.getWelcomeWindow();
            }
        }

        public void deleteDirectory(string dirPath, bool recursively)
        {
            if (recursively == false)
            {
                // Without recursion only the folder itself is deleted, which fails when it is not
                // empty.
                Directory.Delete(dirPath);
            }
            else //recursively == true
            {
                string[] files = Directory.GetFiles(dirPath);
                string[] subDirs = Directory.GetDirectories(dirPath);

                foreach (string file in files)
                {
                    // Clearing attributes such as read-only first lets File.Delete remove such
                    // files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                // Subfolders are emptied and removed depth first, then the folder itself goes. For
                // a folder a holding file x and a subfolder b with file y, the order is x, then y
                // and b, then a.
                for (Int32 i = 0; i < subDirs.Length; ++i)
                {
                    deleteDirectory(subDirs[i], true);
                }

                Thread.Sleep(1);
                Directory.Delete(dirPath);
            }
        }
    }
}
