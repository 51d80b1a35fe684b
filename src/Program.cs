/*
 * Resolves referenced assemblies from DLLs embedded as resources, starts a self-hosted OWIN web
 * app on port 3030 using Startup, then runs one of two Windows Forms windows depending on the
 * "install" app setting. The web host stays alive only while that window's message loop runs and
 * is disposed once it exits.
 */
using Microsoft.Owin.Hosting;
using System;
using System.IO;
using System.Reflection;

namespace MinerMonitorApp
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]

        static void Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(delegate (object sender, ResolveEventArgs args)
            {
                // 如果引用lib目录下的dll文件，需要先加载
                string dllName = "MinerMonitorApp.lib." + new AssemblyName(args.Name).Name + ".dll";
                // A name with no matching embedded resource (a satellite resource assembly, say)
                // yields a null stream: it is left unresolved.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dllName))
                {
                    if (stream == null)
                        return null;
                    // The resource is copied into a buffer sized to its length and loaded from
                    // those bytes.
                    Byte[] assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            });

            string isInstall = AppConfigHelper.GetAppSettingKey("install");
            
            StartOptions options = new StartOptions();
            options.Urls.Add("http://*:3030");
            using (WebApp.Start<Startup>(options))
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // Compared case-insensitively, so "True" or "TRUE" also opens MainForm; any other
                // value opens ElectronInstall.
                if (isInstall.ToLower().Equals("true"))
                {
                    System.Windows.Forms.Application.Run(new MainForm());
                }
                else
                    System.Windows.Forms.Application.Run(new ElectronInstall());
            }
        }
    }
}
