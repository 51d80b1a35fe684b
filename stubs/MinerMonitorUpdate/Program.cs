// Stand-in for MinerMonitorUpdate.exe, the separate updater: it only shows the customerUse
// value that MainForm wrote into its .config.
using System.Configuration;
using System.Windows.Forms;

namespace MinerMonitorUpdate
{
    static class Program
    {
        static void Main()
        {
            string customerUse = ConfigurationManager.AppSettings["customerUse"];
            var form = new Form { Text = "MinerMonitorUpdate", Width = 320, Height = 120 };
            form.Controls.Add(new Label { Text = "customerUse: " + customerUse, AutoSize = true, Left = 20, Top = 20 });
            Application.Run(form);
        }
    }
}
