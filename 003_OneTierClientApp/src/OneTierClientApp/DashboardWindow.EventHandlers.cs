/*
 * Handles the dashboard form's window, drag-and-drop, closing and browser-frame events, and
 * prepares the settings and pages for PDF export. When the embedded browser's main frame finishes
 * loading, the window mode and the data the form holds (a file path, dashboard data or a recovery
 * flag) decide which requests go to the controller or which start script runs in the page. Closing
 * passes first through form_Closing, which may cancel and hand the shutdown to the page script,
 * and then through form_Closed, which releases both browsers and, for the last window in an
 * ordinary mode, shuts down Cef and the application. PDF export uses hParsePDFSettings to reset
 * the options and override them from a JSON string, hSetExportBrowserWindowSize to size the export
 * browser to the printable area, and hMergePDF with hAddPDFFooter to stamp page numbers and append
 * pages. Methods that touch controls check InvokeRequired and call themselves again on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using System.ComponentModel;
using Datalogics.PDFL;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using Workstation_Integration;


namespace OneTierClientApp
{
    public partial class DashboardWindow : System.Windows.Forms.Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {
        /// <summary>
        /// Static, so every DashboardWindow in the process shares it; the default branch of
        /// webView_FrameLoadEnd clears it after creating the startup document.
        /// </summary>
        public static bool mfirstWindow = true;

        public delegate int ActivationResponseDelegate(object sender, EventArgs e, string iPath);
        public delegate void ClickWithStringDelegate(object sender, EventArgs e, string iPath);

        /// <summary>
        /// Writes a copy of the VisBuilder page with a base tag added and returns that copy's file
        /// URL, or null on any failure. The base href is the page path with the plugins\_VisBuilder
        /// segment removed, so relative links resolve against code\html; for example
        /// C:\App\code\plugins\_VisBuilder\html\index.html yields C:\App\code\html\index.html. Null
        /// comes back when index.html cannot be read, when indexTemp.html cannot be written, when
        /// no line trims to exactly "&lt;head&gt;", or when that line is the last one.
        /// </summary>
        private string getVisBuilderHtmlPath()
        {
            string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(location, "code", "plugins", "_VisBuilder", "html", "index.html");
            string baseHrefPath = path.Replace(Path.DirectorySeparatorChar + Path.Combine("plugins", "_VisBuilder"), "");
            string baseStr = "\n<base href= \"" + baseHrefPath + "\" ></base>\n";
            string newFile = Path.Combine(location, "code", "plugins", "_VisBuilder", "html", "indexTemp.html");
            string[] lines = null;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                return null;
            }
            // Only the first "<head>" line is used, because the method returns as soon as it has
            // written the file.
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Trim().Equals("<head>"))
                {
                    int nextLine = i + 1;
                    if (nextLine < lines.Length)
                    {
                        // The tag is prepended to the line after head, so it lands inside head and
                        // the array keeps its length.
                        lines[nextLine] = baseStr + lines[nextLine];
                        try
                        {
                            File.WriteAllLines(newFile, lines);
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                        return "file:///" + newFile;
                    }
                }
            }
            return null;
        }

        private delegate void EnOrDisableMenuDelegate();
        /// <summary>
        /// Locks most of the menu while VisBuilder is active; unsetMenuForVisBuilder reverses it.
        /// </summary>
        private void setMenuForVisBuilder()
        {
            // Calls itself again through Invoke, so the menu is changed only on the UI thread.
            if (this.InvokeRequired)
            {
                EnOrDisableMenuDelegate del = new EnOrDisableMenuDelegate(setMenuForVisBuilder);
                this.Invoke(del);
            }
            else
            {
                for (int i = 0; i < mMainMenu.MenuItems.Count; i++)
                {
                    MenuItem top = mMainMenu.MenuItems[i];
                    // In the first top menu the first two items and the last one stay usable; with
                    // six items, indexes 2, 3 and 4 are disabled. With a single top menu, this is
                    // the only branch taken.
                    if (i == 0)
                    {
                        for (int j = 2; j < top.MenuItems.Count - 1; j++)
                        {
                            top.MenuItems[j].Enabled = false;
                        }
                    }
                    else if (i == mMainMenu.MenuItems.Count - 1)
                    {
                        // In the last top menu only items 0, 4 and 5 stay enabled; every other
                        // item is disabled.
                        for (int j = 0; j < top.MenuItems.Count; j++)
                        {
                            if (j == 0 || j == 4 || j == 5)
                            {
                                continue;
                            }
                            top.MenuItems[j].Enabled = false;
                        }
                    }
                    else
                    {
                        // Every top menu between the first and the last is disabled as a whole, so
                        // none of its items can be reached.
                        top.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enables every top menu and every item beneath it, including items that
        /// setMenuForVisBuilder never disabled, so any enabled state set elsewhere is overwritten.
        /// </summary>
        private void unsetMenuForVisBuilder()
        {
            if (this.InvokeRequired)
            {
                EnOrDisableMenuDelegate del = new EnOrDisableMenuDelegate(unsetMenuForVisBuilder);
                this.Invoke(del);
            }
            else
            {
                for (int i = 0; i < mMainMenu.MenuItems.Count; i++)
                {
                    MenuItem top = mMainMenu.MenuItems[i];
                    top.Enabled = true;
                    for (int j = 0; j < top.MenuItems.Count; j++)
                    {
                        top.MenuItems[j].Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a dropped file according to its extension. Only the first dropped path is read,
        /// and a path that ends in neither .evrelor nor .strm is ignored. Both kinds go to
        /// controller.hProcessRequest with key "load" and callback "evrelorApp.start" and differ
        /// only in taskId.
        /// </summary>
        private void File_Drop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] files = (String[])e.Data.GetData(DataFormats.FileDrop, false);
                if (!string.IsNullOrEmpty(files[0]))
                {
                    if (files[0].EndsWith(".evrelor", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Backslashes are doubled so the path stays valid inside the JSON string
                        // literal; C:\a.evrelor becomes C:\\a.evrelor.
                        string iArgsJSON = "{\"taskId\":\"loadFromEVRELOR\"," + "\"fp\":\"" + files[0].Replace("\\", "\\\\") + "\"}";
                        string key = "load";
                        string queue = "evrelorApp.start";

                        controller.hProcessRequest(key, key, iArgsJSON, queue, false);
                    }
                    else if (files[0].EndsWith(".strm", StringComparison.CurrentCultureIgnoreCase))
                    {
                        string queueN = "evrelorApp.start";

                        string iargs = "{\"taskId\":\"loadFromFile\"," + "\"fp\":\"" + files[0].Replace("\\", "\\\\") + "\"}";
                        string key = "load";
                        controller.hProcessRequest(key, key, iargs, queueN, false);
                    }
                }
            }
        }

        /// <summary>
        /// Link is offered only for file drops, so any other dragged data shows the no-drop cursor
        /// and never reaches File_Drop.
        /// </summary>
        private void Drop_Enter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        delegate void CloseLoadingDataWindowDelegate(bool forceClose);
        /// <summary>
        /// Decides whether the window may close. While the first browser load is still pending, a
        /// close only tears down the browsers and is then cancelled. Otherwise it may prompt to
        /// save and stores the window placement. Then, unless the controller is in forced shutdown
        /// or proxy detection, it asks the page to shut down and cancels when ReadyToShutdown is
        /// false. Once a close goes through, mShuttingDown is set.
        /// </summary>
        private void form_Closing(object sender, FormClosingEventArgs e)
        {
            // Both browsers are closed and disposed here, yet the form stays open because the
            // close is cancelled.
            if (mIsFirstLoadingBrowser)
            {
                // CloseBrowser is called only when IsBrowserInitialized is true; the controls are
                // removed and disposed either way.
                if (IsBrowserInitialized())
                {
                    webBrowser.GetBrowser().CloseBrowser(true);
                    webBrowserPDF.GetBrowser().CloseBrowser(true);
                }

                this.Controls.Remove(webBrowser);
                this.Controls.Remove(webBrowserPDF);

                webBrowser?.Dispose();
                webBrowserPDF?.Dispose();

                e.Cancel = true;
                return;
            }

            // Placement is stored only for closes that Application.Exit did not start and that
            // happen outside an ongoing shutdown.
            if (!mShuttingDown && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                // Workstation mode skips the save prompt; in other modes, choosing Cancel keeps
                // the window open and no placement is stored.
                if (mWindowMode != EnumDashboardWindowMode.EnumDashboardWindowWorkstation && saveDocumentPrompt() == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (controller != null && this.WindowState != FormWindowState.Minimized)
                {
                    // A minimized window stores nothing, so the last normal or maximized state is
                    // kept. Size and location are stored only in the Normal state, and size only
                    // when both dimensions are positive.
                    controller.SetWindowState((int)this.WindowState);
                    if (this.WindowState == FormWindowState.Normal)
                    {
                        if (ClientSize.Width > 0 && ClientSize.Height > 0)
                        {
                            controller.SetWindowSize(ClientSize.Width, ClientSize.Height);
                        }
                        System.Drawing.Point point = Location;
                        controller.SetWindowLocation(point.X, point.Y);
                    }
                }
            }
            // During a shutdown only a close the user started can pass this point; closes from any
            // other source are cancelled.
            if (mShuttingDown && e.CloseReason != CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            else
            {
                if (e.Cancel == false)
                {
                    if (controller != null)
                    {
                        if (controller.IsForceShutdown() == false && controller.IsDetectingProxy() == false)
                        {
                            // When the controller is not ready, the page is told to run
                            // shutDownDesktop and this close is cancelled.
                            if (ReadyToShutdown() == false)
                            {
                                webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"shutDownDesktop\")");
                                e.Cancel = true;
                            }
                        }
                        else
                        {
                            // Forced shutdown or proxy detection skips the readiness check; the
                            // controller is told it is shutting down and the reference is dropped.
                            controller.SetShuttingDown();
                            controller = null;
                        }
                    }
                    else
                    {
                        // Without a controller the close is always cancelled at this point.
                        e.Cancel = true;
                    }
                }
                // Checked again because the branches above may have cancelled the close.
                if (e.Cancel == false)
                {
                    mShuttingDown = true;
                }
            }
        }

        /// <summary>
        /// Cleans up after the window has closed. It removes the window from the main form's window
        /// list, closes and disposes both browsers, and drops the live document JSON.
        /// </summary>
        private void form_Closed(object sender, FormClosedEventArgs e)
        {
            // The count is read before Remove, so a value of 1 here means this is the last open
            // dashboard window; in that case the welcome window is closed.
            if (mMainAppForm.mvDashboardWindow.Count == 1 && checkWelcomeWindow())
            {
                closeWelcomeForm();
            }
            if (mMainAppForm != null)
            {
                if (mMainAppForm.mCurrentDashboardWindow == this)
                {
                    mMainAppForm.mCurrentDashboardWindow = null;
                }
                mMainAppForm.mvDashboardWindow.Remove(this);
            }
            if (IsBrowserInitialized())
            {
                webBrowser.GetBrowser().CloseBrowser(true);
                webBrowserPDF.GetBrowser().CloseBrowser(true);
            }
            this.Controls.Remove(webBrowser);
            this.Controls.Remove(webBrowserPDF);

            webBrowser?.Dispose();
            webBrowserPDF?.Dispose();

            mLiveDocJson = null;
            mLiveDocJsonStr = null;
            // When no window remains, Cef is shut down and the application exits. The exception is
            // the workstation, live workstation, data import and VisBuilder modes, where the
            // process keeps running.
            if (mMainAppForm.mvDashboardWindow.Count == 0)
            {
                switch (mWindowMode)
                {
                    case EnumDashboardWindowMode.EnumDashboardWindowWorkstation:
                    case EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive:
                    case EnumDashboardWindowMode.EnumDashboardWindowDataImport:
                    case EnumDashboardWindowMode.EnumDashboardWindowVisBuilder:
                        break;
                    default:
                        Cef.Shutdown();
                        System.Windows.Forms.Application.Exit();
                        break;
                }
            }
        }

        /// <summary>
        /// Calls itself again on the UI thread when needed, then asks the page to show the help
        /// menu notification.
        /// </summary>
        private void showHelpMenuNotification(Object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                ShowNotificationDelegate del = new ShowNotificationDelegate(showHelpMenuNotification);
                this.Invoke(del, sender, e);
            }
            else
            {
                webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"showHelpMenuNotification\")");
            }
        }

        // Show welcome window.
        private void showWelcomeForm(Object sender, EventArgs e)
        {
            // Workstation mode never shows the welcome window; other modes show it on first run or
            // when the controller manager's ShowWelcome returns true.
            if (mWindowMode != EnumDashboardWindowMode.EnumDashboardWindowWorkstation)
            {

                if (mMainAppForm.GetControllerManager().IsFirstRun() || mMainAppForm.GetControllerManager().ShowWelcome())
                {
                    getWelcomeWindow();
                }
            }
        }

        /// <summary>
        /// Closes the JS load progress dialog before passing the call to the main form;
        /// checkWelcomeWindow and showFrontWelcome do the same, while closeWelcomeForm does not.
        /// </summary>
        private void getWelcomeWindow()
        {
            closeJSLoadProgressDialog();
            mMainAppForm.getWelcomeWindow();
        }

        private bool checkWelcomeWindow()
        {
            closeJSLoadProgressDialog();
            return (mMainAppForm.checkWelcomeWindow());
        }

        private void showFrontWelcome()
        {
            closeJSLoadProgressDialog();
            mMainAppForm.showFrontWelcome();
        }

        private void closeWelcomeForm()
        {
            mMainAppForm.closeWelcomeForm();
        }

        private void checkHelpItemsUsability(Object sender, EventArgs e)
        {
        }


        private void DashboardWindow_Load(System.Object sender, System.EventArgs e)
        {
        }

        private void oauthwebView_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each main-frame load starts a new thread running ProcessHelpers.ThreadDetectActiveWindow;
        /// subframe loads do not.
        /// </summary>
        private void webView_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            if (e.Frame.IsMain)
            {
                System.Threading.Thread thread = new System.Threading.Thread(ProcessHelpers.ThreadDetectActiveWindow);
                thread.Start();
            }
        }

        /// <summary>
        /// Starts the page's content after a main-frame load. In a front-end recovery it reapplies
        /// presentation and read-only mode and refreshes the current document. Otherwise the window
        /// mode decides: VisBuilder creates a document instance, data import starts with an empty
        /// object, and live workstation mode starts from mDashboardBinary. The default mode opens
        /// mFileName first, else mDashboardBinary, else a new default document. Subframe loads
        /// change only mIsFirstLoadingBrowser and the browser status.
        /// </summary>
        private void webView_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain)
            {
                if (mIsFrontEndRecovery)
                {
                    // Cleared first, so the next main-frame load takes the normal path.
                    mIsFrontEndRecovery = false;

                    // The reloaded page gets presentation mode and the read-only edit flag again
                    // when the window has them set.
                    if (mPresentationModeOn)
                    {
                        webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"togglePresentationMode\")");
                    }

                    if(mReadonlyMode)
                    {
                        webBrowser.ExecuteScriptAsync("evrelorApp.features[\"edit-ive\"]=false");
                    }

                    if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
                    {
                        // Live mode refreshes through mWebBrowserFormWrapper only when neither the
                        // prompt editor state nor pause mode is active; otherwise the page
                        // restarts from the cached mLiveDocJsonStr without a refresh.
                        if (!(this.IsPromptEditorState() || mPauseMode != 0))
                        {
                            string iArgs = "{\"taskId\":\"docRefresh\", " +
                                "\"rePrompt\" : false, " +
                                "\"fresh\" : false, " +
                                "\"regenerate\" : false, " +
                                "\"displayNoResErr\" : true, " +
                                "\"styleName\" : \"JsonRWDStyle\", " +
                                "\"zoomFactor\" : 1}";

                            string key0 = "docRefresh";
                            string queue0 = "evrelor24";
                            string queueF0 = "evrelorApp.start";

                            mWebBrowserFormWrapper.processLiveRequest(key0, iArgs,  queue0, queueF0);
                        }
                        else
                        {
                            string cmd = "evrelorApp.start(" + mLiveDocJsonStr + ")";
                            webBrowser.ExecuteScriptAsync(cmd);
                        }
                    }
                    else
                    {

                        string queueF = "evrelorApp.start";
                        string iArgsJSON = "{\"taskId\":\"docRefresh\"," +
                            "\"rePrompt\":false," +
                            "\"fresh\":false," +
                            "\"regenerate\":false," +
                            "\"styleName\":\"JsonRWDStyle\"," +
                            "\"zoomFactor\":1}";

                        string key = "docRefresh";
                        string queue = "evrelor23";

                        // Here the queue "evrelor23" is passed as the first argument, where the
                        // other calls in this method pass the key.
                        controller.hProcessRequest(queue, key, iArgsJSON, queueF, false);
                    }

                }
                else
                {
                    switch (mWindowMode)
                    {
                        case EnumDashboardWindowMode.EnumDashboardWindowVisBuilder:
                            
                            // VisBuilder always starts with a new document instance.
                            string queueFV = "evrelorApp.start";
                            String iArgsV = "{\"taskId\":\"createDocInstance\"}";
                            string iKeyV = "create";
                            controller.hProcessRequest(iKeyV, iKeyV, iArgsV, queueFV, false);
                            break;
                        case EnumDashboardWindowMode.EnumDashboardWindowDataImport:
                            webBrowser.ExecuteScriptAsync("evrelorApp.start({})");
                            break;
                        case EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive:
                            webBrowser.ExecuteScriptAsync("evrelorApp.isOpenExisting=true");

                            if(mReadonlyMode)
                            {
                                webBrowser.ExecuteScriptAsync("evrelorApp.features[\"edit-ive\"]=false");
                            }

                            // When mDashboardBinary is empty, the page gets no start call in this
                            // mode.
                            if (!string.IsNullOrEmpty(mDashboardBinary))
                            {
                                // A nonzero result from IsTooLong stops the load.
                                // ShowNotificationAndClose is called with the too-large error, and
                                // the return skips the steps after the switch, so
                                // mIsFirstLoadingBrowser is left unchanged.
                                if (ControllerProxy.IsTooLong(mDashboardBinary.Length) != 0)
                                {
                                    ShowNotificationAndClose(Workstation_Integration.Const.WSGeneralExceptions.WS_ERR_FILE_TOO_LARGE);
                                    return;
                                }
                                
                                // SetDocJson receives the data before evrelorApp.start is called
                                // with mLiveDocJsonStr.
                                SetDocJson(mDashboardBinary, 1);
                                ControllerProxy.WriteJsonToLog("Live Dossier Json", mDashboardBinary);
                                webBrowser.ExecuteScriptAsync("evrelorApp.start(" + mLiveDocJsonStr + ")");
                            }
                            break;
                        default:
                            {
                                // to handle the case when the app itself needs to open the the first dossier to be displayed
                                if (!string.IsNullOrEmpty(mFileName))
                                {
                                    // The page is flagged as opening an existing document, a
                                    // document instance is created, and the progress dialog is
                                    // shown before the load request.
                                    webBrowser.ExecuteScriptAsync("evrelorApp.isOpenExisting=true");

                                    string command1 = "evrelorApp.start";
                                    string iArgsJSON = "{\"taskId\":\"createDocInstance\"}";
                                    string key = "create";
                                    controller.hProcessRequest(key, key, iArgsJSON, command1, false);

                                    showJSLoadProcessDialog();

                                    string iArg = "{\"taskId\":\"loadFromEVRELOR\"," +
                                    "\"wsf\":1, " +
                                    "\"fp\":\"" + mFileName.Replace("\\", "\\\\") + "\"";
                                    // In pause mode the request gains resolveOnly and excludeData,
                                    // for example {"taskId":"loadFromEVRELOR","wsf":1,
                                    // "fp":"C:\\d.evrelor", "resolveOnly":true,
                                    // "excludeData":true}.
                                    if (mPauseMode != 0)
                                    {
                                        iArg += ", \"resolveOnly\":true, \"excludeData\":true";
                                    }

                                    iArg += "}";

                                    string command = "evrelorApp.start";
                                    string key0 = "load";
                                    // This load request passes true as the last argument; the
                                    // other requests in this method pass false.
                                    controller.hProcessRequest(key0, key0, iArg, command, true);
                                    webBrowser.ExecuteScriptAsync("evrelorApp.logGA({\"evt\":\"Dashboard\",\"action\":\"Open\",\"label\":\"Blank\"})");
                                    controllerManager.SetHideWelcomeFirstTime(false);
                                }
                                else if (!string.IsNullOrEmpty(mDashboardBinary))
                                {
                                    webBrowser.ExecuteScriptAsync("evrelorApp.isOpenExisting=true");

                                    string command1 = "evrelorApp.start";
                                    string iArgsJSON = "{\"taskId\":\"createDocInstance\"}";
                                    string key = "create";
                                    controller.hProcessRequest(key, key, iArgsJSON, command1, false);

                                    showJSLoadProcessDialog();

                                    doLoadFromBinary(mDashboardBinary, (int)EnumDossierLoadingType.EnumDossierLoadingViewInWebByte, 0);
                                    // Cleared after the load, so a later main-frame load does not
                                    // load the same data again.
                                    mDashboardBinary = null;
                                }
                                else
                                {
                                    if (mbExistingWindow == true)
                                    {
                                        webBrowser.ExecuteScriptAsync("evrelorApp.isOpenExisting=true");
                                    }
                                    // to create default dossier

                                    string command1 = "evrelorApp.start";
                                    // The new default document is created with "istup":"1".
                                    string iArgsJSON = "{\"taskId\":\"createDocInstance\",\"istup\":\"1\"}";
                                    string key = "create";
                                    controller.hProcessRequest(key, key, iArgsJSON, command1, false);

                                    if (mbExistingWindow == true)
                                    {
                                        showJSLoadProcessDialog();
                                    }

                                    // With mbRecover set, a second createDocInstance carrying
                                    // "restore":"1" follows the default one.
                                    if (mbRecover == true)
                                    {
                                        string command2 = "evrelorApp.start";
                                        string iArgsJSON2 = "{\"taskId\":\"createDocInstance\",\"restore\":\"1\"}";
                                        string key2 = "create";
                                        controller.hProcessRequest(key2, key2, iArgsJSON2, command2, false);
                                        webBrowser.ExecuteScriptAsync("evrelorApp.logGA({\"evt\":\"Dashboard\",\"action\":\"Open\",\"label\":\"Blank\"})");
                                    }
                                    // Both flags are reset only in this branch; mfirstWindow is
                                    // static, so the change is seen by every window.
                                    mbRecover = false;
                                    mfirstWindow = false;
                                }

                                // On the first main-frame load only, the splash screen is closed
                                // and a one-shot timer shows the form after 1000 ms.
                                if (mIsFirstLoadingBrowser)
                                {
                                    if (SplashScreenWindow.IsLive())
                                    {
                                        SplashScreenWindow.CloseForm();
                                    }
                                    // AutoReset false makes Elapsed fire once. The handler runs on
                                    // a thread pool thread, which is why ManageFormStatus moves
                                    // itself to the UI thread.
                                    System.Timers.Timer openFormTimer = new System.Timers.Timer(1000);
                                    openFormTimer.Elapsed += ManageFormStatus;
                                    openFormTimer.AutoReset = false;
                                    openFormTimer.Enabled = true;
                                }
                                break;
                            }
                    }

                }
            }
            // Set after any load that reaches this line, subframe loads included; form_Closing
            // checks it to decide whether a close only tears down the browsers.
            mIsFirstLoadingBrowser = false;
            // A failure to report the browser status is ignored.
            if (mWSDossierApi != null)
            {
                try
                {
                    mWSDossierApi.UpdateBrowserStatus(false);
                }
                catch (Exception excep)
                {
                    //nothing serious if fails
                }
            }
        }

        /// <summary>
        /// Runs from the one-shot timer: it calls itself again on the UI thread, shows the form if
        /// it is hidden and brings it to the front. Except on first run, a window that is not
        /// maximized is set to Normal, which also restores it from minimized.
        /// </summary>
        private void ManageFormStatus(object sender, ElapsedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                ManageFormStatusDelegate del = new ManageFormStatusDelegate(ManageFormStatus);
                this.Invoke(del, sender, e);
            }
            else
            {
                if (!this.Visible)
                {
                    Show();
                }
                this.BringToFront();
                if (!controllerManager.IsFirstRun() && this.WindowState != FormWindowState.Maximized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
            }

        }

        /// <summary>
        /// Returns PDFCache\&lt;mGuid&gt; under the executable's directory; it only builds the path
        /// and creates nothing.
        /// </summary>
        private String getTemporaryPDFFolderPath()
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PDFCache", mGuid);
        }

        /// <summary>
        /// Resets every export option to its default and then overrides each one whose key appears
        /// in the JSON pdfOptions; a null pdfOptions leaves the defaults. mPdfpwd has no default
        /// here and changes only when "pdfPwd" is present. Parse or conversion errors are logged,
        /// options set before the error keep their new values, and the rest keep their defaults.
        /// </summary>
        private void hParsePDFSettings(string pdfOptions)
        {
            // set defaults
            mPDFExportOptions.mRenderingTimeout       = 60000;//1min
            mPDFExportOptions.mExportOverview         = true;
            mPDFExportOptions.mExportDetails          = true;
            mPDFExportOptions.mSmartOrientation       = true;
            mPDFExportOptions.mAddHeader              = true;
            mPDFExportOptions.mAddFooter              = true;
            mPDFExportOptions.mRange                  = (int)EnExportPagesRange.EnumPageRangeAllPanels;
            mPDFExportOptions.mHeight                 = 8.27;//A4
            mPDFExportOptions.mWidth                  = 11.69;//A4
            mPDFExportOptions.mFilterSummary          = 0;//don't print filter summary
            mPDFExportOptions.mGridHorizontalPagination = true;
            mPDFExportOptions.mGridRepeatHeader       = 3;

            try
            {
                var exportSettings = pdfOptions != null ? JObject.Parse(pdfOptions) : null;

                int orientation = -1;

                // parse settings
                if (exportSettings != null)
                {
                    // Property returns null for a missing key, which leaves that option as it is.
                    if (exportSettings.Property("range")?.HasValues == true)
                    {
                        mPDFExportOptions.mRange = (int)exportSettings["range"];
                    }

                    if (exportSettings.Property("pageOrientation")?.HasValues == true)
                    {
                        orientation = (int)exportSettings["pageOrientation"];
                        // Only a pageOrientation of -1 turns smart orientation off; any other
                        // value turns it on.
                        bool isPortrait = orientation == -1;
                        mPDFExportOptions.mSmartOrientation = !isPortrait;
                    }

                    if (exportSettings.Property("overviewViz")?.HasValues == true)
                    {
                        // Bit 0 selects the overview and bit 1 the details: 3 exports both, 1 only
                        // the overview, 2 only the details, and 0 neither.
                        var flags             = (int)exportSettings["overviewViz"];
                        var exportOverviewBit = flags & (1 << 0);
                        var exportDetailsBit  = flags & (1 << 1);

                        mPDFExportOptions.mExportOverview = exportOverviewBit != 0;
                        mPDFExportOptions.mExportDetails  = exportDetailsBit != 0;
                    }

                    if (exportSettings.Property("paperHeight")?.HasValues == true)
                    {
                        // The value is read as a string and parsed with the invariant culture, so
                        // "8.5" works under any locale.
                        mPDFExportOptions.mHeight = Convert.ToDouble((string)exportSettings["paperHeight"], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (exportSettings.Property("paperWidth")?.HasValues == true)
                    {
                        mPDFExportOptions.mWidth = Convert.ToDouble((string)exportSettings["paperWidth"], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // && binds tighter than ||. Orientation 0 makes height the longer side, while
                    // 1 or -1 (the latter also when the key is missing) makes width the longer
                    // side. For example, orientation 0 with height 8.27 and width 11.69 swaps them
                    // to 11.69 by 8.27, and the defaults with no key stay as they are.
                    if (orientation == 0 && mPDFExportOptions.mHeight < mPDFExportOptions.mWidth || 
                        (orientation == 1 || orientation == -1) && mPDFExportOptions.mHeight > mPDFExportOptions.mWidth)
                    {
                        var temp                    = mPDFExportOptions.mHeight;
                        mPDFExportOptions.mHeight   = mPDFExportOptions.mWidth;
                        mPDFExportOptions.mWidth    = temp;
                    }
                    if (exportSettings.Property("enableHeader")?.HasValues == true)
                    {
                        // Only the value 1 enables the header and any other number disables it;
                        // the footer and grid pagination flags below follow the same rule.
                        var headerFooterOn = (int)exportSettings["enableHeader"] == 1;
                        mPDFExportOptions.mAddHeader = headerFooterOn;
                    }
                    if (exportSettings.Property("enableFooter")?.HasValues == true)
                    {
                        var footerDateOn = (int)exportSettings["enableFooter"] == 1;
                        mPDFExportOptions.mAddFooter = footerDateOn;
                    }
                    if (exportSettings.Property("pdfPwd")?.HasValues == true)
                    {
                        mPDFExportOptions.mPdfpwd = (string)exportSettings["pdfPwd"];
                    }

                    if (exportSettings.Property("filterSummary")?.HasValues == true)
                    {
                        mPDFExportOptions.mFilterSummary = (int)exportSettings["filterSummary"];
                    }

                    if (exportSettings.Property("gridHorizontalPagination")?.HasValues == true)
                    {
                        var gridHorzPaginationOn = (int)exportSettings["gridHorizontalPagination"] == 1;
                        mPDFExportOptions.mGridHorizontalPagination = gridHorzPaginationOn;
                    }

                    if (exportSettings.Property("gridRepeatHeader")?.HasValues == true)
                    {
                        mPDFExportOptions.mGridRepeatHeader = (int)exportSettings["gridRepeatHeader"];
                    }
                }
            }
            catch(Exception e)
            {
                ControllerProxy.WriteToLog("PDF option parse error", e.Message);
            }

            // Runs outside the try, so the modified state is recorded even when parsing fails.
            mPDFExportTask.mbDocModifiedBeforeExport = controller.DocumentChanged();
        }

        /// <summary>
        /// Sizes webBrowserPDF to the printable area of the page in pixels. Margins are set from
        /// the paper size first and then subtracted from the inch dimensions, and the result is
        /// multiplied by the horizontal DPI for both axes. For example, 11.69 by 8.27 inches with
        /// 0.5 inch margins at 96 DPI gives a width of 1026 pixels and a height of 675 pixels after
        /// 22 are taken off.
        /// </summary>
        private void hSetExportBrowserWindowSize()
        {
            this.setPDFMarginsByPaperSize(mPDFExportOptions.mHeight, mPDFExportOptions.mWidth);

            var height   = mPDFExportOptions.mHeight - mPDFExportMargins.top - mPDFExportMargins.bottom;
            var width    = mPDFExportOptions.mWidth - mPDFExportMargins.left - mPDFExportMargins.right;
            float scaling;
            using (Graphics graphics = CreateGraphics()) scaling = graphics.DpiX;

            webBrowserPDF.Height = (int)(scaling * height - 22);
            webBrowserPDF.Width  = (int)(scaling * width);
        }

        /// <summary>
        /// Adds the page-number footer to the first page of iPdfDoc when enabled, then appends that
        /// single page to ioPdfDocument. Returns 0 on success, 0x80004005 if the library throws, and
        /// -2147024809 if any argument is null.
        /// </summary>
        private int hMergePDF(PDFExportPage iPage, int iPageNumber, int iTotalCount, Datalogics.PDFL.Document iPdfDoc, Datalogics.PDFL.Document ioPdfDocument)
        {
            if(iPage != null && iPdfDoc != null && ioPdfDocument != null)
            {
                try
                {
                    // add page number
                    if (mPDFExportOptions.mAddFooter)
                    {
                        // Only the first page of iPdfDoc gets the footer and only that page is
                        // inserted, so any further pages in iPdfDoc are not copied.
                        Page page = iPdfDoc.GetPage(0);
                        hAddPDFFooter(page, iPageNumber, iTotalCount);
                    }

                    // merge pages
                    ioPdfDocument.InsertPages(-2, iPdfDoc, 0, 1, PageInsertFlags.None);
                }
                catch (System.Exception e)
                {
                    // Any library exception ends in the failure code; pages inserted by earlier
                    // calls stay in ioPdfDocument.
                    return unchecked((int)0x80004005);
                }
                return 0;
            }

            return -2147024809;
        }

        /// <summary>
        /// Draws "index / total" in 9 pt gray Arial near the bottom right, 18 points above the
        /// bottom edge. The x offset estimates 9 points per character. For example "3 / 12" is 6
        /// characters, so the text starts 54 points left of the right margin. The margin, in
        /// inches, is turned into points before it is subtracted from the page's point width.
        /// </summary>
        private int hAddPDFFooter(Datalogics.PDFL.Page page, int index, int totalCount)
        {
            var mediaBounds = page.MediaBox;
            var footerText = Convert.ToString(index) + " / " + Convert.ToString(totalCount);
            var graphicState     = new GraphicState();
            var footer       = new Text();
            // A new font is created on each call and embedded as a subset.
            var font         = new Datalogics.PDFL.Font("Arial", FontCreateFlags.Embedded | FontCreateFlags.Subset);

            graphicState.FillColor = new Datalogics.PDFL.Color(0.5, 0.5, 0.5);

            var textState    = new TextState();
            var width        = mediaBounds.Width - mPDFExportMargins.right * 72;
            var x            = width - footerText.Length * 9;
            var footerMatrix = new Matrix(9, 0.0, 0.0, 9, x, 18);
            var footerRun    = new TextRun(footerText, font, graphicState, textState, footerMatrix);

            footer.AddRun(footerRun);
            page.Content.AddElement(footer);
            // UpdateContent is called after AddElement so that the added text is written into the
            // page's content.
            page.UpdateContent();

            return 0;
        }

        /// <summary>
        /// Orders the current paper sides for the orientation: landscape puts the longer side in
        /// mWidth and portrait puts it in mHeight. With 8.27 and 11.69, landscape gives width 11.69
        /// and height 8.27; equal sides stay equal.
        /// </summary>
        private void setPageSizeByOrientation(bool isLandscape)
        {
            PDFExportOptions options = this.mPDFExportOptions;
            double height = options.mHeight;
            double width = options.mWidth;
            double longSide = height > width ? height : width;
            double shortSide = height < width ? height : width;
            if (isLandscape)
            {
                options.mWidth = longSide;
                options.mHeight = shortSide;
            }
            else
            {
                options.mHeight = longSide;
                options.mWidth = shortSide;
            }
        }

        /// <summary>
        /// Turns the listed HTML entities back into characters and returns null for null.
        /// "&amp;amp;" is replaced last, so "&amp;amp;lt;" becomes the text "&amp;lt;" rather than
        /// "&lt;". Entities that are not listed stay as they are.
        /// </summary>
        private string unescapePDFExportStrings(string iString)
        {
            if (iString == null)
            {
                return null;
            }
            string result = iString.Replace("&nbsp;", " ");
            result = result.Replace("&lt;", "<");
            result = result.Replace("&gt;", ">");
            result = result.Replace("&quot;", "\"");
            result = result.Replace("&#039;", "'");
            result = result.Replace("&#39;", "'");
            result = result.Replace("&#034;", "\"");
            result = result.Replace("&#34;", "\"");
            return result.Replace("&amp;", "&");
        }

        /// <summary>
        /// Blocks in EnsureController before SetWindowToWS is called.
        /// </summary>
        private void ThreadEnsureControllerAndShow()
        {
            this.controller.EnsureController();
            SetWindowToWS();
        }

        /// <summary>
        /// The parameter is an object so the method matches ParameterizedThreadStart. It must hold
        /// a bool, and true makes the window visible once the controller exists.
        /// </summary>
        private void ThreadEnsureControllerAndVisible(object ibShowWindow)
        {
            this.controller.EnsureController();
            if ((bool)ibShowWindow)
            {
                SetWindowVisible();
            }
        }

        /// <summary>
        /// Calls itself again on the UI thread when needed before setting Visible.
        /// </summary>
        private void SetWindowVisible()
        {
            if (this.InvokeRequired)
            {
                ShowVisibleDelegate del = new ShowVisibleDelegate(SetWindowVisible);
                this.Invoke(del);
            }
            else
            {
                this.Visible = true;
            }
        }

        /// <summary>
        /// Polls IsControllerCreated every 50 ms and calls show_dashboard_form only after it
        /// returns true.
        /// </summary>
        private void ThreadAsyncWaitAndShow()
        {
            if (!controller.IsControllerCreated())
            {
                do
                {
                    ProcessHelpers.Sleep(50);
                }
                while (!controller.IsControllerCreated());
            }
            show_dashboard_form();
        }

        private void ExecuteJavaScript(string jsCode)
        {
            webBrowser.ExecuteScriptAsync(jsCode);
        }

        /// <summary>
        /// iCommandStr is placed verbatim inside the parentheses, so callers supply the quoting and
        /// commas of the JavaScript arguments.
        /// </summary>
        private void EvrelorAppExecuteCommand(string iCommandStr)
        {
            string jsCodeStr = string.Format("evrelorApp.executeCommand({0})", iCommandStr);
            ExecuteJavaScript(jsCodeStr);
        }

        /// <summary>
        /// ToString("D") writes the enum's numeric value, so a member whose value is 2 produces
        /// evrelorApp.executeCommand("engineShowWait",2). Every type except EnumEngineShowWaitSaved
        /// also marks the workstation API as busy when that API is present.
        /// </summary>
        private void ShowJSWaitDialog(EnumEngineShowWait iDialogType)
        {
            string iArgsStr = string.Format("\"engineShowWait\",{0}", iDialogType.ToString("D"));
            EvrelorAppExecuteCommand(iArgsStr);
            if (iDialogType != EnumEngineShowWait.EnumEngineShowWaitSaved)
                mWSDossierApi?.ShowBusy(true);
        }

        private void savePromptOptionMenuItem_Click(object sender, System.EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"savePromptOption\")");
        }
        /// <summary>
        /// The finally block makes base.Dispose(true) run even when ReleaseComponents throws; the
        /// finalizer path, with disposing false, skips ReleaseComponents.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
