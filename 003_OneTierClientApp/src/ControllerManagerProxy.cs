/*
 * Wraps one native controller manager from DSSController.dll in a managed object. Each constructor
 * creates the native manager and keeps its handle in mDSSControllerManager. Nearly every instance
 * method passes that handle to the matching extern function, so preferences, welcome flags, paths,
 * window geometry and the cached XML command list all live on the native side. A few values stay
 * managed only: the current ControllerProxy, the main form, the detecting-proxy flag and the
 * locales given at construction. Callers construct, make calls, then Dispose, which destroys the
 * native manager; two static methods query the library without any handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;

/// <summary>
/// No finalizer is declared here, so the native manager is destroyed only when Dispose() is called,
/// directly or through a using block.
/// </summary>
public class ControllerManagerProxy : IDisposable
{
    #region Extern Function Declarations
    /// <summary>
    /// createControllerManager marshals its constructor string as an ANSI LPStr, while the path and
    /// text functions below use UTF-16 LPWStr. It returns the raw handle that every other instance
    /// call needs.
    /// </summary>
    [DllImport("DSSController.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern System.IntPtr createControllerManager([MarshalAs(UnmanagedType.LPStr)] string istrConstructorParams, int iDefaultLocaleForLanguage, int iDefaultLocaleForFormat, EnumControllerManagerMode iMode);

    /// <summary>
    /// Output functions fill a caller-supplied StringBuilder, and the int length tells the native
    /// side how many characters it may write, so that length should not exceed the builder's
    /// capacity.
    /// </summary>
    [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern void getLocaledString(IntPtr ipControllerManager, uint iID, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oString, int len);

    [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern int getLastUpdateTime(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oLastUpdate, int len);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int IsUserPreferencesLoaded(IntPtr ipControllerManager);

    /// <summary>
    /// A bool return without MarshalAs uses the default 4-byte Win32 BOOL marshaling, so any
    /// nonzero native value reads as true.
    /// </summary>
    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool IsFirstRun(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetFirstRun(IntPtr ipControllerManager, bool ibFirstRun);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetShowWelcome(IntPtr ipControllerManager, bool ibShowWelcome);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool ShowWelcome(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetHideWelcomeFirstTime(IntPtr ipControllerManager, bool ibFirstTime);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool IsHideWelcomeFirstTime(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void SetEVRELORPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] string iPath);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetEVRELORPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oPath, int iLen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void SetPDFPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] string iPath);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetPDFPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oPath, int iLen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void SetIMGPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] string iPath);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetIMGPath(IntPtr ipControllerManager, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oPath, int iLen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetWindowState(IntPtr ipControllerManager, int iWindowState);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWindowState(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetWindowSize(IntPtr ipControllerManager, int iWidth, int iHeight);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWindowWidth(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWindowHeight(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetWindowLocation(IntPtr ipControllerManager, int iLeft, int iRight);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWindowLeft(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWindowRight(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetLocaleLanguage(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void destroyControllerManager(IntPtr ipControllerManager);

    /// <summary>
    /// The count comes back as ulong, matching the UInt64 indexes the item getters take; the
    /// wrappers pass an index through without checking it against this count.
    /// </summary>
    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong GetCachedXMLCmdListCount(IntPtr ipControllerManager);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetCachedXMLCmdListItemID(IntPtr ipControllerMgr, UInt64 iIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder opID, int ilen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetCachedXMLCmdListItemName(IntPtr ipControllerMgr, UInt64 iIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder opName, int ilen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void GetCachedXMLCmdListItemModificationTime(IntPtr ipControllerMgr, UInt64 iIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder opTime, int ilen);

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ClearXMLCmdList(IntPtr ipControllerMgr);

    /// <summary>
    /// These two take no handle, so the static wrappers GetModeProxy and GetEngineVersionTarget can
    /// call them without an instance.
    /// </summary>
    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern EnumControllerManagerMode GetControllerManagerMode();

    [DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetAEVersionTarget();

    #endregion

    /// <summary>
    /// Set once in a constructor from createControllerManager and passed to every native instance
    /// call until Dispose destroys it.
    /// </summary>
    private IntPtr mDSSControllerManager;

    /// <summary>
    /// Managed-only reference that stays null until setCurrentController is called.
    /// </summary>
    private ControllerProxy mCurrentController; 

    private Form mMainForm = null;

    /// <summary>
    /// Any nonzero value means detection is in progress; both constructors start it at 0.
    /// </summary>
    private int mDetectingProxy;

    /// <summary>
    /// Stores the given locales in the managed fields that getLiveLanguageLocale and
    /// getLiveFormatLocale return, then creates the native manager with the same values.
    /// </summary>
    public ControllerManagerProxy(Form mainForm, EnumControllerManagerMode iMode, int iLanguageLocale, int iFormatLocale)
    {
        mMainForm = mainForm;
        mLanguageLocale = iLanguageLocale;
        mFormatLocale = iFormatLocale;

        this.mDSSControllerManager = createControllerManager("test", iLanguageLocale, iFormatLocale, iMode);
        mDetectingProxy = 0;
    }

    /// <summary>
    /// Passes the current UI culture's LCID as the language locale and the current culture's LCID
    /// as the format locale. mLanguageLocale and mFormatLocale are not assigned here, so the
    /// getLive getters return their 1033 initial values even when the culture differs.
    /// </summary>
    public ControllerManagerProxy(Form mainForm, EnumControllerManagerMode iMode)
    {
        mMainForm = mainForm;

        CultureInfo currCulture = System.Globalization.CultureInfo.CurrentCulture;
        CultureInfo currUICulture = System.Globalization.CultureInfo.CurrentUICulture;

        this.mDSSControllerManager = createControllerManager("test", currUICulture.LCID, currCulture.LCID, iMode);
        mDetectingProxy = 0;
    }

    /// <summary>
    /// Reached only from Dispose(true).
    /// </summary>
    private void ReleaseControllerManager()
    {
        destroyControllerManager(this.mDSSControllerManager);
    }

    /// <summary>
    /// Exposes the raw handle for other native calls; this object still owns it, so it should not
    /// be used after Dispose.
    /// </summary>
    public IntPtr getControllerManager()
    {
        return mDSSControllerManager;
    }

    /// <summary>
    /// The instance wrappers share names with the externs; C# picks the extern through its extra
    /// leading IntPtr parameter.
    /// </summary>
    public void getLocaledString(uint iID, StringBuilder oString,int len)
    {
        getLocaledString(this.mDSSControllerManager, iID, oString, len);
    }

    public int getLastUpdateTime(StringBuilder oLastUpdate, int len)
    {
        return getLastUpdateTime(this.mDSSControllerManager, oLastUpdate, len);
    }

    public int IsUserPreferencesLoaded()
    {
        return IsUserPreferencesLoaded(this.mDSSControllerManager);
    }

    public bool IsFirstRun()
    {
        return IsFirstRun(this.mDSSControllerManager);
    }

    public void SetFirstRun(bool ibFirstRun)
    {
        SetFirstRun(this.mDSSControllerManager, ibFirstRun);
    }

    public void SetShowWelcome(bool ibShowWelcome)
    {
        SetShowWelcome(this.mDSSControllerManager, ibShowWelcome);
    }

    public bool ShowWelcome()
    {
        return ShowWelcome(this.mDSSControllerManager);
    }

    public void SetHideWelcomeFirstTime(bool ibFirstTime)
    {
        SetHideWelcomeFirstTime(this.mDSSControllerManager, ibFirstTime);
    }

    public bool IsHideWelcomeFirstTime()
    {
        return IsHideWelcomeFirstTime(this.mDSSControllerManager);
    }

    public void SetEVRELORPath(string iPath)
    {
        SetEVRELORPath(this.mDSSControllerManager, iPath);
    }

    public void GetEVRELORPath(StringBuilder oPath, int iLen)
    {
        GetEVRELORPath(this.mDSSControllerManager, oPath, iLen);
    }

    public void SetPDFPath(string iPath)
    {
        SetPDFPath(this.mDSSControllerManager, iPath);
    }

    public void GetPDFPath(StringBuilder oPath, int iLen)
    {
        GetPDFPath(this.mDSSControllerManager, oPath, iLen);
    }

    public void SetIMGPath(string iPath)
    {
        SetIMGPath(this.mDSSControllerManager, iPath);
    }

    public void GetIMGPath(StringBuilder oPath, int iLen)
    {
        GetIMGPath(this.mDSSControllerManager, oPath, iLen);
    }

    public void SetWindowState(int iWindowState)
    {
        SetWindowState(this.mDSSControllerManager, iWindowState);
    }

    public int GetWindowState()
    {
        return GetWindowState(this.mDSSControllerManager);
    }

    public void SetWindowSize(int iWidth, int iHeight)
    {
        SetWindowSize(this.mDSSControllerManager, iWidth, iHeight);
    }

    public int GetWindowWidth()
    {
        return GetWindowWidth(this.mDSSControllerManager);
    }

    public int GetWindowHeight()
    {
        return GetWindowHeight(this.mDSSControllerManager);
    }

    public void SetWindowLocation(int iLeft, int iRight)
    {
        SetWindowLocation(this.mDSSControllerManager, iLeft, iRight);
    }

    public int GetWindowLeft()
    {
        return GetWindowLeft(this.mDSSControllerManager);
    }

    public int GetWindowRight()
    {
        return GetWindowRight(this.mDSSControllerManager);
    }

    public UInt64 GetCachedXMLCmdListCount()
    {
        return GetCachedXMLCmdListCount(this.mDSSControllerManager);
    }

    /// <summary>
    /// Allocates a fresh 1024-character buffer on each call and passes its capacity as the length,
    /// so the native side can write at most 1024 characters. ToString returns only the text up to
    /// the native terminator; for example, a 12-character ID comes back as a 12-character string
    /// and the rest of the buffer is dropped.
    /// </summary>
    public String GetCachedXMLCmdListItemID(UInt64 iIndex)
    {
        StringBuilder sbstrID = new StringBuilder(1024);
        GetCachedXMLCmdListItemID(this.mDSSControllerManager, iIndex, sbstrID, sbstrID.Capacity);
        return sbstrID.ToString();
    }

    /// <summary>
    /// Uses the same per-call 1024-character buffer as GetCachedXMLCmdListItemID.
    /// </summary>
    public String GetCachedXMLCmdListItemName(UInt64 iIndex)
    {
        StringBuilder sbstrName = new StringBuilder(1024);
        GetCachedXMLCmdListItemName(this.mDSSControllerManager, iIndex, sbstrName, sbstrName.Capacity);
        return sbstrName.ToString();
    }

    /// <summary>
    /// Returns the time as text exactly as the native side writes it; no parsing happens here.
    /// </summary>
    public String GetCachedXMLCmdListItemModificationTime(UInt64 iIndex)
    {
        StringBuilder sbstrTime = new StringBuilder(1024);
        GetCachedXMLCmdListItemModificationTime(this.mDSSControllerManager, iIndex, sbstrTime, sbstrTime.Capacity);
        return sbstrTime.ToString();
    }

    public void ClearXMLCmdList()
    {
        ClearXMLCmdList(this.mDSSControllerManager);
    }
	
	/// <summary>
	/// Static, so it works without constructing a manager.
	/// </summary>
	public static int GetEngineVersionTarget()
    {
        return GetAEVersionTarget();
    }

    public static EnumControllerManagerMode GetModeProxy()
    {
        return GetControllerManagerMode();
    }

    public ControllerProxy getController()
    {
        return mCurrentController;
    }

    public void setCurrentController(ControllerProxy controller)
    {
        mCurrentController = controller;
    }

    /// <summary>
    /// IsDetectingProxy treats any nonzero flag as true: SetProxyDetectingFlag(2) and
    /// SetProxyDetectingFlag(-1) both make it return true, and only 0 makes it false.
    /// </summary>
    public void SetProxyDetectingFlag(int iFlag)
    {
        mDetectingProxy = iFlag;
    }
    public bool IsDetectingProxy()
    {
        return mDetectingProxy != 0;
    }

    /// <summary>
    /// Asks the native manager for its language locale. This can differ from getLiveLanguageLocale,
    /// which returns the managed copy that only the first constructor sets.
    /// </summary>
    public int GetLanguageLocale()
    {
        return GetLocaleLanguage(this.mDSSControllerManager);
    }

    /// <summary>
    /// Replaces the stored form reference without touching anything native.
    /// </summary>
    public void SetMainForm(Form mainForm)
    {
        mMainForm = mainForm;
    }

    public int getLiveLanguageLocale()
    {
        return mLanguageLocale;
    }

    public int getLiveFormatLocale()
    {
        return mFormatLocale;
    }

    /// <summary>
    /// With disposing false nothing is released, and no finalizer here calls Dispose(false), so the
    /// native manager is freed only on the Dispose() path.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseControllerManager();
        }
    }

    /// <summary>
    /// SuppressFinalize matters only for a derived class that adds a finalizer, since this class
    /// declares none.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The culture-based constructor keeps this initial value; the locale-taking constructor
    /// overwrites both fields.
    /// </summary>
    int mLanguageLocale = 1033;

    int mFormatLocale = 1033;

}
