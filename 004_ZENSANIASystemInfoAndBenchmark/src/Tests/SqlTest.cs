/*
 * Benchmarks a SQL Server connection by timing row inserts and single-row lookups against a local
 * temporary table, first with many small strings and then with a few large ones. ExecuteTest opens
 * one connection, creates the table, and runs the four phases in a fixed order on that connection,
 * because a # table exists only for the session that created it. Each phase appends a child
 * TestResult, and the first failing step ends the run through CleanupAndReturn. Every statement
 * goes through ExecuteSqlQuery, which turns exceptions into an OperationResult instead of
 * throwing.
 */
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;
using ZENSANIA.SystemInfoAndBenchmark.Interface;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace ZENSANIA.SystemInfoAndBenchmark.Tests
{
    /// <summary>
    /// The integer values tag the sub-test descriptions that each phase looks up by Enum.
    /// </summary>
    public enum SqlSubTests
    {
        SmallDataInsert,
        SmallDataRead,
        LargeDataInsert,
        LargeDataRead
    }

    public class SqlTest : IBenchmarkTest
    {
        /// <summary>
        /// The leading # makes this a local temporary table in SQL Server, visible only to the
        /// session that creates it.
        /// </summary>
        private string _tempTableName => $"#ZENSANIABenchmarkTempTable";

        /// <summary>
        /// Small phase: 5,000 rows whose Data values are strings of 1,000 characters.
        /// </summary>
        private int _smallDataSizeByte => 1000;
        private int _smallDataCount => 5000;

        /// <summary>
        /// Large phase: 100 rows whose Data values are strings of 1,000,000 characters.
        /// </summary>
        private int _largeDataSizeByte => 1000000;
        private int _largeDataCount => 100;

        public string ShortName { get => "SQL"; }

        public string Description { get => "Checks the performance of the SQL Server"; }

        /// <summary>
        /// TestType.SqlTest is the enum's second member, so this evaluates to 1.
        /// </summary>
        public int ExecutionOrder { get => (int)TestType.SqlTest; }

        public Guid ID => Guid.Parse("572B8DA8-AB20-4D9C-AC94-6460BF9D1FA9");

        public string Name => "SQL Performance Test";

        /// <summary>
        /// Built anew on every access; the phases find their entry by Enum with First, which throws
        /// if an enum value has no entry here.
        /// </summary>
        public List<TestDescription> SubTests => new List<TestDescription>()
        {
            new TestDescription("SmallDataInsert", (int)SqlSubTests.SmallDataInsert, Guid.Parse("4B9A6444-98E7-48C8-8F51-F56B848A014E")),
            new TestDescription("SmallDataRead", (int)SqlSubTests.SmallDataRead, Guid.Parse("989C54D5-05CC-4DFD-87A1-FB9C8F978014")),
            new TestDescription("LargeDataInsert", (int)SqlSubTests.LargeDataInsert, Guid.Parse("B709A83B-8312-428D-96E7-5958D950CCB4")),
            new TestDescription("LargeDataRead", (int)SqlSubTests.LargeDataRead, Guid.Parse("322F7D18-A57D-4A9A-B44C-A9FF6390F952"))
        };

        /// <summary>
        /// Returns a result with no timings when no connection is set, and the result of
        /// CleanupAndReturn, carrying the step's failed OperationResult, whenever a step fails.
        /// </summary>
        public TestResult ExecuteTest(TestSettings testSettings)
        {
            // The total Duration is measured from here, so it also covers opening the connection
            // and creating the temp table.
            Stopwatch stopWatch = Stopwatch.StartNew();
            var testResult = new TestResult();

            var log = testSettings.OnLog;

            // Without a connection the result carries only an OperationName: it has no Duration
            // and no child results.
            if (testSettings.SqlConnection is null)
            {
                log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Skipping SQL Tests, no connection was configured"));
                return new TestResult()
                {
                    OperationName = "Skipping SQL Tests, no connection was configured"
                };
            }

            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting SQL Tests with Server " + (testSettings.SqlConnection?.SqlServer?.ServerName ?? testSettings.SqlConnection?.SqlServer?.Server) + " on DB " + testSettings.SqlConnection?.Database?.DatabaseName + " "));

            var sqlConnection = new SqlConnection(testSettings.SqlConnection?.GetConnectionString());
            // The same open connection is passed to every step, so the temp table created next
            // stays visible to all phases.
            sqlConnection.Open();

            stopWatch.Start();
            var operationResult = CreateTempTable(testSettings, sqlConnection, log);
            if (!operationResult.Successful)
            {
                return CleanupAndReturn(operationResult, sqlConnection, log);
            }

            // Each insert phase empties the table first, so each read phase sees only the rows of
            // the insert just before it.
            operationResult = SmallDataInsert(testResult, testSettings, sqlConnection, log);
            if (!operationResult.Successful)
            {
                return CleanupAndReturn(operationResult, sqlConnection, log);
            }

            operationResult = this.SmallDataRead(testResult, testSettings, sqlConnection, log);
            if (!operationResult.Successful)
            {
                return CleanupAndReturn(operationResult, sqlConnection, log);
            }

            operationResult = this.LargeDataInsert(testResult, testSettings, sqlConnection, log);
            if (!operationResult.Successful)
            {
                return CleanupAndReturn(operationResult, sqlConnection, log);
            }

            operationResult = this.LargeDataRead(testResult, testSettings, sqlConnection, log);
            if (!operationResult.Successful)
            {
                return CleanupAndReturn(operationResult, sqlConnection, log);
            }

            // Empties the table after the last phase and before the connection is closed.
            ExecuteSqlQuery(sqlConnection, $"DELETE FROM {_tempTableName}");

            stopWatch.Stop();

            testResult.OperationName = Name;
            testResult.Duration = stopWatch.Elapsed;
            sqlConnection.Close();
            GC.Collect(); //force clean up of sql pools
            return testResult;
        }

        /// <summary>
        /// Inserts 5,000 rows with IDs 0 to 4,999, one command each, picking Data at random from
        /// 1,000 pre-built strings; the result of the first failing insert is returned unchanged,
        /// and no child result is recorded.
        /// </summary>
        private OperationResult SmallDataInsert(TestResult testResult, TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)SqlSubTests.SmallDataInsert);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Insert Small Data"));
            Random random = new Random();

            // Clears rows from any earlier run so that ID values stay unique within this phase.
            ExecuteSqlQuery(sqlConnection, $"DELETE FROM {_tempTableName}");

            List<string> testStrings = GenerateTestStrings(_smallDataSizeByte, 1000); //data generation should not take part of test

            Stopwatch stopWatch = Stopwatch.StartNew();
            for (int i = 0; i < _smallDataCount; i++)
            {
                // Values travel as parameters, while the table name is spliced into the text
                // because SQL parameters cannot name a table.
                var script = $"INSERT INTO {_tempTableName} (ID, Data) VALUES (@id, @data);";
                var parameters = new Dictionary<string, object>
                {
                    { "@id", i },
                    { "@data", testStrings[random.Next(testStrings.Count)] }
                };
                OperationResult res = ExecuteSqlQuery(sqlConnection, script, "Inserting Small Data", parameters);
                if (!res.Successful)
                {
                    return res;
                }
            }

            stopWatch.Stop();

            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Inserting small data ({_smallDataCount} x {_smallDataSizeByte:N0} Byte)",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            return new OperationResult();
        }

        /// <summary>
        /// Runs 5,000 single-row lookups; random.Next(5000) yields 0 to 4,999, so every requested
        /// ID was inserted, though IDs can repeat and some may never be read.
        /// </summary>
        private OperationResult SmallDataRead(TestResult testResult, TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)SqlSubTests.SmallDataRead);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Read Small Data"));
            Random random = new Random();

            Stopwatch stopWatch = Stopwatch.StartNew();
            for (int i = 0; i < _smallDataCount; i++)
            {
                var script = $"SELECT * FROM {_tempTableName} where ID = @id";
                var parameters = new Dictionary<string, object> { { "@id", random.Next(_smallDataCount) } };
                // ExecuteSqlQuery appends only the first column of each row, here the ID, to its
                // message.
                OperationResult res = ExecuteSqlQuery(sqlConnection, script, "Reading Small Data", parameters);
                if (!res.Successful)
                {
                    return res;
                }
            }

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Reading small data ({_smallDataCount} x {_smallDataSizeByte:N0} Byte)",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            return new OperationResult();
        }

        /// <summary>
        /// Follows the same pattern as the small insert, with 100 rows, IDs 0 to 99, and Data drawn
        /// from 10 strings of 1,000,000 characters.
        /// </summary>
        private OperationResult LargeDataInsert(TestResult testResult, TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)SqlSubTests.LargeDataInsert);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, "Starting to Insert Large Data"));
            Random random = new Random();

            ExecuteSqlQuery(sqlConnection, $"DELETE FROM {_tempTableName}");

            List<string> testStrings = GenerateTestStrings(_largeDataSizeByte, 10); //data generation should not take part of test

            Stopwatch stopWatch = Stopwatch.StartNew();
            for (int i = 0; i < _largeDataCount; i++)
            {
                var script = $"INSERT INTO {_tempTableName} (ID, Data) VALUES (@id, @data);";
                var parameters = new Dictionary<string, object>
                {
                    { "@id", i },
                    { "@data", testStrings[random.Next(testStrings.Count)] }
                };
                OperationResult res = ExecuteSqlQuery(sqlConnection, script, "Inserting Large Data", parameters);
                if (!res.Successful)
                {
                    return res;
                }
            }

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Inserting large data ({_largeDataCount} x {_largeDataSizeByte:N0} Byte)",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            return new OperationResult();
        }

        /// <summary>
        /// Runs 100 lookups with IDs from random.Next(100), that is 0 to 99, all within the rows
        /// LargeDataInsert wrote.
        /// </summary>
        private OperationResult LargeDataRead(TestResult testResult, TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var test = SubTests.First(x => x.Enum == (int)SqlSubTests.LargeDataRead);
            log?.Invoke(new LogEntry(LogEntry.LogType.INFO, $"Starting to Read Large Data"));
            Random random = new Random();

            Stopwatch stopWatch = Stopwatch.StartNew();
            for (int i = 0; i < _largeDataCount; i++)
            {
                var script = $"SELECT * FROM {_tempTableName} where ID = @id";
                var parameters = new Dictionary<string, object> { { "@id", random.Next(_largeDataCount) } };
                OperationResult res = ExecuteSqlQuery(sqlConnection, script, "Reading Large Data", parameters);
                if (!res.Successful)
                {
                    return res;
                }
            }

            stopWatch.Stop();
            testResult.TestResults.Add(new TestResult()
            {
                ID = test.ID,
                SubTestDescription = test,
                OperationName = $"Reading large data ({_largeDataCount} x {_largeDataSizeByte:N0} Byte)",
                GroupName = Name,
                Duration = stopWatch.Elapsed
            });
            return new OperationResult();
        }

        /// <summary>
        /// Builds records strings of dataSizeByte characters, each drawn from the 26 capital
        /// letters and 10 digits; for example, (1000, 1000) yields 1,000 strings of 1,000
        /// characters.
        /// </summary>
        private List<string> GenerateTestStrings(int dataSizeByte, int records)
        {
            List<string> testStrings = new List<string>();
            var random = new Random();
            for (int i = 0; i < records; i++)
            {
                // Repeat yields the alphabet dataSizeByte times and Select picks one random
                // character from each copy, so the string's length equals dataSizeByte.
                testStrings.Add(new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", dataSizeByte).Select(s => s[random.Next(s.Length)]).ToArray()));
            }

            return testStrings;
        }

        /// <summary>
        /// Tries to drop the temp table, closes the connection and logs the failure; the returned
        /// result carries the failed OperationResult, so the run reports the error.
        /// </summary>
        private TestResult CleanupAndReturn(OperationResult operationResult, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            // DROP TABLE IF EXISTS does nothing when the table was never created, so cleanup also
            // works when CreateTempTable itself failed.
            var script = $"DROP TABLE IF EXISTS {_tempTableName}";

            ExecuteSqlQuery(sqlConnection, script, "Creating Temp Table");
            sqlConnection.Close();
            log?.Invoke(new LogEntry(LogEntry.LogType.ERROR, operationResult.ToString()));

            // No child results or Duration are copied here, so the returned result holds no
            // timings from phases that succeeded before the failure.
            return new TestResult() { OperationName = Name, GroupName = Name, OperationResult = operationResult };
        }

        /// <summary>
        /// Drops any leftover table of the same name and then creates it with an int ID and an
        /// nvarchar(MAX) Data column; the statements are joined by \r\n rather than GO, so they run
        /// as one command.
        /// </summary>
        private OperationResult CreateTempTable(TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var script = $"DROP TABLE IF EXISTS {_tempTableName} " +
                $"\r\nCREATE TABLE {_tempTableName}(ID int , Data nvarchar(MAX))";
            return ExecuteSqlQuery(sqlConnection, script, "Creating Temp Table");
        }

        /// <summary>
        /// Drops the temp table if it exists and reports the outcome under the name Dropping Temp
        /// Table.
        /// </summary>
        private OperationResult DropTempTable(TestSettings testSettings, SqlConnection sqlConnection, Action<LogEntry> log)
        {
            var script = $"DROP TABLE IF EXISTS {_tempTableName}";
            return ExecuteSqlQuery(sqlConnection, script, "Dropping Temp Table");
        }

        /// <summary>
        /// Executes a script on the specified connection and collects the first column of the returned rows.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="script"></param>
        /// <param name="operationName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static OperationResult ExecuteSqlQuery(SqlConnection connection, string script, string operationName = null, Dictionary<string, object> parameters = null)
        {
            // Any exception in the body, such as a failed open or command, is caught and returned
            // as an OperationResult built from it.
            try
            {
                // Set only when the given connection is closed; the commands then run on a fresh
                // connection with the same connection string, which is closed again at the end.
                SqlConnection newConnection = null;
                // The message starts with the operation name and a colon, or with just a colon
                // when no name is given, and grows with each non-blank first-column value.
                var result = new OperationResult()
                {
                    DetailedMessage = operationName + ":\n"
                };
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    newConnection = new SqlConnection(connection.ConnectionString);
                    newConnection.Open();
                }

                // Splits on GO followed by a bare newline; a GO followed by \r\n does not match,
                // so such a script runs as one command.
                foreach (string commandText in script.Split(new[] { "GO\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    using (var command = new SqlCommand(commandText, newConnection ?? connection))
                    {
                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }

                        // Statements that return no rows, such as INSERT or DELETE, exit the read
                        // loop without adding anything.
                        var dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            var entry = dr[0].ToString();
                            if (!string.IsNullOrWhiteSpace(entry))
                            {
                                result.DetailedMessage += entry + "\n";
                            }
                        }
                        dr.Close();
                    }
                }
                var errorTokens = new[] { "Error", "Fehler" };

                // Successful is false when the lower-cased message starts with either token or
                // contains Systemfehler; for example, a message of Reading Small Data:\n12\n
                // matches none of these and counts as successful.
                result.Successful = !errorTokens.Any(x => result.DetailedMessage.ToLower().StartsWith(x.ToLower()))
                    && !(result.DetailedMessage?.Contains("Systemfehler") ?? false);

                // Only a connection opened here is closed; the caller's connection stays open.
                if (newConnection != null)
                {
                    newConnection.Close();
                }

                return result;
            }
            catch (Exception ex)
            {
                // The exception is wrapped rather than rethrown, so callers learn of it only
                // through the returned result.
                return new OperationResult(ex, false);
            }
        }
    }
}
