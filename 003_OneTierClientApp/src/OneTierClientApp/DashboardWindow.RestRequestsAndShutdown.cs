/*
 * Converts manipulation requests into REST-style JSON, holds the pause, prompt-editor and
 * unpublished-cube state, drives the embedded browser through script commands, and coordinates
 * shutdown. Shutdown depends on two fields shared under lock(this): mShuttingDown and mnBusyCount.
 * Once shutdown starts, IncrementBusyCount refuses new work. ReadyToShutdown reports true only
 * when no busy count remains and the controller also agrees. Release then tells the controller it
 * is shutting down before disposing it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Datalogics.PDFL;
using System.Text;
using System.Windows;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneTierClientApp
{
    public partial class DashboardWindow : Form, Workstation_Integration.IDossierEditor, Workstation_Integration.IDatasetEditor, Workstation_Integration.IVisulizationEditor
    {
        /// <summary>
        /// Returns false with a JSON message in responseBuffer when the outer request or its nested
        /// "params" fails to parse, or when the actions list is empty. On success it returns true
        /// and writes the rebuilt payload.
        /// </summary>
        public bool ConvertToRestRequest(string originalRequestBuffer, ref string responseBuffer)
        {
            JObject oRequestJSON, actionsListJSON;
            JObject ret = null;
            
            // parsing original request.
            try
            {
                oRequestJSON = JObject.Parse(originalRequestBuffer);
            }
            catch (Exception ex)
            {
                responseBuffer = "{\"message\":\"Invalid json request received.\"}";
                return false;
            }

            // Tasks other than "mojoRWManipulation" count as success and leave responseBuffer as
            // the caller passed it.
            if ((string)oRequestJSON["taskId"] != "mojoRWManipulation")
                return true;
            // "params" carries JSON as a string, so it needs a second parse.
            string originalRequestJSON = (string)oRequestJSON["params"];

            try
            {
                actionsListJSON = JObject.Parse(originalRequestJSON);
            }
            catch (Exception ex)
            {
                responseBuffer = "{\"message\":\"Invalid json request received.\"}";
                return false;
            }

            if (!actionsListJSON.HasValues) // for Workstation & Windows scenario, directly return false if actionsListJSON is not existing
            {
                responseBuffer = "{\"message\":\"Invalid Actions List.\"}"; // just to avoid null being returned
                return false;
            }

            // Output shape: {"pageState":{"widgetState":{"actions":[...]}},"dataOptions":{...}};
            // "dataOptions" is inserted after "pageState" so it comes second in the serialized
            // text.
            ret = new JObject(new JProperty("pageState",
                new JObject(new JProperty("widgetState",
                    new JObject(new JProperty("actions", actionsListJSON["actions"]))))));
            JObject dataOptionsJSON = new JObject();
            JObject partialRetrievalJSON = (JObject)actionsListJSON["partialRetrieval"];

            if (partialRetrievalJSON != null && partialRetrievalJSON.HasValues)
            {
                // Each named filter becomes one array entry holding its key plus its own
                // properties. For example, filters {"f1":{"a":1}} becomes
                // "filter":[{"key":"f1","a":1}], followed by the original "nodes" value.
                JObject newFiltersJSON = new JObject(new JProperty("filter", new JArray()));
                JObject filtersJSON = (JObject)partialRetrievalJSON["filters"];
                foreach (var filterJSON in filtersJSON.Properties())
                {
                    JObject filterEntryJSON = new JObject(new JProperty("key", filterJSON.Name));
                    foreach (JProperty filterProperty in filtersJSON[filterJSON.Name])
                    {
                        filterEntryJSON.Add(filterProperty);
                    }
                    ((JArray)newFiltersJSON["filter"]).Add(filterEntryJSON);
                }
                newFiltersJSON.Property("filter").AddAfterSelf(new JProperty("nodes", partialRetrievalJSON["nodes"]));
                dataOptionsJSON.Add(new JProperty("partialRetrieval", newFiltersJSON));
            }
            // handle partialUpdate properity
            if (actionsListJSON.Property("partialUpdate") != null)
                dataOptionsJSON.Add(actionsListJSON.Property("partialUpdate"));

            // dataOptions is always added, and stays {} when neither partialRetrieval nor
            // partialUpdate is present. partialUpdate keeps its original name inside it.
            ret.Property("pageState").AddAfterSelf(new JProperty("dataOptions", dataOptionsJSON));

            // return json message
            responseBuffer = ret.ToString();
            // JToken.ToString produces indented JSON text.
            return true;
        }

        public void setPauseMode(int iPauseMode)
        {
            mPauseMode = iPauseMode;
        }
        public bool isPauseMode()
        {
            // Only the bypass-prompt-dialog mode counts as paused. Any other value returns false.
            if (mPauseMode == EnumPauseMode.Enum_PAUSE_MODE_BYPASS_PROMPT_DIALOG)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsPromptEditorState()
        {
            object value = null;
            // Only the presence of the "PromptEditor" key matters, not its value. A null
            // mLiveDocJson gives false.
            if (mLiveDocJson != null && mLiveDocJson.TryGetValue("PromptEditor",out value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void showPDFOptionEditor(String nodeKey , string options)
        {
            // options is spliced into the script unquoted, so it must already be a valid
            // JavaScript expression such as an object literal.
            mPDFExportOptions.mPDFExportVINode = nodeKey;
            webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"showExportOptionEditor\", " + options + ")");
        }

        public void setHasUnpublishedCube(bool isHasUnpublish)
        {
            mHasUnpublishedCube = isHasUnpublish;
        }
        public void setInsertDatasetFailFunc(string iFailFuncStr)
        {
            mInsertDatasetFailFunc = iFailFuncStr;
        }
        public void ShowDummyDossier()
        {
            // Starts the browser app with an empty configuration, so there is a page to host the
            // notification shown next.
            webBrowser.ExecuteScriptAsync("evrelorApp.start({})");
        }
        public void ShowNotificationAndClose(int iError)
        {
            ShowDummyDossier();
            StringBuilder errorMessageBuffer = new StringBuilder(255);
            // The localized text is fetched into a buffer whose capacity, 255, is passed as the
            // limit.
            controller.getLocaledString((UInt32)iError, errorMessageBuffer, errorMessageBuffer.Capacity);
            string errorMessage = errorMessageBuffer.ToString();
            if ((uint)iError == (uint)ErrorManagerProxy.EnumErrorCode.ERR_MANIPULATION_EIF_ALREADY_BEEN_PUBLISHED)
            {
                // For the already-published error only, "%1" is filled with "135" and "%2" with
                // Workstation or Desktop, based on the controller manager mode.
                errorMessage = errorMessage.Replace("%1", "135");
                string mode;
                if (ControllerManagerProxy.GetControllerManagerMode() == EnumControllerManagerMode.Enum_CONTROLLER_MODE_WORKSTATION)
                {
                    mode = "Workstation";
                }
                else
                {
                    mode = "Desktop";
                }
                errorMessage = errorMessage.Replace("%2", mode);
            }

            // The message is quoted and escaped as a JSON string.
            string showErrorNotification_Param = "{";
            showErrorNotification_Param = showErrorNotification_Param + "\"msg\":" + JsonConvert.ToString(errorMessage) + ","; // construct parameters
            // The resulting parameter looks like {"msg":"...","taskId": "exitApp"}, asking the
            // browser to exit after the notification.
            showErrorNotification_Param = showErrorNotification_Param + "\"taskId\": \"" + "exitApp" + "\""; // construct parameters, quotes are needed
            showErrorNotification_Param = showErrorNotification_Param + "}";  // closing bracket for json object

            string cmd = "evrelorApp.executeCommand(" + "\"showNotification\"," + showErrorNotification_Param + ")"; // executeCommand with param on popup notification
            webBrowser.ExecuteScriptAsync(cmd);
        }

        public void ShowSaveSuccessDialog()
        {
            ShowJSWaitDialog(EnumEngineShowWait.EnumEngineShowWaitSaved);
        }


        public bool ReadyToShutdown()
        {
            // Callers can poll this repeatedly. The first call starts shutdown, and later calls
            // keep returning false while any work still holds a busy count.
            lock (this)
            {
                if (!mShuttingDown)
                    mShuttingDown = true;
            }
            if (mnBusyCount > 0)
                return false;

            return controller.ReadyToShutdown();

        }
        public bool IsShuttingDown()
        {
            return mShuttingDown;
        }

        public bool IncrementBusyCount()
        {
            // The check and the increment share one lock, so no work can register once shutdown
            // has begun.
            lock (this)
            {
                if (mShuttingDown)
                    return false;

                ++mnBusyCount;
                return true;
            }
        }
        public void ReleaseBusy()
        {
            lock (this)
            {
                // Each call must pair with an earlier IncrementBusyCount that returned true,
                // otherwise the count would go below zero.
                --mnBusyCount;
            }
        }

        private void ReleaseComponents()
        {
            // Form components are disposed first, then the controller is released.
            if (components != null)
                components.Dispose();

            hRelease();
        }

        protected void hRelease()
        {

            // The controller is told it is shutting down before Dispose. Clearing the reference
            // makes repeat calls skip both steps.
            if (controller != null)
                controller.SetShuttingDown();

            if (controller != null)
            {
                controller.Dispose();
                controller = null;
            }
        }
    }
}
