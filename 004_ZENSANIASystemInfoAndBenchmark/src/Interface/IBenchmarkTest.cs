/*
 * Contract for one benchmark: identifying and display properties, an execution order, its sub-test
 * descriptions, and a call that runs it with given settings and returns a result.
 */
using System;
using System.Collections.Generic;
using ZensaniaDataTransfer.DTO.Benchmark;
using ZENSANIA.SystemInfoAndBenchmark.Model;

namespace ZENSANIA.SystemInfoAndBenchmark.Interface
{
    public interface IBenchmarkTest
    {
        Guid ID { get; }
        string Name { get; }
        string ShortName { get; }
        string Description { get; }
        int ExecutionOrder { get; }
        List<TestDescription> SubTests { get; }
        TestResult ExecuteTest(TestSettings testSettings);
    }
}
