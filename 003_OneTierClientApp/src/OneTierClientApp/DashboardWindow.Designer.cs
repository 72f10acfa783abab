using System;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;

using Workstation_Integration;

using CefSharp;
using CefSharp.WinForms;

namespace OneTierClientApp
{
    public partial class DashboardWindow : Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {
        private void InitializeComponent()
        {
            {
                if (mWSDossierApi != null)
                {
                    mIsDeveloperMode = mWSDossierApi.IsDeveloperMode();
                }
                if (mWorkstationDatasetApi != null)
                {
                    mIsDeveloperMode = mWorkstationDatasetApi.IsDeveloperMode();
                }
            }

            ResourceManager resources = new ResourceManager("OneTierDashboardWindow.MainAppForm", Assembly.GetExecutingAssembly());

            this.WindowState = FormWindowState.Normal;

            string fullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string startUpURL ;

            if ( mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowDataImport )
                startUpURL = @"file:///" + fullPath + "/code/html/di-index.html";
            else if ( mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstation || mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
                startUpURL = @"file:///" + fullPath + "/code/html/workstation-index.html";
            else
                startUpURL = @"file:///" + fullPath + "/code/html/index.html";

            string pdfExportIndex = @"file:///" + fullPath + "/code/html/PDFExportIndex.html";
            pdfExportIndex = pdfExportIndex.Replace("\\", "/");
            
            var browserSettings = new BrowserSettings
            {
                FileAccessFromFileUrls = CefState.Enabled,
            };

            if ( mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowDataImport )
            {
                browserSettings.UniversalAccessFromFileUrls = CefState.Enabled;
            }

            if ( mWindowMode != EnumDashboardWindowMode.EnumDashboardWindowVisBuilder )
            {
                webBrowser = new ChromiumWebBrowser(startUpURL);
            }
            else
            {
                string path = getVisBuilderHtmlPath();
                if ( path == null )
                {
                    webBrowser = new ChromiumWebBrowser(startUpURL);
                    webBrowser.ExecuteScriptAsyncWhenPageLoaded("alert(\"" + "Desktop failed to load Vis Builder. Please check the _VisBuilder folder in plugins" + "\")");
                }
                else
                    webBrowser = new ChromiumWebBrowser(path);
            }

            webBrowser.BrowserSettings = browserSettings;

            webBrowser.FrameLoadEnd += webView_FrameLoadEnd;
            webBrowser.FrameLoadStart += webView_FrameLoadStart ;

            KeyboardHandler keyHandler = new KeyboardHandler(this);
            webBrowser.KeyboardHandler = keyHandler;

            MenuHandler menuHandler = new MenuHandler();
            webBrowser.MenuHandler = menuHandler;

            webBrowserPDF = new ChromiumWebBrowser(pdfExportIndex);

            var pdfBrowserSettings = new BrowserSettings
            {
                FileAccessFromFileUrls = CefState.Enabled,
            };

            webBrowserPDF.BrowserSettings = pdfBrowserSettings;

            this.SuspendLayout();

            // 
            // webBrowser
            // 
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Location = new Point(0, 0);
            webBrowser.Name = "Main Web Browser";
            webBrowser.Size = new Size(1386, 800);
            webBrowser.TabIndex = 0;

            webBrowserPDF.Dock = DockStyle.None;
            webBrowserPDF.Location = new Point(0, 0);
            webBrowserPDF.Name = "PDF export web browser";
            webBrowserPDF.Size = new Size(320, 240);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1386, 800);

            Controls.Add(webBrowser);
            
            if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowDataImport)
            {
                MinimumSize = new Size(944, 400);

                Rectangle workingRectangle = Screen.PrimaryScreen.WorkingArea;
                ClientSize = new Size((int)(workingRectangle.Width * 0.8), (int)(workingRectangle.Height * 0.8));
                Location = new Point((int)(workingRectangle.Width * 0.2 * 0.5), (int)(workingRectangle.Height * 0.2 * 0.5));
            }
            else
            {
                MinimumSize = new Size(944, 630);
            }

            Controls.Add(webBrowserPDF);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "CallaVia Desktop";
            Text = "CallaVia Desktop";

