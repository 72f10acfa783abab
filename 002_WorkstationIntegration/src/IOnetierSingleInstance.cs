/*
 * Creates the editor windows for dashboards, live dossiers, data import and the visualization
 * builder, wiring each to the workstation API it is given. It also serves message bundles and
 * local cover pages, and as an IDisposable it is disposed by its owner.
 */
using System;
namespace Workstation_Integration
{
  public interface IOnetierSingleInstance: IDisposable
  {
    IDossierEditor CreateDashboardWindow(IWorkstationDossierApi workstationAPI, IDossierRestApi restAPI, bool iCreateNew, DossierEditorStatus iDisplayMode, string filePath = "");
    IDossierEditor CreateLiveDossierWindow(IWorkstationDossierApi workstationAPI, IDossierRestApi restAPI, string dossierJson, DossierEditorStatus iDisplayMode);
    IDatasetEditor CreateDataImportWindow(IWorkstationDatasetApi workstationAPI, IDatasetRestApi restAPI, string diParams = "");

    bool IsVisBuilderAvailable();
    IVisulizationEditor CreateVisBuilderWindow(IWorkstationDossierApi workstationAPI);
    bool showVisBuilderMenu();
    void PreInitOneTier();
    string GetMessageBundle(int localeID, int formatLCID);
	string GetLocalCoverPage(string iPath);
	bool UpdateLocalCoverPage(string iPath, string iCoverPage, out string oResult);
	}
}
