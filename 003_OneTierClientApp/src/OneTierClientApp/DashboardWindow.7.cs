using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Workstation_Integration;

namespace OneTierClientApp
{
    public partial class DashboardWindow : System.Windows.Forms.Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
    {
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
    }

    public class ThreadParams
    {
        public String mJsonInfo;
        public ThreadParams(String iJSONInfo)
        {
            mJsonInfo = iJSONInfo;
        }
    }
}
