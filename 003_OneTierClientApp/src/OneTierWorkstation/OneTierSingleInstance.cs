/*
 * Implements the host's factory interface by forwarding every request to one MainAppForm, built as
 * new MainAppForm(true, null) by whichever call first needs it and kept until Dispose. Window
 * creation, the vis builder check and PreInitOneTier all go through that form, so the first of
 * them decides when it is built. The message bundle and cover page calls go instead to static
 * proxies, filling StringBuilder buffers whose size the caller sets.
 */
using System;
using System.IO;
using System.Text;
using OneTierClientApp;
using Workstation_Integration;

namespace OneTierWorkstation
{
    /// <summary>
    /// The factory the Workstation host calls to create editor windows. One MainAppForm, created in
    /// Workstation mode on first use, owns the engine and every window created here.
    /// </summary>
    public class OneTierSingleInstance : IOnetierSingleInstance
    {
        private MainAppForm mMainAppForm;

        private MainAppForm MainForm
        {
            get
            {
                // Every later read returns the same form until Dispose clears it; after that the
                // next read builds a new one.
                if (mMainAppForm == null)
                {
                    mMainAppForm = new MainAppForm(true, null);
                }
                return mMainAppForm;
            }
        }

        public IDossierEditor CreateDashboardWindow(IWorkstationDossierApi workstationAPI, IDossierRestApi restAPI, bool iCreateNew, DossierEditorStatus iDisplayMode, string filePath = "")
        {
            return MainForm.LaunchLocalDossierWindow(workstationAPI, restAPI, iCreateNew, iDisplayMode, filePath);
        }

        public IDossierEditor CreateLiveDossierWindow(IWorkstationDossierApi workstationAPI, IDossierRestApi restAPI, string dossierJson, DossierEditorStatus iDisplayMode)
        {
            return MainForm.LaunchLiveDossierWindow(workstationAPI, restAPI, dossierJson, iDisplayMode);
        }

        public IDatasetEditor CreateDataImportWindow(IWorkstationDatasetApi workstationAPI, IDatasetRestApi restAPI, string diParams = "")
        {
            return MainForm.LaunchNewDIWindow(workstationAPI, restAPI, diParams, DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowDataImport);
        }

        /// <summary>
        /// The vis builder is there when its plug-in folder is installed.
        /// </summary>
        public bool IsVisBuilderAvailable()
        {
            return MainForm.isVisBuilderAvailable();
        }

        public IVisulizationEditor CreateVisBuilderWindow(IWorkstationDossierApi workstationAPI)
        {
            return MainForm.LaunchVizBuilderWindow(workstationAPI, "", DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowVisBuilder, null);
        }

        public bool showVisBuilderMenu()
        {
            // Same answer as IsVisBuilderAvailable, so the menu appears exactly when the builder
            // window can be created.
            return IsVisBuilderAvailable();
        }

        public void PreInitOneTier()
        {
            // Only the side effect is wanted: the form gets built and its controller manager
            // fetched before the first editor window is asked for.
            MainForm.GetControllerManager();
        }

        public string GetMessageBundle(int localeID, int formatLCID)
        {
            // The buffer holds 1 << 20 = 1,048,576 characters, and that capacity is passed as the
            // size the proxy may fill.
            StringBuilder bundle = new StringBuilder(1 << 20);
            OneTierDashboardWindow.ControllerProxy.getLocaleMessageBundle(localeID, formatLCID, bundle, bundle.Capacity);
            return bundle.ToString();
        }

        public string GetLocalCoverPage(string iPath)
        {
            // A 1 << 16 = 65,536 character buffer; a false return gives an empty string, not
            // whatever the buffer holds.
            StringBuilder coverPage = new StringBuilder(1 << 16);
            return ControllerUtilityProxy.getLocalCoverPageProxy(iPath, coverPage) ? coverPage.ToString() : "";
        }

        public bool UpdateLocalCoverPage(string iPath, string iCoverPage, out string oResult)
        {
            StringBuilder result = new StringBuilder(1 << 16);
            // oResult is filled whether or not the update succeeded, so the proxy's text can be
            // read either way.
            bool updated = ControllerUtilityProxy.updateLocalCoverPageProxy(iPath, iCoverPage, result);
            oResult = result.ToString();
            return updated;
        }

        public void Dispose()
        {
            // A second Dispose finds null and does nothing.
            if (mMainAppForm != null)
            {
                mMainAppForm.Dispose();
                mMainAppForm = null;
            }
        }
    }
}
