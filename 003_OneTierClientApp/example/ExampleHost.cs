/*
 * Minimal host that implements all four editor- and server-facing interfaces in one object. Calls
 * worth checking are appended to Calls as one text line each, and server calls are answered at
 * once with JSON echoing the call name and its arguments, so a test can see exactly what reached
 * the host. Editors handed to SetDesktopEditor are shown through a hidden control whose handle
 * belongs to the constructing thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Workstation_Integration;

namespace HostExample
{
    /// <summary>
    /// The host's part, plainly: it shows each editor it is handed, records what the editors ask
    /// of it, and answers every server call from what it was asked.
    /// </summary>
    public class ExampleHost : IWorkstationDossierApi, IWorkstationDatasetApi, IDossierRestApi, IDatasetRestApi
    {
        /// <summary>
        /// Every write locks the list itself, since editors may call in while the UI thread reads
        /// it.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        private readonly Control ui = new Control();
        public readonly List<IDossierEditor> Editors = new List<IDossierEditor>();
        public string Title;

        /// <summary>
        /// To be made on the host's UI thread.
        /// </summary>
        public ExampleHost()
        {
            // Forcing the handle now matters: BeginInvoke in SetDesktopEditor throws on a control
            // whose handle was never created.
            ui.CreateControl();
        }

        private Task<WorkstationResponse> Answer(string call, params string[] args)
        {
            lock (Calls) Calls.Add(call + " " + string.Join(" ", args));
            // Each argument goes through JsonConvert.ToString, which quotes and escapes it, so
            // Answer("GetDFCSchema", "p1") answers {"call":"GetDFCSchema","args":["p1"]}.
            string json = "{\"call\":\"" + call + "\",\"args\":[" + string.Join(",", Array.ConvertAll(args, a => Newtonsoft.Json.JsonConvert.ToString(a))) + "]}";
            return Task.FromResult(new WorkstationResponse(json));
        }

        private void Record(string call)
        {
            lock (Calls) Calls.Add(call);
        }

        public bool IsDeveloperMode() { return false; }

        // The dossier editor's calls
        public Task<bool> Save() { Record("Save"); return Task.FromResult(true); }
        public Task<bool> SaveAs(string suggestName = "") { Record("SaveAs " + suggestName); return Task.FromResult(true); }
        public void UpdateBrowserStatus(bool isLoading = true) { }
        public Task<WorkstationResponse> OpenSelectDatasetWindow() { return Answer("OpenSelectDatasetWindow"); }
        /// <summary>
        /// Shows the editor on the host's thread; the host ends when its last editor closes.
        /// </summary>
        public void SetDesktopEditor(IDossierEditor editorApi)
        {
            Record("SetDesktopEditor");
            ui.BeginInvoke(new MethodInvoker(() =>
            {
                Form form = editorApi.GetForm();
                Editors.Add(editorApi);
                // The editor is removed before the count is checked, so ExitThread runs only when
                // the last open window closes; it ends the message loop of this thread, letting
                // its Application.Run return.
                form.FormClosed += (sender, e) => { Editors.Remove(editorApi); if (Editors.Count == 0) Application.ExitThread(); };
                form.Show();
            }));
        }
        public IWorkstationDatasetApi GetDatasetApi() { return this; }
        public Task<WorkstationResponse> GetColorPaletteList() { return Answer("GetColorPaletteList"); }
        public void SetIsConfigMode(bool isConfigMode) { Record("SetIsConfigMode " + isConfigMode); }
        public void SetDossierEditorStatus(DossierEditorStatus newStatus) { Record("SetDossierEditorStatus " + newStatus); }
        public bool AnyEnvironmentConnected() { return false; }
        public void ShowBusy(bool isBusy) { }
        public void InsertDatasetsToLiveDossier() { Record("InsertDatasetsToLiveDossier"); }
        public void CloseWindow(bool shouldForceClose) { Record("CloseWindow " + shouldForceClose); }
        /// <summary>
        /// Fixed answers: an ACG of 0 sets none of the access bits, and the server version is
        /// always 11.3.
        /// </summary>
        public int GetACG() { return 0; }
        public string GetServerVersion() { return "11.3"; }

        // The data import editor's calls
        public void ResizeWindow(double width, double height) { }
        public void ResizeWindowContent(double width, double height) { }
        public void SetWindowOrigin(double left, double top) { }
        public void PublishDataset(string jsonSerializedObjectInfo) { Record("PublishDataset " + jsonSerializedObjectInfo); }
        /// <summary>
        /// Canned dialog results: merge gives a merge definition with no entries, save gives an
        /// empty object, the ACL window reports false.
        /// </summary>
        public Task<string> OpenMergeDatasetWindow() { Record("OpenMergeDatasetWindow"); return Task.FromResult("{\"type\":\"merge\",\"definition\":[]}"); }
        public Task<bool> OpenDBRoleACLWindow(string dbroleID) { Record("OpenDBRoleACLWindow " + dbroleID); return Task.FromResult(false); }
        public Task<string> OpenSaveDatasetWindow() { Record("OpenSaveDatasetWindow"); return Task.FromResult("{}"); }
        public void SetWindowTitle(string title) { Record("SetWindowTitle " + title); Title = title; }

        // The server calls
        public Task<WorkstationResponse> SendAsync(string request, string taskId = null) { return Answer("SendAsync", taskId, request); }
        public Task<WorkstationResponse> GetPdfBinary(string nodeKey, string options)
        {
            Record("GetPdfBinary " + nodeKey);
            // The "PDF" is only marker text, %PDF-1.4 then key and options, as UTF-8 then Base64;
            // key n1 with options {} encodes the bytes of "%PDF-1.4 n1 {}".
            return Task.FromResult(new WorkstationResponse(Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF-1.4 " + nodeKey + " " + options))));
        }
        public string GetDossierServerURL() { return "http://localhost/"; }
        public Task<WorkstationResponse> GetDossierCustomVisList() { return Answer("GetDossierCustomVisList"); }
        /// <summary>
        /// The CSV answer is plain text, a header line "key" and then the node key, neither JSON
        /// nor Base64.
        /// </summary>
        public Task<WorkstationResponse> GetCSVBinary(string nodeKey, string options) { return Task.FromResult(new WorkstationResponse("key\n" + nodeKey + "\n")); }
        public Task<WorkstationResponse> GetProjectAccessToken(string projectId) { return Answer("GetProjectAccessToken", projectId); }
        public Task<WorkstationResponse> GetOnetierProjectInfo(string projectId) { return Answer("GetOnetierProjectInfo", projectId); }
        public Task<WorkstationResponse> GetSecurityFilter(string projectId, string options) { return Answer("GetSecurityFilter", projectId, options); }
        public Task<WorkstationResponse> GetDFCSchema(string projectId) { return Answer("GetDFCSchema", projectId); }
        public Task<WorkstationResponse> ExecuteDataset(string projectId, string base64EncodedData) { return Answer("ExecuteDataset", projectId, base64EncodedData); }
        public Task<WorkstationResponse> OpenDossier(string dossierId, bool isDossierLink, string requestBody) { return Answer("OpenDossier", dossierId, requestBody); }
    }
}
