using System;
using System.IO;
using System.IO.Pipes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Common;
using FileSearch;
using Newtonsoft.Json;
using Xunit;

namespace SuperDesktop.Tests
{
    /// <summary>
    /// The search stand-in against a pipe server of the test's own. App's writer side
    /// (App.SearchViewVisibility, App.HwndHook, SettingsView's auto-hide boxes) lives on WPF types
    /// that do not load here, so the lines are written as those write them: JsonConvert of a
    /// FileSearchParameter, WriteLine, Flush on a StreamWriter over the server end.
    /// </summary>
    public class FileSearchStandInTests
    {
        private static async Task<(string[] printed, SearchWindowState state)> Follow(params FileSearchParameter[] sent)
        {
            var pipeName = "FileSearchPipe-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var output = new StringWriter();
            Task<SearchWindowState> client;
            using (var server = new NamedPipeServerStream(pipeName))
            {
                client = Task.Run(() => SearchPipeClient.Run(pipeName, output));
                await server.WaitForConnectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
                var writer = new StreamWriter(server);
                foreach (var parameter in sent)
                {
                    writer.WriteLine(JsonConvert.SerializeObject(parameter));
                    writer.Flush();
                }
            }
            var state = await client.WaitAsync(TimeSpan.FromSeconds(10)); // throws TimeoutException unless it ends on close
            return (output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries), state);
        }

        [Fact]
        public async Task ShowsHidesAndTogglesAsAppSaysAndEndsWhenThePipeCloses()
        {
            var (printed, state) = await Follow(
                new FileSearchParameter { IsShow = true, SearchAutoHide = true },   // SearchViewVisibility(true)
                new FileSearchParameter { IsShow = null, SearchAutoHide = true },   // hot key
                new FileSearchParameter { IsShow = null, SearchAutoHide = true },   // hot key
                new FileSearchParameter { IsShow = false, SearchAutoHide = true }); // SearchViewVisibility(false)

            Assert.Equal(new[] { "shown", "hidden", "shown", "hidden" }, Array.ConvertAll(printed, p => p.Split(',')[0]));
            Assert.False(state.Shown);
        }

        [Fact]
        public async Task AutoHideIsTakenOnlyWhenSetAndLeavesTheWindowAsItIs()
        {
            var (printed, _) = await Follow(
                new FileSearchParameter { IsShow = true, SearchAutoHide = true },
                new FileSearchParameter { SearchAutoHide = true, IsSetSearchAutoHide = true },  // box checked
                new FileSearchParameter { IsShow = false, SearchAutoHide = false },
                new FileSearchParameter { SearchAutoHide = false, IsSetSearchAutoHide = true }); // box unchecked

            Assert.Equal(new[]
            {
                "shown, auto-hide after a search off",
                "shown, auto-hide after a search on",
                "hidden, auto-hide after a search on",
                "hidden, auto-hide after a search off",
            }, printed);
        }

        [Fact]
        public void StandInIsBuiltWhereAppStartsItAndTakesAppsPipeName()
        {
            var app = File.ReadAllText(Path.Combine(SourceTree.Root, "002_SuperDesktop", "src", "App.xaml.cs"));
            var exeName = Regex.Match(app, "FileSearchExecutableName = \"(.+)\";").Groups[1].Value;
            var assemblyName = typeof(SearchPipeClient).Assembly.GetName().Name;

            Assert.Equal(exeName, assemblyName + ".exe");
            Assert.Contains("Path.Combine(AppDomain.CurrentDomain.BaseDirectory, \"FileSearch\", FileSearchExecutableName)", app);
            Assert.Contains("new NamedPipeServerStream(\"" + SearchPipeClient.DefaultPipeName + "\")", app);
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            Assert.True(File.Exists(Path.Combine(SourceTree.Root, "002_SuperDesktop", "bin", configuration, "net10.0-windows", "FileSearch", assemblyName + ".dll")));
        }
    }
}
