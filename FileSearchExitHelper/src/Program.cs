/*
 * Closes every running process whose executable image is the path given as the first argument, and
 * reports the outcome as an exit code. Main normalizes the argument and lists candidate processes
 * by file name. TryCloseMatchedProcess compares each candidate's full image path, read by
 * TryGetProcessPath, with IsSamePath, and only then closes its main window or kills it. Exit code
 * 0 means every match exited or there was nothing to close, 1 means at least one match did not
 * exit, and 2 means the argument was missing or could not be resolved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FileSearchExitHelper
{
    internal static class Program
    {
        private const int Success = 0;
        private const int CloseFailed = 1;
        private const int InvalidArguments = 2;
        /// <summary>
        /// Access right passed to OpenProcess; it is enough for QueryFullProcessImageName.
        /// </summary>
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int desiredAccess, bool inheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr process, int flags, StringBuilder exeName, ref int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private static int Main(string[] args)
        {
            if (args == null || args.Length == 0 || string.IsNullOrWhiteSpace(args[0]))
            {
                Console.WriteLine("Missing FileSearch.exe path.");
                return InvalidArguments;
            }

            string targetPath;
            try
            {
                targetPath = NormalizePath(args[0]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Invalid FileSearch.exe path: " + ex.Message);
                return InvalidArguments;
            }

            // A missing target file returns Success rather than an error code.
            if (!File.Exists(targetPath))
            {
                Console.WriteLine("FileSearch.exe not found: " + targetPath);
                return Success;
            }

            bool failed = false;
            // Lookup is by name only, e.g. "C:\Tools\FileSearch.exe" yields "FileSearch", so
            // same-named processes from other folders are returned too and are filtered by full
            // path afterwards.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(targetPath));
            foreach (Process process in processes)
            {
                // Each Process is disposed after its check, and a failure on one is recorded
                // without stopping the loop.
                using (process)
                {
                    if (!TryCloseMatchedProcess(process, targetPath))
                    {
                        failed = true;
                    }
                }
            }

            return failed ? CloseFailed : Success;
        }

        private static bool TryCloseMatchedProcess(Process process, string targetPath)
        {
            string processPath = TryGetProcessPath(process);
            // Processes that are elsewhere or whose path could not be read return true, so they
            // never count as failures.
            if (!IsSamePath(processPath, targetPath))
            {
                return true;
            }

            try
            {
                if (process.HasExited)
                {
                    return true;
                }

                Console.WriteLine("Closing FileSearch.exe, pid=" + process.Id);
                // A graceful close is tried only when there is a main window, with a 3-second
                // wait, before falling through to Kill with a 5-second wait.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    process.CloseMainWindow();
                    if (process.WaitForExit(3000))
                    {
                        Console.WriteLine("FileSearch.exe closed, pid=" + process.Id);
                        return true;
                    }
                }

                process.Kill();
                if (process.WaitForExit(5000))
                {
                    Console.WriteLine("FileSearch.exe killed, pid=" + process.Id);
                    return true;
                }

                Console.WriteLine("FileSearch.exe did not exit, pid=" + process.Id);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, for example access denied on Kill, counts as a failure for this
                // process.
                Console.WriteLine("Failed to close FileSearch.exe, pid=" + process.Id + ", " + ex.Message);
                return false;
            }
        }

        private static string TryGetProcessPath(Process process)
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                handle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
                if (handle != IntPtr.Zero)
                {
                    // Buffer capacity in characters; size is passed by reference and is updated to
                    // the length actually written.
                    int size = 32767;
                    StringBuilder builder = new StringBuilder(size);
                    if (QueryFullProcessImageName(handle, 0, builder, ref size))
                    {
                        return NormalizePath(builder.ToString());
                    }
                }

                // Fallback when OpenProcess or the query fails; MainModule can throw for an
                // inaccessible or exited process, and those cases end in the catches below.
                return NormalizePath(process.MainModule.FileName);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // An empty path makes IsSamePath return false, so the process is skipped.
                return string.Empty;
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // Runs on every path, including the early return with the queried name, so the
                // handle is never left open.
                if (handle != IntPtr.Zero)
                {
                    CloseHandle(handle);
                }
            }
        }

        private static bool IsSamePath(string left, string right)
        {
            // A blank path is rejected here because NormalizePath would throw on it.
            if (string.IsNullOrWhiteSpace(left))
            {
                return false;
            }

            return string.Equals(NormalizePath(left), NormalizePath(right), StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizePath(string path)
        {
            // Relative parts are resolved against the current directory, and trailing separators
            // are trimmed so "C:\dir\" and "C:\dir" compare equal under the case-insensitive
            // comparison.
            string fullPath = Path.GetFullPath(path);
            return fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
