using System;
using System.Windows.Forms;
using OneTierWorkstation;
using Workstation_Integration;

namespace HostExample
{
    /// <summary>
    /// Plays the Workstation host's part: creates the editor factory and opens a new local
    /// dashboard, a live dossier from a JSON string and a data import window. It ends when the
    /// last of them is closed.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            ExampleHost host = new ExampleHost();
            using (IOnetierSingleInstance editors = new OneTierSingleInstance())
            {
                editors.CreateDashboardWindow(host, host, true, DossierEditorStatus.Default);
                editors.CreateLiveDossierWindow(host, host, "{\"n\":\"Example dossier\",\"id\":\"1\"}", DossierEditorStatus.Default);
                editors.CreateDataImportWindow(host, host);

                Application.Run();
            }
        }
    }
}
