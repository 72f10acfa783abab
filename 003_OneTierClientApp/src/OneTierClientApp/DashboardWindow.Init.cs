/*
 * Builds a dashboard window's whole working state: the controller that links it to the embedded
 * browsers, the classic WinForms main menu with localized labels, drag-and-drop and close
 * handlers, a table from DesktopMenus values to menu items, and a set of delegate fields that wrap
 * its handlers. Init must run first, because every other handler relies on the controller, menu
 * items and browser bindings it creates. Init reads mWindowMode and mPresentationModeOn without
 * setting them first, so their values must already be in place when it is called. WndProc answers
 * the two session-end messages with 1 and then passes every message on to the base form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using Datalogics.PDFL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CefSharp;
using CefSharp.WinForms;
using Workstation_Integration;
using Size = System.Drawing.Size;

namespace OneTierClientApp
{
    public partial class DashboardWindow : System.Windows.Forms.Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {

        /// <summary>
        /// Sets up a new or recovered window in a fixed order. First it resets counters and the PDF
        /// export objects. Next it creates the menu items that ControllerProxy needs and then the
        /// controller itself. After that it looks up each label, builds the File, Server, View,
        /// Style, Developer and Help menus, fills mMenuMap, and finally registers the FormWrapper
        /// objects with both browsers. iGUID is passed on to the controller. ibRecover is stored in
        /// mbRecover, and fileName is kept only when it is not empty.
        /// </summary>
        protected void Init(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, string fileName, string iGUID, bool ibRecover = false)
        {
            // The designer-generated controls, including webBrowser and webBrowserPDF, must exist
            // before anything below refers to them.
            InitializeComponent();
            // mGuid is always a fresh GUID for this window instance and is separate from the iGUID
            // argument, which goes only to ControllerProxy.
            mGuid = Guid.NewGuid().ToString();
            mServerVersion = "";

            // The busy count starts at zero here, so a window that is built again does not carry
            // over busy state from earlier use.
            mnBusyCount = 0;
            mbRecover = ibRecover;

            // The PDF export state is reset together: the task counter starts at 0, the temp
            // folder path is fetched once, and new task, option and margin objects replace any
            // older ones.
            mPDFExportTaskCounter = 0;
            mPDFTempFolder = getTemporaryPDFFolderPath();
            mPDFExportTask = new PDFExportTask();
            mPDFExportOptions = new PDFExportOptions();
            mPDFExportMargins = new PDFExportMargins();

            mMainAppForm = iMainAppForm;
            controllerManager = iControllerMgr;

            // Each top-level item below is created empty and filled later. They are added to
            // mMainMenu only at the end, after every submenu has been built.
            mMainMenu = new MainMenu();

            fileItem = new OneTierMenuItem();
            // OwnerDraw = false leaves drawing of these top-level items to the system menu
            // renderer.
            fileItem.OwnerDraw = false;

            serverItem = new OneTierMenuItem();
            serverItem.OwnerDraw = false;

            viewItem = new OneTierMenuItem();
            viewItem.OwnerDraw = false;
            // Popup fires just before the submenu opens. View and Style therefore run
            // updateMenu_Click every time they are shown, while File, Server and Help have no such
            // refresh.
            viewItem.Popup += updateMenu_Click;

            styleItem = new OneTierMenuItem();
            styleItem.OwnerDraw = false;
            styleItem.Popup += updateMenu_Click;

            // helpItem is a local rather than a field, so after Init it can be reached only
            // through mMainMenu.
            OneTierMenuItem helpItem = new OneTierMenuItem();
            helpItem.OwnerDraw = false;

            // logoutItem and separatorItemForLogout get no text yet. They are handed to
            // ControllerProxy first and are labelled and hidden later in the Server menu section.
            logoutItem = new OneTierMenuItem();
            separatorItemForLogout = new OneTierMenuItem();

            developerItem = new OneTierMenuItem();
            developerItem.OwnerDraw = false;

			// mWindowMode is read here but not set in Init, so it must be assigned before Init
			// runs. It is true for the WorkstationLive and DataImport modes and false for all
			// other modes.
			bool isWorkstationExclusiveMode = this.mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive
			                               || this.mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowDataImport;
            // viewItem, logoutItem, separatorItemForLogout and styleItem must be created before
            // this call, because the controller keeps references to these exact instances.
            // webBrowserPDF is passed twice, filling two browser parameters.
            controller = new ControllerProxy(this.webBrowser, this.webBrowserPDF,
                                                this.webBrowserPDF,
                                                this.viewItem, this.logoutItem, this.separatorItemForLogout, this.styleItem,
                                                mMainAppForm.GetControllerManager(), this, iGUID, isWorkstationExclusiveMode,
                                                this.mDossierRestApi);
            if (null == controller)
            {
                return;
            }

            // The new controller is made the current one on the main form's controller manager
            // before the loading window and request handler are built around it.
            mMainAppForm.GetControllerManager().setCurrentController(controller);
            mLoadingDataWindow = new LoadingDataWindow(controller);
            // As an owned form, the loading window stays in front of this window and is minimized
            // and closed along with it.
            this.AddOwnedForm(mLoadingDataWindow);

            #region event handler
            // These CefSharp handlers attach to the main browser only. Requests go through
            // ClientRequestHandler, which is given both this window and the controller, and file
            // dialogs go through FileDialogHandler.
            this.webBrowser.RequestHandler = new ClientRequestHandler(this, this.controller);
            this.webBrowser.LoadHandler = new ClientLoadHandler();
            this.webBrowser.DialogHandler = new FileDialogHandler();
            Activated += new EventHandler(OnDashboardWindowActivated);
			#endregion

            // A single 255-character buffer is reused for every label lookup. Each lookup passes
            // the buffer and its capacity, and the text is copied out with ToString before the
            // next call.
            System.Text.StringBuilder localedString = new System.Text.StringBuilder(255);

            // The five top-level labels are looked up through controllerManager, which comes from
            // the iControllerMgr parameter. Every label after these uses
            // controller.getLocaledString instead.
            controllerManager.getLocaledString(1073782285u, localedString, localedString.Capacity);
            fileItem.Text = localedString.ToString();

            controllerManager.getLocaledString(1073782412u, localedString, localedString.Capacity);
            serverItem.Text = localedString.ToString();

            controllerManager.getLocaledString(1073782303u, localedString, localedString.Capacity);
            viewItem.Text = localedString.ToString();

            controllerManager.getLocaledString(1073782304u, localedString, localedString.Capacity);
            styleItem.Text = localedString.ToString();

            controllerManager.getLocaledString(1073782278u, localedString, localedString.Capacity);
            helpItem.Text = localedString.ToString();

            // for file menu
            controller.getLocaledString(1073782299u, localedString, localedString.Capacity);
            OneTierMenuItem newItem = new OneTierMenuItem();
            newItem.Text = localedString.ToString();
            newItem.Shortcut = Shortcut.CtrlN;
            newItem.ShowShortcut = true;

            newItem.Click += new EventHandler(newDocMenuItem_Click);
            fileItem.MenuItems.Add(newItem);

            controller.getLocaledString(1073782283u, localedString, localedString.Capacity);
            // The text "..." is added to the looked-up label before it is copied into the item, so
            // Open is shown as its label followed by an ellipsis. The same pattern is used for the
            // other items that append "...".
            localedString.Append("...");
            OneTierMenuItem openItem = new OneTierMenuItem();
            openItem.Text = localedString.ToString();
            openItem.Shortcut = Shortcut.CtrlO;
            openItem.ShowShortcut = true;
            openItem.Click += new EventHandler(loadEvrelorMenuItem_Click);
            fileItem.MenuItems.Add(openItem);

            controller.getLocaledString(1073784834u, localedString, localedString.Capacity);
            OneTierMenuItem openFromGalleryItem = new OneTierMenuItem();
            openFromGalleryItem.Text = localedString.ToString();
            openFromGalleryItem.Click += new EventHandler(openDashboardGallery_Click);
            fileItem.MenuItems.Add(openFromGalleryItem);

            controller.getLocaledString(1073782417u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem importEvrelorItem = new OneTierMenuItem();
            importEvrelorItem.Text = localedString.ToString();
            importEvrelorItem.Click += new EventHandler(importDashboardItem_Click);
            fileItem.MenuItems.Add(importEvrelorItem);

            OneTierMenuItem separatorItem1 = new OneTierMenuItem();
            // A WinForms MenuItem whose Text is "-" is drawn as a separator line instead of a
            // clickable entry.
            separatorItem1.Text = "-";
            fileItem.MenuItems.Add(separatorItem1);

            controller.getLocaledString(1073782321u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem importDataItem = new OneTierMenuItem();
            importDataItem.Text = localedString.ToString();
            importDataItem.Shortcut = Shortcut.CtrlI;
            importDataItem.ShowShortcut = true;
            importDataItem.Click += new EventHandler(importDataMenuItem_Click);
            fileItem.MenuItems.Add(importDataItem);

            OneTierMenuItem separatorItemImport = new OneTierMenuItem();
            separatorItemImport.Text = "-";
            fileItem.MenuItems.Add(separatorItemImport);

            controller.getLocaledString(1073784835u, localedString, localedString.Capacity);
            OneTierMenuItem importCustomVizItem = new OneTierMenuItem();
            importCustomVizItem.Text = localedString.ToString();
            importCustomVizItem.Click += new EventHandler(importVizMenuItem_Click);
            fileItem.MenuItems.Add(importCustomVizItem);

            controller.getLocaledString(1073784836u, localedString, localedString.Capacity);
            OneTierMenuItem openVisGalleryItem = new OneTierMenuItem();
            openVisGalleryItem.Text = localedString.ToString();
            openVisGalleryItem.Click += new EventHandler(openVisGallery_Click);
            fileItem.MenuItems.Add(openVisGalleryItem);

            OneTierMenuItem separatorItem4 = new OneTierMenuItem();
            separatorItem4.Text = "-";
            fileItem.MenuItems.Add(separatorItem4);

            controller.getLocaledString(1073782284u, localedString, localedString.Capacity);
            OneTierMenuItem saveItem = new OneTierMenuItem();
            saveItem.Text = localedString.ToString();
            saveItem.Shortcut = Shortcut.CtrlS;
            saveItem.ShowShortcut = true;
            saveItem.Click += new EventHandler(saveEvrelorMenuItem_Click);
            fileItem.MenuItems.Add(saveItem);

            controller.getLocaledString(1073782322u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem saveAsItem = new OneTierMenuItem();
            saveAsItem.Text = localedString.ToString();
            saveAsItem.Shortcut = Shortcut.CtrlShiftS;
            saveAsItem.ShowShortcut = true;
            saveAsItem.Click += new EventHandler(saveAsEvrelorMenuItem_Click);
            fileItem.MenuItems.Add(saveAsItem);


            // This item takes its label from the same string id as Save As, but without "...", and
            // it calls savePromptOption_Click.
            controller.getLocaledString(1073782322u, localedString, localedString.Capacity);
            OneTierMenuItem savePromptOptionMenuItem = new OneTierMenuItem();
            savePromptOptionMenuItem.Text = localedString.ToString();
            savePromptOptionMenuItem.Click += new EventHandler(savePromptOptionMenuItem_Click);
            fileItem.MenuItems.Add(savePromptOptionMenuItem);

            OneTierMenuItem separatorItem2 = new OneTierMenuItem();
            separatorItem2.Text = "-";
            fileItem.MenuItems.Add(separatorItem2);

            controller.getLocaledString(1073782317u, localedString, localedString.Capacity);
            OneTierMenuItem exportToItem = new OneTierMenuItem();
            exportToItem.Text = localedString.ToString();
            // Export To has no Click handler. It only acts as the parent of the PDF and image
            // items, which are added to its own MenuItems.
            fileItem.MenuItems.Add(exportToItem);

            controller.getLocaledString(1073782318u, localedString, localedString.Capacity);
            OneTierMenuItem exportToPDFItem = new OneTierMenuItem();
            exportToPDFItem.Text = localedString.ToString();
            exportToPDFItem.Shortcut = Shortcut.CtrlShiftP;
            exportToPDFItem.ShowShortcut = true;
            exportToPDFItem.Click += new EventHandler(exportToPDFItem_Click);
            exportToItem.MenuItems.Add(exportToPDFItem);

            controller.getLocaledString(1073782319u, localedString, localedString.Capacity);
            OneTierMenuItem exportToIMAGEItem = new OneTierMenuItem();
            exportToIMAGEItem.Text = localedString.ToString();
            exportToIMAGEItem.Shortcut = Shortcut.CtrlShiftI;
            exportToIMAGEItem.ShowShortcut = true;
            exportToIMAGEItem.Click += new EventHandler(exportToIMAGEItem_Click);
            exportToItem.MenuItems.Add(exportToIMAGEItem);

            controller.getLocaledString(1073784837u, localedString, localedString.Capacity);
            OneTierMenuItem shareToGalleryItem = new OneTierMenuItem();
            shareToGalleryItem.Text = localedString.ToString();
            shareToGalleryItem.Click += new EventHandler(submitToGallery_Click);
            // Share to Gallery goes into the File menu itself, not into the Export To submenu
            // above it.
            fileItem.MenuItems.Add(shareToGalleryItem);

            controller.getLocaledString(1073782394u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem dashboardPropertiesItem = new OneTierMenuItem();
            dashboardPropertiesItem.Text = localedString.ToString();

            dashboardPropertiesItem.Click += new EventHandler(dashboardPropertiesItem_Click);
            fileItem.MenuItems.Add(dashboardPropertiesItem);

            OneTierMenuItem separatorItem3 = new OneTierMenuItem();
            separatorItem3.Text = "-";
            fileItem.MenuItems.Add(separatorItem3);

            controller.getLocaledString(1073782320u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem preferencesItem = new OneTierMenuItem();
            preferencesItem.Text = localedString.ToString();

            preferencesItem.Click += new EventHandler(preferencesItem_Click);
            fileItem.MenuItems.Add(preferencesItem);

            controller.getLocaledString(1073782286u, localedString, localedString.Capacity);
            OneTierMenuItem exitItem = new OneTierMenuItem();
            exitItem.Text = localedString.ToString();
            exitItem.Shortcut = Shortcut.CtrlQ;
            exitItem.ShowShortcut = true;
            exitItem.Click += new EventHandler(exitMenuItem_Click);
            fileItem.MenuItems.Add(exitItem);

            // A null or empty fileName leaves mFileName unchanged instead of clearing it.
            if (!string.IsNullOrEmpty(fileName))
            {
                mFileName = fileName;
            }
            #region serverpopupmenu

            // Every Server menu entry except logout gets "..." after its label. Import from Server
            // uses the same string id as the File menu import item.
            controller.getLocaledString(1073782408u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem addDatasetsFromServerItem = new OneTierMenuItem();
            addDatasetsFromServerItem.Text = localedString.ToString();

            addDatasetsFromServerItem.Click += new EventHandler(addDatasetsFromServerItem_Click);
            serverItem.MenuItems.Add(addDatasetsFromServerItem);

            controller.getLocaledString(1073782409u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem browseAllObjectsItem = new OneTierMenuItem();
            browseAllObjectsItem.Text = localedString.ToString();
            browseAllObjectsItem.Click += new EventHandler(browseAllObjects_Click);
            serverItem.MenuItems.Add(browseAllObjectsItem);

            controller.getLocaledString(1073782410u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem downloadFromServerItem = new OneTierMenuItem();
            downloadFromServerItem.Text = localedString.ToString();
            downloadFromServerItem.Click += new EventHandler(downloadFromServerItem_Click);
            serverItem.MenuItems.Add(downloadFromServerItem);

            controller.getLocaledString(1073782417u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem importFromServerItem = new OneTierMenuItem();
            importFromServerItem.Text = localedString.ToString();
            importFromServerItem.Click += new EventHandler(importFromServerItem_Click);
            serverItem.MenuItems.Add(importFromServerItem);

            controller.getLocaledString(1073782411u, localedString, localedString.Capacity);
            localedString.Append("...");
            OneTierMenuItem saveToServerItem = new OneTierMenuItem();
            saveToServerItem.Text = localedString.ToString();
            saveToServerItem.Click += new EventHandler(saveToServerItem_Click);
            serverItem.MenuItems.Add(saveToServerItem);
            // The logout separator and logout item are added but start hidden. They are the same
            // objects given to ControllerProxy, so any code that shows them acts on these entries.
            separatorItemForLogout.Text = "-";
            serverItem.MenuItems.Add(separatorItemForLogout);
            separatorItemForLogout.Visible = false;

            
            controller.getLocaledString(1073782891u, localedString, localedString.Capacity);

            logoutItem.Text = localedString.ToString();
            logoutItem.Click += new EventHandler(logoutItem_Click);
            serverItem.MenuItems.Add(logoutItem);
            logoutItem.Visible = false;
            #endregion
            #region viewpopupmenu


            //dataset Panel
            controller.getLocaledString(1073782305u, localedString, localedString.Capacity);
            // The View panel items each have their own click handler. Only the page-by item is
            // left out of mMenuMap below, so it cannot be reached through a DesktopMenus key.
            OneTierMenuItem datasetPanelMenuItem = new OneTierMenuItem();
            datasetPanelMenuItem.Text = localedString.ToString();
            datasetPanelMenuItem.Click += new EventHandler(datasetPanelMenuItem_Click);
            viewItem.MenuItems.Add(datasetPanelMenuItem);

            //Editor Panel
            controller.getLocaledString(1073782306u, localedString, localedString.Capacity);
            OneTierMenuItem editorPanelMenuItem = new OneTierMenuItem();
            editorPanelMenuItem.Text = localedString.ToString();
            editorPanelMenuItem.Click += new EventHandler(editorPanelMenuItem_Click);
            viewItem.MenuItems.Add(editorPanelMenuItem);

            //Properties Panel
            controller.getLocaledString(1073782524u, localedString, localedString.Capacity);
            OneTierMenuItem propertiesPanelMenuItem = new OneTierMenuItem();
            propertiesPanelMenuItem.Text = localedString.ToString();
            propertiesPanelMenuItem.Click += new EventHandler(propertiesPanelMenuItem_Click);
            viewItem.MenuItems.Add(propertiesPanelMenuItem);

            //Filter Panel
            controller.getLocaledString(1073782308u, localedString, localedString.Capacity);
            OneTierMenuItem filterPanelMenuItem = new OneTierMenuItem();
            filterPanelMenuItem.Text = localedString.ToString();
            filterPanelMenuItem.Click += new EventHandler(filterPanelMenuItem_Click);
            viewItem.MenuItems.Add(filterPanelMenuItem);

            //Gallery Panel
            controller.getLocaledString(1073782309u, localedString, localedString.Capacity);
            OneTierMenuItem galleryPanelMenuItem = new OneTierMenuItem();
            galleryPanelMenuItem.Text = localedString.ToString();
            galleryPanelMenuItem.Click += new EventHandler(vizGalleryPanelMenuItem_Click);
            viewItem.MenuItems.Add(galleryPanelMenuItem);

            //Layers Panel
            controller.getLocaledString(1073784866u, localedString, localedString.Capacity);
            OneTierMenuItem layersPanelMenuItem = new OneTierMenuItem();
            layersPanelMenuItem.Text = localedString.ToString();
            layersPanelMenuItem.Click += new EventHandler(layersPanelMenuItem_Click);
            viewItem.MenuItems.Add(layersPanelMenuItem);

            //Page By Panel
            controller.getLocaledString(1073782310u, localedString, localedString.Capacity);
            OneTierMenuItem pageByPanelMenuItem = new OneTierMenuItem();
            pageByPanelMenuItem.Text = localedString.ToString();
            pageByPanelMenuItem.Click += new EventHandler(pagebyPanelMenuItem_Click);
            viewItem.MenuItems.Add(pageByPanelMenuItem);

            //TOC Panel
            controller.getLocaledString(1073784847u, localedString, localedString.Capacity);
            OneTierMenuItem tocPanelMenuItem = new OneTierMenuItem();
            tocPanelMenuItem.Text = localedString.ToString();
            tocPanelMenuItem.Click += new EventHandler(TOCMenuItem_Click);
            viewItem.MenuItems.Add(tocPanelMenuItem);

            OneTierMenuItem separatorItem = new OneTierMenuItem();
            separatorItem.Text = "-";
            viewItem.MenuItems.Add(separatorItem);


            //presentation mode : full screen
            if (!mPresentationModeOn)//full screen mode item
            {
                controller.getLocaledString(1073782313u, localedString, localedString.Capacity);
            }
            else //normal mode item
            {
                controller.getLocaledString(1073782315u, localedString, localedString.Capacity);
            }
            OneTierMenuItem presentationModeMenuItem = new OneTierMenuItem();
            presentationModeMenuItem.Text = localedString.ToString();
            presentationModeMenuItem.Shortcut = Shortcut.ShiftF5;
            presentationModeMenuItem.ShowShortcut = true;

            presentationModeMenuItem.Click += new EventHandler(presentationModeMenuItem_Click);
            viewItem.MenuItems.Add(presentationModeMenuItem);
            #endregion

            #region stylepopupMenu
            //apply theme items
            controller.getLocaledString(1073782382u, localedString, localedString.Capacity);
            OneTierMenuItem defaultThemeMenuItem = new OneTierMenuItem();
            defaultThemeMenuItem.Text = localedString.ToString();
            // All three theme items share themeItem_Click. The theme id stored in Name is the only
            // thing that tells them apart when one is clicked.
            defaultThemeMenuItem.Name = DossierTheme.defaultThemeID;
            defaultThemeMenuItem.Click += new EventHandler(themeItem_Click);
            styleItem.MenuItems.Add(defaultThemeMenuItem);

            controller.getLocaledString(1073782383u, localedString, localedString.Capacity);
            OneTierMenuItem classicThemeMenuItem = new OneTierMenuItem();
            classicThemeMenuItem.Text = localedString.ToString();
            classicThemeMenuItem.Name = DossierTheme.classicThemeID;
            classicThemeMenuItem.Click += new EventHandler(themeItem_Click);
            styleItem.MenuItems.Add(classicThemeMenuItem);

            controller.getLocaledString(1073782384u, localedString, localedString.Capacity);
            OneTierMenuItem darkThemeMenuItem = new OneTierMenuItem();
            darkThemeMenuItem.Text = localedString.ToString();
            darkThemeMenuItem.Name = DossierTheme.darkThemeID;
            darkThemeMenuItem.Click += new EventHandler(themeItem_Click);
            styleItem.MenuItems.Add(darkThemeMenuItem);

            //reset dynnamic item index for color palette group
            styleItem.SetDynamicItemsStringIndex(styleItem.MenuItems.Count);
            // These calls give styleItem the palette and theme click handlers, so items it manages
            // itself can be wired to the same themeItem_Click used by the fixed theme items.
            styleItem.SetEventHandler(new EventHandler(paletteItem_Click));
            styleItem.SetThemeEventHandler(new EventHandler(themeItem_Click));

            controller.getLocaledString(1073782393u, localedString, localedString.Capacity);
            OneTierMenuItem customColorPaletteMenuItem = new OneTierMenuItem();
            customColorPaletteMenuItem.Text = localedString.ToString();
            customColorPaletteMenuItem.Click += new EventHandler(customColorPalettePropertiesItem_Click);
            styleItem.MenuItems.Add(customColorPaletteMenuItem);

            OneTierMenuItem separatorItem5 = new OneTierMenuItem();
            separatorItem5.Text = "-";
            styleItem.MenuItems.Add(separatorItem5);

            controller.getLocaledString(1073782392u, localedString, localedString.Capacity);
            OneTierMenuItem menuItemFormatObject = new OneTierMenuItem();
            menuItemFormatObject.Text = localedString.ToString();
            menuItemFormatObject.Click += new EventHandler(formatObjectPropertiesItem_Click);
            styleItem.MenuItems.Add(menuItemFormatObject);



            controller.getLocaledString(1073782385u, localedString, localedString.Capacity);
            OneTierMenuItem dashboardFormattingMenuItem = new OneTierMenuItem();
            dashboardFormattingMenuItem.Text = localedString.ToString();
            dashboardFormattingMenuItem.Click += new EventHandler(dashboardFormattingPropertiesItem_Click);
            styleItem.MenuItems.Add(dashboardFormattingMenuItem);
            #endregion

            #region helppopupmenu
            // The Help items all follow the same look-up, create, wire and add pattern. A
            // separator splits the welcome, help, forum and guide group from the learn-more,
            // contact and about group.
            controller.getLocaledString(1073782330u, localedString, localedString.Capacity);
            OneTierMenuItem showWelcomeItem = new OneTierMenuItem();
            showWelcomeItem.Text = localedString.ToString();
            showWelcomeItem.Click += new EventHandler(welcomeItem_Click);
            helpItem.MenuItems.Add(showWelcomeItem);

            controller.getLocaledString(1073784838u, localedString, localedString.Capacity);
            OneTierMenuItem desktopHelpItem = new OneTierMenuItem();
            desktopHelpItem.Text = localedString.ToString();
            desktopHelpItem.Click += new EventHandler(DesktopHelp_Click);
            helpItem.MenuItems.Add(desktopHelpItem);
            
            controller.getLocaledString(1073784839u, localedString, localedString.Capacity);
            OneTierMenuItem communityForumItem = new OneTierMenuItem();
            communityForumItem.Text = localedString.ToString();
            communityForumItem.Click += new EventHandler(CommunityForum_Click);
            helpItem.MenuItems.Add(communityForumItem);

            controller.getLocaledString(1073782335u, localedString, localedString.Capacity);
            OneTierMenuItem userGuideItem = new OneTierMenuItem();
            userGuideItem.Text = localedString.ToString();
            userGuideItem.Click += new EventHandler(UserGuide_Click);
            helpItem.MenuItems.Add(userGuideItem);

            OneTierMenuItem separatorItem8 = new OneTierMenuItem();
            separatorItem8.Text = "-";
            helpItem.MenuItems.Add(separatorItem8);

            controller.getLocaledString(1073784840u, localedString, localedString.Capacity);
            OneTierMenuItem learnMoreItem = new OneTierMenuItem();
            learnMoreItem.Text = localedString.ToString();
            learnMoreItem.Click += new EventHandler(TrainOffer_Click);
            helpItem.MenuItems.Add(learnMoreItem);

            controller.getLocaledString(1073784841u, localedString, localedString.Capacity);
            OneTierMenuItem contactUsItem = new OneTierMenuItem();
            contactUsItem.Text = localedString.ToString();
            contactUsItem.Click += new EventHandler(ContactUs_Click);
            helpItem.MenuItems.Add(contactUsItem);

            controller.getLocaledString(1073782312u, localedString, localedString.Capacity);
            OneTierMenuItem aboutItem = new OneTierMenuItem();
            aboutItem.Text = localedString.ToString();
            aboutItem.Click += new EventHandler(aboutItem_Click);
            helpItem.MenuItems.Add(aboutItem);
            #endregion

            // The Developer menu is built in full, with its single vis builder item. Whether the
            // user ever sees it depends only on isVisBuilderAvailable.
            controller.getLocaledString(1073782521u, localedString, localedString.Capacity);
            developerItem.Text = localedString.ToString();

            controller.getLocaledString(1073782520u, localedString, localedString.Capacity);
            OneTierMenuItem visBuilderItem = new OneTierMenuItem();
            visBuilderItem.Text = localedString.ToString();
            visBuilderItem.Click += new EventHandler(visBuilderMenuItem_Click);
            developerItem.MenuItems.Add(visBuilderItem);

            if (mMainAppForm.isVisBuilderAvailable())
            {
                developerItem.Visible = true;
            }
            else
            {
                developerItem.Visible = false;
            }

            // The order of these Add calls sets the menu bar order from left to right: File,
            // Server, View, Style, Developer, Help.
            mMainMenu.MenuItems.Add(fileItem);
            mMainMenu.MenuItems.Add(serverItem);
            mMainMenu.MenuItems.Add(viewItem);
            mMainMenu.MenuItems.Add(styleItem);
            mMainMenu.MenuItems.Add(developerItem);
            mMainMenu.MenuItems.Add(helpItem);


            //initial dashboard menu mapping
            mMenuMap = new Dictionary<Workstation_Integration.DesktopMenus, OneTierMenuItem>();
            mMenuMap.Add(DesktopMenus.NewDashboard, newItem);
            mMenuMap.Add(DesktopMenus.OpenDashboard, openItem);
            mMenuMap.Add(DesktopMenus.ImportDashboard, importEvrelorItem);
            mMenuMap.Add(DesktopMenus.AddData, importDataItem);
            mMenuMap.Add(DesktopMenus.ImportVisualization, importCustomVizItem);
            mMenuMap.Add(DesktopMenus.SaveDashboard, saveItem);
            mMenuMap.Add(DesktopMenus.SaveDashboardAs, saveAsItem);
            mMenuMap.Add(DesktopMenus.SaveDashboardPromptOption, savePromptOptionMenuItem);
            mMenuMap.Add(DesktopMenus.Export, exportToItem);
            mMenuMap.Add(DesktopMenus.ExportToPDF, exportToPDFItem);
            mMenuMap.Add(DesktopMenus.ExportToImage, exportToIMAGEItem);
            mMenuMap.Add(DesktopMenus.DashboardProperties, dashboardPropertiesItem);
            mMenuMap.Add(DesktopMenus.Preferences, preferencesItem);
            mMenuMap.Add(DesktopMenus.Exit, exitItem);
            mMenuMap.Add(DesktopMenus.TocPanel, tocPanelMenuItem);
            mMenuMap.Add(DesktopMenus.DatasetPanel, datasetPanelMenuItem);
            mMenuMap.Add(DesktopMenus.EditorPanel, editorPanelMenuItem);
            mMenuMap.Add(DesktopMenus.PropertiesPanel, propertiesPanelMenuItem);
            mMenuMap.Add(DesktopMenus.FilterPanel, filterPanelMenuItem);
            mMenuMap.Add(DesktopMenus.VisualizationGallery, galleryPanelMenuItem);
            mMenuMap.Add(DesktopMenus.LayersPanel, layersPanelMenuItem);
            mMenuMap.Add(DesktopMenus.SwitchPresentationMode, presentationModeMenuItem);
            mMenuMap.Add(DesktopMenus.LightTheme, classicThemeMenuItem);
            mMenuMap.Add(DesktopMenus.DarkTheme, darkThemeMenuItem);
            mMenuMap.Add(DesktopMenus.DefaultTheme, defaultThemeMenuItem);
            mMenuMap.Add(DesktopMenus.CustomColorPalette, customColorPaletteMenuItem);
            mMenuMap.Add(DesktopMenus.FormatObject, menuItemFormatObject);
            mMenuMap.Add(DesktopMenus.DashboardFormatting, dashboardFormattingMenuItem);

            // Assigning Menu attaches the finished classic MainMenu to the form only after every
            // submenu and map entry is in place.
            Menu = mMainMenu;
            this.AllowDrop = true;
            // The form and the embedded browser both get AllowDrop and the same DragEnter and
            // DragDrop handlers. That way a file dropped on either surface reaches File_Drop.
            this.DragDrop += File_Drop;
            this.DragEnter += Drop_Enter;
            this.FormClosing += form_Closing;
            this.FormClosed += form_Closed;
            webBrowser.AllowDrop = true;
            webBrowser.DragEnter += Drop_Enter;
            webBrowser.DragDrop += File_Drop;

            //settings the window border style
            this.FormBorderStyle = FormBorderStyle.Sizable;

            // In WorkstationLive mode the live palette list is fetched once the Style menu and its
            // handlers exist.
            if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
            {
				getLivePaletteList();
            }

            // setMenuForVisBuilder runs after all menus and mMenuMap have been built, so it works
            // on the complete menu set.
            if (mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowVisBuilder)
            {
                setMenuForVisBuilder();
			}

            // The presentation mode item is kept in a field because, unlike most items, it would
            // otherwise only be reachable through the map or the View menu.
            mPresentationModeMenuItem = presentationModeMenuItem;

            // These flags are set only after the menus are built. The presentation mode label
            // above was therefore chosen from the earlier value of mPresentationModeOn.
            mPresentationModeOn = false;
            mIsFirstLoadingBrowser = true;

            mIsFrontEndRecovery = false;
            mShuttingDown = false;
            mPauseMode = 0;
            mReadonlyMode = false;

            //init delegate
            mPresentationModeDelegate = new MenuItemClickDelegate(presentationModeMenuItem_Click);
            mPresentationModeWithoutScriptDelegate = new MenuItemClickDelegate(presentationModeWithoutScriptMenuItem_Click);
            mNewItemDelegate = new MenuItemClickDelegate(newDocMenuItem_Click);
            mOpenItemDelegate = new MenuItemClickDelegate(loadEvrelorMenuItem_Click);
            mImportDataItemDelegate = new MenuItemClickDelegate(importDataMenuItem_Click);
            mSaveItemDelegate = new MenuItemClickDelegate(saveEvrelorMenuItem_Click);
            mSaveDelegate = new SaveDelegate(save);
            mSaveAsItemDelegate = new MenuItemClickDelegate(saveAsEvrelorMenuItem_Click);
            mSaveAsDelegate = new SaveDelegate(saveas);
            mExportPDFItemDelegate = new MenuItemClickDelegate(exportToPDFItem_Click);
            mExportIMAGEItemDelegate = new MenuItemClickDelegate(exportToIMAGEItem_Click);
            mExitItemDelegate = new MenuItemClickDelegate(exitMenuItem_Click);
            mOnlineHelpItemDelegate = new MenuItemClickDelegate(onlineHelpItem_Click);
            mShowWelcomeDelegate = new MenuItemClickDelegate(showWelcomeForm);
            mOpenWithPathDelegate = new ClickWithStringDelegate(loadEvrelorWithPath_Click);
            mActivateDelegate = new ActivationResponseDelegate(activation_Click);
            mShowNotificationDelegate = new ShowNotificationDelegate(showHelpMenuNotification);
            mInitializeComponentDelegate = new InitializeComponentDelegate(ReInitializeComponent);
            mImportCustomVisualizationDelegate = new ImportCustomVisualizationDelegate(importVizMenuItem_Click);
            mMethodDelegate = new DashboardMethodDelegate(ReleaseBusy);
            mSaveDelegate_WS = new SaveDelegate_WS(saveEvrelorForWS);
            mSaveAsDelegate_WS = new SaveDelegate_WS(saveAsEvrelorForWS);

			// The main browser's FormWrapper is also stored in mWebBrowserFormWrapper. The PDF
			// browser gets a separate FormWrapper instance that is not kept in any field.
			mWebBrowserFormWrapper = new FormWrapper(this.controller, this.webBrowser, this, this.fileItem,
			                                         this.serverItem, this.viewItem,
			                                         this.styleItem, this.mDossierRestApi);

            // RegisterJsObject exposes the .NET object to the page's JavaScript under the name
            // "FormWrapper". Scripts in both browsers use the same name but reach different
            // wrapper instances.
            this.webBrowserPDF.RegisterJsObject("FormWrapper",
                new FormWrapper(controller, this.webBrowserPDF, this, this.fileItem,
                                    this.serverItem, this.viewItem,
                                    this.styleItem, this.mDossierRestApi));

            this.webBrowser.RegisterJsObject("FormWrapper", this.mWebBrowserFormWrapper);

            mExportToPdfDelegate = new ExportToPdfDelegate(ExportToPDF);
        }
        /// <summary>
        /// Changes handling of only the two session-end messages and leaves every other message to
        /// the default form processing.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x11: // WM_QUERYENDSESSION
                    // The result is set to 1 before the message continues on to base.WndProc, so
                    // the base form's own handling still runs for both session-end messages.
                    m.Result = (IntPtr)(1);
                    break;
                case 0x16: //WM_ENDSESSION
                    m.Result = (IntPtr)(1);
                    break;
                default:
                    break;
            }
            // Every message, including the two session-end ones, is passed to the base Form, so
            // normal window behaviour stays in place.
            base.WndProc(ref m);
        }
	}
}
