/*
 * Sets up Windows Forms rendering, stores the UserGuid app setting as a Guid in AHelper.GuCode,
 * then runs the import wizard.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;

namespace ObriRo {
    static class Program {
        [STAThread]
        static void Main() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); AHelper.GuCode = new Guid(ConfigurationManager.AppSettings["UserGuid"]); Application.Run(new FormExcelImportWizard()); }
    }
}
