using System;
using System.Windows;
using System.Windows.Interop;

namespace Workstation.View
{
    /// <summary>
    /// The base of every Workstation window: its default size and place, and the height of its
    /// content below the title bar.
    /// </summary>
    public class WorkStationWindowBase : Window
    {
        private const double TitleBarHeight = 36;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// Set while the user drags the window's border, so hosted content does not resize it back.
        /// </summary>
        protected bool _resizeInProcess;

        public WorkStationWindowBase()
        {
            SourceInitialized += (s, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WatchSizeMove);
        }

        public double ContentHeight
        {
            get { return Height - TitleBarHeight; }
            set { Height = value + TitleBarHeight; }
        }

        /// <summary>
        /// Four fifths of the work area, centred on the screen.
        /// </summary>
        protected void SetDefaultWindowSize()
        {
            Rect area = SystemParameters.WorkArea;
            Width = area.Width * 0.8;
            Height = area.Height * 0.8;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// As tall as the content needs, and no taller than the work area.
        /// </summary>
        protected void SetWindowHeight()
        {
            MaxHeight = SystemParameters.WorkArea.Height;
            SizeToContent = SizeToContent.Height;
        }

        private IntPtr WatchSizeMove(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_ENTERSIZEMOVE) _resizeInProcess = true;
            else if (msg == WM_EXITSIZEMOVE) _resizeInProcess = false;
            return IntPtr.Zero;
        }
    }
}
