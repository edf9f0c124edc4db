/*
 * Holds the options that CommandLine's parser fills from short or long switches. Program reads
 * them to list tests, pick which tests run, skip or redirect the result files, and set the disc
 * test path.
 */
using System.Collections.Generic;
using CommandLine;

namespace BenchmarksConsole.Model {
    public class StartupArgsSettings {
        [Option('n', "nofileoutput", Required = false, HelpText = "No file will be written with the results")]
        public bool DisableFileOutput { get; set; }

        [Option('p', "path", Required = false, HelpText = "Output files will be written in this directory")]
        public string CustomResultOutputPath { get; set; }

        [Option('t', "tests", Required = false, HelpText = "Tests who will be executed, all if parameter is empty (Available tests with -l)")]
        public IEnumerable<string> TestsToExecute { get; set; }

        [Option('l', "list", Required = false, HelpText = "List all available tests")]
        public bool ListPossibleTests { get; set; }

        /// <summary>
        /// Program strips double quotes from this value before passing it to the test settings as
        /// the disc test path.
        /// </summary>
        [Option('d', "DiscTestPath", Required = false, HelpText = "Execute disc Test on custom path")]
        public string CustomDiscTestPath { get; set; }
    }
}
