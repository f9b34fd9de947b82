/*
 * Stands in for the outside file search program (FileSearch\超级桌面-文件搜索.exe) that
 * App.SearchViewVisibility starts and commands over the named pipe "FileSearchPipe": it connects
 * as the client, reads one JSON Common.FileSearchParameter a line, applies each to its own state
 * and prints that state; it ends when the pipe closes. It has no search window.
 *   App starts it; by hand: dotnet run --project stubs/FileSearch -- [pipe name]
 */
using System;
using System.IO;
using System.IO.Pipes;
using Common;
using Newtonsoft.Json;

namespace FileSearch
{
    /// <summary>What the search program holds: whether its window is shown, and auto-hide after a search.</summary>
    public class SearchWindowState
    {
        public bool Shown { get; private set; }
        public bool SearchAutoHide { get; private set; }

        /// <summary>
        /// IsShow true shows, false hides, null toggles (the hot key). A message with
        /// IsSetSearchAutoHide (SettingsView's auto-hide box) carries only the auto-hide value, so
        /// its null IsShow leaves the window as it is; without it SearchAutoHide is not taken.
        /// </summary>
        public void Apply(FileSearchParameter parameter)
        {
            if (parameter.IsSetSearchAutoHide) SearchAutoHide = parameter.SearchAutoHide;
            if (parameter.IsShow.HasValue) Shown = parameter.IsShow.Value;
            else if (!parameter.IsSetSearchAutoHide) Shown = !Shown;
        }

        public override string ToString() => (Shown ? "shown" : "hidden") + ", auto-hide after a search " + (SearchAutoHide ? "on" : "off");
    }

    public static class SearchPipeClient
    {
        /// <summary>The pipe App serves (App.SearchViewVisibility).</summary>
        public const string DefaultPipeName = "FileSearchPipe";

        /// <summary>Connects to the pipe, applies each line and prints the state, until the pipe closes.</summary>
        public static void Main(string[] args)
        {
            var state = new SearchWindowState();
            using var pipe = new NamedPipeClientStream(".", args.Length > 0 ? args[0] : DefaultPipeName, PipeDirection.In);
            pipe.Connect();
            using var reader = new StreamReader(pipe);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                state.Apply(JsonConvert.DeserializeObject<FileSearchParameter>(line));
                Console.WriteLine(state);
            }
        }
    }
}
