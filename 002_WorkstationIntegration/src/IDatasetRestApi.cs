namespace Workstation_Integration
{
  /// <summary>
  /// Server calls for the data import editor.
  /// </summary>
  public interface IDatasetRestApi : IRestApi
  {
  }
}
