using SuperDesktop.Helpers;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SuperDesktop.Tests
{
    public class WallpaperDataSourceTests
    {
        // Serves one request: the object at /windows-datas/a.json, 404 for anything else.
        private static (HttpListener listener, string baseUrl) StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var baseUrl = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    if (context.Request.Url.AbsolutePath == "/windows-datas/a.json")
                    {
                        context.Response.Headers["Last-Modified"] = "Wed, 02 Dec 2026 10:00:00 GMT";
                        var body = Encoding.UTF8.GetBytes("{\"x\":1}");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            return (listener, baseUrl);
        }

        [Fact]
        public async Task ObjectIsFetchedUnderBaseUrlBucketAndKey()
        {
            var (listener, baseUrl) = StartServer();
            using (listener)
            {
                var source = new WallpaperDataSource(() => baseUrl);
                using (var obj = await source.GetOssObject("windows-datas", "a.json"))
                {
                    Assert.Equal(new DateTime(2026, 12, 2, 10, 0, 0, DateTimeKind.Utc), obj.Metadata.LastModified);
                    Assert.Equal("{\"x\":1}", new StreamReader(obj.ResponseStream).ReadToEnd());
                }

                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "b.json");
                Assert.False(await source.DownloadFile("windows-datas", "missing.json", path));
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public async Task NoBaseUrlFetchesNothing()
        {
            Assert.Null(await new WallpaperDataSource(() => null).GetOssObject("windows-datas", "a.json"));
        }
    }
}
