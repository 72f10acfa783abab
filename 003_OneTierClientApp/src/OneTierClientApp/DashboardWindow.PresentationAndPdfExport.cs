/*
 * Connects the dashboard form to its web front end, the hosting workstation and the native
 * controller. It covers menu state, presentation mode, window display, binary load and save, and a
 * page-by-page PDF export. Cross-thread callers are sent to the UI thread with Invoke before any
 * control is touched. A PDF export is one shared mPDFExportTask. shouldExportToPDF resets it and
 * renders the first page. The web page then calls hwillExportToPDF to print each rendered page to
 * a temporary file, and hDidExportToPDF either moves to the next panel or layout or merges every
 * page file into the final document.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using CefSharp.WinForms;
using Workstation_Integration;

using System.Threading.Tasks;
using Datalogics.PDFL;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using System.Linq;
using CefSharp;

namespace OneTierClientApp
{
    public partial class DashboardWindow : Form, IDossierEditor,IDatasetEditor,IVisulizationEditor
    {
        /// <summary>
        /// Disables the presentation-mode item and every top-level item of the main menu;
        /// enableMenu is its mirror and sets the same items back to enabled.
        /// </summary>
        public void disableMenu()
        {
            if (this.InvokeRequired)  //Run on the UI thread.
            {
                // The delegate re-enters this same method on the UI thread, where InvokeRequired
                // is false and the body runs.
                EnOrDisableMenuDelegate del = new EnOrDisableMenuDelegate(disableMenu);
                this.Invoke(del);
                return;
            }
            this.mPresentationModeMenuItem.Enabled = false;
            for (int i = 0; i < mMainMenu.MenuItems.Count; ++i)
                mMainMenu.MenuItems[i].Enabled = false;
        }
        public void enableMenu()
        {
            if (this.InvokeRequired)  //Run on the UI thread.
            {
                EnOrDisableMenuDelegate del = new EnOrDisableMenuDelegate(enableMenu);
                this.Invoke(del);
                return;
            }
            this.mPresentationModeMenuItem.Enabled = true;
            for (int i = 0; i < mMainMenu.MenuItems.Count; ++i)
                mMainMenu.MenuItems[i].Enabled = true;
        }
        /// <summary>
        /// Always answers the page's named callback with false by running a script such as
        /// "cb(false)", so the web side never gets a first-run answer from here.
        /// </summary>
        public void isFirstRun(string callback)
        {
            webBrowser.ExecuteScriptAsync(callback + "(" + "false" + ")");
        }
        /// <summary>
        /// Always returns false no matter what setShowVITutorial stored; the setter only forwards
        /// the flag to the controller manager.
        /// </summary>
        public bool getShowVITutorial()
        {
            return false;
        }
        public void setShowVITutorial(bool ibShowVITutorial)
        {
            mMainAppForm.GetControllerManager().SetFirstRun(ibShowVITutorial);
        }
        /// <summary>
        /// Flips mPresentationModeOn, puts a localized label on the menu item and asks the
        /// workstation, when one is attached, to switch the editor status. In read-only mode it
        /// returns and nothing changes.
        /// </summary>
        public void togglePresentationMode()
        {
            if (mReadonlyMode)
            {
                
                return;
            }

            if (mPresentationModeOn == false)
            {
                // The buffer's capacity is passed as the maximum length the controller may write
                // for the localized text.
                StringBuilder str = new StringBuilder(255);
                this.controller.getLocaledString(1073782315, str, str.Capacity);
                this.mPresentationModeMenuItem.Text = str.ToString();
                // The window state is saved before presentation mode starts, so it can be restored
                // later.
                mLastWindowState = this.WindowState;

                // Request workstation to enter presentation mode
                mPresentationModeOn = true;
                mWSDossierApi?.SetDossierEditorStatus(DossierEditorStatus.PresentationMode);

                return;
            }

            // Reached only when presentation mode is already on, so this branch switches it off.
            StringBuilder text = new StringBuilder(255);
            this.controller.getLocaledString(1073782313, text, text.Capacity);
            this.mPresentationModeMenuItem.Text = text.ToString();

            // Request workstation to leave presentation mode
            mPresentationModeOn = false;
            mWSDossierApi?.SetDossierEditorStatus(DossierEditorStatus.Default);

            return;
        }
        
        // show workstation dossier window for current dataset
        public void show_dashboard_form()
        {
            if (this.InvokeRequired)  //Run on the UI thread.
            {
                ShowDashboardFormDelegate del = new ShowDashboardFormDelegate(show_dashboard_form);
                this.Invoke(del);
                return;
            }

            // A maximized window stays maximized; any other state, minimized included, is set to
            // Normal.
            if (this.WindowState != FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;  // Dont restore the window if it is maximized
            }

            if (!this.Visible)
            {
                this.Show();
            }
            this.BringToFront();
        }

        // show a sample
        public void show_sample_form(string ipath)
        {
            if (this.InvokeRequired)   //Run on the UI thread.
            {
                ShowSampleFormDelegate del = new ShowSampleFormDelegate(show_sample_form);
                this.Invoke(del, new object[] { ipath });
                return;
            }

            // The path is recorded before the open delegate runs, so the open call already sees it
            // as the current file.
            mFileName = ipath;


            if (this.WindowState != FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;  // Does-not restore the window if it is maximized
            }

            // Samples always open at a client area of 1366 by 768 pixels, whatever size the window
            // had before.
            this.ClientSize = new System.Drawing.Size(1366, 768);

            if (!this.Visible)
            {
                this.Show();
            }
            this.BringToFront();

            // This runs on the UI thread already, so Invoke calls the open-with-path delegate at
            // once with the main form, a null second argument and the sample path.
            this.Invoke(this.mOpenWithPathDelegate, new object[] { this.mMainAppForm, null, ipath });
        }

        public string getInstallPath()
        {
            return mMainAppForm.getInstallPath();
        }

        public void showLoadProgressDialog(string text, bool showCancel, bool keepOn)
        {

        }
        public void closeLoadProgressDialog(bool forceClose)
        {

        }
        public void deleteDirectory(string dirPath, bool recursively)
        {
            mMainAppForm.deleteDirectory(dirPath, recursively);
        }
        /// <summary>
        /// Returns an empty string for a null name. Otherwise it reads the dashboard binary from
        /// the controller and then releases the controller's copy; the string has already been
        /// taken when the release happens.
        /// </summary>
        public string getDashboardBinaryForWorkStation(string iDashboardName,bool iExportCredential)
        {
            if( iDashboardName  == null ) return "";
            string dashboardBinary = controller.GetDashboardBinary(iDashboardName, iExportCredential );
            controller.ReleaseDashboardBinary();
            return dashboardBinary;
        }
        /// <summary>
        /// Stages the binary in the controller and then sends a loadFromBinary request. It returns
        /// false for an empty binary or for an object type that is neither dashboard nor dataset.
        /// </summary>
        public bool doLoadFromBinary(string iDashboardBinary,int iObjectType,int iAction)
        {
            if(String.IsNullOrEmpty(iDashboardBinary)) return false;

            controller.SetBinaryToBeLoaded(iDashboardBinary);
            // Example: a dashboard insert when the pause mode is not all-the-way gives
            // {"taskId":"loadFromBinary","objType":"dashboard","insert":1, "resolveOnly":true,
            // "excludeData":true}.
            string request;
            if (iObjectType == (int)EnumObjectType.EnumObjectTypeDashboard)
                request = "{\"taskId\":\"loadFromBinary\",\"objType\":\"dashboard\"";
            else if (iObjectType == (int)EnumObjectType.EnumObjectTypeDataset)
                request = "{\"taskId\":\"loadFromBinary\",\"objType\":\"dataset\"";
            else
                return false;

            string strInsert = "";
            if (iAction == (int)EnumActionType.EnumActionTypeInsert)
                strInsert = ",\"insert\":1";
            // In any pause mode other than all-the-way, the request asks only for resolution and
            // leaves out the data.
            if( mPauseMode != (int) EnumDashboardWindowPauseMode.EnumDashboardWindowPauseModeAllTheWay )
                strInsert = strInsert + ", \"resolveOnly\":true, \"excludeData\":true";

            request += strInsert;
            request += "}";
            
            string jobdone = "evrelorApp.start";
            
            // Auto update in the page is turned on only when inserting with data left out, the
            // same condition that adds resolveOnly above.
            if (iAction == (int)EnumActionType.EnumActionTypeInsert && mPauseMode != (int) EnumDashboardWindowPauseMode.EnumDashboardWindowPauseModeAllTheWay )
            {
                // enable auto update
                this.webBrowser.ExecuteScriptAsync("evrelorApp.enableUpdate=true");
            }

            // The page entry point evrelorApp.start is named as the job to run once the controller
            // has handled the request.
            controller.hProcessRequest("loadFromBinary", "loadFromBinary", request, jobdone, false);

            return true;
        }
        /// <summary>
        /// A dashboard counts as active only if a controller exists and it has applied at least one
        /// XML command.
        /// </summary>
        public bool hasActiveDashboard()
        {
            if( controller != null && controller.GetAppliedXMLCmdListCount() > 0 )
                return true;
            return false;
        }
        /// <summary>
        /// Copies the controller's presentation flag. When the flag is on, it clears
        /// mPresentationModeOn so that togglePresentationMode takes its switch-on branch, and it
        /// also tells the page to toggle presentation mode.
        /// </summary>
        public void readEvrelorPresentation()
        {
            bool isPmodeOn = controller.getPmod();

            mPresentationModeOn = isPmodeOn;

            if (isPmodeOn)
            {
                mPresentationModeOn = false;
                this.webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"togglePresentationMode\")");
                this.togglePresentationMode();
            }
        }
        /// <summary>
        /// Starts a new export task and renders its first page. With a null nodeKey, mPanelIndex -1
        /// and mPanelCount 0 make the test "index == count - 1" true (-1 == -1), so the first
        /// submit moves from layout -1 to layout 0.
        /// </summary>
        public int shouldExportToPDF(String nodeKey, String filePath)
        {
            // Each export takes the next number from the counter, and the number also names its
            // temporary subfolder.
            int taskId = mPDFExportTaskCounter;
            mPDFExportTaskCounter++;
            mPDFExportTask.mTaskId = taskId;
            mPDFExportTask.mLayoutIndex = -1;
            mPDFExportTask.mLayoutKey = "";
            mPDFExportTask.mLayoutCount = 0;
            mPDFExportTask.mPanelIndex = -1;
            mPDFExportTask.mPanelKey = "";
            mPDFExportTask.mPanelCount = 0;

            // The layout and panel shown before export are kept so that hDidExportToPDF can go
            // back to them after the last page.
            StringBuilder originalLayoutKey = new StringBuilder(255);
            controller.getCurrentLayoutKey(originalLayoutKey);
            mPDFExportTask.mOriginalLayoutKey = originalLayoutKey;
            StringBuilder originalPanelKey = new StringBuilder(255);
            controller.getCurrentVizPanelKey(originalPanelKey);
            mPDFExportTask.mOriginalPanelKey = originalPanelKey;
            

            // Example: temp folder T and task 3 give T\3, which is where hwillExportToPDF writes
            // the page files 0.pdf, 1.pdf and so on.
            mPDFExportTask.mExportTmpFolder = System.IO.Path.Combine(this.mPDFTempFolder, Convert.ToString(taskId));
            mPDFExportTask.mFilePath = filePath;
            mPDFExportTask.mvPages = new List<PDFExportPage>();

            // With no print running, isPrintPDFFinished reports true until the first page is
            // printed.
            this.mPrintPDFTask = null;

            return this.submitExportNextPDFPageTask(nodeKey, true);
        }
        /// <summary>
        /// Moves to the next page when nodeKey is null, then sends the current document JSON and
        /// the export options to the PDF browser, which renders the page. Returns a negative
        /// failure code when no layout or panel is left, and returns 0 otherwise. It also returns 0
        /// without doing anything when there is no controller or no active task.
        /// </summary>
        public int submitExportNextPDFPageTask(String nodeKey, bool firstEnter )
        {
            if( controller != null && mPDFExportTask.mTaskId != -1 )
            { 
                // A non-null nodeKey skips navigation and renders whatever layout and panel is
                // current for that node.
                if( nodeKey == null )
                { 
                    PDFExportTask task = mPDFExportTask;
                    // Once the last panel of a layout has been exported, or on the first call of a
                    // task, the export moves on to the next layout and starts again at its first
                    // panel.
                    if ( task.mPanelIndex == task.mPanelCount - 1 )
                    {
                        task.mLayoutIndex++;

                        string[] layouts;
                        StringBuilder layoutKeys = new StringBuilder(4096);
                        // With the all range, every layout key comes from the controller as a
                        // comma-separated list. Otherwise only the original layout is exported, so
                        // index 1 already runs past the end.
                        if (this.mPDFExportOptions.mRange == (int)EnumDashboardWindowExportPDFRange.EnumDashboardWindowExportPDFRangeAll )
                        {
                            controller.getLayoutKeys(layoutKeys);
                            layouts = layoutKeys.ToString().Split(',');
                        }
                        else
                        {
                            layouts = new String[1] { this.mPDFExportTask.mOriginalLayoutKey.ToString() };
                        }
                        // Running past the last layout returns the negative failure code and ends
                        // the sequence.
                        if (task.mLayoutIndex >= layouts.Length)
                        {
                            return unchecked((int)0x80004005);
                        }
                        task.mLayoutCount = layouts.Length;

                        task.mLayoutKey = layouts[task.mLayoutIndex];
                        controller.goToLayout(task.mLayoutKey);

                        string[] panels;
                        // With the current range only the panel now shown is exported; otherwise
                        // every panel of the layout, for example "p1,p2" gives two pages.
                        if (this.mPDFExportOptions.mRange == (int)EnumDashboardWindowExportPDFRange.EnumDashboardWindowExportPDFRangeCurrent )
                        {
                            StringBuilder panelKeyStr = new StringBuilder(100);
                            controller.getCurrentVizPanelKey(panelKeyStr);
                            panels = new String[1] { panelKeyStr.ToString()};
                        }
                        else
                        {
                            StringBuilder panelKeys = new StringBuilder(4096);
                            controller.getVizPanelKeysForCurrentLayout(panelKeys);
                            panels = panelKeys.ToString().Split(',');
                        }

                        if (panels.Length == 0)
                        {
                            return unchecked((int)0x80004005);
                        }

                        task.mPanelIndex = 0;
                        task.mPanelKey = panels[0];
                        task.mPanelCount = panels.Length;
                        controller.goToVizPanel(task.mPanelKey);
                    }
                    else
                    {
                        // Within the same layout the panel list is read again, and the index moves
                        // forward only while it still names a panel.
                        StringBuilder panelKeys = new StringBuilder(4096);
                        controller.getVizPanelKeysForCurrentLayout(panelKeys);
                        string[] panels = panelKeys.ToString().Split(',');
                        int numOfPanel = panels.Length;

                        if (numOfPanel != 0)
                        {
                            task = this.mPDFExportTask;
                            int panelIndex = task.mPanelIndex;
                            // The next index must name a panel; past the last one there is none.
                            if (panelIndex + 1 < numOfPanel)
                            {
                                task.mPanelIndex = panelIndex + 1;
                                mPDFExportTask.mPanelKey = panels[mPDFExportTask.mPanelIndex];
                                controller.goToVizPanel(mPDFExportTask.mPanelKey);
                            }
                            else
                            {
                                return unchecked((int)0x80004005);
                            }
                        }
                        else
                        {
                            return unchecked((int)0x80004005);
                        }
                    }
                }

                // A positive mFilterSummary option asks the controller for JSON that holds only
                // the filter summary.
                bool onlyFilterSummary = this.mPDFExportOptions.mFilterSummary > 0;
                // The buffer is sized to the length the controller reports plus one before the
                // JSON is generated into it.
                StringBuilder docJSON = new StringBuilder(controller.getDocJsonLength(false, nodeKey, onlyFilterSummary) + 1);
                controller.generateDocumentJSON(docJSON);

                PDFExportTask exportTask = mPDFExportTask;
                int filterMode;
                // The last panel of a layout gets the Last filter-summary mode and every other
                // panel gets Normal.
                if (exportTask.mPanelIndex + 1 == exportTask.mPanelCount)
                    filterMode = (int)EnumFilterSummaryMode.EnumFilterSummaryModeLast;
                else 
                    filterMode = (int)EnumFilterSummaryMode.EnumFilterSummaryModeNormal;
                // The bitwise AND passes a mode on only when the user's option has that mode's bit
                // set; otherwise 0 is sent.
                int actualFilterMode = mPDFExportOptions.mFilterSummary & filterMode;
                this.webBrowserPDF.ExecuteScriptAsync("window.ExportConfig.filterSummaryMode = " + actualFilterMode);
                String jobSentToJS = "evrelorApp.start(" + docJSON + ")";
                this.webBrowserPDF.ExecuteScriptAsync(jobSentToJS);

                PDFExportOptions exportOption = mPDFExportOptions;
                // Each bool option is written as a lowercase JSON literal, because the text goes
                // straight into a script call.
                string gridHorizontalPagination = "false";
                if (exportOption.mGridHorizontalPagination == true)
                {
                    gridHorizontalPagination = "true";
                }
                string addHeader = "false";
                if (exportOption.mAddHeader == true)
                {
                    addHeader = "true";
                }
                string smartOrientation = "false";
                if (exportOption.mSmartOrientation == true)
                {
                    smartOrientation = "true";
                }
                string exportDetails = "false";
                if (exportOption.mExportDetails == true)
                {
                    exportDetails = "true";
                }
                string exportOverview = "false";
                if (exportOption.mExportOverview == true)
                {
                    exportOverview = "true";
                }

                // Parse all provided PDF option to JS function start()
                string configStr =
                      "\"isClientRequest\":true"
                     + ",\"exportOverview\":" + exportOverview
                     + ",\"exportDetails\":" + exportDetails
                     + ",\"smartOrientation\":" + smartOrientation
                     + ",\"addHeader\":" + addHeader
                     + ",\"renderingTimeout\":" + Convert.ToString(this.mPDFExportOptions.mRenderingTimeout)
                     + ",\"enableHorizontalPagination\":" + gridHorizontalPagination
                     + ",\"repeatGridHeader\":" + Convert.ToString(exportOption.mGridRepeatHeader);
                // The controller is told an export is in progress before the page exporter starts,
                // and hDidExportToPDF clears the flag after the last page.
                this.controller.setExportToPDF(true);
                this.webBrowserPDF.ExecuteScriptAsync("window.VIPageExporter.start({" + configStr+"})");
            }
            return 0;
        }
        /// <summary>
        /// Prints the page now shown in the PDF browser to the next numbered file in the task's
        /// temp folder and records it for merging. Returns a negative failure code when no export
        /// task is active.
        /// </summary>
        public int hwillExportToPDF( int taskId, String nodeKey )
        {
            PDFExportTask task = this.mPDFExportTask;
            if (task.mTaskId == -1 )
            {
                return unchecked((int)0x80004005);
            }
            String tmpDir = task.mExportTmpFolder;
            if ( !System.IO.Directory.Exists(tmpDir))
            {
                System.IO.Directory.CreateDirectory(tmpDir);
            }
            List<PDFExportPage> pages = this.mPDFExportTask.mvPages;
            int pageSize;
            if ( pages != null)
            {
                pageSize = pages.Count;
            }
            else
            {
                pageSize = 0;
            }
            // The file name is the number of pages recorded so far, so the first page is 0.pdf and
            // the second is 1.pdf.
            String pagePath = System.IO.Path.Combine(tmpDir, Convert.ToString(pageSize) + ".pdf");

            PdfPrintSettings setting = new PdfPrintSettings();
            setting.BackgroundsEnabled = true;
            setting.MarginType = CefPdfPrintMarginType.Custom;
            // Paper size in inches is turned into micrometres (25400 per inch), so an 8.27 inch
            // height becomes 210058.
            setting.PageHeight = (int)(this.mPDFExportOptions.mHeight * 25400);
            setting.PageWidth = (int)(this.mPDFExportOptions.mWidth * 25400);
            //unit inch to point
            setting.MarginTop = mPDFExportMargins.top * 72;
            setting.MarginBottom = mPDFExportMargins.bottom * 72;
            setting.MarginLeft = mPDFExportMargins.left * 72;
            setting.MarginRight = mPDFExportMargins.right * 72;

            // The print runs asynchronously; isPrintPDFFinished polls this task. The page is
            // recorded below before the file exists, which is why the merge checks that each file
            // is there.
            this.mPrintPDFTask = this.webBrowserPDF.PrintToPdfAsync(pagePath, setting);

            PDFExportPage page = new PDFExportPage();
            page.mPagePath = pagePath;
            page.mNodeKey = nodeKey;
            page.mLocalIndex = -1;

            this.mPDFExportTask.mvPages.Add(page);

            return 0;
        }
        /// <summary>
        /// Called after each page is done. Before the last layout and panel it asks for the next
        /// page and returns 0. After the last one it restores the view, merges every page file with
        /// Datalogics PDFL, applies the optional password, saves to the chosen path and clears the
        /// temp files.
        /// </summary>
        public int hDidExportToPDF()
        {
            PDFExportTask task = mPDFExportTask;
            // Export is finished only when both the layout index and the panel index have reached
            // their last values.
            if (task.mLayoutIndex != task.mLayoutCount - 1 || task.mPanelIndex != task.mPanelCount - 1)
            {
                this.submitExportNextPDFPageTask(null, false);
            }
            else
            {
                this.controller.setExportToPDF(false);

                if(controller != null)
                {
                    PDFExportTask exportTask = this.mPDFExportTask;
                    // Navigation happens only when the export left the original layout or panel,
                    // so the user comes back to the view they started from.
                    if (exportTask.mOriginalLayoutKey.ToString() != exportTask.mLayoutKey)
                    {
                        this.controller.goToLayout(this.mPDFExportTask.mOriginalLayoutKey.ToString());
                    }

                    exportTask = this.mPDFExportTask;
                    if (exportTask.mOriginalPanelKey.ToString() != exportTask.mPanelKey)
                    {
                        this.controller.goToVizPanel(this.mPDFExportTask.mOriginalPanelKey.ToString());
                    }
                }

                // If the document was unmodified before export, the page navigation during export
                // does not leave it marked as modified.
                if (!this.mPDFExportTask.mbDocModifiedBeforeExport)
                {
                    this.controller.resetDocStatusToUnModified();
                }

                // The library is created before any Document, because PDFL documents are opened
                // and built inside an initialized library.
                Datalogics.PDFL.Library pdfLibrary = new Library();

                Document newPdfDoc = new Document();
                int pageCount = this.mPDFExportTask.mvPages.Count;
                int mergeIndex = 0;
                // Pages are merged in the order they were printed. A missing file or a failed
                // merge closes the wait dialog and returns a failure code at once.
                foreach (PDFExportPage page in mPDFExportTask.mvPages)
                {
                    if (!System.IO.File.Exists(page.mPagePath))
                    {
                        this.closeJSLoadProgressDialog();
                        return unchecked((int)0x80004005);
                    }
                    mergeIndex++;

                    try
                    {
                        using (Document srcDoc = new Datalogics.PDFL.Document(page.mPagePath))
                        {
                            // mergeIndex is 1-based, so the first page goes in as 1 of pageCount.
                            int ret = hMergePDF(page, mergeIndex, pageCount, srcDoc, newPdfDoc);
                            if (ret < 0)
                            {
                                this.closeJSLoadProgressDialog();
                                return ret;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.closeJSLoadProgressDialog();
                        return unchecked((int)0x80004005);
                    }
                }
                using (pdfLibrary)
                using (newPdfDoc)
                {
                    try
                    {
                        // A non-empty password secures the merged file with all permissions before
                        // it is saved.
                        if (this.mPDFExportOptions.mPdfpwd != "")
                        {
                            newPdfDoc.Secure(PermissionFlags.All, null, this.mPDFExportOptions.mPdfpwd);
                        }
                        // The file is saved in full and linearized to the path chosen in the save
                        // dialog.
                        newPdfDoc.Save(SaveFlags.Full | SaveFlags.Linearized, mPDFExportTask.mFilePath);
                        this.closeJSLoadProgressDialog();
                        this.ShowSaveSuccessDialog();
                    }
                    catch (Exception e)
                    {
                        this.closeJSLoadProgressDialog();
                        return unchecked((int)0x80004005);
                    }
                    finally
                    {
                        // The temporary folder is cleared whether the save succeeds or fails.
                        clearTempFolder();
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Deletes the whole PDF temp folder, with the subfolders of every task in it, whenever the
        /// current task has a folder set. Any error is swallowed.
        /// </summary>
        public void clearTempFolder()
        {
            try
            {
                if (mPDFExportTask.mExportTmpFolder != null)
                {
                    Directory.Delete(mPDFTempFolder, true);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// In live workstation mode it returns only "acg/write:true" or "acg/write:false", taken
        /// from the write-commit bit of the workstation ACG. Otherwise it returns the controller's
        /// feature flag string.
        /// </summary>
        public string getFeatures()
        {
            if ( mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive )
            {
                String acg = (mWSDossierApi.GetACG() & (int) EMPTargetACG.MPTACG.ACG_WRITE_COMMIT)
                                != 0 ? "true":"false";
                return String.Format("acg/write:{0}", acg);
            }
            StringBuilder featureFlags = new StringBuilder(5000);
            this.controller.GetFeatureFlags(featureFlags);
            return featureFlags.ToString();
        }

        //Export to PDF handler
        public void ExportToPDF(string pdfOptions)
        {
            // Options are parsed and the export browser is sized before the dialog opens, so
            // rendering uses the new paper size.
            hParsePDFSettings(pdfOptions);
            hSetExportBrowserWindowSize();
            SaveFileDialog dialog = new SaveFileDialog();
            StringBuilder str = new StringBuilder(4096);
            // The suggested file name is the document name read from the controller, with .pdf
            // added.
            this.controller.GetStringByType(3, str, str.Capacity);
            String documentName = str.ToString();
            dialog.Filter = "PDF files (*.pdf)|*.pdf";
            dialog.FilterIndex = 0x2;
            dialog.RestoreDirectory = true;
            dialog.FileName = documentName + ".pdf";
            str.Clear();
            // The last PDF folder remembered by the controller becomes the dialog's starting
            // folder when it is not empty.
            this.controller.GetPDFPath(str, str.Capacity);
            string history_path = str.ToString();
            if (!String.IsNullOrEmpty(history_path))
            {
                dialog.InitialDirectory = history_path;
            }
            if (dialog.ShowDialog() == DialogResult.OK && !String.IsNullOrEmpty(dialog.FileName))
            {
                // The wait dialog opened here is closed by hDidExportToPDF or its error paths. It
                // is closed here only when the first page cannot be started.
                this.showJSLoadProcessDialog();
                if (shouldExportToPDF(this.mPDFExportOptions.mPDFExportVINode, dialog.FileName) < 0)
                {
                    this.closeJSLoadProgressDialog();
                }
            }
        }
        /// <summary>
        /// Gives the PDF browser's size in pixels as JSON, for example {"width":1100,
        /// "height":850}.
        /// </summary>
        public String getPDFPageContentSize()
        {
            string pdfFrameSize = "{\"width\":";
            pdfFrameSize += Convert.ToString(this.webBrowserPDF.Width);
            pdfFrameSize += ", \"height\":";
            pdfFrameSize += Convert.ToString(this.webBrowserPDF.Height);
            pdfFrameSize += "}";
            return pdfFrameSize;
        }

        // Read the delay time from the tools config, the default delay time is 0.
        public int readHtmlDelayFromFile()
        {
            // WS_config.txt is read from the folder of the running assembly. The first line whose
            // first space-separated token is OPT_HTML_CONTAINER_RENDERTIME decides the value.
            string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.IO.Path.DirectorySeparatorChar;
            string filepath = dir + "WS_config.txt";
            int htmlDelayTime = 0;
            if (System.IO.File.Exists(filepath))
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(filepath);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string textLine = lines[i];
                        string[] valuePair = textLine.Split(' ');

                        if (valuePair.Length > 1)
                        {
                            if (valuePair[0] == "OPT_HTML_CONTAINER_RENDERTIME")
                            {
                                // Example: "OPT_HTML_CONTAINER_RENDERTIME 500" returns 500. Text
                                // that does not parse returns 0, because TryParse sets its output
                                // to zero on failure.
                                Int32.TryParse(valuePair[1], out htmlDelayTime);
                                return htmlDelayTime;
                            }
                        }
                    }
                }
                catch(Exception e)
                { }

            }
            return 0;
        }
        /// <summary>
        /// Any value other than exactly "Portrait" means landscape. The page size and browser size
        /// change only when the requested orientation differs from the current one.
        /// </summary>
        public void flipPDFPageOrientation(string orientation)
        {
            bool isLandscape = !orientation.Equals("Portrait");

            int isCurrentLandscape;
            // The browser counts as portrait only when it is narrower than it is tall; a square
            // counts as landscape.
            isCurrentLandscape = this.webBrowserPDF.Width < this.webBrowserPDF.Height
               ? 0 : 1;
            if ((isLandscape ? 1 : 0) != isCurrentLandscape)
            {
                this.setPageSizeByOrientation(isLandscape);
                this.hSetExportBrowserWindowSize();
            }
        }
        /// <summary>
        /// Reports finished when no print has been started or the print task has reached a final
        /// state, which includes cancelled and faulted.
        /// </summary>
        public bool isPrintPDFFinished()
        {
            if (this.mPrintPDFTask == null) 
                return true;

            if (this.mPrintPDFTask.Status != TaskStatus.Canceled && this.mPrintPDFTask.Status != TaskStatus.Faulted && this.mPrintPDFTask.Status != TaskStatus.RanToCompletion)
                return false;

            return true;
        }

        /// <summary>
        /// Picks margins in inches from the paper size; each limit includes its own value. Example:
        /// A4 landscape, 8.27 high and 11.69 wide, gets 0.25 at top and bottom and 0.4 at left and
        /// right.
        /// </summary>
        public void setPDFMarginsByPaperSize(double heightInch, double widthInch)
        {
            double verticalMargin;
            if (heightInch <= 6)
            {
                verticalMargin = 0.15;
            }
            else if (heightInch <= 10)
            {
                verticalMargin = 0.25;
            }
            else
            {
                verticalMargin = 0.3;
            }
            
            double horizontalMargin;
            if (widthInch <= 10)
            {
                horizontalMargin = 0.3;
            }
            else if (widthInch <= 13)
            {
                horizontalMargin = 0.4;
            }
            else
            {
                horizontalMargin = 0.5;
            }

            mPDFExportMargins.top = verticalMargin;
            mPDFExportMargins.bottom = verticalMargin;
            mPDFExportMargins.left = horizontalMargin;
            mPDFExportMargins.right = horizontalMargin;
        }

        /// <summary>
        /// Shows or hides both the page's wait overlay and the workstation busy state; any
        /// exception is written to the log with this method's name.
        /// </summary>
        public virtual void ShowBusy(bool isBusy)
        {
            try
            {
                if (isBusy)
                {
                    this.showJSLoadProcessDialog();
                }
                else
                {
                    this.closeJSLoadProgressDialog();
                }
            }
            catch (Exception ex)
            {
                ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), ex.Message);
            }
        }
        /// <summary>
        /// Shows the wait overlay in the main page and, when a workstation is attached, marks it
        /// busy; closeJSLoadProgressDialog undoes both.
        /// </summary>
        public void showJSLoadProcessDialog()
        {
            this.webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"showWait\")");
            
            IWorkstationDossierApi api = this.mWSDossierApi;
            if (api != null)
                api.ShowBusy(true);


        }
        public void closeJSLoadProgressDialog()
        {
            this.webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"hideWait\")");
            
            IWorkstationDossierApi api = this.mWSDossierApi;
            if (api != null)
                api.ShowBusy(false);

        }
        /// <summary>
        /// Public entry point for option parsing; it has the same effect as the parse step that
        /// ExportToPDF runs first.
        /// </summary>
        public void ParsePDFSettings(string pdfOptions)
        {
            hParsePDFSettings(pdfOptions);
        }

        //Return true if the webBrowser and webBrowserPDF Initialized, else return false;
        public bool IsBrowserInitialized()
        {
            // True only when both the main browser and the PDF browser are ready.
            return this.webBrowser.IsBrowserInitialized && this.webBrowserPDF.IsBrowserInitialized;
        }

        /// <summary>
        /// Loads a sample file from a relative path and exports it to Result.pdf with fixed A4
        /// landscape options and no node key. A load error ends the run before any export.
        /// </summary>
        public void PDFExport_SubSystemTest()
        {
            if (this.InvokeRequired)  //Run on the UI thread.
            {
                PDFExport_TestDelegate del = new PDFExport_TestDelegate(PDFExport_SubSystemTest);
                this.Invoke(del);
                return;
            }
            ControllerProxy controller = this.GetController();
            if (controller != null)
            {
                //Init the ControllerInstance
                String filename = "OneTierControllerTestCases\\" + "Airline_Flight_Analysis_SubTest.evrelor";
                controller.SetEVRELORPath(System.IO.Path.GetDirectoryName(filename));
                try {
                    //Load From EVRELOR file
                    String location = "evrelorApp.start";
                    // Backslashes in the path are doubled so that the path stays valid inside the
                    // JSON string.
                    String request = "{\"taskId\":\"loadFromEVRELOR\"," + "\"fp\":\"" + filename.Replace("\\", "\\\\") + "\"}";
                    String process = "load";
                    controller.hProcessRequest(process, process, request, location, false);
                }
                catch(Exception e)
                {
                    return;
                }

                // The export starts after a fixed five-second wait; nothing here checks whether
                // loading has finished.
                Thread.Sleep(5000);

                ParsePDFSettings("{\"range\":0,\"overviewViz\":3,\"htmlDelayTime\":0,\t\"paperHeight\":\"8.27\",\"paperWidth\":\"11.69\",\"pageOrientation\":1,\t\"mode\":0,\"enableHeader\":1,\"enableFooter\":0}");
                String fileName = "OneTierControllerTestCases\\" + "Result.pdf";
                shouldExportToPDF(null, fileName);
            }
        }

        /// <summary>
        /// Takes this window out of the main form's window list. When it was the last window, it
        /// disposes the window and exits the application.
        /// </summary>
        public void ExitApp()
        {
            if(this.InvokeRequired)  //Run on the UI thread.
            {
                PDFExport_TestDelegate del = new PDFExport_TestDelegate(ExitApp);
                this.Invoke(del);
                return;
            }

            // The welcome window is closed only when this is the only dashboard window left.
            if(mMainAppForm.mvDashboardWindow.Count == 1 && this.checkWelcomeWindow())
            {
                this.closeWelcomeForm();
            }

            if (this.mMainAppForm != null)
            {
                if (this.mMainAppForm.mCurrentDashboardWindow == this)
                {
                    this.mMainAppForm.mCurrentDashboardWindow = null;
                }
                // A window that is no longer in the list is no longer current, so the reference to
                // it is cleared first.
                this.mMainAppForm.mvDashboardWindow.Remove(this);

                if (this.mMainAppForm.mvDashboardWindow.Count == 0)
                {
                    if (this != null)
                    {
                        this.Dispose();
                    }
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Starts a new thread for ThreadEnsureControllerAndShow, so the caller returns without
        /// waiting. By default the thread is a foreground thread, so it keeps the process running
        /// until it ends.
        /// </summary>
        public void EnsureControllerAndShow()
        {
            Thread thread = new Thread(new ThreadStart(ThreadEnsureControllerAndShow));
            thread.Start();
        }

        /// <summary>
        /// Bring UI window to top and show
        /// </summary>
        /// <param name="ibShowWindow">True: show dashboard window </param>
        public void EnsureControllerAndVisible(bool ibShowWindow)
        {
            // The show flag is boxed and handed to the thread's start method as its single
            // argument.
            Thread thread = new Thread(new ParameterizedThreadStart(ThreadEnsureControllerAndVisible));
            thread.Start(ibShowWindow);
        }

        /// <summary>
        /// Thread wrap for waiting controller ready if needed
        /// </summary>
        public void AsyncWaitAndShow()
        {
            // Starts ThreadAsyncWaitAndShow on a new thread, so any wait for the controller
            // happens away from the caller's thread.
            Thread thread = new Thread(new ThreadStart(ThreadAsyncWaitAndShow));
            thread.Start();
        }

    }
}
