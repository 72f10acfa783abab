/*
 * Declares what a host can do with an open dossier editor window. It can export the dossier as a
 * string, reach its menu entries by DesktopMenus value, insert datasets, save, and switch
 * presentation mode. It also exposes the Windows Forms form behind the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Workstation_Integration
{
  public interface IDossierEditor : IOnetierEditor
  {
    string GetDossierBinary(string dossierName, bool iExportCredential);
    IDesktopMenu GetMenuItem(DesktopMenus menu);
    /// <summary>
    /// Returns every menu item tied to one DesktopMenus value, whereas GetMenuItem returns a single
    /// item.
    /// </summary>
    IEnumerable<IDesktopMenu> GetMenuItems(DesktopMenus menu);
    string ToString();

    /// <summary>
    /// Add dataset in current dossier
    /// </summary>
    /// <param name="objectType">3: report; 8:cube; 34:MDXCube; 42:csv; 78: QueryBuilder</param>
    bool InsertDossier(int objectType, string dashboardBinary = "");
    bool InsertDossier(Dictionary<string, int> objectList);
    void ReloadWindow(string dossierData, bool isJsonString);

    bool IsDossierChanged();
    bool IsPresentationMode();
    void SetPresentationMode(bool isPresentationMode);

    Form GetForm();
    void ShowForm();
    void ShowBusy(bool isBusy);

    bool IsDatasetHasRecursiveAttribute();

    bool HasPrompt();

    void ShowImportDataWindow();
    void ShowReportEditor();

    void AddDatasetMenuItemAction();
    void RecordSaveStatus();
    bool GetDossierStatusBeforeSaveAs();
    void HideAddDataTooltip();
    bool SaveDossier(String FilePath, bool iExportCredential);
    void DoSaveLogic(bool ibSaveAs, bool ibClose);
  }
}
