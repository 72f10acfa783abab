/*
 * Holds the settings and bookkeeping objects a PDF export passes around, a test of theme IDs
 * against three built-in constants, and a guard that runs a callback when its scope ends. The data
 * classes only carry public fields, and PDFExportOptions is the only one that sets defaults.
 * DashBoardScopeGuard is meant for a using block: its delegate runs once on Dispose unless Dismiss
 * was called first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CefSharp.WinForms;
using CefSharp;
using Datalogics.PDFL;
using Newtonsoft.Json;

namespace OneTierClientApp
{
    public class PDFExportPage
    {
        public String mPagePath;
        public string mNodeKey;
        public string mVizName;
        public string mChapterName;
        public string mPageName;
        public int mLocalIndex;
    }

    /// <summary>
    /// Carries one export's layout and panel indices and counts, key strings, output paths and page
    /// list; no field is initialised here, so mvPages and both StringBuilders stay null until the
    /// caller sets them.
    /// </summary>
    public class PDFExportTask
    {
        public int mTaskId;
        public int mLayoutIndex;
        public int mPanelIndex;
        public int mLayoutCount;
        public int mPanelCount;
        public String mLayoutKey;
        public String mPanelKey;
        public String mFilePath;
        public String mExportTmpFolder;
        public System.Text.StringBuilder mOriginalLayoutKey;
        public System.Text.StringBuilder mOriginalPanelKey;
        public List<PDFExportPage> mvPages;
        public String mDashboardName;
        public bool mbDocModifiedBeforeExport;
    }

    public class PDFExportOptions
    {
        public int mRenderingTimeout;
        public bool mExportOverview;
        public bool mExportDetails;
        public bool mSmartOrientation;
        public bool mAddHeader;
        public bool mAddFooter;
        public int mRange;
        public string mPDFExportVINode;
        public string mPdfpwd;
        public int mFilterSummary;
        public bool mGridHorizontalPagination;
        public int mGridRepeatHeader;
        public double mHeight;
        public double mWidth;
        public double mViewportHeight;
        public double mViewportWidth;
        /// <summary>
        /// By default both overview and details are exported, with header, footer, smart
        /// orientation and horizontal grid pagination on; the viewport sizes start at 0 and the PDF
        /// password is an empty string.
        /// </summary>
        public PDFExportOptions()
        {
            // The timeout is in milliseconds: 60 * 1000 = 60000.
            mRenderingTimeout = 60 * 1000; // 60 second
            mExportOverview = true;
            mExportDetails = true;
            mSmartOrientation = true;
            mAddHeader = true;
            mAddFooter = true;
            mRange = 4;
            mPDFExportVINode = null;
            mPdfpwd = "";
            mFilterSummary = 2;
            mGridHorizontalPagination = true;
            mGridRepeatHeader = 3;
            mHeight = 8.27;
            mWidth = 11.69;
            mViewportHeight = 0;
            mViewportWidth = 0;
        }
    };

    public class PDFExportMargins
    {
        public double top;
        public double bottom;
        public double left;
        public double right;
    }


    public class DossierTheme
    {
        /// <summary>
        /// These are the only IDs isBuiltInTheme accepts; any other ID counts as custom.
        /// </summary>
        public const String defaultThemeID = "0C2437E3440A676379C06C8C7C6E2AA6";
        public const String classicThemeID = "21E8ECEA4EACEA161B5828BD79A4B1E2";
        public const String darkThemeID = "F1FED8AC42B57AC1B0E9518FED0F89D6";

        /// <summary>
        /// Compares ordinally and case-sensitively against the three constants. themeID must not be
        /// null, because Equals is called on it. The U1 attribute marshals the result as a one-byte
        /// bool for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isBuiltInTheme(String themeID)
        {
            bool result = false;
            if (themeID.Equals(DossierTheme.defaultThemeID) || themeID.Equals(DossierTheme.classicThemeID) || themeID.Equals(DossierTheme.darkThemeID))
                result = true;

            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool isCustomTheme(String themeID)
        {
            // This is the exact complement of isBuiltInTheme, so an empty or unknown ID is
            // reported as custom.
            return !isBuiltInTheme(themeID);
        }
    }

    /// <summary>
    /// Runs a parameterless callback when disposed, so cleanup happens on any exit from a using
    /// block, including an exception; Dismiss cancels it.
    /// </summary>
    public class DashBoardScopeGuard : IDisposable
    {
        private DashboardMethodDelegate mMethodDelegate;
        public DashBoardScopeGuard(DashboardMethodDelegate iMethodDelegate)
        {
            mMethodDelegate = iMethodDelegate;
        }

        /// <summary>
        /// Clearing the delegate after the call makes a second Dispose a no-op, so the callback
        /// runs at most once.
        /// </summary>
        private void RunMethod()
        {
            if (mMethodDelegate != null)
            {
                mMethodDelegate();
                mMethodDelegate = null;
            }
        }

        public void Dismiss()
        {
            mMethodDelegate = null;
        }

        /// <summary>
        /// Only the disposing path runs the callback; with false, nothing happens.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                RunMethod();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector that no finalization is needed after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
        }
    }

}
