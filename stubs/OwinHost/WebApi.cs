// Stand-in for Web API on OWIN: hands each request to Web API's own HttpServer and writes back
// its answer.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static void UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            // next is never called, so Web API's 404 for a request no route matches is final here;
            // Web API's OWIN adapter passes such a request on to the next middleware.
            app.Use(async (context, next) =>
            {
                HttpListenerRequest request = context.Request;
                var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), request.Url);
                message.Content = new StreamContent(request.InputStream);
                foreach (string name in request.Headers)
                    if (!message.Headers.TryAddWithoutValidation(name, request.Headers.GetValues(name)))
                        message.Content.Headers.TryAddWithoutValidation(name, request.Headers.GetValues(name));

                HttpResponseMessage answer = await invoker.SendAsync(message, CancellationToken.None);
                HttpListenerResponse response = context.Response;
                response.StatusCode = (int)answer.StatusCode;
                foreach (var header in answer.Headers)
                    response.AppendHeader(header.Key, string.Join(", ", header.Value));
                if (answer.Content != null)
                {
                    foreach (var header in answer.Content.Headers)
                        if (header.Key == "Content-Type")
                            response.ContentType = string.Join(", ", header.Value);
                        else if (header.Key != "Content-Length")
                            response.AppendHeader(header.Key, string.Join(", ", header.Value));
                    await answer.Content.CopyToAsync(response.OutputStream);
                }
            });
        }
    }
}
