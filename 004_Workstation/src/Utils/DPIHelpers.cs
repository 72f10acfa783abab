using System.Windows;
using System.Windows.Media;

namespace Workstation.Utils
{
    /// <summary>
    /// Converts between device pixels (WinForms sizes) and WPF's device-independent units, at the
    /// scale of the screen the visual is on (96 pixels per inch is one unit per pixel).
    /// </summary>
    public static class DPIHelpers
    {
        public static Size TransformFromPixels(Visual visual, System.Drawing.Size pixels)
        {
            Matrix fromDevice = DeviceMatrix(visual, false);
            return new Size(pixels.Width * fromDevice.M11, pixels.Height * fromDevice.M22);
        }

        public static System.Drawing.Size TransformToPixels(Visual visual, Size units)
        {
            Matrix toDevice = DeviceMatrix(visual, true);
            return new System.Drawing.Size((int)System.Math.Round(units.Width * toDevice.M11), (int)System.Math.Round(units.Height * toDevice.M22));
        }

        /// <summary>
        /// The identity until the visual is shown on a screen.
        /// </summary>
        private static Matrix DeviceMatrix(Visual visual, bool toDevice)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null) return Matrix.Identity;
            return toDevice ? source.CompositionTarget.TransformToDevice : source.CompositionTarget.TransformFromDevice;
        }
    }
}
