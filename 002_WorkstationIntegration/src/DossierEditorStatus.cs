/*
 * Lists the display modes a dossier editor window can be opened in.
 */
namespace Workstation_Integration
{
  public enum DossierEditorStatus
  {
    Default,
    ConfigMode,
    PauseMode,
    PresentationMode,
    ReadonlyMode
  }
}
