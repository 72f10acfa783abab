/*
 * Stands in for the host side of the editor by implementing the four host interfaces in one
 * object; the dataset API getter returns the object itself. Every recorded call becomes one
 * space-joined line, and tests read a snapshot of these lines through Calls. Server calls answer
 * with JSON that echoes the call text, or with an error response while ErrorCode is nonzero.
 * Editors handed over are shown on the thread that built the Host, through a hidden control
 * created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Workstation_Integration;

namespace OneTierClientApp.Tests
{
    /// <summary>
    /// The Workstation host's part for the tests: it shows the editors it is handed and records each
    /// call; server calls answer with what they were asked, or fail with ErrorCode when it is set.
    /// </summary>
    public class Host : IWorkstationDossierApi, IWorkstationDatasetApi, IDossierRestApi, IDatasetRestApi
    {
        /// <summary>
        /// Guarded by its own lock, because host calls can come from threads other than the test
        /// thread.
        /// </summary>
        private readonly List<string> calls = new List<string>();
        /// <summary>
        /// CreateControl in the constructor gives this control the handle that BeginInvoke needs,
        /// tied to the constructing thread.
        /// </summary>
        private readonly Control ui = new Control();
        /// <summary>
        /// Filled on the ui control's thread by SetDesktopEditor.
        /// </summary>
        public readonly List<IDossierEditor> Editors = new List<IDossierEditor>();
        /// <summary>
        /// When nonzero, Answer and GetCSVBinary return new WorkstationResponse(ErrorCode) instead
        /// of a payload. GetPdfBinary and the other methods ignore it.
        /// </summary>
        public long ErrorCode;

        /// <summary>To be made on the UI thread.</summary>
        public Host()
        {
            ui.CreateControl();
        }

        public string[] Calls
        {
            // Returns a copy taken under the lock, so callers can enumerate it while more calls
            // are recorded.
            get { lock (calls) return calls.ToArray(); }
        }

        /// <summary>
        /// Returns answer unchanged so that it can wrap a return expression. string.Join writes
        /// null parts as empty, so SendAsync("r") with no taskId records "SendAsync  r" with two
        /// spaces.
        /// </summary>
        private T Record<T>(T answer, params object[] call)
        {
            lock (calls) calls.Add(string.Join(" ", call));
            return answer;
        }

        private Task<WorkstationResponse> Answer(params object[] call)
        {
            string text = string.Join(" ", call);
            // ErrorCode is read on each call. With it zero, GetDFCSchema("p1") answers
            // {"call":"GetDFCSchema p1"}.
            return Task.FromResult(Record(ErrorCode != 0 ? new WorkstationResponse(ErrorCode) : new WorkstationResponse(Newtonsoft.Json.JsonConvert.SerializeObject(new { call = text })), call));
        }

        public void SetDesktopEditor(IDossierEditor editorApi)
        {
            // Posted, not run, so this returns before the editor is added or shown; tests must
            // wait for the form.
            ui.BeginInvoke(new MethodInvoker(() => { Editors.Add(editorApi); editorApi.GetForm().Show(); }));
        }

        public Task<bool> Save() { return Task.FromResult(Record(true, "Save")); }
        public Task<bool> SaveAs(string suggestName = "") { return Task.FromResult(Record(true, "SaveAs", suggestName)); }
        public void UpdateBrowserStatus(bool isLoading = true) { }
        public Task<WorkstationResponse> OpenSelectDatasetWindow() { return Answer("OpenSelectDatasetWindow"); }
        public IWorkstationDatasetApi GetDatasetApi() { return this; }
        public Task<WorkstationResponse> GetColorPaletteList() { return Answer("GetColorPaletteList"); }
        public void SetIsConfigMode(bool isConfigMode) { Record(0, "SetIsConfigMode", isConfigMode); }
        public void SetDossierEditorStatus(DossierEditorStatus newStatus) { Record(0, "SetDossierEditorStatus", newStatus); }
        public bool AnyEnvironmentConnected() { return false; }
        public void ShowBusy(bool isBusy) { }
        public void InsertDatasetsToLiveDossier() { Record(0, "InsertDatasetsToLiveDossier"); }
        public void CloseWindow(bool shouldForceClose) { Record(0, "CloseWindow", shouldForceClose); }
        public bool IsDeveloperMode() { return false; }
        public int GetACG() { return 0; }
        public string GetServerVersion() { return "11.3"; }

        public void ResizeWindow(double width, double height) { }
        public void ResizeWindowContent(double width, double height) { }
        public void SetWindowOrigin(double left, double top) { }
        public void PublishDataset(string jsonSerializedObjectInfo) { Record(0, "PublishDataset", jsonSerializedObjectInfo); }
        public Task<string> OpenMergeDatasetWindow() { return Task.FromResult(Record("{\"merged\":1}", "OpenMergeDatasetWindow")); }
        /// <summary>
        /// Answers true only for a non-empty id.
        /// </summary>
        public Task<bool> OpenDBRoleACLWindow(string dbroleID) { return Task.FromResult(Record(dbroleID.Length > 0, "OpenDBRoleACLWindow", dbroleID)); }
        public Task<string> OpenSaveDatasetWindow() { return Task.FromResult(Record("{\"saved\":1}", "OpenSaveDatasetWindow")); }
        public void SetWindowTitle(string title) { Record(0, "SetWindowTitle", title); }

        public Task<WorkstationResponse> SendAsync(string request, string taskId = null) { return Answer("SendAsync", taskId, request); }
        public Task<WorkstationResponse> GetPdfBinary(string nodeKey, string options)
        {
            // The bytes are the text "%PDF-1.4 " followed by options. Only nodeKey is recorded.
            return Task.FromResult(Record(new WorkstationResponse(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("%PDF-1.4 " + options))), "GetPdfBinary", nodeKey));
        }
        public string GetDossierServerURL() { return "http://localhost/"; }
        public Task<WorkstationResponse> GetDossierCustomVisList() { return Answer("GetDossierCustomVisList"); }
        /// <summary>
        /// For node K1 the CSV is the two lines "key" and "K1".
        /// </summary>
        public Task<WorkstationResponse> GetCSVBinary(string nodeKey, string options) { return Task.FromResult(Record(ErrorCode != 0 ? new WorkstationResponse(ErrorCode) : new WorkstationResponse("key\n" + nodeKey + "\n"), "GetCSVBinary", nodeKey)); }
        public Task<WorkstationResponse> GetProjectAccessToken(string projectId) { return Answer("GetProjectAccessToken", projectId); }
        public Task<WorkstationResponse> GetOnetierProjectInfo(string projectId) { return Answer("GetOnetierProjectInfo", projectId); }
        public Task<WorkstationResponse> GetSecurityFilter(string projectId, string options) { return Answer("GetSecurityFilter", projectId, options); }
        public Task<WorkstationResponse> GetDFCSchema(string projectId) { return Answer("GetDFCSchema", projectId); }
        public Task<WorkstationResponse> ExecuteDataset(string projectId, string base64EncodedData) { return Answer("ExecuteDataset", projectId, base64EncodedData); }
        /// <summary>
        /// isDossierLink is not recorded.
        /// </summary>
        public Task<WorkstationResponse> OpenDossier(string dossierId, bool isDossierLink, string requestBody) { return Answer("OpenDossier", dossierId, requestBody); }
    }
}
