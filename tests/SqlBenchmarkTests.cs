using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SerializeHelper;
using SqlServerStandIn;
using Xunit;
using ZENSANIA.SystemInfoAndBenchmark;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Launcher;

namespace Tests
{
    public class SqlBenchmarkTests
    {
        [Fact]
        public void SqlTestRunsItsFourStepsAgainstTheStandIn()
        {
            using (var server = new TdsServer(0))
            {
                server.Start();
                var result = RunSqlTest(server.Port, null);

                var test = Assert.Single(result.TestResult);
                Assert.Equal("SQL Performance Test", test.OperationName);
                Assert.Equal(new[] { "SmallDataInsert", "SmallDataRead", "LargeDataInsert", "LargeDataRead" }, test.TestResults.Select(x => x.SubTestDescription.Name));
                Assert.All(test.TestResults, x => Assert.True(x.Duration > System.TimeSpan.Zero));
                Assert.True(result.OperationResult.Successful);
            }
        }

        [Fact]
        public void FailedStepEndsTheRunWithItsError()
        {
            using (var server = new TdsServer(0))
            {
                server.Start();
                // Disposing the server when the log reaches the small-insert step makes that step
                // fail, so the run ends with one failed test whose message is included in the
                // run's detailed message.
                var result = RunSqlTest(server.Port, "Starting to Insert Small Data", server.Dispose);

                var test = Assert.Single(result.TestResult);
                Assert.Equal("SQL Performance Test", test.OperationName);
                Assert.False(test.OperationResult.Successful);
                Assert.Equal("Test finished with errors", result.OperationResult.ShortMessage);
                Assert.Contains(test.OperationResult.ShortMessage, result.OperationResult.DetailedMessage);
            }
        }

        [Fact]
        public void ServerNotThereGivesTheErrorEntryAndTheRunEnds()
        {
            // Binding port 0 and stopping at once yields a port that was just free, so the
            // connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var result = RunSqlTest(port, null);

            var test = Assert.Single(result.TestResult);
            // When the test cannot run at all, its single entry gets an error name that begins
            // this way.
            Assert.StartsWith("Error testing SQL Performance Test (", test.OperationName);
            Assert.False(test.OperationResult.Successful);
            Assert.Equal("Test finished with errors", result.OperationResult.ShortMessage);
        }

        /// <summary>
        /// Runs the SQL test on the shipped Connection.xml, pointed at the given port; onStep runs
        /// when the log shows the step named.
        /// </summary>
        private static BenchmarkResult RunSqlTest(int port, string step, System.Action onStep = null)
        {
            var connection = new Deserializer().OpenFromXml<ConnectionFavourite>(Path.Combine(ProgramRun.RepositoryFolder, "002_BenchmarksConsole"), "Connection.xml", out _);
            // Keeps the host before the first comma and appends the new port in host,port form, so
            // any port stored in the file is replaced.
            connection.SqlServer.Server = connection.SqlServer.Server.Split(',')[0] + "," + port;
            var settings = new TestSettings
            {
                SqlConnection = connection,
                OnLog = x =>
                {
                    // Messages are compared exactly, so onStep runs only for the log line equal to
                    // step.
                    if (x.Message == step)
                    {
                        onStep();
                    }
                }
            };
            // Only tests selected by the name sql run, which is why each result holds a single
            // entry.
            return BenchmarkHelper.ExecuteBenchmark(settings, new ExecutionSelection { SelectedTestNames = new List<string> { "sql" } });
        }
    }
}
