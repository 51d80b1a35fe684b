/*
 * A Windows Forms dialog that installs the desktop client. On the first click it downloads a zip
 * from the configured URL while showing a percentage, then extracts it into a fresh folder. It
 * copies the packaged app files from Resources\elecApp into that folder, renames the runtime
 * executable, deletes the zip and stores install=true. After that, or if the setting was already
 * true when the form loaded, the button closes the application. Progress is drawn by updating the
 * bar and label and pumping messages with DoEvents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MinerMonitorApp
{
    /// <summary>
    /// 客户端安装
    /// </summary>
    public class ElectronInstall : Form
    {
        private ProgressBar progressBar1;
        private Button download;
        private Label tips;
        private Label label2;

        private bool installIsOk = false;

        private IContainer components = null;

        /// <summary>
        /// 
        /// </summary>
        public ElectronInstall()
        {
            InitializeComponent();
        }

        private void ElectronInstall_Load(object sender, EventArgs e)
        {
            // A missing or unparsable setting leaves installIsOk false, so the install runs.
            bool.TryParse(AppConfigHelper.GetAppSettingKey("install"), out installIsOk);
            if (!this.DesignMode)
                LanguageHelper.InitLanguage(this);
        }

        private async void download_Click(object sender, EventArgs e)
        {
            if (installIsOk)
            {
                Application.Exit();
                return;
            }

            string filename = "electron-v8.0.3-win.zip";
            string destDir = "stu-monitor-winapp";
            // The button stays disabled for the whole install so a second click cannot start
            // another download; only a completed install re-enables it.
            download.Enabled = false;
            FileInfo file = new FileInfo(filename);

            tips.Text = LanguageHelper.GetLangKey("tips_download_wait");
            await DownloadFile(AppConfigHelper.GetAppSettingKey("electronDownloadUrl"), file);
            tips.Text = LanguageHelper.GetLangKey("tips_download_over");

            // The zip is looked up by its bare name in the working directory, which is where
            // file.Create wrote it.
            if (File.Exists(filename))
            {
                //解压
                tips.Text += LanguageHelper.GetLangKey("tips_unpack");
                Stream stream = File.OpenRead(filename);
                // ExtractProgress deletes and recreates the target folder before extracting;
                // disposing the ZipArchive also disposes this file stream.
                await ExtractProgress(stream, destDir);
                tips.Text = LanguageHelper.GetLangKey("tips_unpack_over");

                //复制应用文件
                tips.Text += LanguageHelper.GetLangKey("tips_start_install");
                string _copyDir = Path.Combine(Application.StartupPath, "Resources", "elecApp");
                string _destDir = Path.Combine(Application.StartupPath, destDir, "resources");
                // File.Copy throws if the target exists or if the extracted archive has no
                // resources folder. A freshly emptied folder means no earlier copy is there.
                File.Copy(Path.Combine(_copyDir, "app.asar"), Path.Combine(_destDir, "app.asar"));
                File.Copy(Path.Combine(_copyDir, "elevate.exe"), Path.Combine(_destDir, "elevate.exe"));
                // The runtime executable is renamed to stuApp.exe; File.Move throws if
                // electron.exe is absent.
                File.Move(Path.Combine(Application.StartupPath, destDir, "electron.exe"), Path.Combine(Application.StartupPath, destDir, "stuApp.exe"));

                //删除压缩包
                string zipfile = Path.Combine(Application.StartupPath, filename);
                if (File.Exists(zipfile))
                    File.Delete(zipfile);

                tips.Text = LanguageHelper.GetLangKey("tips_install_over");
                // Persisting the flag makes later loads of this form go straight to the close
                // behaviour.
                AppConfigHelper.UpdateAppSettings("install", "true");
                download.Enabled = true;
                installIsOk = true;
                download.Text = LanguageHelper.GetLangKey("download_close");
            }
        }

        /// <summary>
        /// 下载文件并显示进度
        /// </summary>
        /// <param name="url"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private async Task DownloadFile(string url, FileInfo file)
        {
            HttpClient httpClient = new HttpClient();
            // The request is awaited before the try block, so a failed request throws without
            // creating or deleting the local file.
            HttpResponseMessage response = await httpClient.GetAsync(url);
            tips.Text = LanguageHelper.GetLangKey("tips_download");
            try
            {
                long? totalLength = response.Content.Headers.ContentLength;
                Stream stream = await response.Content.ReadAsStreamAsync();
                using (FileStream fileStream = file.Create())
                {
                    using (stream)
                    {
                        byte[] buffer = new byte[1024];
                        int readLength = 0;
                        float percent = 0f;
                        int length;
                        while ((length = await stream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                        {
                            readLength += length;
                            // ContentLength is null when the server sends none; nullable
                            // arithmetic then gives null, which ?? turns into 0. For example, 1024
                            // of 2048 bytes read gives 50.
                            percent = (float)(readLength / (double?)totalLength * 100 ?? 0);
                            fileStream.Write(buffer, 0, length);

                            label2.Text = Math.Round(percent, 2).ToString() + " %";
                            // The cast truncates, so at 49.9 the bar shows 49 while the label
                            // shows 49.9 %.
                            progressBar1.Value = (int)percent;
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A partly written file is removed before the exception is rethrown to the click
                // handler.
                file.Delete();
                throw;
            }
            finally
            {
                response.Dispose();
                httpClient.Dispose();
            }
        }

        /// <summary>
        /// 解压并显示进度
        /// </summary>
        /// <param name="zipReadingStream"></param>
        /// <param name="destinationDirectoryName"></param>
        /// <returns></returns>
        private async Task ExtractProgress(Stream zipReadingStream, string destinationDirectoryName)
        {
            // Any earlier extraction is wiped so files from an older archive cannot remain.
            string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, destinationDirectoryName);
            if (Directory.Exists(basePath))
                Directory.Delete(basePath, true);

            DirectoryInfo di = Directory.CreateDirectory(basePath);
            string destinationDirectoryFullPath = di.FullName;
            // The trailing separator stops a sibling such as stu-monitor-winappX from passing the
            // prefix test.
            string destinationDirectoryPrefix = destinationDirectoryFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? destinationDirectoryFullPath
                : destinationDirectoryFullPath + Path.DirectorySeparatorChar;

            using (ZipArchive archive = new ZipArchive(zipReadingStream))
            {
                int totalProgress = archive.Entries.Count;
                int count = 0;
                progressBar1.Value = 0;

                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    count++;
                    string fileDestinationPath = Path.GetFullPath(Path.Combine(destinationDirectoryFullPath, entry.FullName));
                    // Entries whose resolved path falls outside the destination, for example
                    // through .. segments, are skipped but still counted toward progress.
                    if (!fileDestinationPath.StartsWith(destinationDirectoryPrefix, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(fileDestinationPath, destinationDirectoryFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A name ending in a separator resolves to a path with no file name and is
                    // created as a directory.
                    if (Path.GetFileName(fileDestinationPath).Length == 0)
                    {
                        Directory.CreateDirectory(fileDestinationPath);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileDestinationPath));
                        // Parent folders are created first because an archive may list a file
                        // before its folder. ExtractToFile without overwrite throws if the file
                        // exists.
                        entry.ExtractToFile(fileDestinationPath);
                    }

                    // Progress counts entries, not bytes: entry 3 of 12 shows 25 %.
                    progressBar1.Value = (int)((double)count / totalProgress * 100);
                    label2.Text = Math.Round((double)count / totalProgress * 100, 2) + " %";
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the Load and Click handlers that drive the install.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ElectronInstall));
            this.progressBar1 = new ProgressBar();
            this.download = new Button();
            this.tips = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(40, 50);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(500, 50);
            this.progressBar1.TabIndex = 0;
            // 
            // download
            // 
            this.download.Font = new Font("楷体", 15F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.download.Location = new Point(198, 145);
            this.download.Name = "download";
            this.download.Size = new Size(180, 52);
            this.download.TabIndex = 1;
            this.download.Text = "一键安装";
            this.download.UseVisualStyleBackColor = true;
            this.download.Click += new EventHandler(this.download_Click);
            // 
            // tips
            // 
            this.tips.AutoSize = true;
            this.tips.Font = new Font("楷体", 10.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.tips.Location = new Point(37, 18);
            this.tips.Name = "tips";
            this.tips.Size = new Size(269, 19);
            this.tips.TabIndex = 2;
            this.tips.Text = "点击按钮开始下载，自动安装";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(484, 120);
            this.label2.Name = "label2";
            this.label2.Size = new Size(31, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "0 %";
            // 
            // ElectronInstall
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(582, 218);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tips);
            this.Controls.Add(this.download);
            this.Controls.Add(this.progressBar1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ElectronInstall";
            this.Text = "Monitor Install";
            this.Load += new EventHandler(this.ElectronInstall_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
