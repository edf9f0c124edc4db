/*
 * Finds every loaded non-interface type implementing IBenchmarkTest by reflection and creates each
 * one through its parameterless constructor. It then either runs the instance or reads its
 * descriptive properties. ExecuteBenchmark filters instances by an optional selection and collects
 * one TestResult per test. It turns a thrown exception into a failed result, then folds all
 * failures into one aggregate OperationResult. GetPossibleTests and GetPossibleTestNames use the
 * same discovery to list what can be selected.
 */
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;
using ZENSANIA.SystemInfoAndBenchmark.Interface;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZENSANIA.SystemInfoAndBenchmark
{
    public static class BenchmarkHelper
    {
        public static BenchmarkResult ExecuteBenchmark(TestSettings testSettings, ExecutionSelection selection = null)
        {
            var type = typeof(IBenchmarkTest);
            var benchmarkResult = new BenchmarkResult();

            // Scans all assemblies loaded in the current AppDomain. Tests run in the order this
            // enumeration yields, and ExecutionOrder is not consulted here.
            var clazzes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => type.IsAssignableFrom(p) && !p.IsInterface)
                .ToList();

            foreach (var clazz in clazzes)
            {
                var bm = Activator.CreateInstance(clazz) as IBenchmarkTest;
                if (bm != null)
                {
                    // A null selection or empty lists run everything. When both lists have
                    // entries, a test must match the ID list and also, case-insensitively, the
                    // short-name list, so "cpu" selects CpuTest.
                    if (selection?.SelectedTests?.Any() == true && !(selection?.SelectedTests?.Contains(bm.ID) == true)) continue;
                    if (selection?.SelectedTestNames?.Any() == true && !(selection?.SelectedTestNames?.Select(x => x.ToLowerInvariant())
                        .Contains(bm.ShortName.ToLowerInvariant()) == true)) continue;

                    try
                    {
                        var t = bm?.ExecuteTest(testSettings);
                        // Every test returns a result, also after a failed SQL step, so the later
                        // filter on OperationResult sees no null entry.
                        benchmarkResult.TestResult.Add(t);
                    }
                    catch (Exception ex)
                    {
                        // An exception from ExecuteTest becomes a failed TestResult with zero
                        // duration, so the loop goes on to the next test. This includes an
                        // AggregateException rethrown by a test's Task.WaitAll.
                        var text = $"Error testing {bm.Name} ({ex.Message})";
                        testSettings.OnLog?.Invoke(new LogEntry(LogEntry.LogType.Error, $"{text}\n{ex.StackTrace}"));
                        benchmarkResult.TestResult.Add(new TestResult()
                        {
                            GroupName = bm.Name,
                            Duration = TimeSpan.Zero,
                            OperationName = text,
                            OperationResult = new OperationResult(ex, false)
                        });
                    }
                }
            }

            // With no failures, the OperationResult keeps whatever the BenchmarkResult was
            // constructed with. Otherwise each failure contributes its OperationName, a colon and
            // newline, and its OperationResult's string form, and these are joined by newlines.
            var oresults = benchmarkResult.TestResult.Where(x => !x.OperationResult.Successful).ToList();
            if (oresults.Any())
            {
                benchmarkResult.OperationResult = new OperationResult()
                {
                    Successful = false,
                    ShortMessage = "Test finished with errors",
                    DetailedMessage = $"Errors in Test(s):\n{string.Join("\n", oresults.Select(x => string.Format("{0}:\n{1}", x.OperationName, x.OperationResult)).ToList())}"
                };
            }

            return benchmarkResult;
        }

        public static List<string> GetPossibleTestNames()
        {
            // For CpuTest this yields "CPU (CPU Performance Test)".
            return GetPossibleTests().Select(x => $"{x.ShortName} ({x.Name})").ToList();
        }

        /// <summary>
        /// Instantiates each test only to copy its metadata, so constructors and field initialisers
        /// run but no test executes.
        /// </summary>
        public static List<TestDescription> GetPossibleTests()
        {
            var type = typeof(IBenchmarkTest);
            var clazzes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => type.IsAssignableFrom(p) && !p.IsInterface)
                .ToList();

            var list = new List<TestDescription>();

            foreach (var clazz in clazzes)
            {
                var bm = Activator.CreateInstance(clazz) as IBenchmarkTest;
                if (bm != null)
                {
                    list.Add(new TestDescription()
                    {
                        Name = bm.Name,
                        Description = bm.Description,
                        ID = bm.ID,
                        ShortName = bm.ShortName
                    });
                }
            }

            return list;
        }

    }
}
