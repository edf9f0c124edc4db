/*
 * Runs the benchmark console through the dotnet host as a child process and returns what it
 * printed on both streams. The repository's stubs folder goes ahead of the inherited PATH, and
 * TMPDIR is set to the caller's path. The repository root is found by walking up from the test
 * binaries.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Starts the benchmark console as its users do, with stubs/ on PATH, and returns what it
    /// printed.
    /// </summary>
    internal static class ProgramRun
    {
        public static string Run(string workingDirectory, string tempPath, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The console assembly is expected beside the test binaries, so it is given to dotnet
            // as the first argument, and the caller's arguments follow in order.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BenchmarksConsole.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            start.Environment["PATH"] = StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.Environment["TMPDIR"] = tempPath;
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end, so a child that fills one pipe cannot block while the other is being read.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // All standard output comes first, then all standard error, so the two streams are
                // not interleaved in the order they were printed.
                return output + error.Result;
            }
        }

        private static string StubsFolder => Path.Combine(RepositoryFolder, "stubs");

        public static string RepositoryFolder
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                // Moves up one parent per pass until a folder has stubs/explorer.exe below it; the
                // nearest such folder upward wins.
                while (!File.Exists(Path.Combine(folder.FullName, "stubs", "explorer.exe")))
                {
                    folder = folder.Parent;
                }

                return folder.FullName;
            }
        }
    }
}
