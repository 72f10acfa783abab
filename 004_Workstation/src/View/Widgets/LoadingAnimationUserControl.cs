using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Shows that work is under way: a bar that runs until the control is hidden.
    /// </summary>
    public class LoadingAnimationUserControl : UserControl
    {
        public LoadingAnimationUserControl()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 4 };
        }
    }
}
