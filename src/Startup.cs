using Beginor.Owin.StaticFile;
using Microsoft.Owin.Cors;
using Owin;
using System;
using System.Web.Http;

namespace MinerMonitorApp
{
    /// <summary>
    /// Web 服务配置 (Program: WebApp.Start&lt;Startup&gt;)
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// CORS, SignalR, static pages under /www and Web API under api/{controller}/{id}.
        /// </summary>
        /// <param name="app"></param>
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            app.UseCors(CorsOptions.AllowAll);
            app.MapSignalR();
            app.UseStaticFile(new StaticFileMiddlewareOptions
            {
                RootDirectory = AppDomain.CurrentDomain.BaseDirectory + "www",
                RequestPath = "/www"
            });
            app.UseWebApi(config);
        }
    }
}
