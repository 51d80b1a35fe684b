/*
 * Main window of the desktop launcher. On load it reads the "version", "appView" and "customerUse"
 * app settings and puts the version in the title. For a customer install it hides the Open menu,
 * and in the miner-test view it relabels the main button. Button and menu handlers do one of three
 * things: open a local page on port 3030 chosen by appView, start a helper executable from the
 * application folder if it exists, or open the vendor site in the default browser. Before
 * launching the updater, the update command writes a customerUse value into the updater's own
 * config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace MinerMonitorApp
{

    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Skipping this in design mode keeps language loading out of the form designer.
            if (!this.DesignMode)
                LanguageHelper.InitLanguage(this);

            // GetAppSettingKey throws on a missing key, so all three settings must exist or
            // loading fails here.
            string version = AppConfigHelper.GetAppSettingKey("version");
            appView = AppConfigHelper.GetAppSettingKey("appView");
            this.Text = "BelbeVik-Monitor v" + version;
            string isCustomerUse = AppConfigHelper.GetAppSettingKey("customerUse");
            // Only "true", in any letter case, hides the Open menu.
            if (isCustomerUse.ToLower().Equals("true")) {
                OpenToolStripMenuItem.Enabled = false;
                OpenToolStripMenuItem.Visible = false;
            }

            switch (appView) {
                case "minerTest":
                    monitorWeb.Text = "Miner Testing";
                    break;
            }
        }

        private void monitorWeb_Click(object sender, EventArgs e)
        {
            // Any appView other than the two named values opens the default index page; the
            // Monitor Web menu item uses the same choice.
            switch (appView)
            {
                case "minerTest":
                    Process.Start("http://localhost:3030/www/minerTestApp.html");
                    break;
                case "indexDevApp":
                    Process.Start("http://localhost:3030/www/indexDevApp.html");
                    break;
                default:
                    Process.Start("http://localhost:3030/www/index.html");
                    break;
            }

        }

        private void ipReport_Click(object sender, EventArgs e)
        {
            string exetool_path = Path.Combine(Application.StartupPath, "external", "ipreport_v1.2.exe");
            // A missing tool is ignored without any message.
            if (File.Exists(exetool_path)) {
                Process.Start(exetool_path);
            }
        }

        private void galraroWeb_Click(object sender, EventArgs e)
        {
            Process.Start("https://vendor-site.example/");
        }

        private void iPReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ipReport_Click(sender, e);
        }

        private void 旧版MonitorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string exetool_path = Path.Combine(Application.StartupPath, "external", "stumonitor","galraroMonitor_v2.8.exe");
            if (File.Exists(exetool_path))
            {
                Process.Start(exetool_path);
            }
        }

        private void 检查更新ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string exetool_path = Path.Combine(Application.StartupPath, "MinerMonitorUpdate.exe");
            string customerUse = "false";
            // appView "indexDevApp" writes "studev_admin"; every other view writes "false".
            if(appView.Equals("indexDevApp"))customerUse = "studev_admin";
            // Only changes customerUse if the updater's config already has that key, and this runs
            // before checking that the updater exists.
            AppConfigHelper.UpdateSettingsInFile(exetool_path, "customerUse", customerUse);
            if (File.Exists(exetool_path))
            {
                Process.Start(exetool_path);
            }
        }

        private void 关于BelbeVikToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("https://vendor-site.example/Home/index/about");
        }

        private void minerTestingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://localhost:3030/www/minerTestApp.html");
        }

        private void monitorWebToolStripMenuItem_Click(object sender, EventArgs e)
        {
            switch (appView)
            {
                case "minerTest":
                    Process.Start("http://localhost:3030/www/minerTestApp.html");
                    break;
                case "indexDevApp":
                    Process.Start("http://localhost:3030/www/indexDevApp.html");
                    break;
                default:
                    Process.Start("http://localhost:3030/www/index.html");
                    break;
            }
        }
    }

   
}
