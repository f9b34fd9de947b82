using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using Xunit;

namespace SuperDesktop.Tests
{
    /// <summary>
    /// Catalogue wallpapers downloaded through WallpaperInfo.DownloadAsync from a data source on
    /// this machine; the data source address and the wallpaper folder are the ones WallpaperHelper
    /// reads, pointed at a local HttpListener and a temporary folder.
    /// </summary>
    public class WallpaperDownloadTests : IDisposable
    {
        private const string Wallpapers = "/windows-datas/SuperDesktop/Wallpapers/";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sd-wallpaper-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        private readonly string baseUrl;

        public WallpaperDownloadTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = $"http://{IPAddress.Loopback}:{port}/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            _ = Task.Run(ServeAsync);
            WallpaperHelper.WallpaperDir = () => dir;
            WallpaperHelper.dataSource = new WallpaperDataSource(() => baseUrl);
        }

        public void Dispose()
        {
            listener.Close();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        // g1.mp4 is served whole, cut.mp4 breaks off after its first bytes, anything else is 404.
        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                requests.Enqueue(path);
                var body = Encoding.ASCII.GetBytes("video of " + path);
                if (path == Wallpapers + "g1.mp4")
                {
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
                else if (path == Wallpapers + "cut.mp4")
                {
                    context.Response.ContentLength64 = body.Length * 100;
                    await context.Response.OutputStream.WriteAsync(body);
                    await context.Response.OutputStream.FlushAsync();
                    context.Response.Abort();
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
        }

        private static WallpaperInfo Catalogue(string guid) => new WallpaperInfo { GUID = guid, Extension = ".mp4", Type = WallpaperType.Dynamic };

        [Fact]
        public async Task CatalogueWallpaperIsDownloadedIntoTheWallpaperFolderAndAKeptFileIsNotFetchedAgain()
        {
            var wallpaper = Catalogue("g1");
            await wallpaper.DownloadAsync();

            Assert.Equal(Path.Combine(dir, "g1.mp4"), wallpaper.LocalPath);
            Assert.Equal("video of " + Wallpapers + "g1.mp4", File.ReadAllText(wallpaper.LocalPath));
            Assert.Equal(new[] { "g1.mp4" }, Directory.GetFiles(dir).Select(Path.GetFileName));

            File.WriteAllText(Path.Combine(dir, "g2.mp4"), "already here");
            var kept = Catalogue("g2");
            await kept.DownloadAsync();
            await Catalogue("g1").DownloadAsync();

            Assert.Equal(Path.Combine(dir, "g2.mp4"), kept.LocalPath);
            Assert.Equal("already here", File.ReadAllText(kept.LocalPath));
            Assert.Equal(new[] { Wallpapers + "g1.mp4" }, requests);
        }

        [Fact]
        public async Task FailedOrUnaddressedDownloadLeavesNoFile()
        {
            var missing = Catalogue("missing");
            var cut = Catalogue("cut");
            await missing.DownloadAsync();
            await cut.DownloadAsync();

            WallpaperHelper.dataSource = new WallpaperDataSource(() => "");
            var unaddressed = Catalogue("g1");
            await unaddressed.DownloadAsync();

            Assert.Null(missing.LocalPath);
            Assert.Null(cut.LocalPath);
            Assert.Null(unaddressed.LocalPath);
            Assert.Equal(new[] { Wallpapers + "missing.mp4", Wallpapers + "cut.mp4" }, requests);
            Assert.Empty(Directory.Exists(dir) ? Directory.GetFiles(dir) : Array.Empty<string>());
        }
    }

    /// <summary>
    /// Wallpaper and skin screens read against their view models (SourceTree, no WPF).
    /// </summary>
    public class WallpaperScreenTests
    {
        [Fact]
        public void GroupViewDrawsItsGroupSkinBehindItsContent()
        {
            var xaml = SourceTree.Xaml("Views/GroupView.xaml");
            var skin = xaml.Named("groupSkin");

            Assert.Same(skin, skin.Parent.Elements().First(e => e.Name.LocalName != "Grid.RowDefinitions"));
            Assert.Equal("2", (string)skin.Attribute("Grid.RowSpan"));
            Assert.Equal("{Binding Skin.Skin}", (string)skin.Attribute("Template"));
            Assert.Contains("Skin", SourceTree.MembersOf("SuperDesktop.ViewModels.SkinViewModelBase"));
            Assert.Contains("Skin", SourceTree.MembersOf("SuperDesktop.Models.GroupSkin"));
        }

        [Fact]
        public void WallpaperGridShowsEachThumbnailAndTakesClicks()
        {
            var grid = SourceTree.Xaml("Views/WallpaperView.xaml").Named("lvWallpaperGrid");
            var image = grid.Descendants().Single(e => e.Name.LocalName == "Image");

            Assert.Equal("{Binding Preview}", (string)image.Attribute("Source"));
            Assert.Contains("Preview", SourceTree.MembersOf("SuperDesktop.Models.WallpaperInfo"));
            Assert.Contains((string)grid.Attribute("PreviewMouseUp"), SourceTree.MembersOf("SuperDesktop.Views.WallpaperView"));
            Assert.Contains("ImportCustomWallpaperCommand", SourceTree.MembersOf("SuperDesktop.ViewModels.WallpaperViewModel"));
        }
    }
}
