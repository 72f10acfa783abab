/*
 * Sends one request string asynchronously; the task id may be omitted.
 */
using System.Threading.Tasks;

namespace Workstation_Integration
{
  public interface IRestApi
  {
    Task<WorkstationResponse> SendAsync(string request, string taskId = null);
  }
}
