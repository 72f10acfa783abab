/*
 * Adds to the main form the event-handler-shaped delegate type held by its
 * mImportCustomVisualizationDelegate field.
 */
using System;
using System.Windows.Forms;


namespace OneTierClientApp
{
    public partial class MainAppForm : Form
    {
        #region Delegates
        public delegate void ImportCustomVisualizationDelegate(object sender, EventArgs e);
        #endregion // #region Delegates
    }
}
