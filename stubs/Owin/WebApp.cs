// Stand-in for Owin, Microsoft.Owin.Hosting and Microsoft.AspNet.WebApi.Owin (not served as
// packages here): an app builder that keeps the Web API configuration, and WebApp.Start, which
// serves it on the URL with HttpListener handing each request to Web API's HttpServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            // Only stores the configuration under its type name, replacing any earlier one;
            // Katana's UseWebApi adds Web API as a middleware stage instead, so here the last
            // configuration given is the only one served.
            builder.Properties[typeof(HttpConfiguration).FullName] = configuration;
            return builder;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        private class AppBuilder : global::Owin.IAppBuilder
        {
            public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        }

        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            // The startup's Configuration method is found by name and must take just the builder;
            // if it never calls UseWebApi, the dictionary lookup below throws
            // KeyNotFoundException, where Katana would start with an empty pipeline.
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { builder });
            return new Server(url, new HttpMessageInvoker(new HttpServer((HttpConfiguration)builder.Properties[typeof(HttpConfiguration).FullName])));
        }

        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly HttpMessageInvoker invoker;

            public Server(string url, HttpMessageInvoker invoker)
            {
                this.invoker = invoker;
                listener.Prefixes.Add(url);
                listener.Start();
                new Thread(Accept) { IsBackground = true }.Start();
            }

            private void Accept()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Task.Run(() => Serve(context));
                }
            }

            private async Task Serve(HttpListenerContext context)
            {
                var response = context.Response;
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    request.Content = new ByteArrayContent(body.ToArray());
                    foreach (string name in context.Request.Headers)
                    {
                        var values = context.Request.Headers.GetValues(name);
                        if (!request.Headers.TryAddWithoutValidation(name, values))
                            request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                    using (var answer = await invoker.SendAsync(request, CancellationToken.None))
                    {
                        response.StatusCode = (int)answer.StatusCode;
                        var headers = answer.Content == null ? answer.Headers : answer.Headers.Concat(answer.Content.Headers);
                        foreach (var header in headers)
                        {
                            if (header.Key == "Content-Length") continue;
                            foreach (var value in header.Value) response.AddHeader(header.Key, value);
                        }
                        if (answer.Content != null)
                        {
                            var bytes = await answer.Content.ReadAsByteArrayAsync();
                            response.ContentLength64 = bytes.Length;
                            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception e)
                {
                    response.StatusCode = 500;
                    Console.WriteLine("Request failed: " + e);
                }
                response.Close();
            }

            public void Dispose()
            {
                listener.Close();
                invoker.Dispose();
            }
        }
    }
}
