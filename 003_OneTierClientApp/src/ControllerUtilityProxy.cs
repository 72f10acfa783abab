/*
 * Exposes two static native functions from DSSController.dll that read and update a local cover
 * page for a given path and return the native bool result unchanged.
 */
using System.Text;
using System.Security.Permissions;
using System.Runtime.InteropServices;

public class ControllerUtilityProxy
{
	#region Extern Function Declarations
	/// <summary>
	/// getLocalCoverPage takes no length, so the capacity of the caller's StringBuilder is the only
	/// bound on what the native side may write.
	/// </summary>
	[DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern bool getLocalCoverPage(string iPath, StringBuilder oCoverPage);

	[DllImport("DSSController.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern bool updateLocalCoverPage([MarshalAs(UnmanagedType.LPWStr)] string iPath, [MarshalAs(UnmanagedType.LPWStr)] string iCoverPageURL, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oResult);
	#endregion

	#region Interface Impl

	public static bool getLocalCoverPageProxy(string iPath, StringBuilder oCoverPageURL)
	{
		return getLocalCoverPage(iPath, oCoverPageURL);
	}

	public static bool updateLocalCoverPageProxy(string iPath, string iCoverPageURL, StringBuilder oResult)
	{
		return updateLocalCoverPage(iPath, iCoverPageURL, oResult);
	}

	#endregion

}
