/*
 * Declares the nested types of DashboardWindow: delegate signatures its methods can be wrapped in,
 * and the numeric codes it works with, namely access-right bits, window modes, wait states, pause
 * modes, PDF export ranges, filter-summary bits, object types and action types. Several enums
 * alias members of others, so one number carries two names that must stay in step. Small classes
 * outside the window hold one more access code, an error code, and a JSON string handed to a
 * thread.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Workstation_Integration;

namespace OneTierClientApp
{
    public partial class DashboardWindow : System.Windows.Forms.Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {
        /// <summary>
        /// Each delegate matches one window method's signature so that method can travel as a
        /// value, for example to Control.Invoke; ManageFormStatusDelegate fits a
        /// System.Timers.Timer Elapsed handler.
        /// </summary>
        public delegate void ImportCustomVisualizationDelegate(object sender, EventArgs e);
        private delegate void ShowDashboardFormDelegate();
        private delegate void ManageFormStatusDelegate(object sender, System.Timers.ElapsedEventArgs e);
        public delegate Form GetFormDelegate();
        public delegate void SetWindowContentSizeDelegate(int width, int height);
        public delegate void SetWindowOriginDelegate(int left, int top);
        public delegate void PDFExport_TestDelegate();
        public delegate void InitializeComponentDelegate();
        public delegate void ExportToPdfDelegate(String pdfOptions);
        public delegate void SaveDelegate();
        public delegate void SaveDelegate_WS(String callback, String errorCallback, String param, String iClose);
        public delegate void MenuItemClickDelegate(object sender, EventArgs e);
        private delegate void ShowSampleFormDelegate(string ipath);
        private delegate void ShowVisibleDelegate();
        public delegate void ShowRestoreMessageDelegate(object sender, EventArgs e);
        private delegate void UpdateLoadingDataWindowDelegate(string text, bool showCancel, bool keepOn);
        public delegate void ShowNotificationDelegate(object sender, EventArgs e);
        
 
        /// <summary>
        /// Single bits combined with OR; FullControl 0xFF is every bit from Browse 0x1 to Execute
        /// 0x80 together, and Reserved 0 is none.
        /// </summary>
        public enum EnumDSSAccessRightFlags
        {
            DssAccessRightReservedFlag = 0,
            DssAccessRightBrowseFlag = 0x1,
            DssAccessRightUseExecuteFlag = 0x2,
            DssAccessRightReadFlag = 0x4,
            DssAccessRightWriteFlag = 0x8,
            DssAccessRightDeleteFlag = 0x10,
            DssAccessRightControlFlag = 0x20,
            DssAccessRightUseFlag = 0x40,
            DssAccessRightExecuteFlag = 0x80,
            DssAccessRightFullControlFlag = 0xFF
        };

        /// <summary>
        /// Picks the kind of editor a window is; OneTierSingleInstance passes DataImport and
        /// VisBuilder.
        /// </summary>
        public enum EnumDashboardWindowMode
        {
            EnumDashboardWindowReserved = 0,
            EnumDashboardWindowWorkstation = 1,
            EnumDashboardWindowDataImport = 2,
            EnumDashboardWindowWorkstationLive = 3,
            EnumDashboardWindowVisBuilder = 4,
            EnumDashboardWindowSubSystemTest = 5
        }

        public enum EnumEngineShowWait
        {
            EnumEngineShowWaitDefault = 0,
            EnumEngineShowWaitExecuting = 1,
            EnumEngineShowWaitSaving = 2,
            EnumEngineShowWaitSaved = 3,
        }

        /// <summary>
        /// Pause modes set through setPauseMode; 0 means not paused.
        /// </summary>
        public enum EnumDashboardWindowPauseMode
        {
            EnumDashboardWindowPauseModeOff = 0,
            EnumDashboardWindowPauseModeBypassPrompt = 1,
            EnumDashboardWindowPauseModeAllTheWay = 2
        }

        /// <summary>
        /// The bypass-prompt pause mode as a plain int, 1, for code comparing ints.
        /// </summary>
        public static class EnumPauseMode
        {
            public const int Enum_PAUSE_MODE_BYPASS_PROMPT_DIALOG = (int)EnumDashboardWindowPauseMode.EnumDashboardWindowPauseModeBypassPrompt;
        }

        /// <summary>
        /// PDF export ranges, as the page sends them in the "range" option.
        /// </summary>
        public enum EnumDashboardWindowExportPDFRange
        {
            /// <summary>
            /// The values are not contiguous, Page is 4, so a range read as an int must be matched
            /// against these members rather than assumed to run 0 to 2.
            /// </summary>
            EnumDashboardWindowExportPDFRangeAll = 0,
            EnumDashboardWindowExportPDFRangeCurrent = 1,
            EnumDashboardWindowExportPDFRangePage = 4
        }

        public enum EnExportPagesRange
        {
            /// <summary>
            /// A second name for the All range, value 0.
            /// </summary>
            EnumPageRangeAllPanels = EnumDashboardWindowExportPDFRange.EnumDashboardWindowExportPDFRangeAll
        }

        /// <summary>
        /// Filter summary bits: 1 a summary page, 2 a summary bar. The last panel of a layout may
        /// carry both, every other panel only the bar.
        /// </summary>
        public enum EnumFilterSummaryMode
        {
            /// <summary>
            /// Normal 2 sets only the bar bit; Last 3 sets both, 1 | 2.
            /// </summary>
            EnumFilterSummaryModeNormal = 2,
            EnumFilterSummaryModeLast = 3
        }

        /// <summary>
        /// Object types of a binary loaded through doLoadFromBinary.
        /// </summary>
        public enum EnumObjectType
        {
            EnumObjectTypeDataset = 8,
            EnumObjectTypeDashboard = 18
        }

        public enum EnumDossierLoadingType
        {
            /// <summary>
            /// A second name for the dashboard object type, value 18.
            /// </summary>
            EnumDossierLoadingViewInWebByte = EnumObjectType.EnumObjectTypeDashboard
        }

        public enum EnumActionType
        {
            EnumActionTypeLoad = 0,
            EnumActionTypeInsert = 1
        }
    }

    public class EMPTargetACG
    {
        /// <summary>
        /// Access bits that the host reports through IWorkstationDossierApi.GetACG.
        /// </summary>
        public enum MPTACG
        {
            /// <summary>
            /// Equal to the write flag, 0x8, so an ACG value carries write commit when that bit is
            /// set.
            /// </summary>
            ACG_WRITE_COMMIT = DashboardWindow.EnumDSSAccessRightFlags.DssAccessRightWriteFlag
        }
    }

    public class ErrorManagerProxy
    {
        /// <summary>
        /// Backed by uint because 0x800440A1 has the top bit set and does not fit an int.
        /// </summary>
        public enum EnumErrorCode : uint
        {
            ERR_MANIPULATION_EIF_ALREADY_BEEN_PUBLISHED = 0x800440A1
        }
    }

    /// <summary>
    /// Wraps one JSON string so it can be handed on as a single object.
    /// </summary>
    public class ThreadParams
    {
        public String mJsonInfo;
        public ThreadParams(String iJSONInfo)
        {
            mJsonInfo = iJSONInfo;
        }
    }
}
