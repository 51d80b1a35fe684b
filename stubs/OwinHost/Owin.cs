// Stand-in for the Owin package: the app builder that Startup configures.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Owin
{
    /// <summary>
    /// A middleware gets the request's context and the rest of the pipeline.
    /// </summary>
    public interface IAppBuilder
    {
        void Use(Func<HttpListenerContext, Func<Task>, Task> middleware);
    }
}