            Load += new EventHandler(this.DashboardWindow_Load);
            ResumeLayout(false);
        }

        private void ReInitializeComponent()
        {
            // Get the full path of the assembly  
            string fullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string startUpURL = @"file:///" + fullPath + "\\code\\html\\workstation-index.html";
            webBrowser.Load(startUpURL);
        }

        private void updateMenu_Click(object sender, EventArgs e)
        {
            if (controller != null && sender != null)
            {
                MenuItem updatedMenu =  (MenuItem)sender;
                if (updatedMenu.Index == 2)
                {
                    controller.UpdateViewMenu();
                }
                else if (updatedMenu.Index == 3)
                {
                    controller.UpdateStyleMenu();
                }
            }
        }

        private void newDocMenuItem_Click(object sender, EventArgs e)
        {
            launchNewWindow(null);
        }

        private void saveEvrelorMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"dSave\")");
        }

        private void saveAsEvrelorMenuItem_Click(object sender, EventArgs e)
        {
            mDossierChangedBeforeSave = IsDossierChanged();
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"save\")");
        }


        void hSave(String iFilePath)
        {
            if (iFilePath == null)
                return;
           
           String callback = "";
           String bufferType;

           String json = "{\"taskId\":\"saveToEVRELOR\"," + "\"fp\":\"" + iFilePath.Replace("\\", "\\\\") + "\"}";
           bufferType = "saveToEVRELOR";
           controller.hProcessRequest(bufferType, bufferType, json, callback, false);         
        }


        private void loadEvrelorMenuItem_Click(object sender, EventArgs e)
        {
            controller.SetIsImportingDashboard(false);

            if (controller.GetAppliedXMLCmdListCount() != 0)  // Some dashboard is opened
            {
                doLoadEvrelorFile(true);
            }
            else
            {
                doLoadEvrelorFile(false);
                webBrowser.ExecuteScriptAsync("evrelorApp.logGA({\"evt\":\"Dashboard\",\"action\":\"Open\",\"label\":\"Blank\"})");
            }
        }


        private void importDashboardItem_Click(object sender, EventArgs e)
        {
            controller.SetIsImportingDashboard(true);
            doLoadEvrelorFile(false);
            webBrowser.ExecuteScriptAsync("evrelorApp.logGA({\"evt\":\"Dashboard\",\"action\":\"Import\",\"label\":\"Blank\"})");
        }

        private void doLoadEvrelorFile(bool inNewInstance)
        {
            OpenFileDialog loadFileDialog = new OpenFileDialog();

            loadFileDialog.DefaultExt = "*.";
            loadFileDialog.Filter = "CallaVia Files (*.evrelor)|*.evrelor";
            loadFileDialog.FilterIndex = 2;
            loadFileDialog.RestoreDirectory = true;

            StringBuilder nsb = new StringBuilder(4096);

            controller.getLocaledString(1073782283, nsb, nsb.Capacity);
     
            loadFileDialog.Title = nsb.ToString();

            controller.GetEVRELORPath(nsb, nsb.Capacity);

            string initializePath = nsb.ToString();
            if ( !string.IsNullOrEmpty(initializePath))
            { 
                loadFileDialog.InitialDirectory = initializePath;
            }

            showJSLoadProcessDialog();

            if (loadFileDialog.ShowDialog(mLoadingDataWindow) == System.Windows.Forms.DialogResult.OK)
            {
                if ( !string.IsNullOrEmpty(loadFileDialog.FileName))
                {
                    if ( inNewInstance )    // if we have any document loaded, we will always launch another instance
                    {
                        launchNewWindow(loadFileDialog.FileName);
                    }
                    else
                    {
                        controller.SetEVRELORPath(Path.GetDirectoryName(loadFileDialog.FileName));

                        try
                        {
                            string callback = "evrelorApp.start";
                            string json = "{\"taskId\":\"loadFromEVRELOR\"," + "\"fp\":\"" + loadFileDialog.FileName.Replace("\\", "\\\\") + "\"}";
                            string bufferType = "load";
                            controller.hProcessRequest(bufferType, bufferType, json, callback, false);
                        }
                        catch (Exception fileException)
                        {
                            if (fileException != null)
                            {
                                StringBuilder lsb = new StringBuilder(1024);
                                controller.getLocaledString(1073784826, lsb, lsb.Capacity);
                                string title = lsb.ToString();
                                string message = fileException.Message;
                                MessageBox.Show(message, title, MessageBoxButtons.OK);
                            }
                        }

                    }
                }
            }

            closeJSLoadProgressDialog();
            readEvrelorPresentation();
        }

        // Fire off a new instance of the host process.
        void launchNewWindow(String iFilePath)
        {
            mMainAppForm.LaunchNewWindow(iFilePath, EnumDashboardWindowMode.EnumDashboardWindowReserved);
        }

        void launchNewVisBuilderWindow()
        {
            mMainAppForm.LaunchNewWindow(null, EnumDashboardWindowMode.EnumDashboardWindowVisBuilder);
        }

        void loadEvrelorWithPath_Click(object sender, System.EventArgs e, string iPath)
        {
            if (string.IsNullOrEmpty(iPath))
                return;
            //always prompt for saving when dossier was applied with any change
            {
                if (saveDocumentPrompt() == DialogResult.Cancel)
                    return;
            }
            controller.SetIsImportingDashboard(false);
            this.BringToFront();

            iPath = iPath.Replace('/', Path.DirectorySeparatorChar);
            controller.SetEVRELORPath(Path.GetDirectoryName(iPath));

            try
            {
                string callback = "evrelorApp.start";
                string json = "{\"taskId\":\"loadFromEVRELOR\"," + "\"fp\":\"" + iPath.Replace("\\", "\\\\") + "\"}";
                string bufferType = "load";

                controller.hProcessRequest(bufferType, bufferType, json, callback, false);
            }
            catch (Exception fileException)
            {
                if (fileException != null)
                {
                    StringBuilder lsb = new StringBuilder(1024);
                    controller.getLocaledString(1073784826, lsb, lsb.Capacity);
                    string title = lsb.ToString();                    
                    string message = fileException.Message;
                    MessageBox.Show(message, title, MessageBoxButtons.OK);
                }
            }

            closeJSLoadProgressDialog();

            if (!Visible)
                Show();
        }


        private void aboutItem_Click(object sender, EventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow(controller);

            aboutWindow.runCUDelegate += new RunCheckUpdateDelegate(run_checkupdate_thread);
            aboutWindow.ShowDialog();
            aboutWindow.runCUDelegate -= new RunCheckUpdateDelegate(run_checkupdate_thread);
            aboutWindow.Dispose();
        }

        private void exportToPDFItem_Click(object sender, EventArgs e)
        {
            showPDFOptionEditor(null, "{}");
        }
     
        private void exportToIMAGEItem_Click(object sender, EventArgs e)
        {
            StringBuilder nsb = new StringBuilder(4096);
            controller.GetStringByType(3, nsb, nsb.Capacity);
            string initialFileName = nsb.ToString();
            SaveFileDialog saveImageDialog = new SaveFileDialog();
            saveImageDialog.Filter = "PNG files (*.png)|*.png|JPEG files (*.jpeg)|*.jpeg|GIF files (*.gif)|*.gif|BMP files (*.bmp)|*.bmp";

            saveImageDialog.FilterIndex = 1;
            saveImageDialog.RestoreDirectory = true;
            saveImageDialog.FileName = initialFileName + ".png";

            nsb.Clear();
            controller.GetIMGPath(nsb, nsb.Capacity);
            string initializePath = nsb.ToString();
            if (!string.IsNullOrEmpty(initializePath))
            {
                saveImageDialog.InitialDirectory = initializePath; 
            }

            if (saveImageDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(saveImageDialog.FileName))
                {
                    controller.SetIMGPath(Path.GetDirectoryName(saveImageDialog.FileName));

                    ScreenCapture screenCapture = new ScreenCapture();
                    System.Drawing.Imaging.ImageFormat selectedImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                    switch ( saveImageDialog.FilterIndex )
                    {
                        case 1 :
                            selectedImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                            break;
                        case 2:
                            selectedImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                            break;
                        case 3:
                            selectedImageFormat = System.Drawing.Imaging.ImageFormat.Gif;
                            break;
                        case 4:
                            selectedImageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                            break;
                        default:
                            selectedImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                            break;
                    }

                    IntPtr browserHandle = webBrowser.Handle;
                    screenCapture.CaptureWindowToFile(browserHandle, saveImageDialog.FileName, selectedImageFormat);
                }
            }
        }
     
        private int activation_Click(object sender, System.EventArgs e, String iJSONInfo)
        {
            if (String.IsNullOrEmpty(iJSONInfo))
                return 0;
            return controller.checkActivation(iJSONInfo);
        }    

        private void importDataMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"importFile\")");
        }
     
        private void visBuilderMenuItem_Click(object sender, EventArgs e)
        {
            this.launchNewVisBuilderWindow();
        }

        private void importVizMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog importVizDialog = new OpenFileDialog();
            
            importVizDialog.DefaultExt = "*.";
            importVizDialog.Filter = "Visualization Files (*.viz,*.zip)|*.viz;*.zip";
            importVizDialog.FilterIndex = 2;
            importVizDialog.RestoreDirectory = true;

            StringBuilder nsb = new System.Text.StringBuilder(4096);

            controller.getLocaledString(1073782416, nsb, nsb.Capacity);
            importVizDialog.Title = nsb.ToString();

            showJSLoadProcessDialog();


            if (importVizDialog.ShowDialog() == DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(importVizDialog.FileName))
                {
                    int importResult = controller.ImportVisualization(importVizDialog.FileName, false);
                    if (importResult == 2)
                    {
                        controller.getLocaledString(3221268472, nsb, nsb.Capacity);
                        string questionStr = nsb.ToString();
                        controller.getLocaledString(1073782399, nsb, nsb.Capacity);
                        string titleStr = nsb.ToString();                      
                        var confirm_result = System.Windows.Forms.MessageBox.Show(questionStr, titleStr, MessageBoxButtons.YesNo);
                        if (confirm_result == DialogResult.Yes)
                        {
                            importResult = controller.ImportVisualization(importVizDialog.FileName, true);
                        }
                        else
                        {
                            // Declined: nothing is imported, and that is no failure.
                            closeJSLoadProgressDialog();
                            return;
                        }
                    }

                    if (importResult == 0)
                    {
                        controller.getLocaledString(43003, nsb, nsb.Capacity);
                        string messageStr = nsb.ToString();
                        controller.getLocaledString(1073782399, nsb, nsb.Capacity);
                        string titleStr = nsb.ToString();                        
                        System.Windows.Forms.MessageBox.Show(messageStr, titleStr, MessageBoxButtons.OK);
                    }
                    else
                    {
                        controller.getLocaledString(2147526652, nsb, nsb.Capacity);
                        string messageStr = nsb.ToString();
                        controller.getLocaledString(1073784826, nsb, nsb.Capacity);
                        string titleStr = nsb.ToString();                        
                        System.Windows.Forms.MessageBox.Show(messageStr, titleStr, MessageBoxButtons.OK);
                    }              
                }
            }

            closeJSLoadProgressDialog();
        }
        
        private void preferencesItem_Click(object sender, EventArgs e)
        {
            controller.processSimpleRequest("showPrefsEditor", "evrelorApp.executeCommand", "");
        }

        private void dashboardPropertiesItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"docProps\")");
        }

        private void paletteItem_Click(object sender, EventArgs e)
        {
            MenuItem paletteMenu = (MenuItem) sender;
            if (paletteMenu != null)
            {
                webBrowser.ExecuteScriptAsync("evrelorApp.setPalette(\"" + paletteMenu.Name + "\")");
            }
        }

        private void themeItem_Click(object sender, EventArgs e)
        {
            string script;
            MenuItem themeMenu = (MenuItem) sender;
            
            if (themeMenu != null)
            {
                script = "evrelorApp.confirmApplyTheme(\"";
                script = script + themeMenu.Text;
                script = script + "\",\"";
                script = script + themeMenu.Name;
                script = script + "\")";
                webBrowser.ExecuteScriptAsync(script);
            }
        }

        private void addDatasetsFromServerItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"openCubeBrowser\")");
        }

        private void browseAllObjects_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"browseObjectsOnServer\")");
        }

        private void downloadFromServerItem_Click(object sender, EventArgs e)
        {
            //always prompt for saving when dossier was applied with any change
            {
                if (saveDocumentPrompt() == DialogResult.Cancel)
                    return;
            }

            controller.SetIsImportingDashboard(false);
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"openFromProjectBrowser\")");

        }

        private void importFromServerItem_Click(object sender, EventArgs e)
        {
            controller.SetIsImportingDashboard(true);

            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"openFromProjectBrowser\")");

        }

        private void saveToServerItem_Click(object sender, EventArgs e)
        {
              webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"openSaveToServerBrowser\")");
        }

        private void logoutItem_Click(object sender, EventArgs e)
        {
            const string bufferType = "logout";

            controller.processRequest(bufferType, bufferType, "{\"taskId\":\"logout\"}", "confirmLogout");
        }


        private void formatObjectPropertiesItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"formatObject\")");
        }

        private void customColorPalettePropertiesItem_Click(object sender, EventArgs e)
        {
            controller.processSimpleRequest("showColorPalettesEditor", "evrelorApp.executeCommand", "");
        }

        private void dashboardFormattingPropertiesItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"dashboardStyles\")");
        }

        private void onlineHelpItem_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                if ( mWindowMode != EnumDashboardWindowMode.EnumDashboardWindowVisBuilder )
                    Process.Start("http://www2.vendor.example/producthelp/10.5/AnalyticsDesktop/WebUser/WebHelp/Lang_1033/index.htm");    
                else
                    Process.Start("https://lw.vendor.example/msdz/MSDL/_CurrentGARelease/docs/projects/VisSDK_All/default.htm"); 
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void tipsItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"showTutorial\", {cls:\"tips\"})");

        }
        private void forumItem_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://community.vendor.example/t5/Analytics-Desktop/bd-p/383");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void startGuideItem_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://www2.vendor.example/producthelp/10.5/manuals/en/AnalyticsDesktopQuickStart.pdf");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void userGuideItem_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://www2.vendor.example/producthelp/10.6/manuals/en/AnalyticsDesktopUserGuide.pdf");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void datasetPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"datasetsPanel\")");
        }

        private void editorPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"editPanel\")");
        }

        private void propertiesPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"propertiesPanel\")");
        }

        private void filterPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"filterPanel\")");
        }

        private void vizGalleryPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"galleryPanel\")");
        }

        private void layersPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"layersPanel\")");
        }

        private void pagebyPanelMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"pageByPanel\")");
        }

        private void TOCMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.togglePanel(\"tocPanel\")");
        }


        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void presentationModeMenuItem_Click(object sender, EventArgs e)
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"togglePresentationMode\")");
            togglePresentationMode();  
        }

        private void presentationModeWithoutScriptMenuItem_Click(object sender, EventArgs e)    // copy of presentationModeMenuItem_Click without evrelorApp.togglePresentationMode 
        {
            togglePresentationMode();
        }

        private void updateMenuItem_Click(object sender, EventArgs e)
        {
            run_checkupdate_thread();
        }


        private void openDashboardGallery_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://dashboards.vendor.example");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void openVisGallery_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://visualizations.vendor.example");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void submitToGallery_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("https://community.vendor.example/t5/Dashboard-Gallery/bg-p/dashboardgallery#submit-dashboard");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void DesktopHelp_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("https://www.vendor.example/us/go/desktop-help");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");   
        }
        private void CommunityForum_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("https://community.vendor.example/t5/Desktop/bd-p/desktop");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void UserGuide_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("http://www2.vendor.example/producthelp/10.8/AnalyticsDesktop/WebUser/WebHelp/Lang_1033/Content/BookOverview_compact.htm");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void TrainOffer_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("https://www.vendor.example/us/services/education/jump-start-classes");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

        private void ContactUs_Click(object sender, EventArgs e)
        {
            if (controller.TestInternetConnection() == 0)
            {
                Process.Start("https://www.vendor.example/us/go/desktop-help/contact");
            }
            else
                webBrowser.ExecuteScriptAsync("mstrmojo.DI.controller.DIDialogController.showConnectionError()");
        }

    }
}
