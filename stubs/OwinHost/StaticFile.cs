// Stand-in for Beginor.Owin.StaticFile: answers RequestPath/... from the files under RootDirectory.
using Beginor.Owin.StaticFile;
using System;
using System.IO;
using System.Web;

namespace Beginor.Owin.StaticFile
{
    public class StaticFileMiddlewareOptions
    {
        public string RootDirectory { get; set; }
        public string RequestPath { get; set; }
    }
}

namespace Owin
{
    public static class StaticFileExtensions
    {
        public static void UseStaticFile(this IAppBuilder app, StaticFileMiddlewareOptions options)
        {
            string root = Path.GetFullPath(options.RootDirectory);
            app.Use(async (context, next) =>
            {
                string path = context.Request.Url.AbsolutePath;
                string file = null;
                if (path.StartsWith(options.RequestPath + "/", StringComparison.OrdinalIgnoreCase))
                    file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path.Substring(options.RequestPath.Length + 1))));
                if (file == null || !file.StartsWith(root) || !File.Exists(file))
                {
                    await next();
                    return;
                }
                context.Response.ContentType = MimeMapping.GetMimeMapping(file);
                using (FileStream stream = File.OpenRead(file))
                    await stream.CopyToAsync(context.Response.OutputStream);
            });
        }
    }
}
