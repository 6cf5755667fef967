using System;
using System.Configuration;
using System.Windows.Forms;

namespace Torrevan.NTSW;

internal static class Program
{
    /// <summary>
    /// Opens the export window as its host does, with the sales connection string, user and
    /// financial year from Torrevan.NTSW.exe.config.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm(ConfigurationManager.ConnectionStrings["Sales"].ConnectionString,
            new Guid(ConfigurationManager.AppSettings["UserGuid"]), int.Parse(ConfigurationManager.AppSettings["FinancialYear"])));
    }
}
