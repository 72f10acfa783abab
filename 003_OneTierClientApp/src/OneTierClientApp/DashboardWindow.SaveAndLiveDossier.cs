/*
 * Connects a dashboard window that hosts a browser page to a workstation host and to local file
 * saving. Live document JSON arrives through SetDocJson, which keeps the raw text in
 * mLiveDocJsonStr and a parsed dictionary in mLiveDocJson. Most other methods read that dictionary
 * to answer questions about prompts, copyability, datasets and themes, and to set menu check
 * marks. Commands reach the page as script strings passed to webBrowser.ExecuteScriptAsync. Host
 * save results come back through the save worker's completion handler. Local saves pass through
 * saveDocumentPrompt, save and saveas, which share the controller's pending save path and waiting
 * flag before calling hSave.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Workstation_Integration;

namespace OneTierClientApp
{
    public partial class DashboardWindow : Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {
        #region methods

        // Primary methods


        #region RD Workstation Integration methods

        public void dossierSaveBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The using block disposes the guard built from mMethodDelegate when the handler ends,
            // including on every early return below.
            using (var saveGuard = new DashBoardScopeGuard(mMethodDelegate))
            {
                // The result is read as object[]. Entry 0 is a bool success flag. Entry 1 is an
                // optional string[]: item 1 is the command to run on success, item 2 the command
                // to run on failure, item 3 their shared argument, and optional item 4 the
                // force-close text. Reading e.Result rethrows if the worker's DoWork ended with an
                // exception.
                var results = (object[])e.Result;
                if (results == null || results.Length == 0) return;
                // After a successful save the page's undo stack is cleared, so the saved state
                // becomes the new starting point for undo.
                if ((bool)results[0])
                {
                    webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"resetUndoStack\")");
                    ShowJSWaitDialog(EnumEngineShowWait.EnumEngineShowWaitSaved);
                }
                // The load progress dialog is closed whether the save succeeded or failed.
                closeJSLoadProgressDialog();

                // When there is no second entry, only the success flag is acted on.
                if (results.Length < 2) return;
                var result = (String[])results[1];

                // A null array or one with fewer than four items skips the follow-up command. For
                // example, {true, {"x","a","b","c"}} runs executeCommand("a", "c"), while {false,
                // same array} runs executeCommand("b", "c").
                if (result != null && result.Length >= 4)
                {
                    string js = null;

                    if ((bool)results[0])
                    {
                        if (mLiveDocJson != null)
                        {
                            // Resetting stid to 0 after a save matters later: GetDocJson(true) and
                            // the next prompt-editor SetDocJson both read this value.
                            mLiveDocJson["stid"] = 0;
                        }

                        // The command name and argument are inserted as they are between double
                        // quotes in the script. An empty command name leaves js null, so nothing
                        // is run.
                        if (result[1].Length > 0)
                            js = string.Format("evrelorApp.executeCommand(\"{0}\", \"{1}\")", result[1], result[3]);
                    }
                    else
                    {
                        if (result[2].Length > 0)
                            js = string.Format("evrelorApp.executeCommand(\"{0}\", \"{1}\")", result[2], result[3]);
                    }

                    if (js != null && js.Length > 0)
                    {
                        webBrowser.ExecuteScriptAsync(js);
                    }
                }

                // The window is closed with force only when entry 4 is the literal string "true".
                if ((bool)results[0] && result != null && result.Length >= 5 && result[4] == "true")
                {
                    // This does nothing when no dossier API is attached.
                    mWSDossierApi?.CloseWindow(true);
                }

            }

        }


        /// <summary>
        /// Waits synchronously on the host's select-dataset call. The response message is copied
        /// into oDsid even when the call fails, and the returned flag tells the caller whether to
        /// use it. U1 marshals the bool as one byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool openReplaceDatasetWnd(ref string oDsid)
        {
            WorkstationResponse response = mWSDossierApi.OpenSelectDatasetWindow().Result;
            oDsid = response.Message;
            return response.IsSuccess;
        }


        /// <summary>
        /// Starts the host's insert-datasets flow and returns without reading any result from it.
        /// </summary>
        public void openInsertDatasetWnd()
        {
            mWSDossierApi.InsertDatasetsToLiveDossier();
        }


        /// <summary>
        /// Each call builds a fresh worker and attaches both handlers before starting it. With no
        /// dossier API the worker never starts, so mLivePalettelist keeps whatever it held before.
        /// </summary>
        public void getLivePaletteList()
        {

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(livePaletteBackgroundWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(livePaletteBackgroundWorker_RunWorkerCompleted);
            if (mWSDossierApi != null)
            {
                worker.RunWorkerAsync();
            }
        }

        public void livePaletteBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            // When the busy count cannot be raised, e.Result stays null. The completed handler
            // then returns early and leaves the cached list untouched.
            if (!IncrementBusyCount()) { return; }

            WorkstationResponse response = default(WorkstationResponse);
            try
            {
                // Waiting on the task here blocks only the worker thread, not the UI thread.
                // Exceptions are swallowed, so the completed handler still runs.
                response = mWSDossierApi.GetColorPaletteList().Result;
            }
            catch (Exception /*ex*/)
            {
            }
            // If the call threw, response stays default; this is only safe to read when
            // WorkstationResponse is a value type, and then it yields a false flag with a null
            // message.
            e.Result = new object[] { response.IsSuccess, response.Message };
        }


        /// <summary>
        /// Runs after the palette worker finishes and updates the cached palette list text.
        /// </summary>
        public void livePaletteBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            using (var guard = new DashBoardScopeGuard(mMethodDelegate))
            {
                var results = (object[])e.Result;
                if (results == null || results.Length < 2) return;

                // A failed fetch clears the cache to null instead of keeping an older list. A
                // result with fewer than two entries changes nothing.
                if ((bool)results[0])
                {
                    mLivePalettelist = (string)results[1];
                }
                else
                {
                    mLivePalettelist = null;
                }
            }
        }


        /// <summary>
        /// Parses palette info JSON holding "palettes" and "themes" arrays. It rebuilds
        /// mCustomThemeLists from the non-built-in themes and returns the "sup" palettes of the
        /// theme whose id equals iThemeID. Each returned palette gets name, colors and paletteType
        /// copied from its matching entry in "palettes". It returns null when either key is missing
        /// or the matching theme has no "sup". It returns an empty list when no theme matches.
        /// JObject.Parse throws on malformed text, and nothing here catches it.
        /// </summary>
        public List<Dictionary<string, object>> tryParsePaletteInfo(string iPaletteInfo, string iThemeID)
        {
            JToken paletteTokens = null;
            JToken themes = null;
            JObject result = JObject.Parse(iPaletteInfo);
            List<Dictionary<string, object>> themePalettes = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> palettes = new List<Dictionary<string, object>>();
            // Both keys must be present. Returning here happens before mCustomThemeLists is
            // replaced, so the previous list survives.
            if (!result.TryGetValue("palettes", out paletteTokens) || !result.TryGetValue("themes", out themes))
            {
                return null;
            }
            // From this point the custom theme list is rebuilt from scratch on every call.
            mCustomThemeLists = new List<Dictionary<string, object>>();
            object value = null;
            foreach (JToken theme in themes.Children())
            {
                Dictionary<string, object> item_list = theme.ToObject<Dictionary<string, object>>();
                value = null;
                if (item_list.TryGetValue("id", out value) && value!=null)
                {
                    string id=value.ToString();                        
                  if(!DossierTheme.isBuiltInTheme(id))
                    {
                        // For example, with iThemeID "t1", the custom theme "t1" gets checked =
                        // true and every other custom theme gets false. Themes without an id are
                        // left out entirely.
                        item_list["checked"] = id == iThemeID;
                        mCustomThemeLists.Add(item_list);
                    }
                }
            }
            // All palettes are collected first so each theme palette below can be matched against
            // them by id.
            foreach (JToken palette in paletteTokens.Children())
            {
                Dictionary<string, object> item_list=palette.ToObject<Dictionary<string, object>>();
                palettes.Add(item_list);
            }
            // The theme list is walked a second time. If several themes share the requested id,
            // each one appends its "sup" entries. A match without "sup" aborts the whole call with
            // null, even if an earlier match had already added entries.
            foreach (JToken theme in themes.Children())
            {
                Dictionary<string, object> theme_obj = theme.ToObject<Dictionary<string, object>>();
                value = null;
                // A theme with a null id is passed over, as in the first loop.
                if (theme_obj.TryGetValue("id", out value) && value != null && iThemeID == value.ToString())
                {
                    if (theme["sup"] != null)
                    {
                        foreach (JToken paletteToken in theme["sup"].Children())
                        {
                            themePalettes.Add(paletteToken.ToObject<Dictionary<string, object>>());
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            if (themePalettes != null && palettes != null)
            {
                foreach (Dictionary<string, object> themePalette in themePalettes)
                {
                    foreach (Dictionary<string, object> palette in palettes)
                    {
                        // Both dictionaries must hold their id keys, or the indexer throws
                        // KeyNotFoundException. The first palette whose id matches wins because of
                        // the break.
                        if (themePalette["paletteObjectID"].ToString() == palette["id"].ToString())
                        {
                            themePalette["name"] = palette["name"];
                            // Colors are stored as JSON text rather than as a token.
                            themePalette["colors"] = palette["colors"].ToString();
                            themePalette["paletteType"] = palette["paletteType"];
                            value = null;
                            // Needs mLiveDocJson to be set. checked becomes true when the text of
                            // the live document's "plt" value contains this paletteObjectID.
                            if (mLiveDocJson.TryGetValue("plt", out value) && value.ToString().Contains(themePalette["paletteObjectID"].ToString()))
                            {
                                themePalette["checked"] = true;
                            }
                            break;
                        }
                    }
                }
            }
            return themePalettes;
        
        }

        /// <summary>
        /// Returns true only if, across all datasets in the live document, some dataset has
        /// tables[0].xdaType "2" and some dataset has att[0] with t "12" and st "3076". The two
        /// flags accumulate across the loop, so they may come from different datasets. Any parse or
        /// lookup error is logged and gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsDatasetHasRecursiveAttribute()
        {
           


                // The field is read once into a local so the whole check works on one dictionary
                // even if SetDocJson replaces the field meanwhile.
                Dictionary<string, object> dictLiveDoc = mLiveDocJson;
                if (dictLiveDoc != null)
                {
                    try
                    { 

                    object datasets =null;
                    bool bDatasetHasRecursiveAttribute = false;
                    bool bDrillDown = false;                    

                    JObject objDatasetsInfo =null;
                    if (dictLiveDoc.TryGetValue("datasets", out datasets))
                    {
                        // The "datasets" value is parsed again from its text. Each property name
                        // becomes the first step of the SelectToken paths below, and a missing
                        // path yields null, which matches none of the tested values.
                        objDatasetsInfo = JObject.Parse(datasets.ToString());
                        foreach (var dataset in objDatasetsInfo.Properties())
                        {
                            string key = dataset.Name;
                            string path = key + ".tables[0].xdaType";
                            string xdaType = (string)objDatasetsInfo.SelectToken(path);
                            if (xdaType == "2")
                            {
                                bDrillDown = true;
                            }

                            string typePath = key + ".att[0].t";
                            string attType = (string)objDatasetsInfo.SelectToken(typePath);

                            string subTypePath = key + ".att[0].st";
                            string attSubType = (string)objDatasetsInfo.SelectToken(subTypePath);
                            
                            if (attType == "12")
                            {
                                if (attSubType == "3076")
                                {
                                    bDatasetHasRecursiveAttribute = true;
                                }
                            }
                        }
                        
                        if (bDrillDown && bDatasetHasRecursiveAttribute)
                        {
                            return true;
                        }

                    }

                    return false;
                    }
                    catch (Exception ex)
                    {
                        String strMessage = ex.Message;
                        ControllerProxy.WriteToLog(MethodInfo.GetCurrentMethod().ToString(), strMessage);
                        return false;

                    }
                }
                    return false;
        }
        /// <summary>
        /// Returns true when "prompted" converts to true, or else when "hasPrompted" reads as "1".
        /// For example, prompted false and hasPrompted 1 gives true. A "prompted" value that
        /// Convert.ToBoolean cannot parse throws, which is logged and gives false without checking
        /// "hasPrompted".
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool HasPrompt()
        {

            Dictionary<string, object> dictLiveDoc = mLiveDocJson;
            if (dictLiveDoc == null)
            { return false; }
            else
            {
                    try
                    {
                        object prompted = null;
                        object hasPrompted = null;
                        if (dictLiveDoc.TryGetValue("prompted", out prompted))
                        {
                            if (Convert.ToBoolean(prompted))
                            {
                                return true;
                            }
                        }
                        {
                            hasPrompted = null;
                            if (mLiveDocJson.TryGetValue("hasPrompted", out hasPrompted))
                            {
                                if (Convert.ToString(hasPrompted) == "1")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ControllerProxy.WriteToLog(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                        return false;

                    }

            }
            return false;
        }
        /// <summary>
        /// This method and the next two forward menu actions to the page as named commands.
        /// ExecuteScriptAsync returns without waiting for the script to run.
        /// </summary>
        public virtual void ShowImportDataWindow()
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"importFile\")");
        }
        public virtual void ShowReportEditor()
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"createDataset\")");
        }
        public virtual void AddDatasetMenuItemAction()
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"addDataset\")");
        }
        /// <summary>
        /// Registers this window with the dossier API when it exists, otherwise with the dataset
        /// API, never both. Errors are swallowed so that a failed registration does not stop the
        /// window.
        /// </summary>
        public void SetWindowToWS()
        {
            try
            {
                if (mWSDossierApi != null)
                {
                    mWSDossierApi.SetDesktopEditor(this);
                }
                else if (mWorkstationDatasetApi != null)
                {
                    mWorkstationDatasetApi.SetDesktopEditor(this);
                }
            }
            catch (Exception /*ex*/)
            {
            }
        }
        /// <summary>
        /// Does nothing when no dossier API is attached.
        /// </summary>
        public void SetWSBusy([MarshalAs(UnmanagedType.U1)] bool iBusy)
        {
            mWSDossierApi?.ShowBusy(iBusy);
        }
        /// <summary>
        /// The document is consulted only in workstation live mode; every other mode answers true.
        /// In live mode, a missing document or "defn" also gives true, and so does a "defn" without
        /// "copyable". The bool cast of a present "copyable" value is not guarded by any catch.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsCopyable()
        {
            bool isCopyable = true;
            if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
            {
                object root = null;
                Dictionary<string, object> dictLiveDoc =mLiveDocJson;
                if (dictLiveDoc != null && dictLiveDoc.TryGetValue("defn", out root))
                {
                    JObject objDefn = JObject.Parse(root.ToString());
                    JToken copyableState = null;
                    if (objDefn.TryGetValue("copyable", out copyableState))
                    {
                        isCopyable = (bool)copyableState;
                    }
                }
                else
                {
                    return true;
                }
            }

            return isCopyable;
        }
        public void CloseWindow([MarshalAs(UnmanagedType.U1)] bool iForceClose)
        {
            mWSDossierApi?.CloseWindow(iForceClose);
        }
        /// <summary>
        /// When a controller exists, its default save folder is set to the file's directory before
        /// hSave writes the file. The method returns true in every case, including when there is no
        /// controller and nothing is saved.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SaveDossier(string filePath, [MarshalAs(UnmanagedType.U1)] bool iExportCredential)
        {

            if (controller != null)
            {

                controller.SetEVRELORPath(Path.GetDirectoryName(filePath));
                hSave(filePath);
            }


            return true;
        }



        /// <summary>
        /// Maps the two flags to four page commands. With close, "saveAndClose" is sent with the
        /// save-as flag as its argument. Without close, "save" is sent for save-as and "dSave"
        /// otherwise.
        /// </summary>
        public virtual void DoSaveLogic([MarshalAs(UnmanagedType.U1)] bool ibSaveAs, [MarshalAs(UnmanagedType.U1)] bool ibClose)
        {
            if (ibClose)
            {
                if (ibSaveAs)
                    webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"saveAndClose\", true)");
                else
                    webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"saveAndClose\", false)");
            }
            else
            {
                if (ibSaveAs)
                    webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"save\")");
                else
                    webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"dSave\")");
            }
        }
        /// <summary>
        /// A null document clears both the text and the dictionary. Otherwise the text is passed
        /// through the controller's Unicode escaping and then parsed. A payload with a
        /// "PromptEditor" key is stored with promptState and the previous stid added. Any other
        /// payload is stored as given and releases the host's busy state.
        /// </summary>
        public void SetDocJson(String docJson, int iPromptState)
        {
            object promptedNewObject = null;
            if (docJson == null)
            {
                mLiveDocJsonStr = null;
                mLiveDocJson = null;
            }
            else
            {
                docJson = controller.escapeInvalidUnicodeCharacters(docJson);
                JObject jsonItem = JObject.Parse(docJson);
                JToken validObj = null;
                if(jsonItem.TryGetValue("PromptEditor", out validObj))
                { 
                        // The host is marked busy only when the window is not already in prompt
                        // editor state.
                        if (IsPromptEditorState() == false)
                        {
                            SetWSBusy(true);
                        }
                    // JObject.Add throws if the payload already holds a "promptState" or "stid"
                    // property.
                    jsonItem.Add("promptState", iPromptState);
                    int oldStid = 0;
                    object obj = null;
                    Dictionary<string, object> dictLiveDoc = mLiveDocJson;
                    if (dictLiveDoc != null && (dictLiveDoc.TryGetValue("stid", out obj)))
                    {
                        // The stid is carried over from the previous document. For example, a
                        // previous stid of 7 gives the new document stid 7. After a successful
                        // save, the stid was reset to 0, so the new document gets 0; with no
                        // previous document it also gets 0.
                        oldStid = Convert.ToInt32(obj);
                    }
                    jsonItem.Add("stid", oldStid);
                    docJson = jsonItem.ToString();
                    mLiveDocJsonStr = docJson;
                    // The dictionary is built from the re-serialized text, so it includes the
                    // added keys. Nested objects come back as JSON tokens, which is why readers
                    // elsewhere call ToString and parse again.
                    JObject liveDocItem= JObject.Parse(docJson);
                    mLiveDocJson = liveDocItem.ToObject<Dictionary<string, object>>();


                }
                else
                {
                    mLiveDocJsonStr = docJson;
                    mLiveDocJson = jsonItem.ToObject<Dictionary<string, object>>();

                    SetWSBusy(false); 
                }
            }
        }
        /// <summary>
        /// With suppression on and an stid present, only a small JSON object is returned instead of
        /// the whole document. For example, stid 5 gives {"stid":5}. In every other case the stored
        /// document text is returned, which may be null.
        /// </summary>
        public string GetDocJson([MarshalAs(UnmanagedType.U1)] bool ibSuppressData)
        {
            object stid = null;
            Dictionary<string, object> dictLiveDoc =mLiveDocJson;
            if (ibSuppressData)
            {
                stid = null;
                if (dictLiveDoc != null && dictLiveDoc.TryGetValue("stid", out stid))
                {
                    int st = Convert.ToInt32(stid);
                    return "{\"stid\":" + Convert.ToString(st) + "}";
                }
            }
            return GetDocJson();
        }
        public string GetDocJson()
        {
            return mLiveDocJsonStr;
        }
        /// <summary>
        /// Syncs the check marks of the view menu items with the "root" of the live document's
        /// "defn". It needs mLiveDocJson to be set. Items 0 and 7 follow "dsv" and "tocv" in root.
        /// Items 1 to 3 follow marker names in the layout's "children" text, item 4 follows "go",
        /// item 5 follows "lyr", and item 6 is left as it is.
        /// </summary>
        public void updateLiveViewItem()
        {
            JToken defnObj=null;
            object layout = null;
            object root=null;
            
            if (mLiveDocJson.TryGetValue("defn", out root))
            {
                JObject objDefn = JObject.Parse(root.ToString());
                
                defnObj = null;
                Dictionary<string, object> layoutObj = null;
                if (objDefn.TryGetValue("root", out defnObj))
                {
                    Dictionary<string, object> defnItem = defnObj.ToObject<Dictionary<string, object>>();
                    // Whether a layout exists is decided by a text search of the whole root token,
                    // and then the value is read from root's own "layoutXML" property.
                    if (defnObj.ToString().Contains("layoutXML"))
                    {
                        layoutObj = defnObj["layoutXML"].ToObject<Dictionary<string, object>>();
                    }
                    layout = null;
                    for (int i = 0; i < viewItem.MenuItems.Count; i++)
                    {
                        // Without a layout, items 1 to 4 are all checked and their switch cases
                        // are skipped.
                        if ((layoutObj == null) && (i == 1 || i == 2 || i == 3 || i == 4))
                        {
                            viewItem.MenuItems[i].Checked = true;
                            continue;
                        }
                        switch (i)
                        {
                            case 0:
                                {
                                    if (defnItem == null)
                                        break;
                                   if(defnItem.TryGetValue("dsv", out layout))
                                    {
                                        viewItem.MenuItems[0].Checked = Convert.ToBoolean(layout);
                                    }
                                    break;
                                }
                            case 1:
                                {
                                    if (layoutObj == null)
                                        break;
                                    if (layoutObj.TryGetValue("children", out layout))
                                    {
                                        // The child list is serialized and searched for the
                                        // marker, so the item is checked when the marker appears
                                        // anywhere in that text.
                                        viewItem.MenuItems[1].Checked = layout.ToString().Contains("vi_drz");
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    if (layoutObj == null)
                                        break;
                                    if (layoutObj.TryGetValue("children", out layout))
                                    {
                                        viewItem.MenuItems[2].Checked = layout.ToString().Contains("vi_prp");
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    if (layoutObj == null)
                                        break;
                                    if (layoutObj.TryGetValue("children", out layout))
                                    {
                                        viewItem.MenuItems[3].Checked = layout.ToString().Contains("vi_flt");
                                    }
                                    break;
                                }
                            case 4:
                                {
                                    if (layoutObj == null)
                                        break;
                                    if (layoutObj.TryGetValue("go", out layout))
                                    {
                                        viewItem.MenuItems[4].Checked = Convert.ToBoolean(layout);
                                    }
                                    break;
                                }
                            case 5:
                                {
                                    // With a layout, item 5 follows "lyr", and a missing "lyr"
                                    // unchecks it.
                                    if (layoutObj != null)
                                    {
                                        if (layoutObj.TryGetValue("lyr", out layout))
                                        {
                                            viewItem.MenuItems[5].Checked = Convert.ToBoolean(layout);
                                        }
                                        else
                                        {
                                            viewItem.MenuItems[5].Checked = false;
                                        }
                                        break;
                                    }
                                    // if server is higher version and no layout info, default to responsive
                                    string serverVersion = "";
                                    // The server version is fetched from the browser wrapper and
                                    // cached only while mServerVersion is an empty string. After
                                    // that, the cached value is reused.
                                    if (serverVersion == mServerVersion)
                                    {
                                        JObject serverItem = JObject.Parse(mWebBrowserFormWrapper.getServerVersion());
                                        JToken iServerVersion = null;
                                        if (serverItem.TryGetValue("iServerVersion", out iServerVersion))
                                        {
                                            serverVersion = iServerVersion.ToString();
                                            mServerVersion = serverVersion;
                                        }
                                    }
                                    else
                                    {
                                        serverVersion = mServerVersion;
                                    }

                                    // With no layout, item 5 falls back to the outcome of
                                    // comparing the server version against "11.2".
                                    if (isSupportedVersion(serverVersion, "11.2"))
                                    {
                                        viewItem.MenuItems[5].Checked = true;
                                    }
                                    else
                                    {
                                        viewItem.MenuItems[5].Checked = false;
                                    }
                                    break;
                                }
                            case 6:
                                {
                                    break;
                                }
                            case 7:
                                {
                                    if (defnItem != null)
                                    {
                                        if (defnItem.TryGetValue("tocv", out layout))
                                        {
                                            viewItem.MenuItems[7].Checked = Convert.ToBoolean(layout);
                                        }
                                    }
                                    break;
                                }
                            default:
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs mLiveDocJson to be set and at least three style menu items. The theme's "did" is
        /// read after parsing "thm" as flat string pairs.
        /// </summary>
        public string getLiveDossierThemeID()
        {
            // This default id is returned whenever the document has no theme, or its theme has
            // no "did".
            string themeID = DossierTheme.defaultThemeID;
            object themeJson=null;
            if (mLiveDocJson.TryGetValue("thm", out themeJson))
            {
                JObject jLiveDocTheme = JObject.Parse(themeJson.ToString());
                Dictionary<string, string> dLiveDocTheme = jLiveDocTheme.ToObject<Dictionary<string, string>>();
                string did;
                if (dLiveDocTheme.TryGetValue("did", out did)) themeID = did;
            }
            // Exactly the style item whose Name equals the theme id is checked. For example, a
            // theme id matching no item name leaves all three unchecked.
            for (int i = 0; i < 3; i++)
            {
                styleItem.MenuItems[i].Checked = themeID == styleItem.MenuItems[i].Name;
            }
            return themeID;
        }

        public void OnBrowserHandleCreated(object sender, EventArgs e)
        {
        }

        public void ForceClose()
        {
            // The forced-shutdown flag is set before Close, so it is already in place while the
            // form closes.
            controller.SetForceShutdown();
            Close();
        }

        public ControllerProxy GetController()
        {
            return controller;
        }

        public ControllerManagerProxy GetControllerManager()
        {
            return controllerManager;
        }

        public void run_checkupdate_thread()
        {
            mMainAppForm.run_checkupdate_thread();
        }
        /// <summary>
        /// Ignored during shutdown. Otherwise this window and its controller become the main form's
        /// current ones, so later actions routed through the controller manager reach this window.
        /// </summary>
        public void OnDashboardWindowActivated(object sender, EventArgs e)
        {
            if (mShuttingDown)
            {
             return;
            }
            if (mMainAppForm != null)
            {
                mMainAppForm.mCurrentDashboardWindow = this;
                mMainAppForm.GetControllerManager().setCurrentController(controller);
                this.BringToFront();
            }            
        }
        /// <summary>
        /// Returns No without asking in visualization builder mode or when the document is
        /// unchanged. Otherwise it asks Yes/No/Cancel and saves on Yes. The document name replaces
        /// %1 in the localized prompt.
        /// </summary>
        public DialogResult saveDocumentPrompt()
        {
            if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowVisBuilder)
            {
                return DialogResult.No;
            }
            if (controller.DocumentChanged() == false)
                return DialogResult.No;
     
            // Each buffer's capacity is passed along as its size limit for the controller to fill.
            StringBuilder docName = new StringBuilder(2048);
            controller.GetStringByType(3, docName, docName.Capacity);//iThreeTypeDocumentName
            StringBuilder documentChangedPromptTitle = new StringBuilder(255);
            controller.getLocaledString(0x40009E7F, documentChangedPromptTitle, documentChangedPromptTitle.Capacity);
            StringBuilder documentChangedPrompt = new StringBuilder(255);
            controller.getLocaledString(0x40009E80, documentChangedPrompt, documentChangedPrompt.Capacity);
            StringBuilder yesButtonText = new StringBuilder(255);
            controller.getLocaledString(0x40009E0C, yesButtonText, yesButtonText.Capacity);
            StringBuilder noButtonText = new StringBuilder(255);
            controller.getLocaledString(0x4000A090, noButtonText, noButtonText.Capacity);
            StringBuilder cancelButtonText = new StringBuilder(255);
            controller.getLocaledString(0x40009E45, cancelButtonText, cancelButtonText.Capacity);
            string[] buttonTexts = { yesButtonText.ToString(), noButtonText.ToString(), cancelButtonText.ToString() };
            string msgTitle = documentChangedPromptTitle.ToString();
            string docChangedPrompt = documentChangedPrompt.ToString().Replace("%1", docName.ToString());

            // The message box is owned by a helper form built with the three localized button
            // texts. The helper is shown before the box and closed right after it.
            MessageBoxExW.DummyForm msgBoxForm = new MessageBoxExW.DummyForm(MessageBoxButtons.YesNoCancel, buttonTexts);
            msgBoxForm.Show(this);
            msgBoxForm.WatchForActivate = true;
            DialogResult result = MessageBox.Show(msgBoxForm, docChangedPrompt, msgTitle, MessageBoxButtons.YesNoCancel);
            msgBoxForm.Close();
            // The window is restored and activated after the dialog so that it is visible again.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();

            if (result == DialogResult.Yes)
            {
                //is new document?
                StringBuilder strDocPath = new StringBuilder(4096);
                controller.GetStringByType(4, strDocPath, strDocPath.Capacity);//iFourTypeDocumentPath
                // An empty path means the document was never saved, so a save dialog runs first.
                // Cancelling it cancels the whole prompt, as nothing was saved.
                if (string.IsNullOrEmpty(strDocPath.ToString()))
                {
                    strDocPath.Clear();
                    controller.GetStringByType(3, strDocPath, strDocPath.Capacity);//iThreeTypeDocumentName
                    string filename = strDocPath.ToString();

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "CallaVia Files (*.evrelor)|*.evrelor";
                    saveFileDialog.FilterIndex = 2; //.evrelor
                    saveFileDialog.RestoreDirectory = true;

                    saveFileDialog.FileName = filename + ".evrelor";

                    strDocPath.Clear();
                    controller.getLocaledString(0x40009E32, strDocPath, strDocPath.Capacity);//saveAsDialogTitle "Save As"

                    saveFileDialog.Title = strDocPath.ToString();

                    controller.GetEVRELORPath(strDocPath, strDocPath.Capacity);
                    //save file directory as .evrelor default folder
                    string strFolderPath = strDocPath.ToString();
                    if (!string.IsNullOrEmpty(strFolderPath))
                    {
                        saveFileDialog.InitialDirectory = strFolderPath;
                    }

                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (!String.IsNullOrEmpty(saveFileDialog.FileName))
                        {
                            // Order matters here. The folder is remembered first. Then the pending
                            // path is set so that save() uses it instead of the empty document
                            // path. The menu is disabled and the waiting flag set before save
                            // runs.
                            controller.SetEVRELORPath(Path.GetDirectoryName(saveFileDialog.FileName));
                            controller.SetWaitingForSaveFilePath(saveFileDialog.FileName);
                            disableMenu();
                            controller.SetWaitingForSaving(1);
                            save();
                        }
                    }
                    else
                    {
                        // If the dialog returns OK with an empty file name, nothing is saved and
                        // the result stays Yes.
                        result = DialogResult.Cancel;
                    }
                }
                else
                {
                    // For a document that already has a path, save() finds no pending path and
                    // falls back to that stored path.
                    disableMenu();
                    controller.SetWaitingForSaving(1);
                    save();
                }

            }

            return result;
        }
        /// <summary>
        /// When called off the UI thread, the method re-invokes itself on the UI thread through
        /// Invoke, which waits for it to finish. The location is set only on the UI thread.
        /// </summary>
        public void setWindowOrigin(int left, int top)
        {
            if (this.InvokeRequired)
            {
                SetWindowOriginDelegate d = new SetWindowOriginDelegate(setWindowOrigin);
                this.Invoke(d, new object[] { left, top });
            }
            else
            {
                this.Location = new Point(left, top);
            }
        }
        /// <summary>
        /// Uses the same UI-thread marshalling as setWindowOrigin, but sets the window size.
        /// </summary>
        public void setWindowContentSize(int width, int height)
        {
            if (this.InvokeRequired)
            {
                SetWindowContentSizeDelegate d = new SetWindowContentSizeDelegate(setWindowContentSize);
                this.Invoke(d, new object[] { width, height });
            }
            else
            {
                this.Size = new Size(width, height);
            }
        }
        public void save()
        {
            //will save the selected dashboard and can trigger save as dialog
            string docPath = controller.GetWaitingForSaveFilePath();
            // A pending path is used once and cleared, so a later save falls back to the
            // document's own path.
            if (!string.IsNullOrEmpty(docPath))
            {               
                controller.SetWaitingForSaveFilePath(null);
            }
            else
            {
                StringBuilder strDocPath = new StringBuilder(2048);
                controller.GetStringByType(4, strDocPath, strDocPath.Capacity);//iFourTypeDocumentPath
                docPath = strDocPath.ToString();
            }
            // With neither path, saving goes through the Save As dialog. The waiting flag is set
            // back to 0 only on the hSave branch; the saveas branch leaves it as it was.
            if (string.IsNullOrEmpty(docPath))
            {
                saveas();
            }
            else
            {
                hSave(docPath);
                controller.SetWaitingForSaving(0);
            }
        }
        /// <summary>
        /// Cancelling the dialog, or returning an empty name, saves nothing and gives the caller no
        /// sign of it. On OK, the chosen folder becomes the controller's default save folder.
        /// </summary>
        public void saveas()
        {
            //new document
            StringBuilder docName = new StringBuilder(4096);
            controller.GetStringByType(3, docName, docName.Capacity);//iThreeTypeDocumentName
            string filename = docName.ToString();
            //save document to local .evrelor format
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "CallaVia Files (*.evrelor)|*.evrelor";
            saveFileDialog.FilterIndex = 2; //.evrelor
            saveFileDialog.RestoreDirectory = true;

            saveFileDialog.FileName = filename + ".evrelor";

            docName.Clear();
            controller.getLocaledString(0x40009E32, docName, docName.Capacity);//saveAsDialogTitle "Save As"

            saveFileDialog.Title = docName.ToString();

            // The same buffer is reused for the name, the dialog title and the folder lookup.
            controller.GetEVRELORPath(docName, docName.Capacity);
            //save file directory as .evrelor default folder
            string strFolderPath = docName.ToString();
            if (!string.IsNullOrEmpty(strFolderPath))
            {
                saveFileDialog.InitialDirectory = strFolderPath;
            }

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    controller.SetEVRELORPath(Path.GetDirectoryName(saveFileDialog.FileName));
                    hSave(saveFileDialog.FileName);
                }
            }
        }
        /// <summary>
        /// Forwards the click to the main application form.
        /// </summary>
        public void welcomeItem_Click(object sender, EventArgs e)
        {
            mMainAppForm.welcomeItem_Click(sender,e);
        }
        #endregion

        #endregion
    }
}
