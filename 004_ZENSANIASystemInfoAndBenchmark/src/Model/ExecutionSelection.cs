/*
 * Lists two benchmark kinds and holds a selection of tests to run, by ID and by name.
 */
using System;
using System.Collections.Generic;

namespace ZENSANIA.SystemInfoAndBenchmark.Model
{
    public enum TestType
    {
        SystemTest,
        SqlTest
    }

    public class ExecutionSelection
    {
        public List<Guid> SelectedTests { get; set; }
        public List<string> SelectedTestNames { get; set; }
    }
}
