using System.Windows.Forms;
using OneTierDashboardWindow;

namespace OneTierClientApp
{
    /// <summary>
    /// The window shown over a dashboard window while data loads; it owns the file dialogs opened
    /// during the load.
    /// </summary>
    public class LoadingDataWindow : Form
    {
        private ControllerProxy mController;

        public LoadingDataWindow(ControllerProxy iController)
        {
            mController = iController;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }

    /// <summary>
    /// The product activation window. Activation is refused by the engine, so it is never filled in.
    /// </summary>
    public class ActivationForm : Form
    {
    }
}
