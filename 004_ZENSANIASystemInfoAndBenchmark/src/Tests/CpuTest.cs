/*
 * Measures CPU throughput with three workloads, each timed once on the calling thread and once
 * split across parallel tasks: discarded random-number draws, mixed add/remove/contains on paired
 * linked lists, and the same mix on paired sorted sets of strings. ExecuteTest runs the three
 * sub-tests in a fixed order and passes one parent TestResult down. Each sub-test appends two
 * child results tagged with its SubTests entry, and the parent's duration covers the whole run.
 * The private fields set the operation counts and the task count used by all three. Every task
 * owns its Random and collections, so no task touches another's data.
 */
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;
using ZENSANIA.SystemInfoAndBenchmark.Interface;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ZENSANIA.SystemInfoAndBenchmark.Tests
{
    public class CpuTest : IBenchmarkTest
    {
        /// <summary>
        /// Matched case-insensitively by BenchmarkHelper against SelectedTestNames, and shown first
        /// in the listed test name.
        /// </summary>
        public string ShortName => "CPU";

        public string Description => "Checks the performance of the CPU in single and multi Thread";

        public int ExecutionOrder => 1;

        /// <summary>
        /// Compared with ExecutionSelection.SelectedTests to decide whether this test runs.
        /// </summary>
        public Guid ID => Guid.Parse("343C45A0-F213-4FA8-B81E-6B89441900FC");

        public string Name => "CPU Performance Test";

        /// <summary>
        /// Built anew on every access; the sub-test methods look entries up by Enum, so each
        /// CpuSubTests value must stay unique.
        /// </summary>
        public List<TestDescription> SubTests => new List<TestDescription>()
        {
            new TestDescription("Boolean Operation Test", (int)CpuSubTests.BooleanOperationsTest, Guid.Parse("98D906B8-A367-4117-8775-9AEB63F61F90")),
            new TestDescription("List Operation Test", (int)CpuSubTests.ListOperationsTest, Guid.Parse("2B0C02A6-8F87-458D-AF71-D9A6BB2BA618")),
            new TestDescription("Tree Structure Operation Test", (int)CpuSubTests.TreestructureOperationsTest, Guid.Parse("41149B06-2D2C-4F93-9BA7-8F667FD1B56F"))
        };

        /// <summary>
        /// The three sub-tests run in this order on the same parent result. An exception in one
        /// stops the rest, and BenchmarkHelper then records the whole test as failed.
        /// </summary>
        public TestResult ExecuteTest(TestSettings testSettings)
        {
            // Start on an already running Stopwatch has no effect, so the total is measured from
            // StartNew and includes logging and all three sub-tests.
            var sw = Stopwatch.StartNew();
            var testResult = new TestResult();
            testSettings.OnLog?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting CPU Tests"));
            sw.Start();

            BooleanTest(testResult, testSettings.OnLog);
            ListTest(testResult, testSettings.OnLog);
            TreeStructureTest(testResult, testSettings.OnLog);

            sw.Stop();
            testResult.OperationName = Name;
            testResult.Duration = sw.Elapsed;

            return testResult;
        }

        private void ListTest(TestResult testResult, Action<LogEntry> log)
        {
            // First throws if no entry carries the requested Enum value, which would surface as a
            // failed test in ExecuteBenchmark.
            var subTest = SubTests.First(x => x.Enum == (int)CpuSubTests.ListOperationsTest);
            var sw = Stopwatch.StartNew();
            var random = new Random();
            // Reset stops and zeroes the timer, so the time spent creating Random is excluded and
            // measurement starts at the next Start.
            sw.Reset();
            sw.Start();

            // Both lists receive identical operations, doubling the work. LinkedList.Remove
            // deletes only the first matching node and Contains scans linearly, so each step's
            // cost grows with list length.
            var list = new LinkedList<int>();
            var list2 = new LinkedList<int>();
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting List Operations Test in Single Thread"));

            // List Operations Test
            for (var i = 0L; i < _iterationsLinkedList; i++)
            {
                // Next(0, 3) returns 0, 1 or 2, picking add, remove or contains with roughly equal
                // chance; the values drawn lie in 0 to 9,999.
                var rand = random.Next(0, 3);
                switch (rand)
                {
                    case 0:
                        //Add
                        var n = random.Next(_largestNumLinkedList);
                        list.AddLast(n);
                        list2.AddLast(n);
                        break;
                    case 1:
                        //remove
                        var n1 = random.Next(_largestNumLinkedList);
                        list.Remove(n1);
                        list2.Remove(n1);
                        break;
                    case 2:
                        //Contains
                        var n2 = random.Next(_largestNumLinkedList);
                        list.Contains(n2);
                        list2.Contains(n2);
                        break;
                    default:
                        break;
                }
            }

            sw.Stop();
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_iterationsLinkedList:N0} List Operations Single Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });

            // List Operations Test
            sw.Reset();
            sw.Start();

            var taskList = new List<Task>();
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting List Operations Test in Multi Thread"));

            // With the default 20 tasks, each performs 200,000 / 20 = 10,000 operations on values
            // 0 to 499 (10,000 / 20). Integer division drops any remainder, and _threads must be
            // non-zero.
            for (var t = 0; t < _threads; t++)
            {
                taskList.Add(Task.Factory.StartNew(() =>
                {
                    // A Random per task avoids sharing one instance across threads, since Random
                    // is not thread-safe.
                    var randomT = new Random();
                    var threadList = new LinkedList<int>();
                    var threadList2 = new LinkedList<int>();
                    for (var j = 0L; j < _iterationsLinkedList / _threads; j++)
                    {
                        var rand = randomT.Next(0, 3);
                        switch (rand)
                        {
                            case 0:
                                //Add
                                var n = randomT.Next(_largestNumLinkedList / _threads);
                                threadList.AddLast(n);
                                threadList2.AddLast(n);
                                break;
                            case 1:
                                //remove
                                var n1 = randomT.Next(_largestNumLinkedList / _threads);
                                threadList.Remove(n1);
                                threadList2.Remove(n1);
                                break;
                            case 2:
                                //Contains
                                var n2 = randomT.Next(_largestNumLinkedList / _threads);
                                threadList.Contains(n2);
                                threadList2.Contains(n2);
                                break;
                            default:
                                break;
                        }
                    }
                }));
            }

            // The stopwatch keeps running until every task finishes. Tasks are queued to the
            // thread pool, so scheduling delay is part of the measured time, and not all 20 need
            // run at once. An exception inside a task is rethrown here wrapped in an
            // AggregateException.
            Task.WaitAll(taskList.ToArray());
            sw.Stop();
            // The label still shows the full total, since the tasks together perform the same
            // count.
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_iterationsLinkedList:N0} List Operations Multi Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });
        }

        private void BooleanTest(TestResult testResult, Action<LogEntry> log)
        {
            // Each iteration draws two random numbers and discards them. The loop runs
            // _booleanTests times, 1,000,000,000 by default.
            var subTest = SubTests.First(x => x.Enum == (int)CpuSubTests.BooleanOperationsTest);
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting Bool Operations Test in Single Thread"));

            var sw = Stopwatch.StartNew();
            sw.Start();
            var random = new Random();

            // Boolean Test
            for (var i = 0L; i < _booleanTests; i++)
            {
                random.Next();
                random.Next();
            }

            sw.Stop();
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_booleanTests:N0} Boolean Operations Single Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });

            // Boolean Test
            sw.Reset();
            sw.Start();

            var taskList = new List<Task>();
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting Bool Operations Test in Multi Thread"));

            for (var t = 0; t < _threads; t++)
            {
                taskList.Add(Task.Factory.StartNew(() =>
                {
                    var randomT = new Random();
                    // Each task runs 1,000,000,000 / 20 = 50,000,000 iterations, so the tasks
                    // together match the single-thread count.
                    var booleanTests = _booleanTests / _threads;
                    for (var i = 0L; i < booleanTests; i++)
                    {
                        randomT.Next();
                        randomT.Next();
                    }
                }));
            }

            Task.WaitAll(taskList.ToArray());
            sw.Stop();
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_booleanTests:N0} Boolean Operations Multi Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });
        }

        private void TreeStructureTest(TestResult testResult, Action<LogEntry> log)
        {
            var subTest = SubTests.First(x => x.Enum == (int)CpuSubTests.TreestructureOperationsTest);
            var sw = Stopwatch.StartNew();
            sw.Start();
            var random = new Random();

            // Red & Black Tree
            var set = new SortedSet<string>();
            var set2 = new SortedSet<string>();
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting Tree Structure Operations Test in Single Thread"));

            // Strings of random non-negative ints are ordered by the default string comparer, not
            // numerically. Each add inserts a different random string into each set. Remove and
            // contains test one string drawn from the full int range, so they rarely find a match,
            // and the sets grow to roughly a third of 1,000,000 entries each.
            for (var i = 0L; i < _treeOperations; i++)
            {
                var rand = random.Next(0, 3);
                switch (rand)
                {
                    case 0:
                        //Add
                        random.Next().ToString();
                        set.Add(random.Next().ToString());
                        set2.Add(random.Next().ToString());
                        break;
                    case 1:
                        //Remove
                        var s = random.Next().ToString();
                        set.Remove(s);
                        set2.Remove(s);
                        break;
                    case 2:
                        //Contains
                        var s2 = random.Next().ToString();
                        set.Contains(s2);
                        set2.Contains(s2);
                        break;
                    default:
                        break;
                }
            }
            // Dropping the references makes the single-thread sets unreachable before the
            // multi-thread phase allocates its own.
            set2 = null;
            set = null;

            sw.Stop();
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_treeOperations:N0} Tree Structure Operations Single Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });

            // Red & Black Tree
            sw.Reset();
            sw.Start();

            var taskList = new List<Task>();
            log?.Invoke(new LogEntry(LogEntry.LogType.Trace, $"Starting Tree Structure Operations Test in Multi Thread"));

            for (var t = 0; t < _threads; t++)
            {
                taskList.Add(Task.Factory.StartNew(() =>
                {
                    var randomT = new Random();
                    var threadSet = new SortedSet<string>();
                    var threadSet2 = new SortedSet<string>();
                    // Each task performs 1,000,000 / 20 = 50,000 operations on its own pair of
                    // sets.
                    for (var j = 0L; j < _treeOperations / _threads; j++)
                    {
                        var rand = randomT.Next(0, 3);
                        switch (rand)
                        {
                            case 0:
                                //Add
                                randomT.Next().ToString();
                                threadSet.Add(randomT.Next().ToString());
                                threadSet2.Add(randomT.Next().ToString());
                                break;
                            case 1:
                                //Remove
                                var s = randomT.Next().ToString();
                                threadSet.Remove(s);
                                threadSet2.Remove(s);
                                break;
                            case 2:
                                //Contains
                                var s2 = randomT.Next().ToString();
                                threadSet.Contains(s2);
                                threadSet2.Contains(s2);
                                break;
                            default:
                                break;
                        }
                    }

                    // Clears the task's references so its sets become unreachable once the task
                    // ends.
                    threadSet2 = null;
                    threadSet = null;
                }));
            }

            Task.WaitAll(taskList.ToArray());
            sw.Stop();
            // GC.Collect runs after sw.Stop, so reclaiming the sets from both phases is not part
            // of any measured duration.
            GC.Collect();
            testResult.TestResults.Add(new TestResult
            {
                ID = subTest.ID,
                SubTestDescription = subTest,
                OperationName = $"{_treeOperations:N0} Tree Structure Operations Multi Thread",
                GroupName = Name,
                Duration = sw.Elapsed
            });
        }

        /// <summary>
        /// Iteration count of the random-draw loop; each task gets this divided by _threads.
        /// </summary>
        private long _booleanTests = 1000000000;
        /// <summary>
        /// Operations per list phase; each multi-thread task gets this divided by _threads.
        /// </summary>
        private long _iterationsLinkedList = 200000;
        /// <summary>
        /// Operations per sorted-set phase, split across tasks the same way.
        /// </summary>
        private long _treeOperations = 1000000;
        /// <summary>
        /// Exclusive upper bound for list values; tasks use it divided by _threads, 500 by default.
        /// </summary>
        private int _largestNumLinkedList = 10000;
        /// <summary>
        /// Number of tasks in every multi-thread phase and the divisor for all per-task counts, so
        /// it must be non-zero.
        /// </summary>
        private int _threads = 20;
    }
}
