using System;
using System.Threading.Tasks;

namespace Workstation_Integration
{
  /// <summary>
  /// Workstation APIs for Dataset Editor
  /// </summary>
  public interface IWorkstationDatasetApi : IWorkstationApi
  {
    /// <summary>
    /// Resize the window adapting to the current dpi setting
    ///
    /// !! This API should be called particularly before the window
    /// open, otherwise, it has no effect.
    /// </summary>
    /// <param name="width">The outer width of the window</param>
    /// <param name="height">the outer height of the window</param>
    void ResizeWindow(double width, double height);

    /// <summary>
    /// Resize the window adapting to the current dpi setting
    ///
    /// !! This API should be called particularly before the window
    /// open, otherwise, it has no effect.
    /// </summary>
    /// <param name="width">The width of the window body</param>
    /// <param name="height">The height of the window body </param>
    void ResizeWindowContent(double width, double height);

    /// <summary>
    /// Move the window to the specific location
    ///
    /// !! This API should be called particularly before the window
    /// open, otherwise, it has no effect.
    /// </summary>
    void SetWindowOrigin(double left, double top);

    /// <summary>
    /// Publish the dataset as the final result of the editor.
    /// </summary>
    /// <remarks>
    /// The serialized object info should be in the following
    /// format:
    /// {
    ///   "type": "report" | "cube" | "MDX-Cube" | "CSV-Cube" | "multiple"
    ///   "definition": object // if type is "multiple", there is not a definition object
    ///   "omd": {
    ///     "url": string,
    ///     "projectID": string,
    ///     "objectID": string
    ///   },
    ///   boundDataAccessToken
    /// }
    /// ... plus type "multipledata", { "data": array of JSON from above }
    ///
    /// The definition is the serialized JSON object.
    /// </remarks>
    void PublishDataset(string jsonSerializedObjectInfo);

    /// <summary>
    /// Open the merge dataset window
    /// </summary>
    /// <returns>
    /// A JSON serialized object which can be sent to the
    /// Collaboration Server.
    /// JSON Value:
    /// Example:
    /// {
    ///   "type": "merge",
    ///   "boundDataAccessToken": "?BoundDataAccessToken?",
    ///   "definition": Array<Object>
    /// }
    /// </returns>
    Task<string> OpenMergeDatasetWindow();
    /// <summary>
    /// Open the DBRole ACL dataset window
    /// </summary>
    /// <returns>
    /// Return true if the user rechose the DBRole; false if the user
    /// just closed the window.
    /// </returns>
    Task<bool> OpenDBRoleACLWindow(string dbroleID);

    /// <summary>
    /// Open the save dataset window
    /// </summary>
    /// <returns>A string.</returns>
    Task<string> OpenSaveDatasetWindow();

    /// <summary>
    /// Set the title of the dataset editor window
    /// </summary>
    /// <param name="title">The title of the window</param>
    void SetWindowTitle(string title);

	/// <summary>
	/// Registers the editor that this dataset API serves, in the same way as the dossier API.
	/// </summary>
	void SetDesktopEditor(IDossierEditor editorApi);
  }
}
