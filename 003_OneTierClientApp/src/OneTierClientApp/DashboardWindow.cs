/*
 * A Windows Forms window that edits dashboards, dossiers and datasets through a Chromium browser.
 * It serves the editor interfaces to a host workstation. Each constructor first calls
 * InitializeClassVariables, then sets the mode and source fields, then calls Init, and if anything
 * fails it disposes the window and rethrows. In live mode the document is kept as JSON in
 * mLiveDocJsonStr and mLiveDocJson and sent to the page through evrelorApp scripts; in other modes
 * the work goes through controller. Public operations that change the document start with
 * IncrementBusyCount and run inside a DashBoardScopeGuard built from mMethodDelegate. Saves run on
 * a BackgroundWorker that receives a five-element string array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Workstation_Integration;
using CefSharp.WinForms;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CefSharp;
using OneTierWorkstation;
using System.Xml.Serialization;
using System.Collections;
using Datalogics.PDFL;

namespace OneTierClientApp
{
	public partial class DashboardWindow : System.Windows.Forms.Form, IDossierEditor, IDatasetEditor, IVisulizationEditor
	{
		#region Constructors
		/// <summary>
		/// Opens a new window backed by the dataset APIs and keeps iDIParams for getDIParams; Init
		/// gets an empty file name and GUID because this path has no file.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, IWorkstationDatasetApi iWSDossierApi, IDatasetRestApi iDatasetRestApi, string iDIParams, EnumDashboardWindowMode iWindowMode)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			// If an assignment or Init throws, Dispose(true) runs before the exception is
			// rethrown, so a failed construction does not leave a half-built form open.
			try
			{
				mWindowMode = iWindowMode;
				mDIParams = iDIParams;
				mWorkstationDatasetApi = iWSDossierApi;
				mDatasetRestApi = iDatasetRestApi;
				mbExistingWindow = false;
				Init(iMainAppForm, iControllerMgr, "", "");
			}
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// The meaning of inputStr depends on the mode: in WorkstationLive mode it is the document
		/// content and goes to mDashboardBinary, and in any other mode it is a file name and the
		/// binary is cleared.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, IWorkstationDossierApi iWSDossierApi,
			   string inputStr, EnumDashboardWindowMode iWindowMode, IDossierRestApi iDossierRestApi)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = iWindowMode;
				mWSDossierApi = iWSDossierApi;
				mDossierRestApi = iDossierRestApi;

				if (iWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
				{
					mDashboardBinary = inputStr;
				}
				else
				{
					mDashboardBinary = null;
					mFileName = inputStr;
				}
				mbExistingWindow = false;
				Init(iMainAppForm, iControllerMgr, "", "");

			}
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}

		}

		/// <summary>
		/// Opens an existing live document from JSON, so the mode is forced to WorkstationLive and
		/// mbExistingWindow is true.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, IWorkstationDossierApi iWSDossierApi, IDossierRestApi iDossierRestApi, string iDocumentJson, DossierEditorStatus iDisplayMode)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive;
				mWSDossierApi = iWSDossierApi;
				mDossierRestApi = iDossierRestApi;
				mDashboardBinary = iDocumentJson;
				mbExistingWindow = true;
				Init(iMainAppForm, iControllerMgr, "", "");

				// These flags are set after Init returns, so Init runs with them at their defaults
				// (0 and false). At most one flag is set, and any other display status leaves all
				// three unchanged.
				if (iDisplayMode == DossierEditorStatus.PauseMode)
				{
                    mPauseMode = 1;
                }
				else if (iDisplayMode == DossierEditorStatus.PresentationMode)
				{
                    mPresentationModeOn = true;
                }
				else if (iDisplayMode == DossierEditorStatus.ReadonlyMode)
				{
					mReadonlyMode = true;
                }
            }
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// Opens a file-backed document; mbExistingWindow is the negation of iCreateNew, so a newly
		/// created dossier counts as not existing.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, IWorkstationDossierApi iWSDossierApi,
			   IDossierRestApi iDossierRestApi, Boolean iCreateNew, DossierEditorStatus iDisplayMode, string filePath)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = EnumDashboardWindowMode.EnumDashboardWindowWorkstation;
				mWSDossierApi = iWSDossierApi;
				mDossierRestApi = iDossierRestApi;
				mDashboardBinary = null;
				mFileName = filePath;
				mbExistingWindow = !iCreateNew;
				Init(iMainAppForm, iControllerMgr, "", "");

				if (iDisplayMode == DossierEditorStatus.PauseMode)
				{
                    mPauseMode = 1;
                }
				else if (iDisplayMode == DossierEditorStatus.PresentationMode)
				{
                    mPresentationModeOn = true;
                }
				else if (iDisplayMode == DossierEditorStatus.ReadonlyMode)
				{
					mReadonlyMode = true;
                }
            }
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// Needs neither dossier nor dataset APIs, so those fields stay null in this window.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, EnumDashboardWindowMode iWindowMode)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = iWindowMode;
				mbExistingWindow = false;
				Init(iMainAppForm, iControllerMgr, "", "");
			}
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// Recovery path: fileName, iGUID and ibRecover go through Init's five-argument overload,
		/// and the caller chooses the mode.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, String fileName, string iGUID, Boolean ibRecover, EnumDashboardWindowMode iWindowMode)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = iWindowMode;
				mDashboardBinary = null;
				mbExistingWindow = false;
				Init(iMainAppForm, iControllerMgr, fileName, iGUID, ibRecover);
			}
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// Same as the recovery constructor above, but the mode is always Reserved.
		/// </summary>
		public DashboardWindow(MainAppForm iMainAppForm, ControllerManagerProxy iControllerMgr, string fileName, string iGUID, Boolean ibRecover)
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();

			try
			{
				mWindowMode = EnumDashboardWindowMode.EnumDashboardWindowReserved;
				mDashboardBinary = null;
				mbExistingWindow = false;
				Init(iMainAppForm, iControllerMgr, fileName, iGUID, ibRecover);
			}
			catch (Exception e)
			{
				Dispose(true);
				throw e;
			}
		}

		/// <summary>
		/// Only sets the class defaults; Init is never called, so controller and the browsers stay
		/// null.
		/// </summary>
		public DashboardWindow()
		{
			// Initialize all class-level variables that don't get initialized to 0 / null
			InitializeClassVariables();
		}

		#endregion Constructors

		/// <summary>
		/// Runs first in every constructor, before the try block, so these values exist even when
		/// Init fails. mFileName and mGuid start as empty strings, not null, and constructors that
		/// take a path overwrite mFileName afterwards.
		/// </summary>
		private void InitializeClassVariables()
		{
			components = new System.ComponentModel.Container();
			mIsFirstLoadingBrowser = true;
			mFileName = "";
			mGuid = "";
		}

		/// <summary>
		/// True when the dotted version iVersion is at least iMinVersion, e.g. "11.2.0100" for "11.2".
		/// </summary>
		public static bool isSupportedVersion(string iVersion, string iMinVersion)
		{
			// Only as many parts as iMinVersion has are compared, and extra parts in iVersion are
			// ignored. For example, "11.1.9" against "11.2" hits 1 != 2 and returns 1 > 2, which
			// is false. "12" against "11.2" returns true at the first part, and "11" against
			// "11.2" runs out of parts and returns false. A null iVersion becomes "", which does
			// not parse, so the result is false. A non-numeric iMinVersion part throws from
			// int.Parse.
			string[] version = (iVersion ?? "").Split('.'), minimum = iMinVersion.Split('.');
			for (int i = 0; i < minimum.Length; i++)
			{
				int part, minimumPart = int.Parse(minimum[i]);
				if (i >= version.Length || !int.TryParse(version[i], out part)) return false;
				if (part != minimumPart) return part > minimumPart;
			}
			return true;
		}



		#region Private Member Variables

		private System.ComponentModel.Container components;
		private MainAppForm mMainAppForm;

		/// <summary>
		/// Target of the refresh, style, response and document-state calls in non-live mode.
		/// </summary>
		ControllerProxy controller;
		ControllerManagerProxy controllerManager;
		private MainMenu mMainMenu = null;

		private OneTierMenuItem mCheckUpdateMenuItem;
		private OneTierMenuItem mPresentationModeMenuItem;
		private OneTierMenuItem fileItem;
		private OneTierMenuItem viewItem;
		private OneTierMenuItem logoutItem;
		private OneTierMenuItem separatorItemForLogout;
		private OneTierMenuItem serverItem;
		private OneTierMenuItem styleItem;
		private OneTierMenuItem developerItem;

		private FormWindowState mLastWindowState;
		private Boolean mbRecover;
		private LoadingDataWindow mLoadingDataWindow = null;
		private Thread mLoadingDataThread = null;
		private string mGuid;
		private string mServerVersion = null;
		private ChromiumWebBrowser webBrowser;
		private ChromiumWebBrowser webBrowserPDF;
		/// <summary>
		/// Custom themes shown by the live CustomThemes submenu in GetMenuItems.
		/// </summary>
		private List<Dictionary<string, object>> mCustomThemeLists = null;
		#endregion Private Member Variables

		#region Delegate and Callback
		private FormWrapper mWebBrowserFormWrapper;
		#endregion Delegate and Callback

		public InitializeComponentDelegate mInitializeComponentDelegate;
		public MenuItemClickDelegate mPresentationModeDelegate;
		public MenuItemClickDelegate mPresentationModeWithoutScriptDelegate;
		public MenuItemClickDelegate mNewItemDelegate;
		public MenuItemClickDelegate mOpenItemDelegate;
		public MenuItemClickDelegate mImportDataItemDelegate;
		public MenuItemClickDelegate mSaveItemDelegate;
		public MenuItemClickDelegate mSaveAsItemDelegate;
		public MenuItemClickDelegate mExportPDFItemDelegate;
		public MenuItemClickDelegate mExportIMAGEItemDelegate;
		public MenuItemClickDelegate mExitItemDelegate;
		public MenuItemClickDelegate mOnlineHelpItemDelegate;
		public MenuItemClickDelegate mShowWelcomeDelegate;
		/// <summary>
		/// Passed to each DashBoardScopeGuard, which is disposed on every exit from a busy-guarded
		/// method, including early returns.
		/// </summary>
		public DashboardMethodDelegate mMethodDelegate;

		#region Public Member Variables

		public Boolean mPresentationModeOn;
		public Boolean mIsFirstLoadingBrowser;
		public string mFileName;
		public Boolean mIsFrontEndRecovery;
		public Boolean mShuttingDown;
		public int mnBusyCount;
		public Boolean mIsDeveloperMode;
		public EnumDashboardWindowMode mWindowMode;
		public string mDashboardBinary;
		public PDFExportTask mPDFExportTask;
		public int mPDFExportTaskCounter;
		public string mPDFTempFolder;
		public Task<bool> mPrintPDFTask;
		public PDFExportOptions mPDFExportOptions;
		public PDFExportMargins mPDFExportMargins;
		public string mLiveDocJsonStr;
		/// <summary>
		/// Parsed live document. Its "stid" entry drives change tracking: IsDossierChanged treats a
		/// value above 0 as unsaved, and RecordSaveStatus resets it to 0.
		/// </summary>
		public Dictionary<string, object> mLiveDocJson;
		/// <summary>
		/// Palette list used for the live theme menus; GetMenuItems uses the live path only when
		/// this is non-null.
		/// </summary>
		public string mLivePalettelist;
		public Boolean mbExistingWindow;
		public string mDIParams;
		public string mJSessionID;
		public string mRestServerUrl;
		/// <summary>
		/// A value of 1 means pause mode: the Pause menu is disabled and InsertDossier asks the
		/// server to resolve without data.
		/// </summary>
		public int mPauseMode;
		public Boolean mReadonlyMode;
		public Boolean mHasUnpublishedCube;
		public Boolean mDossierChangedBeforeSave;
		/// <summary>
		/// Name of the page command to run when inserting a dataset fails; an empty string selects
		/// "onAddDatasetError". It is reset to "" after each InsertDossier response.
		/// </summary>
		public string mInsertDatasetFailFunc;
		public IWorkstationDossierApi mWSDossierApi;
		public IDossierRestApi mDossierRestApi;
		public IDatasetRestApi mDatasetRestApi;
		/// <summary>
		/// Lookup from menu id to the menu item that GetMenuItem hands out and updates.
		/// </summary>
		public Dictionary<DesktopMenus, OneTierMenuItem> mMenuMap;
		public IWorkstationDatasetApi mWorkstationDatasetApi;
		public WelcomeScreenForm mWelcomeForm;
		public ActivationForm mActivationForm;
		public ClickWithStringDelegate mOpenWithPathDelegate;
		public SaveDelegate mSaveDelegate;
		public SaveDelegate mSaveAsDelegate;
		public SaveDelegate_WS mSaveDelegate_WS;
		public SaveDelegate_WS mSaveAsDelegate_WS;
		public ActivationResponseDelegate mActivateDelegate;
		public ShowNotificationDelegate mShowNotificationDelegate;
		public ShowRestoreMessageDelegate mShowRestoreMessageDelegate;
		public ImportCustomVisualizationDelegate mImportCustomVisualizationDelegate;
		public ExportToPdfDelegate mExportToPdfDelegate;

		#endregion Public Member Variables

		#region DesktopPublicMethods

		/// <summary>
		/// Failures are logged and turned into "", so callers cannot tell an empty result from an
		/// error.
		/// </summary>
		public virtual String GetDossierBinary(String dossierName, bool iExportCredential)
		{
			try
			{
				return getDashboardBinaryForWorkStation(dossierName, iExportCredential);
			}
			catch (Exception e)
			{
				ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
				return "";
			}
		}

		/// <summary>
		/// The new item is only a placeholder, because TryGetValue replaces it and sets it to null
		/// when the menu is not in mMenuMap. For Copy, Pause and the view items, setting Enabled on
		/// that null throws, which is caught and logged, and null is returned.
		/// </summary>
		public virtual IDesktopMenu GetMenuItem(DesktopMenus menu)
		{
			OneTierMenuItem desktopMenuItem = null;
			try
			{
				desktopMenuItem = new OneTierMenuItem();
				switch (menu)
				{
					case DesktopMenus.Undo:
					case DesktopMenus.Redo:
					case DesktopMenus.Cut:
					case DesktopMenus.Copy:
					case DesktopMenus.Paste:
					case DesktopMenus.Delete:
					case DesktopMenus.SelectAll:
					case DesktopMenus.Find:
					case DesktopMenus.Pause:
						{
							if (menu == DesktopMenus.Copy)
							{
								mMenuMap.TryGetValue(menu, out desktopMenuItem);
								// Copy is enabled only when presentation mode is off, IsCopyable
								// returns true and there is no unpublished cube.
								if (!mPresentationModeOn && IsCopyable() && !mHasUnpublishedCube)
								{
									desktopMenuItem.Enabled = true;
								}
								else
								{
									desktopMenuItem.Enabled = false;
								}
							}
							else if (menu == DesktopMenus.Pause)
							{
								mMenuMap.TryGetValue(DesktopMenus.Pause, out desktopMenuItem);
								// Pause is disabled while already paused (mPauseMode 1) and
								// enabled for any other value.
								if (mPauseMode == 1)
								{
									desktopMenuItem.Enabled = false;
								}
                                else
                                {
                                    desktopMenuItem.Enabled = true;
                                }
                            }
							else
							{
								mMenuMap.TryGetValue(menu, out desktopMenuItem);
							}
							break;
						}
					case DesktopMenus.Zoom:
					case DesktopMenus.Fit:
					case DesktopMenus.ActualSize:
					case DesktopMenus.NextPage:
					case DesktopMenus.PreviousPage:
					case DesktopMenus.SinglePage:
					case DesktopMenus.ContinuousPage:
					case DesktopMenus.Outline:
					case DesktopMenus.Thumbnail:
						{
							// The view state is refreshed before the item is read: from the live
							// document when one is loaded in live mode, otherwise through
							// controller. All these items are disabled in presentation mode.
							if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive && mLiveDocJson != null)
							{
								updateLiveViewItem();

							}
							else
							{
								controller.UpdateViewMenu();
							}

							mMenuMap.TryGetValue(menu, out desktopMenuItem);
							if (mPresentationModeOn)
							{
								desktopMenuItem.Enabled = false;
							}
							else
							{
								desktopMenuItem.Enabled = true;
							}

							break;
						}
					// Other menus are returned as they are mapped, or as null when unmapped,
					// without touching Enabled.
					default:
						{
							mMenuMap.TryGetValue(menu, out desktopMenuItem);
							break;
						}
				}
				return desktopMenuItem;
			}
			catch (Exception e)
			{
				ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
				return null;
			}
		}

		/// <summary>
		/// Fills the children of a temporary item and copies them into a list. The live path needs
		/// all three: live mode, a parsed document and a palette list. It parses the palettes
		/// against the current dossier's theme id. Selector 1 fills palette themes and 2 fills
		/// history themes. CustomThemes is handled only on the live path; on the other path, and
		/// for any other menu, the temporary item stays empty and an empty list is returned.
		/// </summary>
		public virtual IEnumerable<IDesktopMenu> GetMenuItems(DesktopMenus menu)
		{
			OneTierMenuItem menuItem = new OneTierMenuItem();
			try
			{
				if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive && mLiveDocJson != null && mLivePalettelist != null)
				{
					String curThemeID = getLiveDossierThemeID();
					List<Dictionary<string, object>> liveThemeInfo = null;

					liveThemeInfo = tryParsePaletteInfo(mLivePalettelist, curThemeID);
					if (menu == DesktopMenus.ThemesFromPallete)
					{
						styleItem.getLiveDynamicItem(menuItem, liveThemeInfo, 1);
					}
					else if (menu == DesktopMenus.ThemesFromHistory)
					{
						styleItem.getLiveDynamicItem(menuItem, liveThemeInfo, 2);
					}
					else if (menu == DesktopMenus.CustomThemes)
					{
						styleItem.getLiveCustomThemeItem(menuItem, mCustomThemeLists);
					}

				}
				else
				{
					controller.UpdateStyleMenu();

					if (menu == DesktopMenus.ThemesFromPallete)
					{
						styleItem.getDynamicItem(menuItem, 1);
					}
					else if (menu == DesktopMenus.ThemesFromHistory)
					{
						styleItem.getDynamicItem(menuItem, 2);
					}
				}
			   
				List<IDesktopMenu> subMenus = new List<IDesktopMenu>();
				// Each child is cast to OneTierMenuItem by the foreach.
				foreach (OneTierMenuItem onetierMenu in menuItem.MenuItems)
				{
					subMenus.Add(onetierMenu);
				}

				return subMenus;
			}
			catch (Exception e)
			{
				ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
				return null;
			}
		}

		/// <summary>
		/// Sends every object in objectList to the server as one manipulation request. Type 3
		/// becomes an addDataset action and any other type becomes importDashboard, and the
		/// response reaches the page through controller.returnResponse.
		/// </summary>
		public virtual Boolean InsertDossier(Dictionary<String, int> objectList)
		{
			String jsonParams;
			if(!IncrementBusyCount()) // if busy, early out.
			{
				return false;
			}

			using (DashBoardScopeGuard disposer = new DashBoardScopeGuard(mMethodDelegate))
			{
				Boolean containDataset = false;
				// Ids are placed into the JSON as they are, without escaping. Entries are joined
				// by commas, so two ids give a payload like "[{…},{…}]".
				jsonParams = "[";
				foreach (KeyValuePair<string, int> item in objectList)
				{
					int type = item.Value;
					if (type.Equals(3))
					{
						// For dataset
						jsonParams = jsonParams + "{\"act\":\"addDataset\", \"did\": \"" + item.Key + "\", \"t\": 3}" + ",";
						containDataset = true;
					}
					else
					{
						// For all other objects we treat it like a dossier.
						jsonParams = jsonParams + "{\"act\":\"importDashboard\", \"doid\": \"" + item.Key + "\"}" + ",";
					}
				}

				// TrimEnd drops the final comma; an empty objectList gives "[]", so the command
				// becomes {"actions": []}.
				jsonParams = jsonParams.TrimEnd(',') + "]";
				string command = "{\"actions\": " + jsonParams;
				// In pause mode the request asks for resolveOnly and excludeData, and the page's
				// enableUpdate flag is set before the request is sent.
				if (mPauseMode == 1)
				{
					command = command + ", \"resolveOnly\":true, \"excludeData\":true";
					webBrowser.ExecuteScriptAsync("evrelorApp.enableUpdate=true");
				}
				command = command + "}";


				Workstation_Integration.WorkstationResponse wsResponse = null;
				try
				{
					// Waits synchronously for the response. An exception is logged and leaves
					// wsResponse null, so the method returns false.
					wsResponse = mDossierRestApi.SendAsync(command, "mojoRWManipulation").Result;
				}
				catch (Exception ex3) { ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), ex3.Message); }
				if (wsResponse == null)
				{
					return false;
				}
            
				// For very large dossier the message may be empty
				if (wsResponse.IsSuccess && ControllerProxy.IsTooLong(wsResponse.Message.Length) != 0)
				{
					ShowNotificationAndClose(Workstation_Integration.Const.WSGeneralExceptions.WS_ERR_FILE_TOO_LARGE);
					return false;
				}

				String executefunc = "";
				// Failure is reported through controller. When a dataset was part of the request,
				// the page also runs the failure command, either the one stored in
				// mInsertDatasetFailFunc or "onAddDatasetError". The method still returns true,
				// because the response was handled.
				if (!wsResponse.IsSuccess)
				{
					controller.returnResponse("insertObjects", wsResponse.Message, wsResponse.IsSuccess, "response", "insertObjects");
					if (containDataset)
					{
						if (mInsertDatasetFailFunc != "")
						{
							executefunc = mInsertDatasetFailFunc;
						}
						else
						{
							executefunc = "onAddDatasetError";
						}

						string script = "evrelorApp.executeCommand(\"" + executefunc + "\")";
						webBrowser.ExecuteScriptAsync(script);
					}

					mInsertDatasetFailFunc = "";
					return true;
				}
				else
				{
					// On success the returned document is stored through SetDocJson with mode 2
					// and then handed back with the "evrelorApp.start" callback.
					SetDocJson(wsResponse.Message, 2);
					controller.returnResponse("insertObjects", GetDocJson(), true, "evrelorApp.start", "insertObjects");

					mInsertDatasetFailFunc = "";
					return true;
				}
			}
		}

		/// <summary>
		/// Only object types 2 and 3 are loaded, each passing its own numeric arguments to
		/// doLoadFromBinary; any other type returns false without loading.
		/// </summary>
		public virtual Boolean InsertDossier(int objectType, String dossierBinary)
		{
			// if busy, early out.
			if (!IncrementBusyCount())
			{
				return false;
			}

			using (DashBoardScopeGuard disposer = new DashBoardScopeGuard(mMethodDelegate))
			{
				if (objectType == 2)
				{
					return doLoadFromBinary(dossierBinary, 18, 1);
				}
				else if (objectType == 3)
				{
					return doLoadFromBinary(dossierBinary, 8, 1);
				}
				else
				{
					return false;
				}
			}
		}

		public virtual System.Windows.Forms.Form GetForm()
		{
			try
			{
				// When called from a worker thread, the call is marshalled to the form's UI thread
				// with Invoke and re-enters this method there.
				if (this.InvokeRequired)
				{
					GetFormDelegate callback = new GetFormDelegate(GetForm);
					return (System.Windows.Forms.Form)this.Invoke(callback);
				}

				System.Windows.Forms.Form form = null;
				try
				{
					form = this;
				}
				catch (Exception e1)
				{
				}

				return form;
			}
			catch (Exception e)
			{
				ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
				return null;
			}
		}

		public virtual void ShowForm()
		{
			try
			{
				show_dashboard_form();
			}
			catch (Exception e)
			{
				ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
			}
		}
        #endregion DesktopPublicMethods

        #region DashBoardPublicMethods
        public string getDIParams()
        {
            return mDIParams;
        }
        /// <summary>
        /// With isJson true the live path runs: a size check, storing the document, starting the
        /// page, turning on edit mode, switching to live mode and reloading the palette list. With
        /// isJson false the document is loaded as binary, and the mode changes to Workstation only
        /// when that load succeeds.
        /// </summary>
        public virtual void ReloadWindow(String dossierJson, Boolean isJson)
        {
            // if busy, early out.
            if (!IncrementBusyCount())
            {
                return;
            }
            
            using (DashBoardScopeGuard disposer = new DashBoardScopeGuard(mMethodDelegate))
            {
                try
                {
                    controller.SetIsLiveMode(isJson);
                    if (isJson)
                    {
                        // For very large dossier the message may be empty
                        if (controller.IsJSONTooLong(dossierJson.Length))
                        {
                            ShowNotificationAndClose(Workstation_Integration.Const.WSGeneralExceptions.WS_ERR_FILE_TOO_LARGE);
                            return;
                        }

                        // SetDocJson must run before the start script is built, because the script
                        // embeds mLiveDocJsonStr.
                        SetDocJson(dossierJson, 1);
                        controller.LogJson("Reload Live Dossier Json", dossierJson);
                        String startjs = "evrelorApp.start(" + mLiveDocJsonStr + ")";
                        webBrowser.ExecuteScriptAsync(startjs);
                        String setEditModeJs = "evrelorApp.executeCommand(\"setEditMode\", 1)";
                        webBrowser.ExecuteScriptAsync(setEditModeJs);
                        mWindowMode = EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive;

                        getLivePaletteList();
                    }
                    else
                    {
                        controller.EnsureController();
                        if (doLoadFromBinary(dossierJson, 18, 0))
                            mWindowMode = EnumDashboardWindowMode.EnumDashboardWindowWorkstation;
                    }
                }
                catch (Exception e)
                {
                    ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
                }
            }
        }

        /// <summary>
        /// In live mode a document counts as changed when its "stid" value is above 0; a missing
        /// document or a missing key counts as unchanged. In other modes, while a PDF export is
        /// active, the result is the changed flag recorded for that export. Any exception, such as
        /// a failed conversion of "stid", yields false.
        /// </summary>
        public virtual Boolean IsDossierChanged()
        {
            try
            {
                object value = null;
                int lastMsecSinceSave = 0;
                if (mWindowMode == EnumDashboardWindowMode.EnumDashboardWindowWorkstationLive)
                {
                    if (mLiveDocJson != null && mLiveDocJson.TryGetValue("stid", out value))
                    {
                        lastMsecSinceSave = Convert.ToInt32(value);
                        return lastMsecSinceSave > 0;
                    }
                    return false;
                }
                else
                {
                    if (controller.getExportToPDF() == true) //Wait for last export job to finish before Exiting dossier editor.
                    {
                        return mPDFExportTask.mbDocModifiedBeforeExport;
                    }
                    else
                    {
                        return controller.DocumentChanged();
                    }
                }
            }
            catch (Exception e)
            {
                ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), e.Message);
                return false;
            }
        }

        public virtual Boolean IsPresentationMode()
        {
            return this.mPresentationModeOn;
        }

        public virtual void SetPresentationMode(Boolean isPresentationMode)
        {
            this.mPresentationModeOn = isPresentationMode;
        }

        /// <summary>
        /// Setting "stid" to 0 makes IsDossierChanged report unchanged until the live document is
        /// replaced or updated.
        /// </summary>
        public virtual void RecordSaveStatus()
        {
            if (mLiveDocJson != null)
            {
                mLiveDocJson["stid"] = 0;
            }
        }

        public virtual Boolean GetDossierStatusBeforeSaveAs()
        {
            return mDossierChangedBeforeSave;
        }

        public virtual void HideAddDataTooltip()
        {
            webBrowser.ExecuteScriptAsync("evrelorApp.onFormWrapperClick()");
        }

        #endregion DashBoardPublicMethods

        #region IDossierEditor Members

        /// <summary>
        /// The worker's argument array is ordered as follows: [0] "true" for save or "false" for
        /// save-as, then the callback, the error callback, param and ibClose. Without mWSDossierApi
        /// the worker is never started, so no save happens and no callback runs.
        /// </summary>
        public void saveEvrelorForWS(String callback, String errorCallback, String param, String ibClose)
		{
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += new DoWorkEventHandler(dossierSaveBackgroundWorker_DoWork);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(dossierSaveBackgroundWorker_RunWorkerCompleted);

			String[] arguments = new String[5] { "true", callback, errorCallback, param, ibClose };

			if (mWSDossierApi != null)
			{
				backgroundWorker.RunWorkerAsync(arguments);
			}
		}
        
        /// <summary>
        /// Same as saveEvrelorForWS, except that arguments[0] is "false", which selects save-as in
        /// the worker.
        /// </summary>
        public void saveAsEvrelorForWS(String callback, String errorCallback, String param, String ibClose)
		{
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += new DoWorkEventHandler(dossierSaveBackgroundWorker_DoWork);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(dossierSaveBackgroundWorker_RunWorkerCompleted);

			String[] arguments = new String[5] { "false", callback, errorCallback, param, ibClose };

			if (mWSDossierApi != null)
			{
				backgroundWorker.RunWorkerAsync(arguments);
			}
		}

        #endregion
		#region IDatasetEditor Members

		public void SetWindowTitle(String title)
		{
			// Without a dataset API the title change is ignored.
			if (mWorkstationDatasetApi != null)
				mWorkstationDatasetApi.SetWindowTitle(title);
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Runs on the BackgroundWorker's thread. If the window is busy, or the arguments are
		/// missing or empty, it returns without setting e.Result, so the completion handler
		/// receives null.
		/// </summary>
		public void dossierSaveBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (!IncrementBusyCount()) // if busy, early out.
			{
				return;
			}
			String[] arguments = (String[])e.Argument;

			if (arguments == null || arguments.Length <= 0)
			{
				return;
			}

			// The page's saving dialog is shown before the blocking save call.
			ShowJSWaitDialog(EnumEngineShowWait.EnumEngineShowWaitSaving);

			Boolean bSuccess = false;
			// Any other value in arguments[0] leads to SaveAs with an empty name. An exception
			// from either save is logged and leaves bSuccess false.
			if (arguments[0] == "true")
			{
				try
				{
					bSuccess = mWSDossierApi.Save().Result;
				}
				catch (Exception ex3) { ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), ex3.Message); }
			}
			else
			{
				try
				{
					bSuccess = mWSDossierApi.SaveAs("").Result;
				}
				catch (Exception ex3) { ControllerProxy.WriteToLog(MethodBase.GetCurrentMethod().ToString(), ex3.Message); }
			}

			// Result layout for the completion handler: [0] is the success flag and [1] is the
			// original argument array, which carries the callbacks.
			Object[] argumentArray = new Object[2];
			argumentArray[0] = bSuccess;
			argumentArray[1] = e.Argument;

			e.Result = argumentArray;
		}
		
		#endregion
	}
}
