/*
 * Context-menu handler for the embedded browser that changes nothing: the menu model is left as
 * built, commands get CEF's default handling, and CEF shows its own menu.
 */
using System.Windows.Forms;

using CefSharp;
using CefSharp.WinForms;

namespace OneTierClientApp
{
    public class MenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// Leaving the model untouched keeps every default entry.
        /// </summary>
        public virtual void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
        }

        /// <summary>
        /// Returning false lets CEF carry out the chosen command itself.
        /// </summary>
        public virtual bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public virtual void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        public virtual bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false; // Return true if you are showing a custom menu
        }
    }
}
