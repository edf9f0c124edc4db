/*
 * Measures disc throughput by writing and then reading one large file, then many small files,
 * filled with random bytes, and times each of the four phases on its own. ExecuteTest stores the
 * settings in a field that the helpers read for the target folder, so it must set that field
 * before LargeFileTest and SmallFileTest run. Each phase appends a child TestResult tagged with
 * the matching sub-test description, and the parent result gets the overall duration. Files go
 * into CustomDiscTestPath when it is set, otherwise into TemporaryPath, and each is deleted after
 * its read phase.
 */
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;
using ZENSANIA.SystemInfoAndBenchmark.Interface;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZENSANIA.SystemInfoAndBenchmark.Tests
{
    /// <summary>
    /// The integer values of these members are stored in TestDescription, and the helpers use them
    /// to look up each phase's description.
    /// </summary>
    public enum DiscSubTests
    {
        LargeFileWrite,
        LargeFileRead,
        SmallFileWrite,
        SmallFileRead

    }

    public class DiscTest : IBenchmarkTest
    {
        /// <summary>
        /// One unit here is 128 writes of 8,192 bytes, so 250 gives 250 × 1,048,576 = 262,144,000
        /// bytes in one file.
        /// </summary>
        private int _largeFileSizeInMb = 250;
        /// <summary>
        /// 250 files of one unit each write the same total volume as the large file, so the two
        /// phases differ only in file count.
        /// </summary>
        private int _smallFilesCount = 250;
        private int _smallFileSizeInMb = 1;
        /// <summary>
        /// Set by ExecuteTest and read by the helpers for the target folder; it stays null until
        /// the first run.
        /// </summary>
        private TestSettings _testSettings;

        public string ShortName { get => "HDD"; }

        public string Description { get => "Checks the performance of the hard disc"; }

        public int ExecutionOrder { get => 2; }

        public Guid ID => Guid.Parse("558101D4-57F1-4971-A15B-4A8D6E1CAEF1");

        public string Name => "Disc Performance Test";

        /// <summary>
        /// A new list is built on every access, so lookups by Enum always see the same four
        /// entries, matched by their Enum value rather than by their position; each name is paired
        /// with its own DiscSubTests value.
        /// </summary>
        public List<TestDescription> SubTests => new List<TestDescription>()
        {
            new TestDescription("Large File Write Test", (int)DiscSubTests.LargeFileWrite, Guid.Parse("59A1DF1E-0D0E-4A1E-A3EE-2717F2CBE266")),
            new TestDescription("Large File Read Test", (int)DiscSubTests.LargeFileRead, Guid.Parse("2D6DAF40-E3C7-475F-8C7D-0E0934018326")),
            new TestDescription("Small File Read Test", (int)DiscSubTests.SmallFileRead, Guid.Parse("64D6AF91-D323-4FC7-862D-B757B8BF259C")),
            new TestDescription("Small File Write Test", (int)DiscSubTests.SmallFileWrite, Guid.Parse("DF1E5B67-CC04-42D2-89AE-BDADE5956E00")),
        };

        /// <summary>
        /// Runs the large-file phase before the small-file phase on the same result; the total
        /// Duration runs from method entry, so it also covers logging and file deletion.
        /// </summary>
        public TestResult ExecuteTest(TestSettings testSettings)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            var testResult = new TestResult();

            _testSettings = testSettings;

            var log = testSettings.OnLog;

            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting Disc Tests"));

            stopWatch.Start();
            LargeFileTest(testResult, log);

            SmallFileTest(testResult, log);

            stopWatch.Stop();

            testResult.OperationName = Name;
            testResult.Duration = stopWatch.Elapsed;

            return testResult;
        }

        /// <summary>
        /// Adds two child results, write then read, for one file named LargeFileTest.dat; the file
        /// is removed once both timings are recorded.
        /// </summary>
        private void LargeFileTest(TestResult testResult, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)DiscSubTests.LargeFileWrite);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Write Large File to Disc"));

            Stopwatch stopWatch = Stopwatch.StartNew();

            // The ?? falls back to TemporaryPath only when CustomDiscTestPath is null.
            var filePath = Path.Combine(_testSettings.CustomDiscTestPath ?? _testSettings.TemporaryPath, "LargeFileTest.dat");

            WriteFile(filePath, _largeFileSizeInMb);

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Writing Lage File ({_largeFileSizeInMb:N0}MB) To Disc",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            // Reset zeroes the elapsed time so the read measurement does not include the write.
            stopWatch.Reset();

            stopWatch.Start();
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Read Large File from Disc"));
            test = SubTests.First(x => x.Enum == (int)DiscSubTests.LargeFileRead);
            ReadFile(filePath);

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Reading Lage File ({_largeFileSizeInMb:N0}MB) From Disc",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            stopWatch.Reset();

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Writes files SmallFile0.dat to SmallFile249.dat and remembers their paths, so the read
        /// phase reads the same files in write order and the cleanup deletes them.
        /// </summary>
        private void SmallFileTest(TestResult testResult, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)DiscSubTests.SmallFileWrite);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Write Small Files to Disc"));

            Stopwatch stopWatch = Stopwatch.StartNew();
            List<string> filesToDelete = new List<string>();
            // Path building and list bookkeeping run inside the timed loop, so they count toward
            // the write time.
            for (int i = 0; i < _smallFilesCount; i++)
            {
                var filePath = Path.Combine(_testSettings.CustomDiscTestPath ?? _testSettings.TemporaryPath, $"SmallFile{i}.dat");
                WriteFile(filePath, _smallFileSizeInMb);

                filesToDelete.Add(filePath);
            }

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Writing Small Files ({_smallFilesCount}x{_smallFileSizeInMb:N0}MB) To Disc",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            stopWatch.Reset();

            stopWatch.Start();
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Read Small Files from Disc"));
            test = SubTests.First(x => x.Enum == (int)DiscSubTests.SmallFileRead);
            // Passing the method group reads each remembered file once, in write order.
            filesToDelete.ForEach(ReadFile);
            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Reading Small Files ({_smallFilesCount}x{_smallFileSizeInMb:N0}MB) From Disc",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            stopWatch.Reset();

            // Existence is checked per file, so a file that is already gone is skipped.
            filesToDelete.ForEach(x =>
            {
                if (File.Exists(x))
                {
                    File.Delete(x);
                }
            });
        }

        /// <summary>
        /// Reads one character at a time until EndOfStream, so the time includes decoding the
        /// random bytes as text; a missing file is skipped and adds no time.
        /// </summary>
        private static void ReadFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                StreamReader sr = new StreamReader(filePath);

                while (!sr.EndOfStream)
                {
                    sr.Read();
                }

                sr.Close();
            }
        }

        /// <summary>
        /// Creates the parent folder if needed and deletes any old file first, because
        /// File.OpenWrite writes from the start without truncating and would leave the tail of a
        /// longer older file in place.
        /// </summary>
        private void WriteFile(string filePath, int fileSizeInMb)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            byte[] randomData = new byte[8192]; // Create a byte array of 8KB size.
            Random random = new Random();

            using (FileStream fs = File.OpenWrite(filePath))
            {
                // 128 blocks of 8,192 bytes make 1,048,576 bytes per unit; for 250 the loop runs
                // 32,000 times.
                for (int i = 0; i < fileSizeInMb * 128; i++)
                {
                    random.NextBytes(randomData); // Fill the byte array with random values
                    fs.Write(randomData, 0, randomData.Length); // Write the random byte array to the binary file
                }
            }
        }
    }
}
