/*
 * Captures the window behind a handle with CaptureWindow, saves the image to the named file in the
 * given format, then disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging; // Needed For Image "Save"

namespace OneTierClientApp
{
    public partial class ScreenCapture
    {
        public void CaptureWindowToFile(IntPtr handle, string filename, ImageFormat format)
        {
            using (Image img = CaptureWindow(handle))
                img.Save(filename, format);
        }
    }
}
