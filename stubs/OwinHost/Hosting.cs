// Stand-in for Microsoft.Owin.Hosting: WebApp.Start serves the urls with HttpListener and runs
// each request through the middlewares that TStartup.Configuration adds.
using Owin;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    public class StartOptions
    {
        public List<string> Urls { get; } = new List<string>();
    }

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration").Invoke(startup, new object[] { app });

            // Controllers wait on the network synchronously, one pool thread a request: keep
            // enough threads ready that a few slow requests do not hold up the rest.
            ThreadPool.SetMinThreads(64, 64);
            var listener = new HttpListener();
            foreach (string url in options.Urls)
                listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { break; }
                    var ignored = Task.Run(() => app.Handle(context));
                }
            });
            return listener;
        }

        private class AppBuilder : IAppBuilder
        {
            private readonly List<Func<HttpListenerContext, Func<Task>, Task>> middlewares = new List<Func<HttpListenerContext, Func<Task>, Task>>();

            /// <summary>
            /// Middlewares here take the HttpListenerContext and a next delegate, whereas OWIN's
            /// IAppBuilder.Use takes an object middleware with arguments and the pipeline carries
            /// the environment dictionary.
            /// </summary>
            public void Use(Func<HttpListenerContext, Func<Task>, Task> middleware)
            {
                middlewares.Add(middleware);
            }

            public async Task Handle(HttpListenerContext context)
            {
                try
                {
                    await Run(context, 0);
                }
                catch (Exception)
                {
                    try { context.Response.StatusCode = 500; } catch (Exception) { }
                }
                try { context.Response.Close(); } catch (Exception) { }
            }

            private Task Run(HttpListenerContext context, int index)
            {
                if (index == middlewares.Count)
                {
                    context.Response.StatusCode = 404;
                    return Task.FromResult(0);
                }
                return middlewares[index](context, () => Run(context, index + 1));
            }
        }
    }
}
