namespace Workstation_Integration
{
  /// <summary>
  /// Common base of the editor windows that the host creates through IOnetierSingleInstance.
  /// </summary>
  public interface IOnetierEditor
  {
  }

  /// <summary>
  /// Editor window for importing data.
  /// </summary>
  public interface IDatasetEditor : IOnetierEditor
  {
    void SetWindowTitle(string title);
  }

  /// <summary>
  /// Editor window for building a custom visualization.
  /// </summary>
  public interface IVisulizationEditor : IOnetierEditor
  {
  }
}
