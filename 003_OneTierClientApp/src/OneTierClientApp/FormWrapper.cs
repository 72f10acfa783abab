/*
 * Connects the embedded Chromium page to the native dashboard window. Public methods either return
 * a value or run a named JavaScript callback through ExecuteScriptAsync. Work that needs a dialog
 * is split in two: the plain method uses mDashboardWindow.Invoke or BeginInvoke with a delegate
 * bound in Init to move onto the window's UI thread, and the method ending in 2 shows the dialog
 * and does the file I/O. Long server calls (live PDF, live CSV, data import and live requests) run
 * on BackgroundWorker instances, whose DoWork packs an object array into e.Result for the matching
 * completion handler to unpack. Checks on mDashboardWindow.mWindowMode and on the controller
 * manager mode choose among the live REST path, the desktop path and the local controller path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using CefSharp.WinForms;
using CefSharp;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using Workstation_Integration;
using System.Reflection;


namespace OneTierClientApp
{
	public partial class FormWrapper
	{
		/// <summary>
		/// Each delegate type matches the signature of the worker method it is bound to in Init, so
		/// Invoke can pass the arguments positionally from an object array.
		/// </summary>
		delegate void ExportCustomVizDelegate( string scriptClass );
		delegate void OpenFileDialogDelegate(string callback);
		delegate void OpenAccessDialogDelegate(string callback);
		delegate void OpenImageFileDialogDelegate(string callback);
		delegate void ExportDialogDelegate(string format, string vr, string nodeKey, string options);
		delegate void SaveDWHistoryListDelegate(string historyContent);
		delegate string LoadDWHistoryListDelegate();
		delegate void SavePDFFileDelegate(string pdfContent);
		delegate string SaveToLocalDiskDelegate(string content, string format, string defaultFileName);
		delegate void PrintImageDelegate(string imageContent);
		delegate void OpenImageFileDelegate( string callback );
		delegate void SaveConnectorFileDelegate( string connectorContent );
		delegate void OpenConnectorDialogDelegate( string callback );
		delegate void CloseDelegate();
		delegate void UpdateMenuStatusDelegate(string iTitle);
		/// <summary>
		/// Set only by the constructor that takes an IDossierRestApi and null otherwise. The
		/// live-mode paths that call it (PDF and CSV export, custom messages, vis list, server URL
		/// and live requests) therefore need the object to have been built with that overload.
		/// </summary>
		private DashboardWindowLiveHandler mDashboardLiveHandler = null;

		private ControllerProxy controller;

		private ChromiumWebBrowser webBrowser;
		private DashboardWindow mDashboardWindow = null;
		private OneTierMenuItem mFileMenu = null;
		private OneTierMenuItem mServerMenu = null;
		private OneTierMenuItem mViewMenu = null;
		private OneTierMenuItem mFormatMenu = null;

		/// <summary>
		/// Set by print2 and read by printPage while PrintDocument.Print runs, so printPage depends
		/// on print2 having decoded an image first.
		/// </summary>
		private Image	mPrintImage;

		/// <summary>
		/// Built once in Init and reused for every marshalled call, so each Invoke or BeginInvoke
		/// passes the same delegate instance.
		/// </summary>
		UpdateMenuStatusDelegate mUpdateMenuStatusDelegate = null;
		OpenFileDialogDelegate	mOpenFileDialogDelegate = null;
		OpenAccessDialogDelegate mOpenAccessDialogDelegate = null;
		OpenImageFileDialogDelegate mOpenImageFileDialogDelegate = null;
		ExportDialogDelegate	mExportDialogDelegate = null;
		SaveDWHistoryListDelegate	mSaveDWHistoryListDelegate = null;
		LoadDWHistoryListDelegate	mLoadDWHistoryListDelegate = null;
		SavePDFFileDelegate		mSavePDFFileDelegate = null;
		SaveToLocalDiskDelegate		mSaveToLocalDiskDelegate = null;
		PrintImageDelegate		mPrintImageDelegate = null;
		OpenImageFileDelegate mOpenImageFileDelegate = null;
		ExportCustomVizDelegate		mExportCustomVizDelegate = null;
		SaveConnectorFileDelegate mSaveConnectorFileDelegate = null;
		OpenConnectorDialogDelegate mOpenConnectorDialogDelegate = null;
		CloseDelegate mCloseDelegate = null;

		/// <summary>
		/// Shared by both constructors. It stores the collaborators and binds each delegate field
		/// to its UI-thread worker, and every marshalling method below depends on those fields.
		/// mOpenImageFileDelegate is bound to openImageFileDialog, the marshalling method, not to
		/// openImageFileDialog2.
		/// </summary>
		void Init(ControllerProxy iController, ChromiumWebBrowser iWebBrowser, DashboardWindow iDashboardWindow,
					OneTierMenuItem iFileMenu, OneTierMenuItem iServerMenu, OneTierMenuItem iViewMenu, OneTierMenuItem iFormatMenu )
		{
			controller = iController;
			webBrowser = iWebBrowser;
			mDashboardWindow = iDashboardWindow;
			mFileMenu = iFileMenu;
			mServerMenu = iServerMenu;
			mViewMenu = iViewMenu;
			mFormatMenu = iFormatMenu;

			mUpdateMenuStatusDelegate = new UpdateMenuStatusDelegate( UpdateMenuStatus );
			mOpenFileDialogDelegate = new OpenFileDialogDelegate(openFileDialog2);
			mOpenAccessDialogDelegate = new OpenAccessDialogDelegate(openAccessDialog2);
			mOpenImageFileDialogDelegate = new OpenImageFileDialogDelegate(openImageFileDialog2);
			mExportDialogDelegate = new ExportDialogDelegate(doExport2);
			mSaveDWHistoryListDelegate	= new SaveDWHistoryListDelegate(saveDWHistoryList2);
			mLoadDWHistoryListDelegate	= new LoadDWHistoryListDelegate(loadDWHistoryList2);
			mSavePDFFileDelegate = new SavePDFFileDelegate(savePDFFile2);
			mSaveToLocalDiskDelegate = new SaveToLocalDiskDelegate(saveToLocalDisk2);
			mPrintImageDelegate = new PrintImageDelegate(print2);
			mOpenImageFileDelegate = new OpenImageFileDelegate( openImageFileDialog );
			mExportCustomVizDelegate = new ExportCustomVizDelegate( exportCustomViz );
			mSaveConnectorFileDelegate = new SaveConnectorFileDelegate( saveConnectorFile2 );
			mOpenConnectorDialogDelegate = new OpenConnectorDialogDelegate( openConnectorDialog2 );
			mCloseDelegate = new CloseDelegate( Close2 );
		}

		public FormWrapper(ControllerProxy iController, ChromiumWebBrowser iWebBrowser, DashboardWindow iDashboardWindow,
							OneTierMenuItem iFileMenu, OneTierMenuItem iServerMenu, OneTierMenuItem iViewMenu, OneTierMenuItem iFormatMenu)
		{
			Init(iController, iWebBrowser, iDashboardWindow, iFileMenu, iServerMenu, iViewMenu, iFormatMenu);
		}

		public FormWrapper( ControllerProxy iController, ChromiumWebBrowser iWebBrowser, DashboardWindow iDashboardWindow,
							OneTierMenuItem iFileMenu, OneTierMenuItem iServerMenu, OneTierMenuItem iViewMenu, OneTierMenuItem iFormatMenu, IDossierRestApi iRest )
		{
			Init(iController, iWebBrowser, iDashboardWindow, iFileMenu, iServerMenu, iViewMenu, iFormatMenu);
			// Only this overload creates the live handler that the workstation-live code paths
			// call.
			mDashboardLiveHandler = new DashboardWindowLiveHandler(iRest);
		}

		/// <summary>
		/// Returns the names of the subfolders of code\plugins next to the executing assembly as
		/// one comma-separated string: folders A and B give "A,B". strCusName starts null, and C#
		/// concatenation treats null as empty, so there is no leading comma. An empty plugins
		/// folder returns null, and so does any exception, such as the folder being absent.
		/// </summary>
		public string getCustomizationNames()
		{
			try
			{
				string strCusName = null;

				string strPluginFolderPath = Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "code", "plugins");
				List<string> childFilePath = new List<string>(Directory.EnumerateDirectories(strPluginFolderPath));

				for(int index = 0; index < childFilePath.Count; ++index)
				{
					if(0 != index)
					{
						strCusName = strCusName + ",";
					}
					// Cuts off the plugin root path and one separator character, leaving only the
					// child folder name: with root ".../plugins", the child ".../plugins/Foo"
					// becomes "Foo".
					strCusName = strCusName + childFilePath[index].Substring(strPluginFolderPath.Length + 1);
				}

				return strCusName;
			}
			catch (Exception)
			{
				
			}

			return null;
		}

        /// <summary>
        /// Returns the whole text of code\config\customThresholds.json next to the assembly without
        /// changing it, or null if the file cannot be opened or read.
        /// </summary>
        public string getCustomThresholds()
        {
            try
            {
                string confFile = Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "code", "config", "customThresholds.json");
                FileStream fs = new FileStream(confFile, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs);
                string thrStr = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                return thrStr;
            }
            catch (Exception)
            {
            }
            return null;
        }

		public void openConnectorDialog( string callback )
		{
			object[] objs = new object[1] { callback };
			// Invoke blocks until openConnectorDialog2 has run on the window's UI thread, where
			// the modal dialog must be shown.
			mDashboardWindow.Invoke( mOpenConnectorDialogDelegate, objs );
		}

		/// <summary>
		/// Lets the user pick one .mstrcc file and passes {filename, data} to the named callback as
		/// a script object literal built by concatenation. The content is decoded as UTF-8. A read
		/// failure, or any double or single quote in the text, leaves data empty, because the
		/// content is placed between double quotes in the script. Cancelling the dialog calls
		/// nothing.
		/// </summary>
		public void openConnectorDialog2( string callback )
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "*.";
			dlg.Filter = "Connector Files (*.mstrcc)|*.mstrcc";
			dlg.RestoreDirectory = true;
			dlg.Multiselect = false;

			if( DialogResult.OK == dlg.ShowDialog() )
			{
				if( String.IsNullOrEmpty( dlg.FileName ) )
				{
					return;
				}

				string fileName = Path.GetFileName( dlg.FileName );
				string content = "";
				try
				{
					byte[] bytes = File.ReadAllBytes(dlg.FileName);
					content = System.Text.Encoding.UTF8.GetString(bytes);
				}
				catch ( SystemException )
				{
					content = "";
				}

				if ( content.IndexOf( "\"" ) != -1 || content.IndexOf( "'" ) != -1 )
				{
					content = "";
				}

				string retval = "{\"filename\":\"" + fileName +"\",\"data\":\"" + content +"\"}";
				// Runs, for example, onPick({"filename":"a.mstrcc","data":"..."}) in the page,
				// where the callback string is used as the function expression.
				this.webBrowser.ExecuteScriptAsync( callback + "(" + retval + ")" );
			}
		}

		/// <summary>
		/// Acts only when GetWaitingForSaving returns 0. It moves to the UI thread through the
		/// browser control's Invoke rather than through the window's.
		/// </summary>
		public void toggleNetMenu( string iType )
		{
			if( controller.GetWaitingForSaving() == 0 )
                webBrowser.Invoke( mUpdateMenuStatusDelegate, new object[] { iType } );
		}

		/// <summary>
		/// "disable" and "enable" switch the window menu off or on, except in VisBuilder mode,
		/// where the menu is left as it is. Any other value does nothing.
		/// </summary>
		public void UpdateMenuStatus(string iType)
		{
			if (iType == "disable")
			{
				if (mDashboardWindow.mWindowMode != DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowVisBuilder)
				   mDashboardWindow.disableMenu();
			}
			else if (iType == "enable")
			{
				if (mDashboardWindow.mWindowMode != DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowVisBuilder)
					mDashboardWindow.enableMenu();
			}
		}

		/// <summary>
		/// Returns null when the browser process was started, a fixed message for addresses that
		/// are not http or https, and the exception text if Process.Start throws.
		/// </summary>
		public string openPage( string helpPage )
		{
			string strRet = null;
			try
			{
				if( !HasUriScheme( helpPage, Uri.UriSchemeHttp, Uri.UriSchemeHttps ) )
				{
					return "Unsupported page address.";
				}
				Process.Start( helpPage );
			}
			catch (Exception e)
			{
				strRet = e.Message;
			}
			return strRet;
		}

		/// <summary>
		/// Runs on a worker thread. The argument is {nodeKey, option JSON, empty content, target
		/// path} from doExport2. shouldExportToPDF fills args[2] by ref, and because args is the
		/// same array as e.Argument, the completion handler finds the PDF content in result[0][2].
		/// When IncrementBusyCount returns false, e.Result stays null.
		/// </summary>
		void PdfBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (mDashboardWindow.IncrementBusyCount())
			{
				string[] args = (string[])e.Argument;
				object[] result = { e.Argument, mDashboardLiveHandler.shouldExportToPDF(args[0], args[1], ref args[2]) };
				e.Result = result;
			}
		}

		/// <summary>
		/// Sends args[1] as a "DataImportRequest", through the dataset REST API when one is set and
		/// otherwise through the dossier REST API, and blocks on .Result for the answer. Before
		/// that it refreshes mWorkstationDatasetApi from the workstation dossier API, which
		/// openNativeWindow later relies on. The result layout {IsSuccess, Message, original args}
		/// is the one the shared completion handler expects.
		/// </summary>
		void DIRequestBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null;

			if (mDashboardWindow.IncrementBusyCount())
			{
				string[] args = (string[])e.Argument;
				if (args != null && args.Length >= 2)
				{
					IWorkstationDossierApi workstationDossierApi = mDashboardWindow.mWSDossierApi;
					if (workstationDossierApi != null)
					{
						mDashboardWindow.mWorkstationDatasetApi = workstationDossierApi.GetDatasetApi();
					}

					string requestName = "DataImportRequest";
					IDatasetRestApi datasetRestApi = mDashboardWindow.mDatasetRestApi;
					WorkstationResponse response;
					if (datasetRestApi == null)
					{
						response = mDashboardWindow.mDossierRestApi.SendAsync(args[1], requestName).Result;
					}
					else
					{
						response = datasetRestApi.SendAsync(args[1], requestName).Result;
					}

					object[] result = { response.IsSuccess, response.Message, e.Argument };
					e.Result = result;
				}
			}
		}

		// Jump to javascript to return the result.
		void DIRequestBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Shared by serverDIRequest and processLiveRequest, which both put {requestID,
			// requestParameters, ID, callback} in result[2]. It quietly skips when DoWork produced
			// nothing or an array is too short. Otherwise controller.returnResponse receives ID,
			// message, success flag, callback and requestID, in that order. The using block
			// disposes the guard on the early returns as well.
			using (DashBoardScopeGuard guard = new DashBoardScopeGuard(mDashboardWindow.mMethodDelegate))
			{
				object[] result = (object[])e.Result;
				if (result == null 
					|| result.Length < 3)
				{
					return;
				}
				string[] args = (string[])result[2];
				if (args == null 
					|| args.Length < 4)
				{
					return;
				}
				controller.returnResponse(args[2], (string)result[1], (bool)result[0], args[3], args[0]);
			}
		}

		/// <summary>
		/// Runs on a worker thread with {nodeKey, restOptions, empty content, file name} from
		/// LiveExportCSV. GetCSVBinary fills args[2] by ref, and the completion handler reads it
		/// back through the same array.
		/// </summary>
		void CSVBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (mDashboardWindow.IncrementBusyCount())
			{
				string[] args = (string[])e.Argument;
				if (args.Length >= 3)
				{
					bool ret = mDashboardLiveHandler.GetCSVBinary(args[0], args[1], ref args[2]);
					object[] result = { e.Argument, ret };
					e.Result = result;
				}
			}
		}

		void CSVBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Writes the CSV text from args[2] to args[3] as UTF-16 little-endian.
			// UnicodeEncoding(false, true) selects little-endian byte order with a byte order
			// mark, and GetPreamble gives the two mark bytes, which are written before the body.
			// For content "ab" the file holds 2 preamble bytes plus 4 body bytes. If writing
			// throws, the progress dialog is closed and no success dialog appears.
			using (DashBoardScopeGuard guard = new DashBoardScopeGuard(mDashboardWindow.mMethodDelegate))
			{
				object[] result = (object[])e.Result;
				bool success = false;
				if (result != null && result.Length >= 2)
				{
					string[] args = (string[])result[0];
					success = (bool)result[1];

					if (success)
					{
						if (args.Length >= 4)
						{
							FileStream fs = null;
							try
							{
								// Create the file stream and write down the Content
								fs = new FileStream(args[3], FileMode.Create);
								UnicodeEncoding encoding = new UnicodeEncoding(false, true);
								string content = args[2];
								// GetByteCount sizes the buffer exactly, and GetBytes returns the
								// number of bytes it actually wrote, which is then used as the
								// write length.
								int size = encoding.GetByteCount(content.ToCharArray());
								byte[] temp = new byte[size];
								size = encoding.GetBytes(content, 0, content.Length, temp, 0);

								// Add unicode file header: 2 bytes(BOM)
								BinaryWriter bw = new BinaryWriter(fs);
								byte[] writeFileHeader = encoding.GetPreamble();
								bw.Write(writeFileHeader, 0, writeFileHeader.Length);
								bw.Write(temp, 0, size);
							}
							catch (Exception)
							{
								mDashboardWindow.closeJSLoadProgressDialog();
								return;
							}
							fs.Close();
						}
					}
				}

				// Closes the progress dialog that LiveExportCSV opened, on every path that reaches
				// this point.
				mDashboardWindow.closeJSLoadProgressDialog();
				// Only a retrieved and written file counts as saved.
				if (success)
					mDashboardWindow.ShowSaveSuccessDialog();
			}
		}

		/// <summary>
		/// Starts the CSV worker and then shows the progress dialog, which the completion handler
		/// closes. It always returns true, because the real outcome arrives later in
		/// CSVBackgroundWorker_RunWorkerCompleted. The empty strContent slot is where the CSV text
		/// is placed.
		/// </summary>
		private bool LiveExportCSV(string nodeKey, string restOptions, string saveFileName)
		{
			string strContent = "";
			BackgroundWorker csvBackgroundWorker = new BackgroundWorker();
			csvBackgroundWorker.DoWork += new DoWorkEventHandler(CSVBackgroundWorker_DoWork);
			csvBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CSVBackgroundWorker_RunWorkerCompleted);

			string[] parameter = { nodeKey, restOptions, strContent, saveFileName };
			csvBackgroundWorker.RunWorkerAsync(parameter);

			mDashboardWindow.showJSLoadProcessDialog();
			return true;
		}

		/// <summary>
		/// Uses the same http or https check as openPage but returns nothing, so an exception from
		/// Process.Start reaches the caller.
		/// </summary>
		public void openHelpPage( string helpPage )
		{
			if( !HasUriScheme( helpPage, Uri.UriSchemeHttp, Uri.UriSchemeHttps ) )
			{
				return;
			}
			Process.Start( helpPage );
		}

		private static bool HasUriScheme( string target, params string[] schemes )
		{
			Uri uri;
			return !String.IsNullOrEmpty( target )
				&& Uri.TryCreate( target, UriKind.Absolute, out uri )
				&& schemes.Contains( uri.Scheme, StringComparer.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Multi-select picker for data files. Each backslash is doubled so the path survives
		/// inside the JavaScript string literal, and the paths are joined with '*', which Windows
		/// file names cannot contain. Picking C:\a.csv and C:\b.csv passes "C:\\a.csv*C:\\b.csv" to
		/// callback("..."). Cancelling calls nothing.
		/// </summary>
		public void openFileDialog2(string callback)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "*.";
			dlg.Filter = "Custom Files|*.xls;*.xlsx;*.txt;*.csv;*.json;*.sas7bdat;*.geojson;*.kml|All Files|*.*";
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			dlg.Multiselect = true;
			string retval = "";

			if (DialogResult.OK == dlg.ShowDialog())
			{
				int length = dlg.FileNames.Length;
				int i = 0;

				if (0 < length)
				{
					// replace special charaters: "\" and "*"
					do
					{
						retval += dlg.FileNames[i].Replace("\\", "\\\\");

						// Adds '*' after every path except the last, so a single file gets no
						// separator.
						if (1 < length && (i != (length - 1)))
						{
							retval += "*";
						}

						++i;
					} while (i < length);

					if (length > 0)
					{
						this.webBrowser.ExecuteScriptAsync(callback + "(\"" + retval + "\")");
					}
				}
			}
		}

		/// <summary>
		/// Works like openFileDialog2 with a database and spreadsheet filter, and gives the same
		/// '*'-joined, backslash-doubled result to the callback.
		/// </summary>
		public void openAccessDialog2(string callback)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "*.";
			dlg.Filter = "Custom Files|*.dbf;*.ndx;*.mdx;*.mdb;*.accdb;*.txt;*.csv;*.xls;*xlsx;*.xlsm;*.xlsb|All Files|*.*";
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			dlg.Multiselect = true;
			string retval = "";

			if (DialogResult.OK == dlg.ShowDialog())
			{
				int length = dlg.FileNames.Length;
				int i = 0;

				if (0 < length)
				{
					// replace special charaters: "\" and "*"
					do
					{
						retval += dlg.FileNames[i].Replace("\\", "\\\\");

						if (1 < length && (i != (length - 1)))
						{
							retval += "*";
						}

						++i;
					} while (i < length);

					if (length > 0)
					{
						this.webBrowser.ExecuteScriptAsync(callback + "(\"" + retval + "\")");
					}
				}
			}
		}

		/// <summary>
		/// Reads the chosen image, base64-encodes it and passes {filename, size, data} to the
		/// callback, where data is a data URL. The MIME type comes from the first two bytes of the
		/// file, not from its extension. Exceptions from File.ReadAllBytes are not caught here.
		/// </summary>
		public void openImageFileDialog2(string callback) {
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "*.";
			dlg.Filter = "Image Files (*.png,*.jpg,*.jpeg,*.gif,*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp";
			dlg.RestoreDirectory = true;
			dlg.Multiselect = false;

			if (DialogResult.OK == dlg.ShowDialog()) {
				if (!string.IsNullOrEmpty(dlg.FileName)) {
					string fileName = Path.GetFileName(dlg.FileName);
					string contentType;
					byte[] bytes = File.ReadAllBytes(dlg.FileName);
					string content = Convert.ToBase64String(bytes);

					// Analyze first two bytes of header of file
					int length = bytes.Length;
					if (length > 2) {
						// The int result bytes[0]*256+bytes[1] is cast to short, so values above
						// 32767 wrap to negative: bytes 1 and 2 give 258, while bytes 200 and 0
						// give 51200, which wraps to -14336. An unmatched header falls back to
						// image/png, and a file of two bytes or fewer gets an empty type.
						short header = (short)(bytes[0] * 256 + bytes[1]);

						if (header == -30384) {
							contentType = "image/png";
						} else if (header == -40) {
							contentType = "image/jpeg";
						} else {
							switch (header) {
							case 16973: contentType = "image/bmp"; break;
							case 18249: contentType = "image/gif"; break;
							default: contentType = "image/png"; break;
							}
						}
					} else {
						contentType = "";
					}

					// size is the raw file length in bytes, taken before base64 encoding.
					string retval = "{\"filename\":\"" + fileName + "\",\"size\":" + Convert.ToString(length) + ",\"data\":\"data:" + contentType + ";base64," + content + "\"}";
					this.webBrowser.ExecuteScriptAsync(callback + "(" + retval + ")");
				}
			}
		}

		/// <summary>
		/// Turns ibClose into "true" or "false" for the save delegates. Desktop mode invokes
		/// mSaveDelegate with no arguments. Otherwise, live mode or no pending save
		/// (GetWaitingForSaving() == 0) invokes mSaveDelegate_WS on the UI thread with empty
		/// callbacks. When a save is pending outside live mode, saveEvrelorForWS is called directly
		/// on the current thread.
		/// </summary>
		public void save(bool ibClose)
		{
			string strClose = null;
			if (ibClose == true)
			{
				strClose = "true";
			}
			else
			{
				strClose = "false";
			}

			if (ControllerManagerProxy.GetControllerManagerMode() == EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP)
			{
				// The desktop program saves through the engine, to the path the user chooses.
				mDashboardWindow.Invoke(mDashboardWindow.mSaveDelegate);
			}
			else if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive ||
			   controller.GetWaitingForSaving() == 0)
			{
				mDashboardWindow.Invoke(mDashboardWindow.mSaveDelegate_WS, new object[] { "", "", "", strClose });
			}
			else
			{
                String strFailSaveJsFn = "";
				mDashboardWindow.saveEvrelorForWS(strFailSaveJsFn, strFailSaveJsFn, strFailSaveJsFn, strClose);
			}
		}

		public void continueSave(bool ibContinue)
		{
		}

		/// <summary>
		/// Same close-flag conversion as save. Desktop mode uses mSaveAsDelegate, and every other
		/// mode uses mSaveAsDelegate_WS with empty callbacks.
		/// </summary>
		public void saveas(bool ibClose)
		{
			string strClose = null;
			if (ibClose == true)
			{
				strClose = "true";
			}
			else
			{
				strClose = "false";
			}
			if (ControllerManagerProxy.GetControllerManagerMode() == EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP)
				mDashboardWindow.Invoke(mDashboardWindow.mSaveAsDelegate);
			else
				mDashboardWindow.Invoke(mDashboardWindow.mSaveAsDelegate_WS, new object[] { "", "", "", strClose });
		}

		/// <summary>
		/// PDF (format "2") first opens the option editor, and setPDFExportOptions later calls
		/// doExport2 with the chosen options. Other formats go straight to doExport2 on the UI
		/// thread with null options. format.Equals throws if format is null.
		/// </summary>
		public void doExport( string format, string vr, string nodeKey, string options )
		{
			// Show option editor for PDF export
			if (format.Equals("2"))
			{
				mDashboardWindow.showPDFOptionEditor(nodeKey, options);
			}
			else
			{
				object[] args = { format, vr, nodeKey, null };
				mDashboardWindow.Invoke( mExportDialogDelegate, args );
			}
		}

		/// <summary>
		/// Chooses the save filter by format. "1" is Excel, where vr "2" means .xls and adds "vr":2
		/// to the request, and any other vr is sent as 4 with .xlsx. "2" is PDF, "3" and "5" are
		/// CSV, and any other format leaves the filter unset. In live mode the suggested file name
		/// is the document's "n" entry in mLiveDocJson.
		/// </summary>
		public void doExport2( string format, string vr, string nodeKey, string options )
		{
			SaveFileDialog dlg = new SaveFileDialog();
			string vrInfo = "";
			if (format == "1")
			{
				if(vr == "2")
				{
					vrInfo = ",\"vr\":" + vr;
					dlg.Filter = "Excel 2003 Files (*.xls)|*.xls";
				}
				else // assume 4
				{
					vrInfo = ",\"vr\":4";
					dlg.Filter = "Excel 2007 Files (*.xlsx)|*.xlsx";
				}
			}
			else if (format == "2")
			{
				dlg.Filter = "PDF Files (*.pdf)|*.pdf";
			}
			else if (format == "3" || format == "5")
			{
				dlg.Filter = "CSV Files (*.csv)|*.csv";
			}

			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;
			if(mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				dlg.FileName = (string)(mDashboardWindow.mLiveDocJson["n"]);
			}
			if (dlg.ShowDialog() == DialogResult.OK )
			{
				// Both tests check for a non-empty file name.
				if( 0 != dlg.FileName.Length && String.Empty != dlg.FileName )
				{
					if (format == "2") /*PDF format*/
					{
						// Live PDF export parses the options into mPDFExportOptions, turns them
						// into the REST option JSON and leaves writing the file to
						// PdfBackgroundWorker_RunWorkerCompleted. The non-live branch asks the
						// window to export and closes the progress dialog here only when
						// shouldExportToPDF returns a negative value.
						if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive )
						{
							// Parse PDF Settings
							// options: {"aos": "YES", "d": true, "h": false, "f": false, "hg": 8.5, "wid": 11}
							mDashboardWindow.ParsePDFSettings(options);
							string strPageOption = "DEFAULT";
							switch (mDashboardWindow.mPDFExportOptions.mRange)
							{
							 case 0: strPageOption = "ALL"; break;
							 case 1: strPageOption = "CURRENT"; break;
							 case 4: strPageOption = "PAGE"; break;
							 default: break;
							}
							string strIncludeOverview = mDashboardWindow.mPDFExportOptions.mExportOverview == true ? "true" : "false";
							string strIncludeDetails = mDashboardWindow.mPDFExportOptions.mExportDetails == true ? "true" : "false";
							string strIncludeHeader = mDashboardWindow.mPDFExportOptions.mAddHeader == true ? "true" : "false";
							string strIncludeFooter = mDashboardWindow.mPDFExportOptions.mAddFooter == true ? "true" : "false";
							string strOrientation = mDashboardWindow.mPDFExportOptions.mSmartOrientation == true ? "AUTO" : "NONE";
							// InvariantCulture keeps '.' as the decimal separator, so the JSON
							// numbers stay valid under locales that use a comma.
							string strPageHeight = System.Convert.ToString(mDashboardWindow.mPDFExportOptions.mHeight, System.Globalization.CultureInfo.InvariantCulture);
							string strPageWidth = System.Convert.ToString(mDashboardWindow.mPDFExportOptions.mWidth, System.Globalization.CultureInfo.InvariantCulture);
							string strFilterSummary = "NONE";
							switch (mDashboardWindow.mPDFExportOptions.mFilterSummary)
							{
							 case 1: strFilterSummary = "PAGE"; break;
							 case 2: strFilterSummary = "BAR"; break;
							 case 3: strFilterSummary = "ALL"; break;
							 default: break;
							}
							// fitToPage is the inverse of horizontal pagination, and
							// repeatColumnHeader is true only when mGridRepeatHeader equals 3.
							string strFitToPage = mDashboardWindow.mPDFExportOptions.mGridHorizontalPagination == true ? "false" : "true";
							string strRepeatHeader = mDashboardWindow.mPDFExportOptions.mGridRepeatHeader == 3 ? "true" : "false";

							// Example: height 8.5, width 11, smart orientation on, range 0, filter
							// summary 0, no horizontal pagination and repeat header 3 give
							// {"pageHeight":8.5,"pageWidth":11,"orientation":"AUTO","pageOption":"ALL",...,"filterSummary":"NONE","fitToPage":true,"repeatColumnHeader":true}.
							string sOption = "{\"pageHeight\":" + strPageHeight +
												",\"pageWidth\":" + strPageWidth +
												",\"orientation\":\"" + strOrientation +
												"\",\"pageOption\":\"" + strPageOption +
												"\",\"includeOverview\":" + strIncludeOverview +
												",\"includeDetailedPages\":" + strIncludeDetails +
												",\"includeHeader\":" + strIncludeHeader +
												",\"includeFooter\":" + strIncludeFooter +
												",\"filterSummary\":\"" + strFilterSummary +
												"\",\"fitToPage\":" + strFitToPage +
												",\"repeatColumnHeader\":" + strRepeatHeader + "}";

							string strContent = "";
							BackgroundWorker pdfBackgroundWorker = new BackgroundWorker();
							pdfBackgroundWorker.DoWork += new DoWorkEventHandler(PdfBackgroundWorker_DoWork);
							pdfBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PdfBackgroundWorker_RunWorkerCompleted);
							// Slot 2 starts empty and receives the base64 PDF from
							// shouldExportToPDF. Slot 3 is the target path that the completion
							// handler writes to.
							string[] parameter = { nodeKey, sOption, strContent, dlg.FileName };
							pdfBackgroundWorker.RunWorkerAsync(parameter);

							mDashboardWindow.showJSLoadProcessDialog();
						}
						else
						{
							mDashboardWindow.showJSLoadProcessDialog();

							int nRet = mDashboardWindow.shouldExportToPDF(nodeKey, dlg.FileName);
							if (nRet < 0)
							{
								mDashboardWindow.closeJSLoadProgressDialog();
							}
						}
					}
					else if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
					{
						// live csv export
						string restOptions = "{}";
						// Live CSV export passes empty REST options "{}" and returns at once, and
						// the worker saves the file later.
						LiveExportCSV(nodeKey, restOptions, dlg.FileName);
					}
					else
					{
						// Non-live export sends a mojoRWExport task to the controller. Format "1",
						// vr "2", node key K and path C:\r.xls give
						// {"taskId":"mojoRWExport","params":{"filename":"C:\\r.xls","options":{"format":1,"enk":"K","mode":1,"vr":2}}}.
						// strResult is passed by value and not read afterwards, and the success
						// dialog follows the call directly.
						string strResult = "";
						string exportRequest = "{\"taskId\":\"mojoRWExport\"," +
							"\"params\":" +
							"{\"filename\":\"" + dlg.FileName.Replace("\\", "\\\\") + "\"," +
							"\"options\":" +
							"{\"format\":" + format + "," +
							"\"enk\":\"" + nodeKey + "\"," +
							"\"mode\":1" + vrInfo +
							"}" +
							"}" +
							"}";
						controller.hProcessRequest("exprt", "export", exportRequest, strResult, false);
						mDashboardWindow.ShowSaveSuccessDialog();
					}
				}
			}
		}

		public void isFirstRun(string callback)
		{
			mDashboardWindow.isFirstRun(callback);
		}

		public bool getShowVITutorial()
		{
			return mDashboardWindow.getShowVITutorial();
		}

		public void setShowVITutorial(bool ibShowVITutorial)
		{
			mDashboardWindow.setShowVITutorial(ibShowVITutorial);
		}

		public void setProxyForUrl( string iProxy )
		{
			controller.SetProxyForUrl( iProxy );
		}

		public string getMessageBundle()
		{
			// Passes a buffer of 10,240,000 characters with its capacity as the size limit, and
			// the controller writes the message bundle into it.
			StringBuilder	msgBuf = new StringBuilder( 10240000 );

			controller.getLocaleMessage( msgBuf, msgBuf.Capacity );

			return msgBuf.ToString();
		}

		public string getCustomMessageBundle()
		{
			// Live mode asks the live handler for getCustomDescriptors in the live locale, wrapped
			// in an actions array such as {"actions":[{"taskId":"getCustomDescriptors","localeId":
			// 5}]}, and returns {"descriptors":[]} on failure. Other modes pass the
			// comma-separated plugin folder names to the controller.
			if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				int localeId = controller.getLiveLanguageLocale();
				string cdInfo = "{\"taskId\":\"getCustomDescriptors\",\"localeId\": " + localeId + "}";
				string constructedStr = "{\"actions\":[" + cdInfo + "]}";
				string cdResult = null;
				return mDashboardLiveHandler.GetCustomMessageBundle(constructedStr, ref cdResult) ? cdResult : "{\"descriptors\":[]}";
			}
			else
			{
				string plugins = getCustomizationNames();
				StringBuilder msgBuf = new StringBuilder(10240000);
				controller.getCustomLocaleMessage(msgBuf, msgBuf.Capacity, plugins);
				return msgBuf.ToString();
			}
		}

		public int testInternetConnection()
		{
			// Live and data import modes report 0 without testing, and every other mode asks the
			// controller.
			switch(mDashboardWindow.mWindowMode)
			{
			case DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive:
			case DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowDataImport:
				return 0;
			default:
				return controller.TestInternetConnection();
			}
		}

		public void togglePresentationMode()
		{
			// Passes the window and null as the sender and event-args pair that the
			// presentation-mode handler takes.
			mDashboardWindow.Invoke( mDashboardWindow.mPresentationModeWithoutScriptDelegate, new object[] { mDashboardWindow, null } );
		}

		public void openFileDialog( string callback )
		{
			object[] args = { callback };
			// Like the other marshalling wrappers, this blocks the caller until the dialog has
			// closed and its callback has been queued.
			mDashboardWindow.Invoke( mOpenFileDialogDelegate, args );
		}

		public void openImageFileDialog( string callback )
		{
			object[] args = { callback };
			mDashboardWindow.Invoke( mOpenImageFileDialogDelegate, args );
		}

		public void openAccessDialog( string callback )
		{
			object[] args = { callback };
			mDashboardWindow.Invoke( mOpenAccessDialogDelegate, args );
		}


		public void runCheckUpdate()
		{
			mDashboardWindow.run_checkupdate_thread();
		}

		public void showPreferencesEditor(string iAction)
		{
			controller.processSimpleRequest("showPrefsEditor", "evrelorApp.executeCommand", iAction);
		}

		public void showWelcomeScreen()
		{
			mDashboardWindow.welcomeItem_Click(null, null);
		}

		public void showProxyEditor()
		{
			// Clears the proxy cache before starting the editor script. The script path is quoted
			// so an install path with spaces stays one wscript argument. Process.Start does not
			// wait for the script to end.
			controller.ResetProxyCache();
			string cmdLine = "\"" + mDashboardWindow.getInstallPath() + "\\openProxy.vbs\"";
			System.Diagnostics.Process.Start("wscript.exe", cmdLine);
		}

		public void saveDWHistoryList(string historyContent)
		{
			object[] args = { historyContent };
			mDashboardWindow.Invoke( mSaveDWHistoryListDelegate, args );
		}

		/// <summary>
		/// Title is a localized string fetched by id, and the starting folder comes from
		/// GetEVRELORPath when it is non-empty. The progress dialog is shown while the modal save
		/// dialog is open and closed after it returns, and WriteAllText replaces any existing file.
		/// </summary>
		public void saveDWHistoryList2(string historyContent)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Text Files (*.txt)|*.txt";
			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;
			StringBuilder i18nStr = new StringBuilder( 4096 );
			controller.getLocaledString( 1073782322u, i18nStr, i18nStr.Capacity );
			dlg.Title = i18nStr.ToString();

			controller.GetEVRELORPath( i18nStr, i18nStr.Capacity );
			string initial_path = i18nStr.ToString();
			if( false == String.IsNullOrEmpty( initial_path ) )
			{
				dlg.InitialDirectory = initial_path;
			}
			mDashboardWindow.showJSLoadProcessDialog();

			if ( DialogResult.OK == dlg.ShowDialog() )
			{
				if( 0 != dlg.FileName.Length && String.Empty != dlg.FileName )
				{
					File.WriteAllText(dlg.FileName, historyContent);
				}
			}

			mDashboardWindow.closeJSLoadProgressDialog();
		}

		public void savePDFFile( string pdfContent )
		{
			object[] args = { pdfContent };
			mDashboardWindow.Invoke( mSavePDFFileDelegate, args );
		}

		/// <summary>
		/// Decodes pdfContent from base64 and writes it with FileMode.Create, which overwrites an
		/// existing file. Invalid base64 or a write error shows an alert in the page instead of
		/// throwing.
		/// </summary>
		public void savePDFFile2( string pdfContent )
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "PDF Files (*.pdf)|*.pdf";
			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;
			StringBuilder i18nStr = new StringBuilder( 4096 );
			controller.getLocaledString( 1073782322u, i18nStr, i18nStr.Capacity );
			dlg.Title = i18nStr.ToString();

			controller.GetEVRELORPath( i18nStr, i18nStr.Capacity );
			string initial_path = i18nStr.ToString();
			if( false == String.IsNullOrEmpty( initial_path ) )
			{
				dlg.InitialDirectory = initial_path;
			}
			mDashboardWindow.showJSLoadProcessDialog();

			if ( DialogResult.OK == dlg.ShowDialog() )
			{
				if( 0 != dlg.FileName.Length && String.Empty != dlg.FileName )
				{
					try
					{
						byte[] bytes = System.Convert.FromBase64String(pdfContent);

						// Create the file stream and write down the pdf Content
						FileStream fs = new FileStream(dlg.FileName, FileMode.Create);
						fs.Write(bytes, 0, bytes.Length);
						fs.Close();
					}
					catch (Exception)
					{
						this.webBrowser.ExecuteScriptAsync("alert(\"Failed to save content to disk.\")");
					}
				}
			}
			mDashboardWindow.closeJSLoadProgressDialog();
		}

		public string loadDWHistoryList()
		{
			object[] args = { };
			// Invoke returns the worker's return value as object. The cast yields the file text,
			// or "" when the dialog was cancelled.
			string historyContent = (string)mDashboardWindow.Invoke( mLoadDWHistoryListDelegate, args );
			return historyContent;
		}

		public string loadDWHistoryList2()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = "*.";
			dlg.Filter = "All Files|*.*";
			dlg.RestoreDirectory = true;

			string retval = "";

			if ( DialogResult.OK == dlg.ShowDialog() )
			{
				retval = File.ReadAllText(dlg.FileName);
			}
			return retval;
		}

		public void mailService( string iMailto )
		{
			// Only mailto URIs reach Process.Start, and anything else is ignored.
			if( !HasUriScheme( iMailto, Uri.UriSchemeMailto ) )
			{
				return;
			}
			Process.Start( iMailto );
		}

		public bool isWin32()
		{
			return controller.IsWin32();
		}

		/// <summary>
		/// Returns true only when the file exists and the open delegate ran without throwing. It
		/// returns false for an empty path, a missing file or any exception. The argument array
		/// follows the (sender, args, path) shape of mOpenWithPathDelegate.
		/// </summary>
		public bool loadRecentEVRELORFile( string iPath )
		{
			if (String.IsNullOrEmpty(iPath))
			{
				return false;
			}

			try
			{
				if (File.Exists(iPath))
				{
					object[] args = { mDashboardWindow, null, iPath };
					mDashboardWindow.Invoke( mDashboardWindow.mOpenWithPathDelegate, args );
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public bool loadSampleEVRELORFile( string iPath )
		{
			if (String.IsNullOrEmpty(iPath))
			{
				return false;
			}
			try
			{
				// Sample names are resolved under the install folder with ".evrelor" appended, so
				// "Sample" becomes <install>\Sample.evrelor.
				string filePath = Path.Combine(mDashboardWindow.getInstallPath(), iPath + ".evrelor");
				if (File.Exists(filePath))
				{
					object[] args = { mDashboardWindow, null, filePath };
					mDashboardWindow.Invoke( mDashboardWindow.mOpenWithPathDelegate, args );
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public string getSampleFileList()
		{
			// Loads the controller's string cache first, then returns the cached string, so the
			// two calls must stay in this order.
			mDashboardWindow.GetController().LoadToStringCache(1);
			return mDashboardWindow.GetController().getCachedString();
		}

		public bool showSaveDocumentPromptAndCanceled()
		{
			// True only when the prompt result is Cancel, and any other choice gives false.
			return DialogResult.Cancel == mDashboardWindow.saveDocumentPrompt();
		}

		public string saveToLocalDisk(string content, string format, string defaultFileName)
		{
			object[] args = { content, format, defaultFileName };
			return (string)mDashboardWindow.Invoke( mSaveToLocalDiskDelegate, args );
		}

		/// <summary>
		/// Accepts only ".png" and ".pdf", and any other format shows an alert and returns "". The
		/// starting folder is the remembered image or PDF folder. After the user confirms, the
		/// chosen file's folder is stored back through SetIMGPath or SetPDFPath, so the next save
		/// starts there. content is base64. The method returns the chosen path, or "" on cancel,
		/// and still returns the path after alerting on a decode or write failure.
		/// </summary>
		public string saveToLocalDisk2(string content, string format, string defaultFileName)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			//   not specify the file name to save, the default will be the report name in mojo without the ".evrelor" ext name
			if(defaultFileName == null)
				defaultFileName = "";
			dlg.FileName = defaultFileName;

			StringBuilder i18nStr = new StringBuilder( 4096 );
			if (format == ".png")
			{
				dlg.Filter = "PNG files (*.png)|*.png";
				controller.GetIMGPath( i18nStr, i18nStr.Capacity );
			}
			else if (format == ".pdf")
			{
				dlg.Filter = "PDF Files (*.pdf)|*.pdf";
				controller.GetPDFPath( i18nStr, i18nStr.Capacity );
			}
			else
			{
				this.webBrowser.ExecuteScriptAsync("alert(\"Format type not supported.\")");
				return "";
			}


			string initial_path = i18nStr.ToString();
			if( false == String.IsNullOrEmpty( initial_path ) )
			{
				dlg.InitialDirectory = initial_path;
			}

			bool chosen = DialogResult.OK == dlg.ShowDialog();
			if ( chosen )
			{
				if (format == ".png")
				{
					controller.SetIMGPath( Path.GetDirectoryName( dlg.FileName ) );
				}
				else if (format == ".pdf")
				{
					controller.SetPDFPath( Path.GetDirectoryName( dlg.FileName ) );
				}

				if( false == String.IsNullOrEmpty( dlg.FileName ) )
				{
					try
					{
						// Decode Base64 Content
						byte[] bytes = System.Convert.FromBase64String(content);

						// Create the file stream and write down the pdf Content
						FileStream fs = new FileStream(dlg.FileName, FileMode.Create);
						fs.Write(bytes, 0, bytes.Length);
						fs.Close();
					}
					catch (Exception)
					{
						this.webBrowser.ExecuteScriptAsync("alert(\"Failed to save content to disk.\")");
					}
				}
			}
			return !chosen || String.IsNullOrEmpty(dlg.FileName) ? "" : dlg.FileName;
		}

		/// <summary>
		/// Writes the base64 image to the fixed name tempImageData.png in the app data folder,
		/// overwriting the previous one, and returns its path with forward slashes:
		/// C:\Data\tempImageData.png becomes C:/Data/tempImageData.png. It returns "" when no app
		/// data path is available or when decoding or writing fails.
		/// </summary>
		public string saveImageToAppFolder( string content )
		{
			string result = null;
            string fileName = "tempImageData.png";
			// Get the AppPath
			StringBuilder i18nStr = new StringBuilder( 4096 );
			controller.GetAppDataPath( i18nStr, i18nStr.Capacity );
			result = i18nStr.ToString();

			if( false == String.IsNullOrEmpty( result ) )
			{
				try
				{
					// Add path to real file.
					result = Path.Combine(result, fileName);

					// Decode Base64 Content
					byte[] bytes = Convert.FromBase64String(content);

					// Create the file stream and write down the Content
					FileStream fs = new FileStream(result, FileMode.Create);
					fs.Write(bytes, 0, bytes.Length);
					fs.Close();
				}
				catch (Exception)
				{
					result = "";
				}
			}
			else
			{
				result = "";
			}

			// Replace "\" -> "/" for browser
			result = result.Replace("\\", "/");

			return result;
		}

		public void deleteFile( string path )
		{
			// An empty path is ignored, and any error from File.Delete is swallowed, so the caller
			// never learns whether the file was removed.
			if (String.IsNullOrEmpty(path))
				return;

			try
			{
				File.Delete(path);
			}
			catch (Exception){ }
		}

		public void print(string imageContent)
		{
			object[] args = { imageContent};
			// BeginInvoke does not wait, so this returns before the print dialog appears.
			mDashboardWindow.BeginInvoke( mPrintImageDelegate, args );
		}

		/// <summary>
		/// Decodes the image before showing the print dialog, so invalid data returns without any
		/// dialog. The page is set to landscape, and the decoded image stays in mPrintImage for
		/// printPage.
		/// </summary>
		public void print2(string imageContent)
		{
			PrintDocument pdoc = new PrintDocument();
			pdoc.PrintPage += new PrintPageEventHandler(printPage);

			// Set to landscape
			pdoc.DefaultPageSettings.Landscape = true;

			PrintDialog printDialog = new PrintDialog();
			printDialog.Document = pdoc;

			try
			{
				// Decode Base64 Content
				MemoryStream ms = new MemoryStream(Convert.FromBase64String(imageContent));
				mPrintImage = Image.FromStream(ms);
			}
			catch (Exception)
			{
				// Nothing to print.
				return;
			}

			if (printDialog.ShowDialog() == DialogResult.OK)
			{
				pdoc.Print();
			}
		}

		public void printPage(object sender, PrintPageEventArgs ev)
		{
			Rectangle imageBounds = ev.MarginBounds;

			// Fits the image into the margin box while keeping its aspect ratio. A 2000x1000 image
			// (ratio 2) in 900x600 margins (ratio 1.5) is the wider one, so its height becomes
			// 900*0.5 = 450. A 1000x1000 image instead keeps height 600, and its width becomes
			// 600.
			if((double)mPrintImage.Width/(double)mPrintImage.Height > (double)imageBounds.Width/(double)imageBounds.Height)
			{
				imageBounds.Height = (int)(imageBounds.Width * ((double)mPrintImage.Height/(double)mPrintImage.Width));
			}
			else
			{
				imageBounds.Width = (int)(imageBounds.Height * ((double)mPrintImage.Width/(double)mPrintImage.Height));
			}

			Rectangle pageBounds = ev.PageBounds;

			// Set the print to center
			double centerY = pageBounds.Height * 0.5;
			// Centres the image vertically on the full page height, while X stays at the left
			// margin. A page height of 850 with an image height of 450 gives Y = 425 - 225 = 200.
			imageBounds.Y = (int)(centerY - imageBounds.Height * 0.5);

			ev.Graphics.DrawImage(mPrintImage, imageBounds);

			// Everything goes on one page.
			ev.HasMorePages = false;
		}

		public string getScreenCapture()
		{
			// Captures the browser control's window through its handle, encodes it as PNG and
			// returns it as base64. MemoryStream.ToArray still returns the bytes after the stream
			// has been closed.
			ScreenCapture   capturer = new ScreenCapture();
			IntPtr          handle = webBrowser.Handle;
			Image           image = capturer.CaptureWindow(handle);

			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);
			image.Dispose();
			ms.Close();

			return System.Convert.ToBase64String(ms.ToArray());
		}

		public void exportCustomViz(string scriptClass)
		{
			// The plugin name is the third segment of the dot-separated script class, so
			// "a.b.MyViz" gives "MyViz" and the default file name "MyViz.zip". Fewer than three
			// segments, or an empty third one, raises an alert and stops.
			string[] tokens = scriptClass.Split('.');
			if (tokens.Length < 3)
			{
				this.webBrowser.ExecuteScriptAsync("alert(\"Invalid ScriptClass name received when export custom visualization.\")");
				return;
			}
			string pluginName = tokens[2];
			if( String.IsNullOrEmpty( pluginName ) )
			{
				this.webBrowser.ExecuteScriptAsync("alert(\"Incorrect plugin name.\")");
				return;
			}

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Zip Files (*.zip)|*.zip";
			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;
			dlg.FileName = pluginName + ".zip";
			dlg.Title = "Export Plugin"; 

			mDashboardWindow.showJSLoadProcessDialog();

			if ( DialogResult.OK == dlg.ShowDialog() )
			{
				if( 0 != dlg.FileName.Length && String.Empty != dlg.FileName )
				{
					string requestId;
					string info;

					// Backslashes are doubled because the path is placed inside a JSON string in
					// the VisExport request.
					string reformatPath = dlg.FileName.Replace("\\", "\\\\");
					info = "{\"taskId\":\"VisExport\", \"sc\":\"" + scriptClass + "\", \"exportPath\":\"" + reformatPath + "\"}";
					requestId = "visExport";
					controller.hProcessRequest(requestId, requestId, info, "evrelorApp.start", false);
				}
			}
			mDashboardWindow.closeJSLoadProgressDialog();
		}

		public void doVisExport(string scriptClass)
		{
			object[] args = { scriptClass };
			// Reaches exportCustomViz on the UI thread without waiting for it.
			mDashboardWindow.BeginInvoke( mExportCustomVizDelegate, args );
		}



		public void importCustomVisualization()
		{
			mDashboardWindow.BeginInvoke( mDashboardWindow.mImportCustomVisualizationDelegate, new object[] { mDashboardWindow, null } );
		}

		/// <summary>
		/// The confirmation text is a localized string whose id depends on desktop mode, with "%1"
		/// replaced by visName. After OK, it deletes the plugin folder under
		/// &lt;install&gt;\code\plugins recursively and asks the page to refresh the gallery. It
		/// returns true on success or when the user cancels, and false after a localized warning on
		/// a delete failure or an empty plugin name.
		/// </summary>
		public bool doVisRemove( string visName, string pluginName )
		{
			if( !String.IsNullOrEmpty( pluginName ) )
			{
				StringBuilder	i18nStr = new StringBuilder( 255 );
				if (ControllerManagerProxy.GetControllerManagerMode() == EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP)
					controller.getLocaledString(1073782751u, i18nStr, i18nStr.Capacity);
				else
					controller.getLocaledString(1073782422u, i18nStr, i18nStr.Capacity);

				i18nStr.Replace( "%1", visName );

				if( DialogResult.OK == MessageBox.Show( i18nStr.ToString(), "", MessageBoxButtons.OKCancel )  )
				{
					try
					{
						// Get the Directory for the plugin.
						string sPluginDir = Path.Combine(mDashboardWindow.getInstallPath(), "code", "plugins");
						string sPluginPath = Path.Combine( sPluginDir, pluginName );
						mDashboardWindow.deleteDirectory(sPluginPath, true);
					}
					catch( Exception exp )
					{
						StringBuilder	i18nStr1 = new StringBuilder( 1024 );
						controller.getLocaledString( 2147526654u, i18nStr1, i18nStr1.Capacity );
						string exceptionMessagePrefix = i18nStr1.ToString();
						controller.getLocaledString( 1073784829u, i18nStr1, i18nStr1.Capacity );
						string exceptionMessageSuffix = i18nStr1.ToString();
						controller.getLocaledString( 1073784826u, i18nStr1, i18nStr1.Capacity );
						string warningTitle = i18nStr1.ToString();
						if (null != exp)
						{
							MessageBox.Show(exceptionMessagePrefix + exp.Message + "\n" + exceptionMessageSuffix, warningTitle, MessageBoxButtons.OK);
						}
						return false;
					}
					this.webBrowser.ExecuteScriptAsync("evrelorApp.executeCommand(\"refreshVizGallery\", true)");
					return true;
				}
				else
				{
					return true;
				}
			}
			else
			{
				StringBuilder	i18nStr = new StringBuilder( 1024 );
				controller.getLocaledString( 2147526655u, i18nStr, i18nStr.Capacity );
				string warningMessage = i18nStr.ToString();
				controller.getLocaledString( 1073784826u, i18nStr, i18nStr.Capacity );
				string warningTitle = i18nStr.ToString();
				MessageBox.Show(warningMessage, warningTitle, MessageBoxButtons.OK);
			}
			return false;
		}

		public bool isFilePathExist( string path )
		{
			string filePath = "";
			string fileHead = "file:///";
			try
			{
				// Remove the string 'file:///' in the file path, like "file:///D:/swt/data/ouPatientData.xlsx" to "D:/swt/data/ouPatientData.xlsx"
				if (!String.IsNullOrEmpty(path) && path.StartsWith(fileHead))
				{
					filePath = path.Substring(fileHead.Length);
				}

				if (File.Exists(filePath)) {
				   return true;
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/**
		 * Get the Parameter from  DI
		 **/
		public string getDIParams()
		{
			return mDashboardWindow.getDIParams();
		}

		/*
		 * Sets the width and height of the window content to the specified values in pixels.
		 */
		public void setWindowFrame(double width, double height, double posX, double posY)
		{
			mDashboardWindow.setWindowContentSize((int)width, (int)height);
		}

		/*
		 * Sets the internal (content) size of a window in pixels.
		 */
		public void setWindowContentSize(double width, double height)
		{
			mDashboardWindow.setWindowContentSize((int)width, (int)height);
		}

		/*
		 * Sets the origin or top-left corner of a window frame in pixels measured from the top-left corner of the screen that contains it.
		 */
		public void setWindowOrigin(double left, double top)
		{
			mDashboardWindow.setWindowOrigin((int)left, (int)top);
		}

		/*
		 * Gets the size of the screen that contains the window.
		 */
		public string getCurrentScreenSize()
		{
			// Uses the primary screen's working area, which leaves out the taskbar, and returns
			// something like {"width":1920, "height":1040}.
			System.Drawing.Rectangle rect = Screen.PrimaryScreen.WorkingArea;
			return "{\"width\":" + Convert.ToString(rect.Width) + ", \"height\":" + Convert.ToString(rect.Height) + "}";
		}

		public void closeWindow( string objectInfo )
		{
			mDashboardWindow.Invoke( mCloseDelegate );
		}

		/// <summary>
		/// Sends a request of the page to the host's IDossierRestApi and returns the answer to the page.
		/// </summary>
		public void processLiveRequest(string requestID, string requestParameters, string ID, string callback)
		{
			// The lambda runs on a worker thread and captures the parameters instead of using
			// e.Argument. Its result array has the same {success, response, args} layout as
			// DIRequestBackgroundWorker_DoWork, so the same completion handler sends the answer
			// back.
			BackgroundWorker liveBackgroundWorker = new BackgroundWorker();
			liveBackgroundWorker.DoWork += (sender, e) =>
			{
				if (mDashboardWindow.IncrementBusyCount())
				{
					string response = "";
					bool success = mDashboardLiveHandler.LiveServerRequest(requestID, requestParameters, ID, callback, ref response);
					e.Result = new object[] { success, response, new string[] { requestID, requestParameters, ID, callback } };
				}
			};
			liveBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DIRequestBackgroundWorker_RunWorkerCompleted);
			liveBackgroundWorker.RunWorkerAsync();
		}

		void PdfBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			using (DashBoardScopeGuard guard = new DashBoardScopeGuard(mDashboardWindow.mMethodDelegate))
			{
				// Closes the progress dialog before anything else. On success it decodes the
				// base64 PDF from args[2], writes it to args[3] and shows the success dialog.
				object[] result = (object[])e.Result;
				mDashboardWindow.closeJSLoadProgressDialog();
				if (result != null && (bool)result[1])
				{
					string[] args = (string[])result[0];
					File.WriteAllBytes(args[3], Convert.FromBase64String(args[2]));
					mDashboardWindow.ShowSaveSuccessDialog();
				}
			}
		}

		public void serverDIRequest(string requestID, string requestParameters, string ID, string callback)
		{
			BackgroundWorker diRequestBackgroundWorker = new BackgroundWorker();
			diRequestBackgroundWorker.DoWork += new DoWorkEventHandler(DIRequestBackgroundWorker_DoWork);
			diRequestBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DIRequestBackgroundWorker_RunWorkerCompleted);

			// The array order {requestID, requestParameters, ID, callback} is what
			// DIRequestBackgroundWorker_DoWork reads (args[1]) and what the completion handler
			// passes to returnResponse.
			string[] parameter = { requestID, requestParameters, ID, callback };
			diRequestBackgroundWorker.RunWorkerAsync(parameter);
		}

		/// <summary>
		/// Window type 2 splits objectInfo on commas and takes the text after "did":" up to the
		/// next quote in a matching piece, so {"did":"ABC","t":3} yields ABC; if several pieces
		/// match, the last one wins. It then opens the ACL window and answers {result:"1"} or
		/// {result:"-1"}. Types 1 and 3 return the merge or save window's result. The response is
		/// placed unquoted as a script argument, and all branches block on .Result.
		/// </summary>
		public void openNativeWindow( string objectInfo, int windowType, string requestID, string ID )
		{
			string response = "";
			if( windowType == 2 )
			{
				string[] compsInArray = objectInfo.Split(new Char[] { ',' });
				int pos;
				string comp;
				bool isFound = false;
				for (int i = 0; i < compsInArray.Length; i++)
				{
					comp = compsInArray[i];
					string key = "\"did\":\"";
					pos = comp.IndexOf(key);
					if (pos != -1)
					{
						comp = comp.Substring(key.Length + pos);
						pos = comp.IndexOf("\"");
						if (pos != -1)
						{
							objectInfo = comp.Substring(0, pos);
							isFound = true;
						}
					}
				}
				if( isFound )
				{
					isFound = mDashboardWindow.mWorkstationDatasetApi.OpenDBRoleACLWindow(objectInfo).Result;
				}
				if( isFound == true )
					response = "{result:\"1\"}";
				else
					response = "{result:\"-1\"}";
			}
			else if( windowType == 1 )
			{
				response = mDashboardWindow.mWorkstationDatasetApi.OpenMergeDatasetWindow().Result;
			}
			else if( windowType == 3 )
			{
				response = mDashboardWindow.mWorkstationDatasetApi.OpenSaveDatasetWindow().Result;
			}
			webBrowser.ExecuteScriptAsync( "evrelorApp.serverResponse(\"" + ID + "\",\"response\",\"" + requestID + "\", \"success\"," + response + ")" );
		}

		/// <summary>
		/// A non-empty param opens the replace-dataset window and calls callback with config and
		/// dsId, or errorCallback with param. For example, callback "cb", param "p" and id "D1"
		/// give evrelorApp.executeCommand("cb", {"config":"p", "dsId":"D1"}), where {{ and }} are
		/// String.Format's escaped braces. An empty param registers badDatasetCallback before
		/// opening the insert window.
		/// </summary>
		public void showInsertExistingDatasets(string callback, string errorCallback, string badDatasetCallback, string param)
		{
			string functionStr;
			string resStr = null;
			if (param != "")
			{
				if (mDashboardWindow.openReplaceDatasetWnd(ref resStr) == true)
				{
					functionStr = String.Format("evrelorApp.executeCommand(\"{0}\", {{\"config\":\"{1}\", \"dsId\":\"{2}\"}})", callback, param, resStr);
				}
				else
				{
					functionStr = String.Format("evrelorApp.executeCommand(\"{0}\", \"{1}\")", errorCallback, param);
				}
				webBrowser.ExecuteScriptAsync(functionStr);
				return;
			}
			mDashboardWindow.setInsertDatasetFailFunc(badDatasetCallback);
			mDashboardWindow.openInsertDatasetWnd();
		}

		public string getDossierCustomVisList()
		{
			// Returns "{}" outside live mode or when the live handler fails.
			if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				string strResult = "{}";
				if (mDashboardLiveHandler.getDossierCustomVisList(ref strResult))
				{
					return strResult;
				}
			}
			return "{}";
		}

		public string getDossierServerURL()
		{
			// Returns "" outside live mode or when the live handler fails.
			if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				string strResult = "";
				if (mDashboardLiveHandler.getDossierServerURL(ref strResult))
				{
					return strResult;
				}
			}
			return "";
		}

		public int isWSLiveMode()
		{
			return mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive ? 1 : 0;
		}

		public void saveAsDossier(string callback, string errorCallback, string param)
		{
			// Always passes "false" as the close flag, so saving as a dossier never closes the
			// window.
			mDashboardWindow.Invoke(mDashboardWindow.mSaveAsDelegate_WS, new object[] { callback, errorCallback, param, "false" });
		}

		public void setVFConfigurationMode(int iMode)
		{
			// Only 1 selects config mode, and every other value restores the default status.
			if (iMode == 1)
			{
				mDashboardWindow.mWSDossierApi.SetDossierEditorStatus(Workstation_Integration.DossierEditorStatus.ConfigMode);
			}
			else 
			{
				mDashboardWindow.mWSDossierApi.SetDossierEditorStatus(Workstation_Integration.DossierEditorStatus.Default);
			}
		}

		public bool hasAnyActiveEnvironment()
		{
			return mDashboardWindow.mWSDossierApi.AnyEnvironmentConnected();
		}

		public void presentNoEnvironmentAlert(int alertValue)
		{
		}

		public string getServerVersion()
		{
			string serverVersion = "{}";

			// Returns "{}" outside live mode or when no workstation dossier API is set.
			if(mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				IWorkstationDossierApi workstationDossierApi = mDashboardWindow.mWSDossierApi;
				if(workstationDossierApi != null)
				{
					serverVersion = workstationDossierApi.GetServerVersion();
				}
			}
			return serverVersion;
		}

		public void setTitle( string ititle )
		{
			// Outside live mode the controller's main form title is updated as well, and the
			// window title is always set.
			if( mDashboardWindow.mWindowMode != DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive )
			{
				controller.SetMainFormTitle( ititle, null );
			}
			mDashboardWindow.SetWindowTitle(ititle);
		}

		public void saveConnectorFile( string connectorContent )
		{
			object[] args = { connectorContent };
			mDashboardWindow.Invoke( mSaveConnectorFileDelegate, args );
		}

		/// <summary>
		/// Same flow as saveDWHistoryList2: a localized title and the remembered starting folder,
		/// with the progress dialog open around the modal dialog and WriteAllText replacing any
		/// existing file.
		/// </summary>
		public void saveConnectorFile2( string connectorContent )
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Connecotr Files (*.mstrcc)|*.mstrcc";
			dlg.FilterIndex = 2;
			dlg.RestoreDirectory = true;

			StringBuilder i18nStr = new StringBuilder( 4096 );
			controller.getLocaledString( 1073782322u, i18nStr, i18nStr.Capacity );
			dlg.Title = i18nStr.ToString();

			controller.GetEVRELORPath( i18nStr, i18nStr.Capacity );
			string initial_path = i18nStr.ToString();
			if( false == String.IsNullOrEmpty( initial_path ) )
			{
				dlg.InitialDirectory = initial_path;
			}
			mDashboardWindow.showJSLoadProcessDialog();

			if ( DialogResult.OK == dlg.ShowDialog() )
			{
				if( 0 != dlg.FileName.Length && String.Empty != dlg.FileName )
				{
					File.WriteAllText( dlg.FileName, connectorContent );
				}
			}

			mDashboardWindow.closeJSLoadProgressDialog();
		}

		/// <summary>
		/// Ignores text and only turns on the workstation busy indicator when that API is present.
		/// The two-argument overload uses the window's own progress dialog instead.
		/// </summary>
		public void showLoadProgressDialog( string text )
		{
			if ( mDashboardWindow.mWSDossierApi != null )
			{
				mDashboardWindow.mWSDossierApi.ShowBusy(true);
            }
		}
		
		public void showLoadProgressDialog( string text, bool showCancel )
		{
            mDashboardWindow.showLoadProgressDialog( text, showCancel, false );
		}

		/// <summary>
		/// Turns off only the workstation busy indicator, not the window dialog opened by the
		/// two-argument overload.
		/// </summary>
		public void closeLoadProgressDialog()
		{
			if ( mDashboardWindow.mWSDossierApi != null )
			{
				mDashboardWindow.mWSDossierApi.ShowBusy(false);
			}
		}

		public void setNativeBusy(bool ibBusy)
		{
			if ( mDashboardWindow.mWSDossierApi != null )
			{
				mDashboardWindow.mWSDossierApi.ShowBusy(ibBusy);
			}
		}

		public void willExportToPDF(int taskId, string nodeKey)
		{
			mDashboardWindow.hwillExportToPDF(taskId, nodeKey);
		}


		public void didExportToPDF()
		{
			mDashboardWindow.hDidExportToPDF();
		}

		/// <summary>
		/// In live mode this completes the PDF path that doExport started with showPDFOptionEditor:
		/// it reruns doExport2 as format "2" on the node stored in mPDFExportVINode with the chosen
		/// options. Other modes hand the options to mExportToPdfDelegate.
		/// </summary>
		public void setPDFExportOptions(string pdfOptions)
		{
			if (mDashboardWindow.mWindowMode == DashboardWindow.EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
			{
				string vrInfo = "";
				object[] args = { "2", vrInfo, mDashboardWindow.mPDFExportOptions.mPDFExportVINode, pdfOptions };
				mDashboardWindow.Invoke(mExportDialogDelegate, args);
			}
			else
			{
				object[] args = { pdfOptions };
				mDashboardWindow.Invoke(mDashboardWindow.mExportToPdfDelegate, args);
			}
		}

		public string getPDFPageContentSize()
		{
			return mDashboardWindow.getPDFPageContentSize();
		}


		public void flipPDFPageOrientation(string orientation)
		{
			mDashboardWindow.flipPDFPageOrientation( orientation );
		}

		public bool isPrintPDFFinished()
		{
			return mDashboardWindow.isPrintPDFFinished();
		}

		public string getFeatures()
		{
			return mDashboardWindow.getFeatures();
		}

		public void Close()
		{
			// Close, closeWindow and Close2 all end in mDashboardWindow.Close, and the first two
			// move onto the UI thread first.
			mDashboardWindow.Invoke(mCloseDelegate);
		}

		public void Close2()
		{
			this.mDashboardWindow.Close();
		}

		public void setPauseMode(int iPauseMode)
		{
			// Updates the window first, then mirrors the state to the workstation editor. Any
			// non-zero mode means pause, and the null-conditional call skips the mirror when no
			// workstation API is set.
			mDashboardWindow.setPauseMode(iPauseMode);
			IWorkstationDossierApi workstationDossierApi = mDashboardWindow.mWSDossierApi;
			if (iPauseMode != 0)
			{
				workstationDossierApi?.SetDossierEditorStatus(Workstation_Integration.DossierEditorStatus.PauseMode);
			}
			else
			{
				workstationDossierApi?.SetDossierEditorStatus(Workstation_Integration.DossierEditorStatus.Default);
			}
		}

		public void savePromptOption(int iPromptOption)
		{
		}

		public bool isPauseMode()
		{
			return mDashboardWindow.isPauseMode();
		}

		public bool isDesktop()
		{
			return EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP == ControllerManagerProxy.GetControllerManagerMode();
		}

		public string getAEVersionProps()
		{
			// The target comes from the controller manager. The version equals that target unless
			// a controller is set, in which case the project's version is used, giving, for
			// example, {"aeVersion": 7, "aeVTarget": 7}.
			int analyticalEngineTarget =  ControllerManagerProxy.GetAEVersionTarget();
			int analyticalEngineVersion = ControllerManagerProxy.GetAEVersionTarget();
			if (this.controller != null) 
			{ 
				analyticalEngineVersion = controller.getProjectAEVersion(); 
			}
			return "{\"aeVersion\": " + Convert.ToString(analyticalEngineVersion) + ", \"aeVTarget\": " + Convert.ToString(analyticalEngineTarget) + "}";
		}

		public void setHasUnpublishedCube(bool isHasUnpublish)
		{
			mDashboardWindow.setHasUnpublishedCube(isHasUnpublish);
		}

		/// <summary>
		/// Returns -1 without touching OAuth when IncrementBusyCount refuses. Otherwise it logs,
		/// creates the OAuth listener and then reads its port, in that order, inside the guard.
		/// </summary>
		public int openOAuth2Port()
		{
			if (!mDashboardWindow.IncrementBusyCount())
			{
				return -1;
			}

			int port;
			using (DashBoardScopeGuard guard = new DashBoardScopeGuard(mDashboardWindow.mMethodDelegate))
			{
				string strLogMessage = "Client opens a port for OAuth2.0";
				ControllerProxy.WriteToLog("openOAuth2Port", strLogMessage);
				controller.CreateOAuth();
				port = controller.GetOAuthPortNumber();
			}
			return port;	
		}

		/// <summary>
		/// Does nothing when IncrementBusyCount refuses. Otherwise it logs and destroys the OAuth
		/// listener that openOAuth2Port created, inside the same kind of guard.
		/// </summary>
		public void closeOAuth2Port()
		{
			if (!mDashboardWindow.IncrementBusyCount())
			{
				return;
			}

			using (DashBoardScopeGuard guard = new DashBoardScopeGuard(mDashboardWindow.mMethodDelegate))
			{
				string strLogMessage = "Client close the port for OAuth2.0";
				ControllerProxy.WriteToLog("closeOAuth2Port", strLogMessage);
				controller.DestroyOAuth();
			}
		}
	}
}
