using System.Collections.Generic;
using System.Windows.Forms;

using CefSharp;
using CefSharp.WinForms;

namespace OneTierClientApp
{
    /// <summary>
    /// Replaces Chromium's file picker with a Windows Forms open dialog that allows multiple
    /// selection.
    /// </summary>
    public class FileDialogHandler : IDialogHandler
    {
        /// <summary>
        /// Filters ".csv" and ".txt" become "CustomFiles|*.csv;*.txt|All Files|*.*". Cancel
        /// continues with an empty list. Returning true means CEF shows no dialog of its own.
        /// </summary>
        public virtual bool OnFileDialog(IWebBrowser browserControl, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "*.";
            string filters = "CustomFiles|";
            for (int  i = 0;  i < acceptFilters.Count;  i++)
            {
                if (i != 0)
                    filters += ";";
                filters += "*" + acceptFilters[i];
            }
            openFileDialog.Filter = filters + "|All Files|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;

            List<string> paths = new List<string>();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int count = openFileDialog.FileNames.Length;
                for (int i = 0; i < count; i++)
                {
                    paths.Add(openFileDialog.FileNames[i]);
                }
            }
            callback.Continue(selectedAcceptFilter, paths);
            return true;
        }
    }
}
