namespace MinerMonitorApp
{
    partial class MainForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.monitorWeb = new System.Windows.Forms.Button();
            this.ipReport = new System.Windows.Forms.Button();
            this.galraroWeb = new System.Windows.Forms.Button();
            this.galraroMenuStrip = new System.Windows.Forms.MenuStrip();
            this.OpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.旧版MonitorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iPReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minerTestingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.HelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.检查更新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.关于BelbeVikToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monitorWebToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.galraroMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // monitorWeb
            // 
            this.monitorWeb.Font = new System.Drawing.Font("楷体", 22.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.monitorWeb.Location = new System.Drawing.Point(15, 45);
            this.monitorWeb.Name = "monitorWeb";
            this.monitorWeb.Size = new System.Drawing.Size(400, 174);
            this.monitorWeb.TabIndex = 1;
            this.monitorWeb.Text = " Monitor";
            this.monitorWeb.UseVisualStyleBackColor = true;
            this.monitorWeb.Click += new System.EventHandler(this.monitorWeb_Click);
            // 
            // ipReport
            // 
            this.ipReport.Font = new System.Drawing.Font("楷体", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ipReport.Location = new System.Drawing.Point(15, 241);
            this.ipReport.Name = "ipReport";
            this.ipReport.Size = new System.Drawing.Size(180, 80);
            this.ipReport.TabIndex = 2;
            this.ipReport.Text = "IP Report";
            this.ipReport.UseVisualStyleBackColor = true;
            this.ipReport.Click += new System.EventHandler(this.ipReport_Click);
            // 
            // galraroWeb
            // 
            this.galraroWeb.Font = new System.Drawing.Font("楷体", 13.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.galraroWeb.Location = new System.Drawing.Point(235, 241);
            this.galraroWeb.Name = "galraroWeb";
            this.galraroWeb.Size = new System.Drawing.Size(180, 80);
            this.galraroWeb.TabIndex = 3;
            this.galraroWeb.Text = "思创优官网";
            this.galraroWeb.UseVisualStyleBackColor = true;
            this.galraroWeb.Click += new System.EventHandler(this.galraroWeb_Click);
            // 
            // galraroMenuStrip
            // 
            this.galraroMenuStrip.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.galraroMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.galraroMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpenToolStripMenuItem,
            this.HelpToolStripMenuItem});
            this.galraroMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.galraroMenuStrip.Name = "galraroMenuStrip";
            this.galraroMenuStrip.Size = new System.Drawing.Size(432, 28);
            this.galraroMenuStrip.TabIndex = 4;
            this.galraroMenuStrip.Text = "menuStrip1";
            // 
            // OpenToolStripMenuItem
            // 
            this.OpenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.旧版MonitorToolStripMenuItem,
            this.monitorWebToolStripMenuItem,
            this.iPReportToolStripMenuItem,
            this.minerTestingToolStripMenuItem});
            this.OpenToolStripMenuItem.Name = "OpenToolStripMenuItem";
            this.OpenToolStripMenuItem.Size = new System.Drawing.Size(61, 24);
            this.OpenToolStripMenuItem.Text = "Open";
            // 
            // 旧版MonitorToolStripMenuItem
            // 
            this.旧版MonitorToolStripMenuItem.Name = "旧版MonitorToolStripMenuItem";
            this.旧版MonitorToolStripMenuItem.Size = new System.Drawing.Size(216, 26);
            this.旧版MonitorToolStripMenuItem.Text = "旧版Monitor";
            this.旧版MonitorToolStripMenuItem.Click += new System.EventHandler(this.旧版MonitorToolStripMenuItem_Click);
            // 
            // iPReportToolStripMenuItem
            // 
            this.iPReportToolStripMenuItem.Name = "iPReportToolStripMenuItem";
            this.iPReportToolStripMenuItem.Size = new System.Drawing.Size(216, 26);
            this.iPReportToolStripMenuItem.Text = "IP Report";
            this.iPReportToolStripMenuItem.Click += new System.EventHandler(this.iPReportToolStripMenuItem_Click);
            // 
            // minerTestingToolStripMenuItem
            // 
            this.minerTestingToolStripMenuItem.Name = "minerTestingToolStripMenuItem";
            this.minerTestingToolStripMenuItem.Size = new System.Drawing.Size(216, 26);
            this.minerTestingToolStripMenuItem.Text = "Miner Testing";
            this.minerTestingToolStripMenuItem.Click += new System.EventHandler(this.minerTestingToolStripMenuItem_Click);
            // 
            // HelpToolStripMenuItem
            // 
            this.HelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.检查更新ToolStripMenuItem,
            this.关于BelbeVikToolStripMenuItem});
            this.HelpToolStripMenuItem.Name = "HelpToolStripMenuItem";
            this.HelpToolStripMenuItem.Size = new System.Drawing.Size(56, 24);
            this.HelpToolStripMenuItem.Text = "Help";
            // 
            // 检查更新ToolStripMenuItem
            // 
            this.检查更新ToolStripMenuItem.Name = "检查更新ToolStripMenuItem";
            this.检查更新ToolStripMenuItem.Size = new System.Drawing.Size(175, 26);
            this.检查更新ToolStripMenuItem.Text = "检查更新";
            this.检查更新ToolStripMenuItem.Click += new System.EventHandler(this.检查更新ToolStripMenuItem_Click);
            // 
            // 关于BelbeVikToolStripMenuItem
            // 
            this.关于BelbeVikToolStripMenuItem.Name = "关于BelbeVikToolStripMenuItem";
            this.关于BelbeVikToolStripMenuItem.Size = new System.Drawing.Size(175, 26);
            this.关于BelbeVikToolStripMenuItem.Text = "关于BelbeVik";
            this.关于BelbeVikToolStripMenuItem.Click += new System.EventHandler(this.关于BelbeVikToolStripMenuItem_Click);
            // 
            // monitorWebToolStripMenuItem
            // 
            this.monitorWebToolStripMenuItem.Name = "monitorWebToolStripMenuItem";
            this.monitorWebToolStripMenuItem.Size = new System.Drawing.Size(216, 26);
            this.monitorWebToolStripMenuItem.Text = "Monitor Web";
            this.monitorWebToolStripMenuItem.Click += new System.EventHandler(this.monitorWebToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(432, 333);
            this.Controls.Add(this.galraroWeb);
            this.Controls.Add(this.ipReport);
            this.Controls.Add(this.monitorWeb);
            this.Controls.Add(this.galraroMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.galraroMenuStrip;
            this.MaximumSize = new System.Drawing.Size(450, 380);
            this.MinimumSize = new System.Drawing.Size(450, 380);
            this.Name = "MainForm";
            this.Text = "BelbeVik-Monitor v1.0";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.galraroMenuStrip.ResumeLayout(false);
            this.galraroMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button monitorWeb;
        private System.Windows.Forms.Button ipReport;
        private System.Windows.Forms.Button galraroWeb;
        private System.Windows.Forms.MenuStrip galraroMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem OpenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 旧版MonitorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem HelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 检查更新ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 关于BelbeVikToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iPReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minerTestingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem monitorWebToolStripMenuItem;
        private string appView { get; set; }
    }
}
