/*
 * Wraps a native dashboard controller loaded from DSSController.dll and connects it to a Chromium
 * web page and a WinForms host form. The constructor only stores the browsers, menus and form.
 * EnsureController later creates the native handle and registers managed callbacks, whose
 * delegates are kept in fields. Most public wrappers pass mDSSController to the matching import,
 * and a few forward to mControllerManager instead. Page requests go through hProcessRequest to the
 * native side, and native answers return through returnResponse as script run in mWebBrowser. The
 * mShutdownMode bits block new requests, an OAuth handle lives alongside the controller, and
 * Dispose releases both native handles.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CefSharp;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace OneTierDashboardWindow
{
    public unsafe partial class ControllerProxy : IDisposable
    {
        // define a callback delegate for cpp //
        public delegate void DelegateReturnResponse(string id, string response, [MarshalAs(UnmanagedType.U1)]bool success, string callback, string reqID);
        /// <summary>
        /// Native code calls this to have the page run a proxy auto-config function;
        /// returnFindProxyForUrl builds the script call from these three strings.
        /// </summary>
        public delegate void DelegateFindProxyForUrl(string iJSFunction, string iUrl, string iHost);
        /// <summary>
        /// The bool result is marshalled as a single byte rather than the default four-byte Win32
        /// BOOL, so the native side must read a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool DelegateGetSystemEncodingSBCS();
        public delegate void DelegateReturnString(string iStr);
        public delegate string DelegateGetAutoDetectProxyUrl();
        public delegate void DelegateLoadSystemFormatInfo(int iID);
        public delegate void DelegateReturnOAuthResponse(string response, [MarshalAs(UnmanagedType.U1)]bool success);
        /// <summary>
        /// The int passed by reference is the status written back to the native caller, and the
        /// returned string is the payload. ControllerRestApi chooses one of five operations from
        /// option, 0 to 4.
        /// </summary>
        public delegate string DelegateControllerRestApi(ref int isSuccess, int option,string projectId,string exData);
        /// <summary>
        /// These private delegate types let the methods that touch the form or menus be run on the
        /// form's UI thread through Control.Invoke.
        /// </summary>
        private delegate void BringToFrontDelegate();
        private delegate void ToggleLogoutMenuDelegate(string iFlag);
        private delegate void UpdateFormTitleDelegate(string iTitle);
        private delegate void WebBrowserUpdater();
        /// <summary>
        /// This field is static and shared by every instance. preSetUtilityCallbacks sets it only
        /// while it is still null.
        /// </summary>
        private static DelegateLoadSystemFormatInfo sLoadSystemFormatInfoCallback = null;

        /// <summary>
        /// The native controller handle stays IntPtr.Zero until EnsureController gets a non-zero
        /// handle from createController. Most wrappers below pass it as the first argument.
        /// </summary>
        private IntPtr mDSSController;
        private ControllerManagerProxy mControllerManager;
        /// <summary>
        /// Each callback delegate handed to native code is also stored in a field. The garbage
        /// collector cannot reclaim a delegate whose function pointer the native side still holds
        /// while the object stays referenced here.
        /// </summary>
        private DelegateReturnResponse mReturnResponseCallback;
        private DelegateFindProxyForUrl mFindProxyForUrlCallback;
        private DelegateGetSystemEncodingSBCS mGetSystemEncodingCallback;
        private DelegateReturnString mReturnStringCallback;
        private DelegateGetAutoDetectProxyUrl mGetAutoDetectProxyUrlCallback;
        private DelegateControllerRestApi mControllerRestApiCallback;
        private CefSharp.WinForms.ChromiumWebBrowser mWebBrowser;
        private CefSharp.WinForms.ChromiumWebBrowser wbb;
        private CefSharp.WinForms.ChromiumWebBrowser wbPDF;
        /// <summary>
        /// This flag is only written by setExportToPDF and read by getExportToPDF. The constructor
        /// sets it to false.
        /// </summary>
        private bool mExportToPDF;
        private CefSharp.WinForms.ChromiumWebBrowser oauthWebview;
        private MenuItem mViewItem;
        private MenuItem mLogoutItem;
        private MenuItem mSeparatorItemForLogout;
        private OneTierMenuItem mStyleItem;
        /// <summary>
        /// Holds the last string pushed by the native return-string callback, after UTF8Decoding.
        /// It is null when the pushed string was empty, and it is reset to null when the controller
        /// is created.
        /// </summary>
        private string mStringCache;
        private Form mHostForm;
        private DelegateReturnOAuthResponse mOAuthResponseCallback;
        /// <summary>
        /// The native OAuth handle, or IntPtr.Zero when none exists. CreateOAuth sets it and
        /// DestroyOAuth clears it.
        /// </summary>
        private IntPtr mOAuthPtr;
        /// <summary>
        /// This handler exists only when the constructor receives a non-null iDossierRestApi.
        /// Without it, ControllerRestApi reports failure for every option.
        /// </summary>
        private DashboardWindowLiveHandler mControllerLiveHandler;
        /// <summary>
        /// Allocated on the first SetWaitingForSaveFilePath call and then reused. While it is null
        /// or empty, GetWaitingForSaveFilePath returns null.
        /// </summary>
        private StringBuilder mWaitingForSaveFilePath;
        private bool mIsLiveMode;
        private bool mbControllerCreated;
        private string mGUID;
        /// <summary>
        /// Bit field where bit 0 means shutting down and bit 1 means forced shutdown. Bit 0 alone
        /// stops hProcessRequest from sending requests. No code shown here clears either bit.
        /// </summary>
        private int mShutdownMode;
        /// <summary>
        /// These delegates are built once in the constructor and passed to mHostForm.Invoke, so the
        /// form and menu changes run on the thread that owns the form.
        /// </summary>
        private UpdateFormTitleDelegate mUpdateFormTitleDelegate;
        private ToggleLogoutMenuDelegate mToggleLogoutMenuDelegate;
        private BringToFrontDelegate mBringToFrontDelegate;

        // delegate dll function from controller (DSSController.dll) //
        [DllImport("DSSController.dll",CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr createController([MarshalAs(UnmanagedType.LPStr)]String istrConstructorParams, int iDefaultLocaleForLanguage, int iDefaultLocaleForFormat, IntPtr controllerMgr, string iGUID);
        /// <summary>
        /// Each set...Callback import takes the controller handle and a delegate. The delegate must
        /// stay referenced on the managed side for as long as the native side may call it.
        /// </summary>
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setCallback(IntPtr controller, DelegateReturnResponse returnResponseCallback);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setFindProxyForUrlCallback(IntPtr controller, DelegateFindProxyForUrl returnFindProxyForUrlCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setGetSystemEncodingCallback(IntPtr controller, DelegateGetSystemEncodingSBCS getSystemEncodingCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setReturnStringCallback(IntPtr controller, DelegateReturnString returnReturnStringCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setGetAutoDetectProxyUrlCallback(IntPtr controller, DelegateGetAutoDetectProxyUrl returnGetAutoDetectProxyUrlCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setLoadSystemFormatInfoCallback(IntPtr controller, DelegateLoadSystemFormatInfo loadSystemFormatInfoCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setControllerRestApiCallback(IntPtr controller, DelegateControllerRestApi controllerRestApiCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void destroyController(IntPtr ipController);

        /// <summary>
        /// CharSet is Unicode, but every string parameter is explicitly LPStr. Each string is
        /// therefore converted to ANSI bytes in the system default code page before the call, and
        /// hProcessRequest prepares its JSON with this conversion in mind.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void processRequest(IntPtr controller,[MarshalAs(UnmanagedType.LPStr)]string id,[MarshalAs(UnmanagedType.LPStr)]string reqId,[MarshalAs(UnmanagedType.LPStr)]string jsonRequest,[MarshalAs(UnmanagedType.LPStr)]string callback);
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void processServerRequest(IntPtr controller,[MarshalAs(UnmanagedType.LPStr)]string id,[MarshalAs(UnmanagedType.LPStr)]string reqId,[MarshalAs(UnmanagedType.LPStr)]string jsonRequest,[MarshalAs(UnmanagedType.LPStr)]string callback);
        /// <summary>
        /// This variant takes the JSON as a raw byte array, so no ANSI conversion happens.
        /// hProcessRequest passes UTF-8 bytes here, with isAsync as 1 or 0.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void processRequestWithBytes(IntPtr controller,[MarshalAs(UnmanagedType.LPStr)]string id,[MarshalAs(UnmanagedType.LPStr)]string reqId,byte[] jsonRequest,[MarshalAs(UnmanagedType.LPStr)]string callback,int isAsync);
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void processSimpleRequest(IntPtr controller, [MarshalAs(UnmanagedType.LPStr)]string id, [MarshalAs(UnmanagedType.LPStr)]string callback, [MarshalAs(UnmanagedType.LPStr)]string iAction);
        /// <summary>
        /// The caller supplies a StringBuilder, and len is passed as the buffer size available to
        /// the native side.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getLocaleMessage(IntPtr controller, StringBuilder oString, int len);
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getLocaleMessageBundle(int iLLocale, int iFLocale, StringBuilder oString, int len);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCustomLocaleMessage(IntPtr controller, StringBuilder oString, int len, [MarshalAs(UnmanagedType.LPStr)]string lCustomFileNames);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int checkActivation(IntPtr controller, string jsonInfo);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsPanelVisible(IntPtr controller, int iID);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ExportScreenshotToPDF(IntPtr ipController,byte*iImageBuffer, [MarshalAs(UnmanagedType.LPStr)]string iOutputPath,[MarshalAs(UnmanagedType.LPStr)]string id,[MarshalAs(UnmanagedType.LPStr)]string reqId,[MarshalAs(UnmanagedType.LPStr)]string callback);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DocumentChanged(IntPtr controller);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WriteToLog(string lTag, string lContent);
        /// <summary>
        /// UpdateStyleMenu calls this with a null buffer and length 0, then uses the returned value
        /// as the text length for sizing a second call.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong GetStringByType(IntPtr controller, int iType, StringBuilder oString, int len);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LoadToStringCache(IntPtr controller, int iType);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getDashboardThemeEnum(IntPtr controller);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LoadProxyUserNameStringCache(IntPtr controller, string iHost, int iPort);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LoadProxyPwdStringCache(IntPtr controller, string iHost, int iPort);
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetPreferredPaletteID(IntPtr controller, StringBuilder oPreferredPaletteID, int iLen);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TestInternetConnection(IntPtr controller);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TestActivationServerConnection(IntPtr controller);
        /// <summary>
        /// CharSet.Ansi means host, login and password are all converted to the system code page
        /// before the call.
        /// </summary>
        [DllImport("DSSController.dll",CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddProxyCredential(IntPtr controller, string iHost, string iLogin, string iPwd);
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int checkActivationForCloud(IntPtr controller, string jsonInfo);
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getAppShutDownDate(IntPtr controller,StringBuilder oPath, int iLen);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getCurrentDataSourceType(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsWin32(IntPtr controller);

        [DllImport("DSSController.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProxyStr(IntPtr controller, string iProxy);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ResetProxyCache(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetWaitingForSaving(IntPtr controller, int iWaitingForRelease);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetWaitingForSaving(IntPtr controller);

        /// <summary>
        /// Both arguments are byte arrays. LoadSystemFormatInfo fills them with UTF-8 encoded JSON
        /// fragments and calls this with IntPtr.Zero as the controller.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setSystemFormatInfo(IntPtr controller, byte[] numFormat, byte[] datetimeFormat);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadyToShutdown(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearXMLCmdList(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HasCachedXMLCmdList(IntPtr controller, StringBuilder oModifiedTime, int iLen);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ImportVisualization(IntPtr controller, string iPath, bool iOverwrite);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAutoRecoveryMode(IntPtr controller, bool ibEnable);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetAppDataPath(IntPtr controller, StringBuilder oPath, int iLen);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetIsImportingDashboard(IntPtr controller, bool ibImportingDashboard);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetAppliedXMLCmdListCount(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitProxyInUserRuntime(IntPtr controller);

        /// <summary>
        /// Parameter order differs from the other imports: the output pointer comes first and the
        /// controller second. getPmod passes the address of a local bool.
        /// </summary>
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getPresentationMode(bool* imode, IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBinaryToBeLoaded(IntPtr controller, string iBinaryStr);

        /// <summary>
        /// Returns a pointer to native memory. The GetDashboardBinary wrapper reads it as an ANSI
        /// string, and ReleaseDashboardBinary is the separate call for the native side to release
        /// it.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetDashboardBinary(IntPtr controller, [MarshalAs(UnmanagedType.LPWStr)]string iDashboardName, bool iExportCredential);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseDashboardBinary(IntPtr controller);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetFeatureFlags(IntPtr controller, StringBuilder oFeatureFlagsBuffer);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void generateDocumentJSON(IntPtr controller, StringBuilder orDocJSON);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getDocumentJsonLength(IntPtr controller,
           bool iIncrementalFetch, string iNodeKey, bool iIncludesFilter);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getPDFLayoutKeys(IntPtr controller, StringBuilder orKeys);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getPDFVizPanelKeysForCurrentLayout(IntPtr controller, StringBuilder orKeys);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void goToPDFLayout(IntPtr controller, string iLayoutKey);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void goToPDFVizPanel(IntPtr controller, string iPanelKey);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getPDFCurrentLayoutKey(IntPtr controller, StringBuilder orKey);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getPDFCurrentVizPanelKey(IntPtr controller, StringBuilder orKey);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void resetDocStatusToUnModified(IntPtr controller);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMainFormTitle(IntPtr controller, string ipTitle, string ipBackupTitle);

        /// <summary>
        /// The two StringBuilders and the bool pointer are outputs filled by the native side.
        /// convertRequest calls this with IntPtr.Zero as the controller.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe bool convertLiveRequest(IntPtr controller, string oRequest, StringBuilder oResponse, bool* obSuppressData, StringBuilder oTargetDossierID);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getIntegrationLog(IntPtr controller, void* oLog);

        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void toggleLogForIntegration(IntPtr controller, bool iFlag);





        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WriteJsonToLog([MarshalAs(UnmanagedType.LPStr)]string iTag, [MarshalAs(UnmanagedType.LPStr)]string iContent);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getProjectAEVersion(IntPtr controller);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsTooLong(int iSize);

        /// <summary>
        /// Creates the OAuth object with only a response callback, with no controller handle. The
        /// returned handle is what the other OAuth imports take.
        /// </summary>
        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr createOAuth(DelegateReturnOAuthResponse returnOAuthResponseCallback);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getOAuthPortNumber(IntPtr OAuthPtr);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void destroyOAuth(IntPtr OAuth);

        [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadyToShutdownOAuth(IntPtr OAuthPtr);

        /// <summary>
        /// The message is sent as a wide (UTF-16) string, unlike the LPStr request parameters.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetErrorMessage(IntPtr ipController, [MarshalAs(UnmanagedType.LPWStr)]string iErrorMessage);

        /// <summary>
        /// Native code calls this through mControllerRestApiCallback. The live handler's int result
        /// becomes isSuccess and the string it fills by reference is returned. Without a handler,
        /// isSuccess is 0 and the result is an empty string. An unknown option gives 0 and null.
        /// </summary>
        private string ControllerRestApi(ref int isSuccess, int option, string projectId, string exData)
        {
            if (mControllerLiveHandler == null)
            {
                isSuccess = 0;
                return "";
            }
            // The options map as follows: 0 gets a project access token, 1 project info, 2 a
            // schema, 3 a security filter using exData, and 4 runs a data set request with exData.
            switch (option)
            {
                case 0:
                    string token = null;
                    isSuccess = mControllerLiveHandler.GetProjectAccessToken(projectId, ref token);
                    return token;
                case 1:
                    string onetierProjectInfo = null;
                    isSuccess = mControllerLiveHandler.GetOnetierProjectInfo(projectId, ref onetierProjectInfo);
                    return onetierProjectInfo;
                case 2:
                    string schema = null;
                    isSuccess = mControllerLiveHandler.GetDFCSchema(projectId, ref schema);
                    return schema;
                case 3:
                    string filter = null;
                    isSuccess = mControllerLiveHandler.GetSecurityFilter(projectId, exData, ref filter);
                    return filter;
                case 4:
                    string resultString = null;
                    isSuccess = mControllerLiveHandler.ExecuteDataSet(projectId, exData, ref resultString);
                    // For option 4 only, a non-zero code from ExecuteDataSet also passes
                    // resultString to SetErrorMessage on the controller before the same string is
                    // returned.
                    if (isSuccess != 0)
                    {
                        SetErrorMessage(mDSSController, resultString);
                    }
                    return resultString;

                default:
                    isSuccess = 0;
                    return null;
            }
        }

        /// <summary>
        /// Writes the form caption directly, so it must run on the form's thread;
        /// mUpdateFormTitleDelegate wraps it for use with Invoke.
        /// </summary>
        private void updateFormTitle(string iTitle)
        {
            mHostForm.Text = iTitle;
        }
        /// <summary>
        /// Only the exact strings "OFF" and "ON" change anything; any other value, including null
        /// or different case, leaves the menu as it is. Checking the current visibility first makes
        /// repeated flags no-ops, and the separator always follows the logout item.
        /// </summary>
        private void toggleLogoutMenu(string iFlag)
        {
            if (iFlag == "OFF" && mLogoutItem.Visible)
            {
                mLogoutItem.Visible = false;
                mSeparatorItemForLogout.Visible = false;
            }
            else if (iFlag == "ON" && !mLogoutItem.Visible)
            {
                mLogoutItem.Visible = true;
                mSeparatorItemForLogout.Visible = true;
            }
        }

        /// <summary>
        /// Activate also gives the form input focus. returnOAuthResponse reaches this method
        /// through mBringToFrontDelegate and Invoke, so it runs on the UI thread.
        /// </summary>
        private void BringToFrontHost()
        {
            mHostForm.BringToFront();
            mHostForm.Activate();
        }
        /// <summary>
        /// Only stores references and sets the initial state. The native controller is not created
        /// until EnsureController is called, so the controller-bound wrappers pass IntPtr.Zero
        /// before that.
        /// </summary>
        public ControllerProxy(CefSharp.WinForms.ChromiumWebBrowser webBrowser, CefSharp.WinForms.ChromiumWebBrowser wbb, CefSharp.WinForms.ChromiumWebBrowser wbPDF, MenuItem viewItem, MenuItem logoutItem, MenuItem separatorItemForLogout, OneTierMenuItem styleItem, ControllerManagerProxy controllerMgr, Form hostForm, string iGUID, bool isLiveMode, Workstation_Integration.IDossierRestApi iDossierRestApi)
        {
            this.mWebBrowser = webBrowser;
            this.wbb = wbb ;
            this.wbPDF = wbPDF;
            this.mExportToPDF = false;
            this.mViewItem = viewItem;
            this.mLogoutItem = logoutItem;
            this.mSeparatorItemForLogout = separatorItemForLogout;
            this.mStyleItem = styleItem;
            this.mHostForm = hostForm;
            this.mControllerManager = controllerMgr;
            // A null GUID is turned into an empty string because the value is later passed as a
            // string argument to createController.
            this.mGUID = iGUID == null ? "" : iGUID;
            mShutdownMode = 0;
            this.mIsLiveMode = isLiveMode;
            this.mbControllerCreated = false;
            if (iDossierRestApi != null)
            {
                mControllerLiveHandler = new DashboardWindowLiveHandler(iDossierRestApi);
            }
            // Registers the static locale-format callback. The method checks its static field, so
            // later instances skip the native registration.
            preSetUtilityCallbacks();

            mUpdateFormTitleDelegate= this.updateFormTitle;
            mToggleLogoutMenuDelegate = this.toggleLogoutMenu;
            mBringToFrontDelegate = this.BringToFrontHost;
            mWaitingForSaveFilePath = null;
        }

        /// <summary>
        /// The OAuth handle is released first, through DestroyOAuth, which does nothing when no
        /// handle exists. The controller handle is destroyed after it.
        /// </summary>
        private void ReleaseNativeResources()
        {
            DestroyOAuth();
            destroyController(mDSSController);
        }

        public IntPtr getController()
        {
            return mDSSController;
        }

        /// <summary>
        /// Returns whatever the native return-string callback last delivered. This is null when
        /// nothing was delivered since EnsureController or when the delivered string was empty.
        /// </summary>
        public String getCachedString()
        {
            return mStringCache;
        }

        /// <summary>
        /// processRequest and processServerRequest differ only in the isAsync flag passed to
        /// hProcessRequest: false here and true in processServerRequest.
        /// </summary>
        public void processRequest(String id, String reqId, String jsonRequest, String callback)
        {
            hProcessRequest(id, reqId, jsonRequest, callback, false);
        }

        public void processServerRequest(String id, String reqId, String jsonRequest, String callback)
        {
            hProcessRequest(id, reqId, jsonRequest, callback, true);
        }

        /// <summary>
        /// Goes straight to the native call, so it bypasses both the shutdown check and the
        /// code-page handling done in hProcessRequest.
        /// </summary>
        public void processSimpleRequest(String id, String callback,String iAction)
        {
            processSimpleRequest(mDSSController, id, callback, iAction);
        }

        /// <summary>
        /// In live mode the message bundle is fetched by the live language and format locales from
        /// mControllerManager, through a call that takes no controller handle. Otherwise the
        /// per-window controller supplies it.
        /// </summary>
        public void getLocaleMessage(StringBuilder oString, int len)
        {
            if (mIsLiveMode)
            {
                getLocaleMessageBundle(mControllerManager.getLiveLanguageLocale(), mControllerManager.getLiveFormatLocale(), oString, len);
            }
            else
            {
                getLocaleMessage(mDSSController, oString, len);
            }
        }

        public void getCustomLocaleMessage(StringBuilder oString, int len, string lCustomFileNames)
        {

            getCustomLocaleMessage(mDSSController, oString, len, lCustomFileNames);
        }
        public int checkActivation(string jsonInfo)
        {
            return checkActivation(mDSSController, jsonInfo);
        }

        public int IsPanelVisible(int iID)
        {
            return IsPanelVisible(mDSSController, iID);
        }

        /// <summary>
        /// The image buffer is a raw pointer, so the caller must supply memory that stays fixed in
        /// place for the duration of the call.
        /// </summary>
        public void ExportScreenshotToPDF(byte*iImageBuffer,string iOutputPath,String id, String reqId, String callback)
        {
            ExportScreenshotToPDF(mDSSController, iImageBuffer, iOutputPath, id, reqId, callback);
        }

        /// <summary>
        /// Only a native result of exactly 1 counts as changed; 0, negative and any other value
        /// give false.
        /// </summary>
        public bool DocumentChanged()
        {
            return DocumentChanged(mDSSController) == 1;
        }

        public UInt64 GetStringByType(int iType, StringBuilder oString, int len)
        {
            return GetStringByType(mDSSController, iType, oString, len);
        }

        public void LoadToStringCache(int iType)
        {
            LoadToStringCache(mDSSController, iType);
        }

        public int getDashboardThemeEnum()
        {
            return getDashboardThemeEnum(mDSSController);
        }

        public void LoadProxyUserNameStringCache(string iHost, int iPort)
        {
            LoadProxyUserNameStringCache(mDSSController, iHost, iPort);
        }

        public void LoadProxyPwdStringCache(string iHost, int iPort)
        {
            LoadProxyPwdStringCache(mDSSController, iHost, iPort);
        }

        public void GetPreferredPaletteID(StringBuilder oPreferredPaletteID, int iLen)
        {
            GetPreferredPaletteID(mDSSController, oPreferredPaletteID, iLen);
        }

        public int TestInternetConnection()
        {
            return TestInternetConnection(mDSSController);
        }
        public int TestActivationServerConnection()
        {
            return TestActivationServerConnection(mDSSController);
        }

        public void AddProxyCredential(string iHost, string iLogin, string iPwd)
        {
            AddProxyCredential(mDSSController, iHost, iLogin, iPwd);
        }

        public void getAppShutDownDate(StringBuilder oDate, int iLen)
        {
            getAppShutDownDate(mDSSController, oDate, iLen);
        }

        public int getCurrentDataSourceType()
        {
            return getCurrentDataSourceType(mDSSController);
        }

        /// <summary>
        /// Like DocumentChanged, only a native result of exactly 1 maps to true.
        /// </summary>
        public bool IsWin32()
        {
            return IsWin32(mDSSController) == 1;
        }

        public void ResetProxyCache()
        {
            ResetProxyCache(mDSSController);
        }

        public void SetWaitingForSaving(int iWaitingForSaving)
        {
            SetWaitingForSaving(mDSSController, iWaitingForSaving);
        }

        public int GetWaitingForSaving()
        {
            return GetWaitingForSaving(mDSSController);
        }

        /// <summary>
        /// The OAuth side is asked first. If it is not ready, the controller is not queried at all,
        /// so both must report 1 for the window to be ready.
        /// </summary>
        public bool ReadyToShutdown()
        {
            if (!ReadyToShutdownOAuth())
            {
                return false;
            }
            return ReadyToShutdown(mDSSController) == 1;
        }

        public int ImportVisualization(string iPath, [MarshalAs(UnmanagedType.U1)]bool iOverwrite)
        {
            return ImportVisualization(mDSSController, iPath, iOverwrite);
        }

        public void SetAutoRecoveryMode([MarshalAs(UnmanagedType.U1)]bool ibEnable)
        {
            SetAutoRecoveryMode(mDSSController, ibEnable);
        }

        public void GetAppDataPath(StringBuilder oPath, int iLen)
        {
            GetAppDataPath(mDSSController, oPath, iLen);
        }

        public void SetIsImportingDashboard([MarshalAs(UnmanagedType.U1)]bool ibImportingDashboard)
        {
            SetIsImportingDashboard(mDSSController, ibImportingDashboard);
        }

        public UInt64 GetAppliedXMLCmdListCount()
        {
            return GetAppliedXMLCmdListCount(mDSSController);
        }


        public void InitProxyInUserRuntime()
        {
            InitProxyInUserRuntime(mDSSController);
        }

        public void SetBinaryToBeLoaded(string iBinaryStr)
        {
            SetBinaryToBeLoaded(mDSSController, iBinaryStr);
        }

        /// <summary>
        /// Copies the native buffer into a managed string by reading it as null-terminated ANSI; a
        /// zero pointer yields null. The native buffer is not freed here; ReleaseDashboardBinary is
        /// the separate call for that.
        /// </summary>
        public string GetDashboardBinary(string iDashboardName, [MarshalAs(UnmanagedType.U1)] bool iExportCredential)
        {
            IntPtr iPtr = GetDashboardBinary(mDSSController, iDashboardName, iExportCredential);
            return Marshal.PtrToStringAnsi(iPtr);
        }


        public void ReleaseDashboardBinary()
        {
            ReleaseDashboardBinary(mDSSController);
        }

        public void GetFeatureFlags(StringBuilder oFeatureFlagsBuffer)
        {
            GetFeatureFlags(mDSSController, oFeatureFlagsBuffer);
        }

        public void generateDocumentJSON(StringBuilder orJson)
        {
            generateDocumentJSON(mDSSController, orJson);
        }

        

        public void resetDocStatusToUnModified()
        {
            resetDocStatusToUnModified(mDSSController);
        }

        public void SetMainFormTitle(string ipTitle, string ipBackupTitle)
        {
            SetMainFormTitle(mDSSController, ipTitle, ipBackupTitle);
        }

        public int getProjectAEVersion()
        {
            return getProjectAEVersion(mDSSController);
        }

        /// <summary>
        /// Passes mOAuthPtr as it stands, which is IntPtr.Zero when no OAuth object has been
        /// created or after DestroyOAuth.
        /// </summary>
        public bool ReadyToShutdownOAuth()
        {
            return ReadyToShutdownOAuth(mOAuthPtr) == 1;
        }

        /// <summary>
        /// Sends a JSON request to the native controller unless bit 0 of mShutdownMode is set. In
        /// that case the request is dropped and no response will ever come back through
        /// returnResponse.
        /// </summary>
        public void hProcessRequest(String id, String reqId, String jsonRequest, String callback, [MarshalAs(UnmanagedType.U1)]bool isAsync)
        {
            if ((mShutdownMode & 1) == 0)
            {
                int codePage = System.Text.Encoding.Default.CodePage;
                // Code page 874 and 1250 to 1258 are Windows single-byte ANSI code pages;
                // getSystemDefaultEncodingSBCS uses the same set, so the two tests must stay in
                // sync.
                bool need_convert = (codePage == 874 || ((codePage >= 1250) && (codePage <= 1258)));
                if (need_convert)
                {
                    // Takes the UTF-8 bytes of the JSON and decodes each byte as one character of
                    // the default code page. For bytes the code page maps, the LPStr marshalling
                    // turns each character back into its byte. Example under 1252: "é" is UTF-8 C3
                    // A9, decoded here as "Ã©", then marshalled back to C3 A9.
                    string t = System.Text.Encoding.Default.GetString(System.Text.Encoding.UTF8.GetBytes(jsonRequest));
                    if (isAsync)
                    {
                        processServerRequest(mDSSController, id, reqId, t, callback);
                    }
                    else
                    {
                        processRequest(mDSSController, id, reqId, t, callback);
                    }
                }
                else
                {
                    // For any other default code page the UTF-8 bytes are passed directly, for
                    // both the synchronous and the asynchronous case.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonRequest);
                    int iAsync = isAsync == true ? 1 : 0;
                    processRequestWithBytes(mDSSController, id, reqId, bytes, callback, iAsync);
                }
            }
        }

        /// <summary>
        /// Sets both bits at once; from 0 the value becomes 3, so IsShuttingDown and
        /// IsForceShutdown both return true afterwards.
        /// </summary>
        public void SetForceShutdown()
        {
              mShutdownMode |= 3;
        }

        /// <summary>
        /// Shifts right by one and masks the low bit to test bit 1. Example: mShutdownMode 1 gives
        /// 0, so false, while 3 gives 1, so true.
        /// </summary>
        public bool IsForceShutdown()
        {
            return ((mShutdownMode >> 1) & 1) == 1;
        }

        /// <summary>
        /// Sets only bit 0; a state that is already forced stays forced, and a plain shutdown does
        /// not become forced.
        /// </summary>
        public void SetShuttingDown()
        {
            mShutdownMode |= 1;
        }

        public void SetIsLiveMode([MarshalAs(UnmanagedType.U1)]bool isLive)
        {
            mIsLiveMode = isLive;
        }

        public bool IsShuttingDown()
        {
            return (mShutdownMode & 1) == 1;
        }

        /// <summary>
        /// The calls from here to GetIMGPath forward to mControllerManager rather than to the
        /// per-window native controller.
        /// </summary>
        public void SetProxyDetectingFlag(int iFlag)
        {
            mControllerManager.SetProxyDetectingFlag(iFlag);
        }

        public bool IsDetectingProxy()
        {
            return mControllerManager.IsDetectingProxy();
        }

        public int IsUserPreferencesLoaded()
        {
            return mControllerManager.IsUserPreferencesLoaded();
        }

        public void SetEVRELORPath(string iPath)
        {
            mControllerManager.SetEVRELORPath(iPath);
        }

        public void GetEVRELORPath(StringBuilder oPath, int iLen)
        {
            mControllerManager.GetEVRELORPath(oPath, iLen);
        }

        public void SetPDFPath(string iPath)
        {
            mControllerManager.SetPDFPath(iPath);
        }

        public void GetPDFPath(StringBuilder oPath, int iLen)
        {
            mControllerManager.GetPDFPath(oPath, iLen);
        }

        public void SetIMGPath(string iPath)
        {
            mControllerManager.SetIMGPath(iPath);
        }

        public void GetIMGPath(StringBuilder oPath, int iLen)
        {
            mControllerManager.GetIMGPath(oPath, iLen);
        }

        /// <summary>
        /// JsonConvert.ToString turns the code into a quoted, escaped JavaScript string literal, so
        /// quotes or backslashes in it cannot end the call early. Any exception from
        /// ExecuteScriptAsync is discarded, so the caller gets no sign of failure.
        /// </summary>
        public void doOAuth(string code)
        {
            try
            {
                mWebBrowser.ExecuteScriptAsync("evrelorApp.oneTierOAuthHandler(" + JsonConvert.ToString(code) + ")");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like doOAuth but calls the page's SDK connector handler; exceptions are discarded
        /// the same way.
        /// </summary>
        public void doSdkConnector(string code)
        {
            try
            {
                mWebBrowser.ExecuteScriptAsync("evrelorApp.sdkConnectorOAuthHandler(" + JsonConvert.ToString(code) + ")");
            }
            catch (Exception)
            {
            }
        }       

        /// <summary>
        /// Asks the page's server proxy to cancel its outstanding requests; as in the two methods
        /// above, failures to run the script are swallowed.
        /// </summary>
        public void cancelRequests()
        {
            try
            {
                mWebBrowser.ExecuteScriptAsync("evrelorApp.serverProxy.cancelRequests()");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Registered as the native encoding callback. It returns true for 874 and 1250 to 1258;
        /// for example 1252 gives true, while 936 or 65001 give false.
        /// </summary>
        public bool getSystemDefaultEncodingSBCS()
        {
            int codePage = System.Text.Encoding.Default.CodePage;
            if (codePage == 874
               || (codePage >= 1250 && codePage <= 1258))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Called from native code through mOAuthResponseCallback. On failure nothing happens. On
        /// success the response is passed to the page as a quoted string, then Invoke blocks the
        /// calling thread until the form's UI thread has brought the form to the front.
        /// </summary>
        public void returnOAuthResponse(string response, [MarshalAs(UnmanagedType.U1)]bool success)
        {
            if (success)
            {
                string str = "evrelorApp.nativeAppOAuth2Handler(";
                str += JsonConvert.ToString(response);
                str += ")";
                mWebBrowser.ExecuteScriptAsync(str);
                
                mHostForm.Invoke(mBringToFrontDelegate);
            }
        }

        /// <summary>
        /// Reverses the code-page trick used in hProcessRequest: each character is taken back to
        /// its default-code-page byte, and the bytes are decoded as UTF-8. Example under 1252: "Ã©"
        /// becomes bytes C3 A9, which decode to "é".
        /// </summary>
        public string UTF8Decoding(string s)
        {
            byte[] bytes = Encoding.Default.GetBytes(s);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// U+2028 and U+2029 are allowed raw inside JSON strings but count as line terminators in
        /// JavaScript string literals before ES2019. The response is spliced into script text, so
        /// both characters are rewritten as six-character escape sequences.
        /// </summary>
        public string escapeInvalidUnicodeCharacters(string response)
        {
            string lineSeparator = "\u2028";
            string paragraphSeparator = "\u2029";
            if (response.Contains(lineSeparator))
            {
                response = response.Replace(lineSeparator, "\\u2028");
            }
            if (response.Contains(paragraphSeparator))
            {
                response = response.Replace(paragraphSeparator, "\\u2029");
            }
            return response;
        }

        /// <summary>
        /// Passes the proxy string to the controller, converted to ANSI by the import's CharSet.
        /// </summary>
        public void SetProxyForUrl(string ipProxy)
        {
            SetProxyStr(mDSSController, ipProxy);
        }

        /// <summary>
        /// Native callback. A non-empty string is stored after UTF8Decoding; null or empty stores
        /// null, which getCachedString then returns.
        /// </summary>
        public void returnReturnString(string iStr)
        {
            if (!string.IsNullOrEmpty(iStr))
            {
                mStringCache = UTF8Decoding(iStr);
            }
            else
            {
                mStringCache = null;
            }
        }

        /// <summary>
        /// Runs toggleLogoutMenu synchronously on the form's thread, so this may be called from a
        /// native callback thread.
        /// </summary>
        public void toggleLogout(string iFlag)
        {
            mHostForm.Invoke(mToggleLogoutMenuDelegate, iFlag);
        }

        public void getLocaledString(UInt32 iID, StringBuilder oString, int len)
        {
            mControllerManager.getLocaledString(iID, oString, len);
        }

        public int getLiveLanguageLocale()
        {
            return mControllerManager.getLiveLanguageLocale();
        }

        public void SetWindowState(int iWindowState)
        {
            mControllerManager.SetWindowState(iWindowState);
        }

        public int GetWindowState()
        {
            return mControllerManager.GetWindowState();
        }

        public void SetWindowSize(int iWidth, int iHeight)
        {
            mControllerManager.SetWindowSize(iWidth, iHeight);
        }

        public int GetWindowWidth()
        {
            return mControllerManager.GetWindowWidth();
        }
        public int GetWindowHeight()
        {
            return mControllerManager.GetWindowHeight();
        }

        public void SetWindowLocation(int iLeft, int iRight)
        {
           mControllerManager.SetWindowLocation(iLeft, iRight);
        }

        public int GetWindowLeft()
        {
            return mControllerManager.GetWindowLeft();
        }
        public int GetWindowRight()
        {
            return mControllerManager.GetWindowRight();
        }

        /// <summary>
        /// Walks the View menu and maps each item position to a panel ID: position 0 maps to panel
        /// 5, positions 1 to 5 map to panels 0 to 4, and 6 and 7 map to themselves. Example: the
        /// item at position 2 queries panel 1, and a result of 0 leaves it visible and unchecked.
        /// </summary>
        public void UpdateViewMenu()
        {
            if (mViewItem != null)
            {
                for (int i = 0; i < mViewItem.MenuItems.Count; ++i)
                {
                    int PanelKeyID;
                    switch (i)
                    {
                        case 0: PanelKeyID = 5; break;
                        case 1: PanelKeyID = 0; break;
                        case 2: PanelKeyID = 1; break;
                        case 3: PanelKeyID = 2; break;
                        case 4: PanelKeyID = 3; break;
                        case 5: PanelKeyID = 4; break;
						case 6: PanelKeyID = 6; break;
						case 7: PanelKeyID = 7; break;
                        // A position past 7 leaves the whole method, so any further items keep
                        // their current state.
                        default: return;
                    }
                    int checkedFlag = IsPanelVisible(mDSSController, PanelKeyID);
                    // A negative result hides the item, a positive one shows it checked, and zero
                    // shows it unchecked.
                    if (checkedFlag < 0)
                    {
                        mViewItem.MenuItems[i].Visible = false;
                    }
                    else if(checkedFlag > 0)
                    {
                        mViewItem.MenuItems[i].Visible = true;
                        mViewItem.MenuItems[i].Checked = true;
                    }
                    else
                    {
                        mViewItem.MenuItems[i].Visible = true;
                        mViewItem.MenuItems[i].Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the Style menu with the controller. The item whose index equals the theme ID is
        /// checked and the other two are cleared; a theme ID outside 0 to 2 leaves none checked.
        /// The dynamic items are then refreshed from the type-6 string and the preferred palette
        /// ID.
        /// </summary>
        public void UpdateStyleMenu()
        {
            if (mStyleItem != null)
            {
                int currentThemeID = getDashboardThemeEnum(mDSSController);
                // Indexes items 0 to 2 directly, so the style menu must hold at least three items.
                for (int i = 0; i < 3; ++i)
                {
                    mStyleItem.MenuItems[i].Checked = i == currentThemeID;
                }

                
                

                // The first call, with a null buffer and length 0, returns the text length. The
                // buffer gets one extra slot for the terminator before the second call fills it.
                UInt64 selfNameLength = GetStringByType(mDSSController, 6, null, 0);
                StringBuilder selfNameBuffer = new StringBuilder((int)(selfNameLength + 1));
                GetStringByType(mDSSController, 6, selfNameBuffer, selfNameBuffer.Capacity);
                string selfName = selfNameBuffer.ToString();

                // A fixed 255-character buffer is used here, and its capacity is passed as the
                // length limit.
                StringBuilder checkedKey = new StringBuilder(255);
                GetPreferredPaletteID(mDSSController, checkedKey, checkedKey.Capacity);
                string paletteID = checkedKey.ToString();
                // The dynamic items are refreshed only when the host form has a main menu
                // attached; the checked states above are set either way.
                if ( mHostForm.Menu != null)
                {
                    mStyleItem.UpdateDynamicItems("", selfName, paletteID);
                }
            }
        }

        /// <summary>
        /// Reuses one buffer for every call. A null or empty path leaves it cleared, so
        /// GetWaitingForSaveFilePath then returns null rather than an empty string.
        /// </summary>
        public void SetWaitingForSaveFilePath(string iFilePath)
        {
            if (mWaitingForSaveFilePath == null)
            {
                mWaitingForSaveFilePath = new StringBuilder(255);
            }
            else
            {
                mWaitingForSaveFilePath.Clear();
            }
            if (!string.IsNullOrEmpty(iFilePath))
            {
                mWaitingForSaveFilePath.Append(iFilePath);
            }
        }

        public string GetWaitingForSaveFilePath()
        {
            if (mWaitingForSaveFilePath != null && mWaitingForSaveFilePath.Length > 0)
            {
                return mWaitingForSaveFilePath.ToString();
            }
            return null;
        }

        /// <summary>
        /// Acts only when the string ends with the pattern, but Replace then changes every
        /// occurrence, not just the trailing one. Example: "h:mm:ss tt" with " tt" and " AM/PM"
        /// becomes "h:mm:ss AM/PM".
        /// </summary>
        public static string ReplaceTTPattern(string iStr, string iTTPattern, string iReplacement)
        {
            if (iStr.EndsWith(iTTPattern))
            {
                return iStr.Replace(iTTPattern, iReplacement);
            }
            return iStr;
        }

        public static void preSetUtilityCallbacks()
        {
            // Registered once per process with a null controller, so the hook is global. The
            // static field sLoadSystemFormatInfoCallback keeps the delegate alive for the life of the process.
            if (sLoadSystemFormatInfoCallback == null)
            {
                sLoadSystemFormatInfoCallback = LoadSystemFormatInfo;
                setLoadSystemFormatInfoCallback(IntPtr.Zero, sLoadSystemFormatInfoCallback);
            }
        }

        /// <summary>
        /// Native code calls this with a locale ID. Zero or negative uses the current culture; a
        /// positive ID is looked up, and an ID .NET does not know throws CultureNotFoundException
        /// from GetCultureInfo. It builds two brace-less JSON fragments and sends both as UTF-8 to
        /// setSystemFormatInfo.
        /// </summary>
        public static void LoadSystemFormatInfo(int iID)
        {
            StringBuilder timeFormat = new StringBuilder();
            DateTimeFormatInfo dtFormat = null;

            if (iID <= 0)
            {
                dtFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            }
            else
            {
                CultureInfo lcid = System.Globalization.CultureInfo.GetCultureInfo(iID);
                if (lcid != null)
                {
                    dtFormat = lcid.DateTimeFormat;
                }
            }

            //time format
            if (dtFormat != null)
            {
                // 'd' returns the short date patterns, 't' the short time patterns and 'T' the
                // long time patterns of the chosen culture.
                string[] dateInputPatterns = dtFormat.GetAllDateTimePatterns('d');
                string[] shortPatterns = dtFormat.GetAllDateTimePatterns('t');
                string[] longPatterns = dtFormat.GetAllDateTimePatterns('T');

                // The .NET designator token " tt" at the end of a time pattern is rewritten as "
                // AM/PM" everywhere time patterns are emitted below.
                string replacedPatternL = " tt";
                string replacedPatternS = " AM/PM";

                // date input formats
                timeFormat.Append("\"DATEINPUTFORMATS\": [");
                if (dateInputPatterns != null)
                {
                    for (int i = 0; i < dateInputPatterns.Length; ++i)
                    {
                        // The first date pattern gets no leading separator, so the array is empty
                        // or comma-separated.
                        if (i > 0)
                        {
                            timeFormat.Append(", ");
                        }
                        timeFormat.Append("\"");
                        timeFormat.Append(dateInputPatterns[i]);
                        timeFormat.Append("\"");
                    }
                }
                // time input formats
                timeFormat.Append("], \"TIMEINPUTFORMATS\": [");
                // isFirst is shared by the short and the long loop, so both sets of time patterns
                // land in one TIMEINPUTFORMATS array with exactly one separator between any two
                // entries.
                bool isFirst = true;
                if (shortPatterns != null)
                {
                    for (int i = 0; i < shortPatterns.Length; ++i)
                    {
                        if (!isFirst)
                        {
                            timeFormat.Append(", ");
                        }
                        else
                        {
                            isFirst = false;
                        }
                        timeFormat.Append("\"");
                        string originalStr = shortPatterns[i];
                        // Example: a short pattern "h:mm tt" is emitted as "h:mm AM/PM", while
                        // "HH:mm" passes through unchanged.
                        string replacedStr = originalStr.EndsWith(replacedPatternL) ? originalStr.Replace(replacedPatternL, replacedPatternS) : originalStr;
                        timeFormat.Append(replacedStr);
                        timeFormat.Append("\"");
                    }
                }
                if (longPatterns != null)
                {
                    for (int i = 0; i < longPatterns.Length; ++i)
                    {
                        if (!isFirst)
                        {
                            timeFormat.Append(",");
                        }
                        else
                        {
                            isFirst = false;
                        }
                        timeFormat.Append("\"");

                        string originalStr = longPatterns[i];
                        string replacedStr = originalStr.EndsWith(replacedPatternL) ? originalStr.Replace(replacedPatternL, replacedPatternS) : originalStr;
                        timeFormat.Append(replacedStr);
                        timeFormat.Append("\"");
                    }

                }

                // date output formats
                timeFormat.Append("], \"DATEOUTPUTFORMAT\": \"");
                // The output and display date formats are both ShortDatePattern, and the two time
                // formats below are both LongTimePattern with the same designator rewrite.
                timeFormat.Append(dtFormat.ShortDatePattern);
                // time output format
                timeFormat.Append("\", \"TIMEOUTPUTFORMAT\": \"");
                string outputStr = dtFormat.LongTimePattern;
                timeFormat.Append(outputStr.EndsWith(replacedPatternL) ? outputStr.Replace(replacedPatternL, replacedPatternS) : outputStr);
                // date display formats
                timeFormat.Append("\", \"DATEDISPLAYFORMAT\": \"");
                timeFormat.Append(dtFormat.ShortDatePattern);
                timeFormat.Append("\", \"TIMEDISPLAYFORMAT\": \"");
                string displayStr = dtFormat.LongTimePattern;
                timeFormat.Append(displayStr.EndsWith(replacedPatternL) ? displayStr.Replace(replacedPatternL, replacedPatternS) : displayStr);

                // 12-hour formats
                timeFormat.Append("\", \"AM_NAME\": \"");
                timeFormat.Append(dtFormat.AMDesignator);
                timeFormat.Append("\", \"PM_NAME\": \"");
                timeFormat.Append(dtFormat.PMDesignator);

                timeFormat.Append("\", \"TWODIGITYEARSTART\": \"");
                // The calendar's TwoDigitYearMax, an int, is written inside quotes, so the native
                // side receives it as a string value.
                timeFormat.Append(dtFormat.Calendar.TwoDigitYearMax);
                timeFormat.Append("\"");
            }

            // If no number format was found this fragment stays empty, and an empty byte array is
            // sent.
            StringBuilder numFormat = new StringBuilder();
            NumberFormatInfo nmFormat = null;
            if (iID <= 0)
            {
                nmFormat = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
            }
            else
            {
                CultureInfo lcid = System.Globalization.CultureInfo.GetCultureInfo(iID);
                if (lcid != null)
                {
                    nmFormat = lcid.NumberFormat;
                }
            }
            if (nmFormat != null)
            {
                // Example: for an en-US culture this yields "DECIMALSEPARATOR": ".",
                // "THOUSANDSEPARATOR": ",".
                numFormat.Append("\"DECIMALSEPARATOR\": \"");
                numFormat.Append(nmFormat.NumberDecimalSeparator);
                numFormat.Append("\", \"THOUSANDSEPARATOR\": \"");
                numFormat.Append(nmFormat.NumberGroupSeparator);
                numFormat.Append("\"");
            }

            // Both fragments are sent with IntPtr.Zero as the controller, matching the handle the
            // callback was registered with.
            setSystemFormatInfo(IntPtr.Zero, Encoding.UTF8.GetBytes(numFormat.ToString()), Encoding.UTF8.GetBytes(timeFormat.ToString()));
        }

        public void toggleVILog([MarshalAs(UnmanagedType.U1)]bool iFlag)
        {
            toggleLogForIntegration(mDSSController, iFlag);
        }

        public int getDocJsonLength([MarshalAs(UnmanagedType.U1)]bool ibIncrementalFetch, string iNodeKey,
            [MarshalAs(UnmanagedType.U1)]bool ibIncludesFilter)
        {
            return getDocumentJsonLength(mDSSController, ibIncrementalFetch, iNodeKey, ibIncludesFilter);
        }
        public void getLayoutKeys(StringBuilder orKeys)
        {
            getPDFLayoutKeys(mDSSController, orKeys);
        }

        public void getVizPanelKeysForCurrentLayout(StringBuilder orKeys)
        {
            getPDFVizPanelKeysForCurrentLayout(mDSSController, orKeys);
        }

        public void goToLayout(string iLayoutKey)
        {
            goToPDFLayout(mDSSController, iLayoutKey);
        }

        public void getCurrentLayoutKey(StringBuilder orKeys)
        {
            getPDFCurrentLayoutKey(mDSSController, orKeys);
        }


        public void goToVizPanel(string iPanelKey)
        {
            goToPDFVizPanel(mDSSController, iPanelKey);
        }


        public void getCurrentVizPanelKey(StringBuilder orKeys)
        {
            getPDFCurrentVizPanelKey(mDSSController, orKeys);
        }

        public void setExportToPDF([MarshalAs(UnmanagedType.U1)]bool iExportToPDF)
        {
            mExportToPDF = iExportToPDF;
        }

        public bool getExportToPDF()
        {
            return mExportToPDF;
        }

        /// <summary>
        /// Uses no per-window controller handle, so it does not depend on EnsureController.
        /// obSupressData must point to a bool that stays in place for the call.
        /// </summary>
        public unsafe bool convertRequest(string oRequest, StringBuilder oResponse,bool* obSupressData, StringBuilder oTargetDossierID)
        {
            return convertLiveRequest(IntPtr.Zero, oRequest, oResponse, obSupressData, oTargetDossierID);
        }






        /// <summary>
        /// Idempotent through mbControllerCreated. If createController returns IntPtr.Zero, the
        /// flag stays false and no callbacks are registered, so a later call tries again.
        /// </summary>
        public void EnsureController()
        {

            if (!mbControllerCreated)
            {
                // createController takes the UI LCID as the language locale and the
                // CurrentCulture LCID as the format locale.
                System.Globalization.CultureInfo currentFormatCulture = System.Globalization.CultureInfo.CurrentCulture;
                System.Globalization.CultureInfo currentUICulture = System.Globalization.CultureInfo.CurrentUICulture;
                IntPtr controllerMgr = mControllerManager.getControllerManager();
                mDSSController = createController("test", currentUICulture.LCID, currentFormatCulture.LCID, controllerMgr, this.mGUID);
                if (mDSSController != IntPtr.Zero)
                {


                    // Each delegate is stored in its field before its pointer is handed to native
                    // code. The field keeps it reachable for as long as the controller may call
                    // back.
                    mReturnResponseCallback = new DelegateReturnResponse(returnResponse);
                    setCallback(mDSSController, mReturnResponseCallback);
                    mFindProxyForUrlCallback = new DelegateFindProxyForUrl(returnFindProxyForUrl);
                    setFindProxyForUrlCallback(mDSSController, mFindProxyForUrlCallback);
                    mGetSystemEncodingCallback = new DelegateGetSystemEncodingSBCS(getSystemDefaultEncodingSBCS);
                    setGetSystemEncodingCallback(mDSSController, mGetSystemEncodingCallback);
                    mReturnStringCallback = new DelegateReturnString(returnReturnString);
                    setReturnStringCallback(mDSSController, mReturnStringCallback);
                    // The string cache is cleared after the return-string callback is registered,
                    // so an earlier string is not read as belonging to the new controller.
                    mStringCache = null;


                    mGetAutoDetectProxyUrlCallback = new DelegateGetAutoDetectProxyUrl(returnGetAutoDetectProxyUrl);
                    setGetAutoDetectProxyUrlCallback(mDSSController, mGetAutoDetectProxyUrlCallback);

                    mControllerRestApiCallback = new DelegateControllerRestApi(ControllerRestApi);
                    setControllerRestApiCallback(mDSSController, mControllerRestApiCallback);

                    // Proxy initialisation runs only after every callback is in place, and the
                    // created flag is set last.
                    InitProxyInUserRuntime(mDSSController);
                    mbControllerCreated = true;
                }
            }
        }

        public bool IsControllerCreated() { return mbControllerCreated; }

        /// <summary>
        /// The engine's answer to a request: handed to the page under the request's id and callback
        /// (null when a failed answer carries no text).
        /// </summary>
        public void returnResponse(string id, string response, [MarshalAs(UnmanagedType.U1)]bool success, string callback, string reqID)
        {
            // The id, callback and reqID are quoted with JsonConvert, but the response is inserted
            // raw as a JavaScript expression. Example: id "a", callback "cb", reqID "1", success,
            // response {"x":1} gives evrelorApp.serverResponse("a","cb","1","success",{"x":1}).
            mWebBrowser.ExecuteScriptAsync("evrelorApp.serverResponse(" + JsonConvert.ToString(id) + "," + JsonConvert.ToString(callback) + "," + JsonConvert.ToString(reqID)
                                  + "," + (success ? "\"success\"" : "\"error\"") + "," + escapeInvalidUnicodeCharacters(response ?? "null") + ")");
        }

        /// <summary>
        /// The engine asks the page to run the proxy auto-config function for a URL.
        /// </summary>
        public void returnFindProxyForUrl(string iJSFunction, string iUrl, string iHost)
        {
            mWebBrowser.ExecuteScriptAsync(iJSFunction + "(" + JsonConvert.ToString(iUrl) + "," + JsonConvert.ToString(iHost) + ")");
        }

        /// <summary>
        /// No proxy auto-config address is detected on this system.
        /// </summary>
        public string returnGetAutoDetectProxyUrl()
        {
            return "";
        }

        /// <summary>
        /// Passes the address of a local bool, which stays valid for the call's duration; the flag
        /// defaults to false if the native side writes nothing.
        /// </summary>
        public bool getPmod()
        {
            bool mode = false;
            getPresentationMode(&mode, mDSSController);
            return mode;
        }

        public void LogJson(String iTag, String iContent)
        {
            WriteJsonToLog(iTag, iContent);
        }

        public void Log(string iTag, string iContent)
        {
            WriteToLog(iTag, iContent);
        }
        /// <summary>
        /// Any non-zero native result counts as too long.
        /// </summary>
        public bool IsJSONTooLong(int iSize)
        {
            return IsTooLong(iSize) != 0;
        }

        /// <summary>
        /// Destroys any existing OAuth object before creating a new one, so at most one handle is
        /// held. The old handle is gone before its callback delegate is replaced in
        /// mOAuthResponseCallback.
        /// </summary>
        public void CreateOAuth()
        {
            WriteToLog("ControllerProxy::CreateOAuth", "Destroy the previous port if exists before the port creation");
            DestroyOAuth();
            //save the original callback to prevent it from being the Garbage Collected
            mOAuthResponseCallback = new DelegateReturnOAuthResponse(returnOAuthResponse);
            WriteToLog("ControllerProxy::CreateOAuth", " Begin the port creation for OAuth2.0");
            mOAuthPtr = createOAuth(mOAuthResponseCallback);
        }

        public void DestroyOAuth()
        {
            // Because the handle is reset to zero after destruction, repeated calls, including the
            // one from ReleaseNativeResources, do nothing.
            if (mOAuthPtr != IntPtr.Zero)
            {
                WriteToLog("ControllerProxy::DestroyOAuth", "Begin destroy the port");
                destroyOAuth(mOAuthPtr);
                mOAuthPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Meaningful only after CreateOAuth has stored a handle; otherwise IntPtr.Zero is passed.
        /// </summary>
        public int GetOAuthPortNumber()
        {
            return getOAuthPortNumber(mOAuthPtr);
        }

        /// <summary>
        /// The address UpdateWebBrowserState loads into the OAuth browser view.
        /// </summary>
        string mUrl;
        string mGetWSID;
        string mGetReqID;

        /// <summary>
        /// Swaps which browser is shown: the main page is hidden and the OAuth view is shown while
        /// it loads mUrl. It touches controls, so it belongs on the UI thread.
        /// </summary>
        private void UpdateWebBrowserState()
        {
            oauthWebview.Load(mUrl);
            mWebBrowser.Visible = false;
            oauthWebview.Visible = true;
        }

        /// <summary>
        /// Native handles are released only when disposing is true; a call with false releases
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseNativeResources();
            }
        }

        public void Dispose()
        {
            // Releases the native handles, then tells the runtime no finalizer run is needed for
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
