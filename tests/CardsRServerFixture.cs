using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using DravoNor.FB.ApeosPlus.CardsR.Web;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DravoNor.FB.ApeosPlus.CardsR.Tests
{
    /// <summary>
    /// Points the system proxy at the proxy stand-in the way .NET on Linux reads it (environment
    /// variables, read once per process), before anything asks for it. 127.0.0.1 bypasses the proxy;
    /// "localhost" goes through it.
    /// </summary>
    internal static class ProxyEnvironment
    {
        internal static readonly int ProxyPort = FreePort();

        [ModuleInitializer]
        internal static void SetUp()
        {
            Environment.SetEnvironmentVariable("http_proxy", $"http://127.0.0.1:{ProxyPort}");
            Environment.SetEnvironmentVariable("https_proxy", $"http://127.0.0.1:{ProxyPort}");
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1");
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>WebApi sending the same path and query to a loopback address.</summary>
    internal class LoopbackWebApi : WebApi
    {
        private readonly string _baseAddress;

        internal LoopbackWebApi(string baseAddress, string proxyDbPath)
        {
            _baseAddress = baseAddress;
            SetProxyDBPath(proxyDbPath);
        }

        internal override WebRequest GetWebRequest(string url)
        {
            return base.GetWebRequest(_baseAddress + new Uri(url).PathAndQuery);
        }
    }

    /// <summary>The API stand-in and the proxy stand-in, started on loopback for the tests.</summary>
    public class CardsRServerFixture : IDisposable
    {
        public const string ClientId = "cardsr-uploader";
        public const string ProxyUser = "proxy-user";
        public const string ProxyPassword = "proxy-pw";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cardsr-web-" + Guid.NewGuid().ToString("N"));
        public readonly int ApiPort;
        private readonly WebApplication _server;
        private readonly WebApplication _proxy;

        public CardsRServerFixture()
        {
            Directory.CreateDirectory(Folder);
            _server = CardsRServer.CardsRServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--UploadFolder", UploadFolder, "--Logging:LogLevel:Default=Warning" });
            _server.StartAsync().Wait();
            ApiPort = new Uri(_server.Urls.First()).Port;
            _proxy = CardsRProxy.CardsRProxyApp.Build(new[] { "--urls", $"http://127.0.0.1:{ProxyEnvironment.ProxyPort}", "--ProxyUser", ProxyUser, "--ProxyPassword", ProxyPassword, "--Logging:LogLevel:Default=Warning" });
            _proxy.StartAsync().Wait();
        }

        public string UploadFolder => Path.Combine(Folder, "uploads");

        /// <summary>A WebApi on the stand-in, directly or (throughProxy) through the proxy stand-in, with a fresh database.</summary>
        internal LoopbackWebApi CreateApi(bool throughProxy = false)
        {
            string host = throughProxy ? "localhost" : "127.0.0.1";
            return new LoopbackWebApi($"http://{host}:{ApiPort}", Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".db"));
        }

        /// <summary>Signs in and hands the access token to the WebApi.</summary>
        internal AccessTokenResponse SignIn(WebApi api, string email = "yamada@example.com", string password = "yamada-pw")
        {
            AccessTokenResponse res = api.GetAccessToken(email, password, ClientId);
            api.SetAccessToken(res.AccessToken);
            return res;
        }

        public void Dispose()
        {
            _proxy.StopAsync().Wait();
            _server.StopAsync().Wait();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("CardsRServer")]
    public class CardsRServerCollection : ICollectionFixture<CardsRServerFixture>
    {
    }
}
