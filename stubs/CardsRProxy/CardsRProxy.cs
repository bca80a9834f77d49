// Stand-in for a company's HTTP proxy that asks for Basic credentials (job 3, proxy sign-in): a
// small loopback proxy. A request without the right Proxy-Authorization gets 407 with
// "Proxy-Authenticate: Basic"; one with it is forwarded to the address in its request line (the API
// stand-in, on this machine) and the answer is handed back.
// Start: dotnet run --project stubs/CardsRProxy -- --urls http://127.0.0.1:5081 --ProxyUser U --ProxyPassword P
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace CardsRProxy
{
    public static class CardsRProxyApp
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds the proxy; the caller starts it.</summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(builder.Configuration["ProxyUser"] + ":" + builder.Configuration["ProxyPassword"]));
            HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false });
            WebApplication app = builder.Build();

            app.Run(async context =>
            {
                HttpRequest request = context.Request;
                if (request.Headers["Proxy-Authorization"].ToString() != expected)
                {
                    context.Response.StatusCode = StatusCodes.Status407ProxyAuthenticationRequired;
                    context.Response.Headers["Proxy-Authenticate"] = "Basic realm=\"CardsRProxy\"";
                    return;
                }
                HttpRequestMessage forward = new HttpRequestMessage(new HttpMethod(request.Method), $"http://{request.Host}{request.Path}{request.QueryString}");
                if (request.ContentLength > 0)
                {
                    forward.Content = new StreamContent(request.Body);
                    forward.Content.Headers.ContentLength = request.ContentLength;
                    forward.Content.Headers.TryAddWithoutValidation("Content-Type", request.ContentType);
                }
                foreach (var header in request.Headers.Where(h => h.Key == "Authorization"))
                {
                    forward.Headers.TryAddWithoutValidation(header.Key, header.Value.ToArray());
                }
                using (HttpResponseMessage answer = await client.SendAsync(forward))
                {
                    context.Response.StatusCode = (int)answer.StatusCode;
                    context.Response.ContentType = answer.Content.Headers.ContentType?.ToString();
                    await answer.Content.CopyToAsync(context.Response.Body);
                }
            });

            return app;
        }
    }
}
