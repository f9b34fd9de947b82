using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SuperDesktop.Tests
{
    public class FileSearchExitHelperTests
    {
        private static int Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FileSearchExitHelper.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        [Fact]
        public void MissingArgumentGivesInvalidArguments()
        {
            Assert.Equal(2, Run());
        }

        [Fact]
        public void PathThatDoesNotExistGivesSuccess()
        {
            Assert.Equal(0, Run(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "FileSearch.exe")));
        }

        [Fact]
        public void ExistingFileThatNoProcessRunsGivesSuccess()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllText(path, "");
            try
            {
                Assert.Equal(0, Run(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
