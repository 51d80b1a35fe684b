// Stand-in for Microsoft.Owin.Cors: AllowAll answers every origin and its preflight requests.
using Microsoft.Owin.Cors;
using System.Threading.Tasks;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        /// <summary>
        /// options is ignored: every origin gets the allow-all answer, unlike Microsoft.Owin.Cors,
        /// which applies the policy the options give.
        /// </summary>
        public static void UseCors(this IAppBuilder app, CorsOptions options)
        {
            app.Use((context, next) =>
            {
                string origin = context.Request.Headers["Origin"];
                if (origin == null)
                    return next();
                context.Response.AppendHeader("Access-Control-Allow-Origin", origin);
                context.Response.AppendHeader("Access-Control-Allow-Credentials", "true");
                string method = context.Request.Headers["Access-Control-Request-Method"];
                if (context.Request.HttpMethod != "OPTIONS" || method == null)
                    return next();
                context.Response.AppendHeader("Access-Control-Allow-Methods", method);
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                if (headers != null)
                    context.Response.AppendHeader("Access-Control-Allow-Headers", headers);
                return Task.FromResult(0);
            });
        }
    }
}
