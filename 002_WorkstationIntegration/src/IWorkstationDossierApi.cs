using System.Threading.Tasks;

namespace Workstation_Integration
{
  /// <summary>
  /// Workstation Dossier API interface
  /// </summary>
  public interface IWorkstationDossierApi : IWorkstationApi
  {
    /// <summary>
    /// Save the current dossier (AKA: Document) being edited by Workstation
    /// </summary>
    Task<bool> Save();

    /// <summary>
    /// Save the curent dossier being edited by Workstation with a different
    /// name.
    /// </summary>
    /// <param name="suggestName">
    /// The suggest name which will be displayed in the Workstation SaveAs window
    /// </param>
    Task<bool> SaveAs(string suggestName = "");

    /// <summary>
    /// Shows or clears the loading state of the embedded browser; a call with no argument marks it
    /// as loading.
    /// </summary>
    void UpdateBrowserStatus(bool isLoading = true);

    /// <summary>
    /// Show Select Dataset window
    /// </summary>
    /// <returns>
    /// Selected dataset definition (IWorkstationDatasetDef)
    /// </returns>
    Task<WorkstationResponse> OpenSelectDatasetWindow();

    /// <summary>
    /// Registers the desktop editor that this API serves, so later Workstation calls can reach the
    /// editor.
    /// </summary>
    void SetDesktopEditor(IDossierEditor editorApi);
    IWorkstationDatasetApi GetDatasetApi();
    Task<WorkstationResponse> GetColorPaletteList();
	/// <summary>
	/// Switch Presentation mode and Config Mode on Workstation 
	/// </summary>
	void SetIsConfigMode(bool isConfigMode);

    /// <summary>
    /// Set Editor mode directly
    /// </summary>
    void SetDossierEditorStatus(DossierEditorStatus newStatus);

    /// <summary>
    /// Reports whether at least one server environment is connected.
    /// </summary>
    bool AnyEnvironmentConnected();

    void ShowBusy(bool isBusy);

    void InsertDatasetsToLiveDossier();

    void CloseWindow(bool shouldForceClose);

    /// <summary>
    /// The meaning of the returned integer is defined by the Workstation host.
    /// </summary>
    int GetACG();

	string GetServerVersion();
  }
}
