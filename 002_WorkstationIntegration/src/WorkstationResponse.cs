/*
 * Wraps a call result: building it from a message yields success, while building it from a long
 * error code yields failure.
 */
namespace Workstation_Integration
{
  public class WorkstationResponse
  {
    /// <summary>
    /// Starts true, so only the error-code constructor clears it.
    /// </summary>
    private bool _isSuccess = true;

    public WorkstationResponse(string response)
    {
      Message = response;
    }

    public WorkstationResponse(long errorCode)
    {
      Code = errorCode;
      IsSuccess = false;
    }

    public bool IsSuccess
    {
      get { return _isSuccess; }
      set { _isSuccess = value; }
    }

    public string Message { get; set; }
    public long Code { get; set; }
  }
}
