/*
 * Maps key presses in the embedded browser to dashboard-window commands. OnPreKeyEvent lets every
 * key through, so shortcuts are matched only in OnKeyEvent, on key-down events, against the Shift,
 * Ctrl and Alt bits of the CEF modifier flags. Most matches run one of the host window's delegates
 * on that window's thread, passing the window and null as the two arguments; F12 opens developer
 * tools instead. A matched shortcut is reported as handled, and the host is given once in the
 * constructor and read on every key.
 */
using System;
using System.Windows.Forms;
using CefSharp;

namespace OneTierClientApp
{
    //http://msdn.microsoft.com/en-us/library/windows/desktop/ms684166%28v=vs.85%29.aspx
    public class KeyboardHandler : IKeyboardHandler, IDisposable
    {
        /// <summary>
        /// Values match the CEF event-flag bits for the three modifier keys and three mouse
        /// buttons, so they can be ANDed directly with the modifiers argument; only SHIFT, CTRL and
        /// ALT are tested.
        /// </summary>
        public enum OneTierKeyModifier
        {
            SHIFT = 2,
            CTRL = 4,
            ALT = 8,
            LeftMouseButton = 16,
            MiddleMouseButton = 32,
            RightMouseButton = 64,
        };

        private DashboardWindow mHost;

        public KeyboardHandler(DashboardWindow iHost)
        {
            mHost = iHost;
        }

        private void ReleaseResources()
        {
        }

        /// <summary>
        /// Returning false leaves every key to the page and to OnKeyEvent; isKeyboardShortcut is
        /// not changed.
        /// </summary>
        public virtual bool OnPreKeyEvent(
           IWebBrowser browserControl,
           IBrowser browser,
           KeyType type,
           int windowsKeyCode,
           int nativeKeyCode,
           CefEventFlags modifiers,
           bool isSystemKey,
           ref bool isKeyboardShortcut)
        {
            return false;
        }

        public virtual bool OnKeyEvent(
            IWebBrowser browserControl,
            IBrowser browser,
            KeyType type,
            int windowsKeyCode,
            int nativeKeyCode,
            CefEventFlags modifiers,
            bool isSystemKey)
        {
            bool lHandled = false;
            // Key-up and character events fall through unhandled, so a shortcut does not fire
            // again on release.
            if (type==KeyType.RawKeyDown || type==KeyType.KeyDown)
            {
                DashboardWindow lHost = mHost;
                if (lHost != null)
                {
                    // Example: Ctrl+Shift held gives modifiers 6; 6 & 2 and 6 & 4 are non-zero and
                    // 6 & 8 is zero, so shift and ctrl are true and alt is false.
                    bool shift =  ((int)modifiers & (int)OneTierKeyModifier.SHIFT) != 0;
                    bool ctrl =  ((int)modifiers & (int)OneTierKeyModifier.CTRL) != 0;
                    bool alt =  ((int)modifiers & (int)OneTierKeyModifier.ALT) != 0;
                    // noModifiers is true only when none of Shift, Ctrl or Alt is held.
                    bool noModifiers = !shift && !ctrl && !alt;
                    bool presentationOn = lHost.mPresentationModeOn;
                    if (!presentationOn && windowsKeyCode == (int)Keys.F5 && shift && !ctrl && !alt)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        // Invoke blocks this browser callback until the delegate has finished on
                        // the window's thread; the Ctrl+O branch and the export and exit branches
                        // below use BeginInvoke, which only queues the call and returns at once.
                        mHost.Invoke(mHost.mPresentationModeDelegate, lParams);
                        lHandled = true;
                    }
                    else if (presentationOn && noModifiers && windowsKeyCode == (int)Keys.Escape)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.Invoke(mHost.mPresentationModeDelegate, lParams);
                        lHandled = true;
                    }
                    else if (windowsKeyCode == (int)Keys.N && !shift && ctrl && !alt)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.Invoke(mHost.mNewItemDelegate, lParams);
                        lHandled = true;
                    }
                    else if (windowsKeyCode == (int)Keys.O && !shift && ctrl && !alt)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.BeginInvoke(mHost.mOpenItemDelegate, lParams);
                        lHandled = true;
                    }
                    else if (windowsKeyCode == (int)Keys.I && !shift && ctrl && !alt)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.Invoke(mHost.mImportDataItemDelegate, lParams);
                        lHandled = true;
                    }
                    if (!presentationOn && windowsKeyCode == (int)Keys.S && !shift && ctrl && !alt)
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.Invoke(mHost.mSaveItemDelegate, lParams);
                        lHandled = true;
                    }
                    else if (!presentationOn && windowsKeyCode == (int)Keys.S && shift && ctrl && !alt) 
                    {
                        Object[] lParams = new Object[2];
                        lParams[0] = lHost;
                        lParams[1] = null;
                        mHost.Invoke(mHost.mSaveAsItemDelegate, lParams);
                        lHandled = true;
                    }
                    else if (lHost.mPauseMode == 0 && windowsKeyCode == (int)Keys.P)
                    {
                        if (shift && ctrl && !alt)
                        {
                            Object[] lParams = new Object[2];
                            lParams[0] = lHost;
                            lParams[1] = null;
                            mHost.BeginInvoke(mHost.mExportPDFItemDelegate, lParams);
                            lHandled = true;
                        }
                    }
                    else if (windowsKeyCode == (int)Keys.I)
                    {
                        if (shift && ctrl && !alt)
                        {
                            Object[] lParams = new Object[2];
                            lParams[0] = lHost;
                            lParams[1] = null;
                            mHost.BeginInvoke(mHost.mExportIMAGEItemDelegate, lParams);
                            lHandled = true;
                        }
                    }
                    else if (windowsKeyCode == (int)Keys.Q)
                    {
                        if (!shift && ctrl && !alt)
                        {
                            Object[] lParams = new Object[2];
                            lParams[0] = lHost;
                            lParams[1] = null;
                            mHost.BeginInvoke(mHost.mExitItemDelegate, lParams);
                            lHandled = true;
                        }
                    }
                    else if (windowsKeyCode == (int)Keys.F1)
                    {
                        // F1 is handled only with no modifier held; Shift+F1 or Ctrl+F1 stay
                        // unhandled.
                        if (noModifiers)
                        {
                            Object[] lParams = new Object[2];
                            lParams[0] = lHost;
                            lParams[1] = null;
                            mHost.Invoke(mHost.mOnlineHelpItemDelegate, lParams);
                            lHandled = true;
                        }
                    }
                    else if (windowsKeyCode == (int)Keys.F12)
                    {
                        // Without developer mode F12 is not marked handled.
                        if (lHost.mIsDeveloperMode)
                        {
                            browser.ShowDevTools(); //Developer tools
                            lHandled = true;
                        }
                    }
                }
            }
            // True for exactly the matched shortcuts; false for every other key.
            return lHandled;
        }

        /// <summary>
        /// Standard dispose pattern for subclasses to override; ReleaseResources has no body, so
        /// disposing frees nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
