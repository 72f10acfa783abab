/*
 * Wraps the update calls exported by DSSController.dll for one native controller handle.
 * checkUpdate passes four 1024-character buffers to the native check. Only when the result is 1
 * does it copy them into the instance fields and build mLocalPath under the temp folder. On any
 * other result, the fields keep whatever an earlier check left.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace OneTierClientApp
{
    /// <summary>
    /// Asks the engine whether an update is available and downloads it. The fields hold what the
    /// last check found; mLocalPath is where the installer is downloaded to.
    /// </summary>
    public class CheckUpdateProxy
    {
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void getLocaledString(IntPtr ipController, uint iID, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oString, int len);

        /// <summary>
        /// EntryPoint binds this private name to the native checkUpdate export, so the public
        /// static wrapper below can keep the plain name.
        /// </summary>
        [DllImport("DSSController.dll", EntryPoint = "checkUpdate", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int checkUpdateNative(IntPtr ipController, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oVersion, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oBuild,
                                                    [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oURL, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder oFileName, int len);

        /// <summary>
        /// Returns 0 when the file was downloaded to iLocalPath.
        /// </summary>
        [DllImport("DSSController.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int downloadFile(IntPtr ipController, [MarshalAs(UnmanagedType.LPWStr)] string iURL, [MarshalAs(UnmanagedType.LPWStr)] string iFileName,
                                              [MarshalAs(UnmanagedType.LPWStr)] string iLocalPath, bool ibReportProgress);

        public IntPtr mDSSController;
        public String mLocalPath;
        public String mNewVersion;
        public String mNewBuild;
        public String mUpdateURL;
        public String mFileName;

        public CheckUpdateProxy(IntPtr iDSSController)
        {
            mDSSController = iDSSController;
        }

        /// <summary>
        /// 1: a newer version is available, 0: no update, other values: error.
        /// </summary>
        public static int checkUpdate(CheckUpdateProxy iProxy)
        {
            // The 1024 passed as len matches each buffer's capacity, so the native side is told
            // how much room every buffer has.
            StringBuilder version = new StringBuilder(1024), build = new StringBuilder(1024), url = new StringBuilder(1024), fileName = new StringBuilder(1024);
            int result = checkUpdateNative(iProxy.mDSSController, version, build, url, fileName, 1024);
            // On 0 or an error code, nothing is copied, and the earlier version, URL and path stay
            // in place.
            if (result == 1)
            {
                iProxy.mNewVersion = version.ToString();
                iProxy.mNewBuild = build.ToString();
                iProxy.mUpdateURL = url.ToString();
                iProxy.mFileName = fileName.ToString();
                // Only the file name is joined to the temp path; for example "setup.exe" lands
                // directly in the user's temp folder.
                iProxy.mLocalPath = Path.Combine(Path.GetTempPath(), iProxy.mFileName);
            }
            return result;
        }
    }
}
