/*
 * Base contract shared by the dataset and dossier workstation APIs.
 */
namespace Workstation_Integration
{
  public interface IWorkstationApi
  {
    bool IsDeveloperMode();
  }
}
