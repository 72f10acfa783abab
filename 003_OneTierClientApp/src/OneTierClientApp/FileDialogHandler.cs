using System.Collections.Generic;
using System.Windows.Forms;

using CefSharp;
using CefSharp.WinForms;

namespace OneTierClientApp
{
    /// <summary>
    /// Replaces Chromium's file picker with a Windows Forms dialog of the kind the page asks for:
    /// open one or several files, save, or pick a folder.
    /// </summary>
    public class FileDialogHandler : IDialogHandler
    {
        /// <summary>
        /// Filters ".csv" and ".txt" become "CustomFiles|*.csv;*.txt|All Files|*.*"; a MIME type
        /// filter, such as "image/*", matches every file. Cancel continues with an empty list.
        /// Returning true means CEF shows no dialog of its own.
        /// </summary>
        public virtual bool OnFileDialog(IWebBrowser browserControl, IBrowser browser, CefFileDialogMode mode, CefFileDialogFlags flags, string title, string defaultFilePath, List<string> acceptFilters, int selectedAcceptFilter, IFileDialogCallback callback)
        {
            List<string> paths = new List<string>();
            if (mode == CefFileDialogMode.OpenFolder)
            {
                using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                {
                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        paths.Add(folderDialog.SelectedPath);
                }
                callback.Continue(selectedAcceptFilter, paths);
                return true;
            }

            using (FileDialog fileDialog = mode == CefFileDialogMode.Save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog { Multiselect = mode == CefFileDialogMode.OpenMultiple })
            {
                fileDialog.DefaultExt = "*.";
                string filters = "CustomFiles|";
                for (int  i = 0;  i < acceptFilters.Count;  i++)
                {
                    if (i != 0)
                        filters += ";";
                    filters += acceptFilters[i].StartsWith(".") ? "*" + acceptFilters[i] : "*.*";
                }
                fileDialog.Filter = filters + "|All Files|*.*";
                fileDialog.FilterIndex = 1;
                fileDialog.RestoreDirectory = true;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    int count = fileDialog.FileNames.Length;
                    for (int i = 0; i < count; i++)
                    {
                        paths.Add(fileDialog.FileNames[i]);
                    }
                }
            }
            callback.Continue(selectedAcceptFilter, paths);
            return true;
        }
    }
}
