/*
 * Carries a benchmark run's inputs: an optional SQL connection, a scratch folder under the system
 * temp path, a log callback and an optional disc test folder.
 */
using ZensaniaDataTransfer.DTO.Common;
using System;
using System.IO;
using ZensaniaDataTransfer.DTO.Launcher;

namespace ZENSANIA.SystemInfoAndBenchmark.Model
{
    public class TestSettings
    {
        public ConnectionFavourite SqlConnection { get; set; }
        public string TemporaryPath { get; set; } = Path.Combine(Path.GetTempPath(), "ZensaniaBenchmark");
        public Action<LogEntry> OnLog { get; set; }

        public string CustomDiscTestPath { get; set; } = null;
    }
}
