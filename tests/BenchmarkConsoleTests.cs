/*
 * Exercises the benchmark console program from end to end. Most tests start it through
 * ProgramRun.Run, passing one new temporary folder as both folder arguments along with
 * command-line options, then check the printed text and the files left behind. The options covered
 * are -l, -n, -t with a short name, -d for the disc test folder, -p for an output folder, an
 * unknown option and --help. One test calls BenchmarkHelper directly instead and picks the disc
 * test by its ID. The Header banner counts as the sign that a benchmark run started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SerializeHelper;
using SerializeHelper.Model;
using Xunit;
using ZENSANIA.SystemInfoAndBenchmark;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using ZENSANIA.SystemInfoAndBenchmark.Tests;
using ZensaniaDataTransfer.DTO.Benchmark;

namespace Tests
{
    public class BenchmarkConsoleTests
    {
        /// <summary>
        /// The tests check that this banner is missing to show that listing, a bad option or help
        /// ran no benchmark.
        /// </summary>
        private const string Header = "ZENSANIA Performance Benchmark";

        [Fact]
        public void ListPrintsTheThreeTestsAndRunsNone()
        {
            var folder = TempFolder.Create();
            var output = ProgramRun.Run(folder, folder, "-l");

            Assert.Contains("- CPU (CPU Performance Test)", output);
            Assert.Contains("- HDD (Disc Performance Test)", output);
            Assert.Contains("- SQL (SQL Performance Test)", output);
            Assert.DoesNotContain(Header, output);
        }

        [Fact]
        public void CpuRunPrintsSixTimingsAndWritesNothingWithN()
        {
            var folder = TempFolder.Create();
            var output = ProgramRun.Run(folder, folder, "-n", "-t", "CPU");

            var result = output.Substring(output.IndexOf("--- RESULT ---", StringComparison.Ordinal));
            Assert.StartsWith("CPU Performance Test: ", result.Split('\n')[1]);
            // The six timing lines are the three operation kinds (Boolean, List and Tree
            // Structure), each timed once single-threaded and once multi-threaded.
            var timings = result.Split('\n').Where(x => x.StartsWith("  - ")).ToList();
            Assert.Equal(6, timings.Count);
            foreach (var name in new[] { "Boolean", "List", "Tree Structure" })
            {
                Assert.Contains(timings, x => x.Contains($"{name} Operations Single Thread: 00:"));
                Assert.Contains(timings, x => x.Contains($"{name} Operations Multi Thread: 00:"));
            }

            Assert.DoesNotContain("Disc Performance Test", output);
            // With -n the run leaves its folder empty, so no result or log file is written
            // anywhere under it.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void SelectionByIdRunsOnlyTheDiscTestWithItsNamedSubTestsAndRemovesItsFiles()
        {
            var discFolder = TempFolder.Create();
            var disc = BenchmarkHelper.GetPossibleTests().Single(x => x.ShortName == "HDD");
            // The short names are sorted before the comparison, so the order GetPossibleTests
            // returns them in does not matter.
            Assert.Equal(new[] { "CPU", "HDD", "SQL" }, BenchmarkHelper.GetPossibleTests().Select(x => x.ShortName).OrderBy(x => x));

            // The selection holds only the disc test's Guid, so no other test runs;
            // CustomDiscTestPath points the test's scratch files at discFolder.
            var result = BenchmarkHelper.ExecuteBenchmark(new TestSettings { CustomDiscTestPath = discFolder }, new ExecutionSelection { SelectedTests = new List<Guid> { disc.ID } });

            var test = Assert.Single(result.TestResult);
            Assert.Equal("Disc Performance Test", test.OperationName);
            Assert.Equal(new[] { "Large File Write Test", "Large File Read Test", "Small File Write Test", "Small File Read Test" }, test.TestResults.Select(x => x.SubTestDescription.Name));
            Assert.Equal(new[] { DiscSubTests.LargeFileWrite, DiscSubTests.LargeFileRead, DiscSubTests.SmallFileWrite, DiscSubTests.SmallFileRead }, test.TestResults.Select(x => (DiscSubTests)x.SubTestDescription.Enum));
            Assert.StartsWith("Writing Lage File", test.TestResults[0].OperationName);
            Assert.StartsWith("Reading Small Files", test.TestResults[3].OperationName);
            Assert.All(test.TestResults, x => Assert.True(x.Duration > TimeSpan.Zero));
            Assert.True(result.OperationResult.Successful);
            // No .dat file may be left in discFolder once the test has finished.
            Assert.Empty(Directory.GetFiles(discFolder, "*.dat"));
        }

        [Fact]
        public void ResultFilesGoToResultsWithEveryDurationAndTheConsoleText()
        {
            var folder = TempFolder.Create();
            var discFolder = TempFolder.Create();
            // The short name is given as "hdd" in lower case, and the assertions below expect the
            // disc test to run.
            var output = ProgramRun.Run(folder, folder, "-t", "hdd", "-d", discFolder);

            var results = Path.Combine(folder, "Results");
            var xml = Assert.Single(Directory.GetFiles(results, "ZENSANIA-BenchmarkResult-*.xml"));
            // The log is expected next to the XML result, with the same name and a .log extension.
            var log = Path.ChangeExtension(xml, ".log");
            var saved = new Deserializer().OpenFromXml<BenchmarkResult>(results, out SerializeHelperReturnParameter ret, null, Path.GetFileName(xml));

            Assert.True(ret.Successful);
            var test = Assert.Single(saved.TestResult);
            Assert.Equal(4, test.TestResults.Count);
            // Each of the four sub-results, and the test itself, must appear in the console output
            // as "name: duration".
            Assert.All(test.TestResults.Append(test), x => Assert.Contains($"{x.OperationName}: {x.Duration}", output));
            // The log's whole text, followed by a newline, must appear in the console output.
            Assert.Contains(File.ReadAllText(log) + "\n", output);
            Assert.StartsWith("----------------- RESULT ------------------\nDisc Performance Test: ", File.ReadAllText(log));
            Assert.Contains("(stand-in for Windows Explorer) opens: " + results, output);
            Assert.Empty(Directory.GetFiles(discFolder, "*.dat"));
        }

        [Fact]
        public void UnwritableOutputFolderFallsBackToTheTempPath()
        {
            var folder = TempFolder.Create();
            // This plain file sits where the -p path needs a folder, so the output folder
            // "file/out" cannot be created.
            File.WriteAllText(Path.Combine(folder, "file"), "");
            var output = ProgramRun.Run(folder, folder, "-t", "sql", "-p", Path.Combine(folder, "file", "out"));

            var fallback = Path.Combine(folder, "ZensaniaPerformanceBenchmark");
            Assert.Single(Directory.GetFiles(fallback, "ZENSANIA-BenchmarkResult-*.xml"));
            // With no SQL connection configured, the SQL test still runs to the end and only logs
            // that it skipped its tests.
            Assert.Contains("Skipping SQL Tests, no connection was configured", File.ReadAllText(Assert.Single(Directory.GetFiles(fallback, "*.log"))));
            Assert.Contains("(stand-in for Windows Explorer) opens: " + fallback, output);
        }

        [Fact]
        public void WrongOptionOrHelpRunsNoTest()
        {
            var folder = TempFolder.Create();

            var wrong = ProgramRun.Run(folder, folder, "-x");
            Assert.Contains("UnknownOptionError", wrong);
            Assert.DoesNotContain(Header, wrong);

            var help = ProgramRun.Run(folder, folder, "--help");
            Assert.Contains("List all available tests", help);
            // Help prints its usage text but not the HelpRequestedError name that an unknown
            // option shows.
            Assert.DoesNotContain("HelpRequestedError", help);
            Assert.DoesNotContain(Header, help);
            // Neither a bad option nor help writes any file.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }
    }
}
