/*
 * Runs the benchmark console: it parses the command line, loads a SQL connection favourite from
 * Connection.xml in the working directory, runs the selected benchmarks through BenchmarkHelper
 * and prints each result line. The parse callbacks run before the rest of Main and share two
 * static fields with it: _startupArgs holds the options and _stop ends Main early. Unless file
 * output is disabled, results are saved as XML plus a .log text copy. If the first save fails they
 * go to a temp folder instead, and the folder used is opened in Explorer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BenchmarksConsole.Model;
using CommandLine;
using ZENSANIA.SystemInfoAndBenchmark;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;
using ZensaniaDataTransfer.DTO.Launcher;
using SerializeHelper;
using SerializeHelper.Model;

namespace BenchmarksConsole {
    internal static class Program {
        private static readonly string CurrentDirectory = Directory.GetCurrentDirectory();
        private static readonly string CurrentResultDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Results");
        /// <summary>
        /// Computed once when the class initializes, so the .xml and .log files of one run share
        /// the same timestamped base name.
        /// </summary>
        private static readonly string ResultFilename = $"ZENSANIA-BenchmarkResult-{DateTime.Now:yyyy.MM.dd-HH-mm-ss}";
        /// <summary>
        /// Used only when saving the XML to the chosen output path fails.
        /// </summary>
        private static readonly string TempResultDirectory = Path.Combine(Path.GetTempPath(), "ZensaniaPerformanceBenchmark");
        private static StartupArgsSettings _startupArgs = null;
        /// <summary>
        /// Set by either parse callback; Main checks it right after parsing and returns before any
        /// benchmark runs.
        /// </summary>
        private static bool _stop = false;

        #region Main
        private static void Main(string[] args) {
            Parser.Default.ParseArguments<StartupArgsSettings>(args)
                .WithParsed(ParseArguments)
                .WithNotParsed(ParsingArgsError);

            if ( _stop ) {
                return;
            }

            Console.WriteLine("----------------- ZENSANIA Performance Benchmark -----------------");

            // A failed load is only printed, and the run goes on with whatever the deserializer
            // returned.
            ConnectionFavourite sqlConnectionFavourite = new Deserializer().OpenFromXml<ConnectionFavourite>(CurrentDirectory, out SerializeHelperReturnParameter deserializerReturn, null, "Connection.xml");
            if ( !deserializerReturn.Successful ) {
                Console.WriteLine(deserializerReturn.Error);
            }

            TestSettings settings = new TestSettings
            {
                OnLog = Console.WriteLine,
                SqlConnection = sqlConnectionFavourite
            };

            // Quotes are removed so a path passed with surrounding quotes still works.
            settings.CustomDiscTestPath = _startupArgs.CustomDiscTestPath?.Replace("\"", string.Empty);
            ExecutionSelection executionSelection = new ExecutionSelection
            {
                SelectedTestNames = _startupArgs?.TestsToExecute?.ToList()
            };

            BenchmarkResult result = BenchmarkHelper.ExecuteBenchmark(settings, executionSelection);

            var resultString = "----------------- RESULT ------------------";

            // Each result goes on its own line, and this same text is later written to the .log
            // file.
            result.TestResult.ForEach(x => resultString += "\n" + x);
            Console.WriteLine(resultString);

            //Save file if no startup argument is set
            if ( _startupArgs?.DisableFileOutput != true ) {
#pragma warning disable CC0060
                // If the XML save to the custom or default Results path reports failure, both
                // files are written to the temp directory instead.
                if ( !new Serializer().SaveObjectToXml(result, _startupArgs?.CustomResultOutputPath ?? CurrentResultDirectory, ResultFilename + ".xml").Successful ) {
                    if ( !Directory.Exists(TempResultDirectory) ) {
                        Directory.CreateDirectory(TempResultDirectory);
                    }

                    new Serializer().SaveObjectToXml(result, TempResultDirectory, ResultFilename + ".xml");
                    File.WriteAllText(Path.Combine(TempResultDirectory, ResultFilename + ".log"), resultString);
                    System.Diagnostics.Process.Start("explorer.exe", TempResultDirectory);
                }
                else {
                    File.WriteAllText(Path.Combine(_startupArgs?.CustomResultOutputPath ?? CurrentResultDirectory, ResultFilename + ".log"), resultString);
                    System.Diagnostics.Process.Start("explorer.exe", _startupArgs?.CustomResultOutputPath ?? CurrentResultDirectory);
                }
#pragma warning restore CC0060
            }
        }

        private static void ParseArguments(StartupArgsSettings o) {
            _startupArgs = o;
            // Setting _stop means no benchmark runs after the list is printed.
            if (o.ListPossibleTests) {
                _stop = true;

                Console.WriteLine("----------------- Available Tests ------------------");
                BenchmarkHelper.GetPossibleTestNames().Select(x => "- " + x).ToList().ForEach(Console.WriteLine);
            }
        }

        #endregion

        private static void ParsingArgsError(IEnumerable<Error> obj) {
            var errors = obj.ToList();
            if ( errors.Any(x => x.Tag != ErrorType.HelpRequestedError || x.Tag != ErrorType.HelpVerbRequestedError) ) {
                _stop = true;
            }

            foreach ( Error error in errors ) {
                // A help request ends the loop, so errors listed after it are not printed.
                if ( error.Tag == ErrorType.HelpRequestedError || error.Tag == ErrorType.HelpVerbRequestedError ) {
                    return;
                }

                Console.WriteLine($"{error.Tag}");
            }
        }
    }
}
