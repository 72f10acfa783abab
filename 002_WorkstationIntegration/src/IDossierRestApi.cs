/*
 * Extends the generic REST contract with dossier-specific server calls. Every asynchronous call
 * reports its outcome through a WorkstationResponse rather than a raw result.
 */
using System.Threading.Tasks;

namespace Workstation_Integration
{
  public interface IDossierRestApi : IRestApi
  {
    Task<WorkstationResponse> GetPdfBinary(string nodeKey, string options);
	/// <summary>
	/// The only synchronous member here; it returns the server address as a plain string.
	/// </summary>
	string GetDossierServerURL();

	Task<WorkstationResponse> GetDossierCustomVisList();
	Task<WorkstationResponse> GetCSVBinary(string nodeKey, string options);
	Task<WorkstationResponse> GetProjectAccessToken(string projectId);
	Task<WorkstationResponse> GetOnetierProjectInfo(string projectId);
	Task<WorkstationResponse> GetSecurityFilter(string projectId, string options);
	Task<WorkstationResponse> GetDFCSchema(string projectId);
	Task<WorkstationResponse> ExecuteDataset(string projectId, string base64EncodedData);

    Task<WorkstationResponse> OpenDossier(string dossierId, bool isDossierLink, string requestBody);
  }
}
