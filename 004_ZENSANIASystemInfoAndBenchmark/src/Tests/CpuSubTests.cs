/*
 * Enumerates three CPU sub-test kinds: boolean, list and tree-structure operations.
 */
using ZENSANIA.SystemInfoAndBenchmark.Interface;
using ZENSANIA.SystemInfoAndBenchmark.Model;
using ZensaniaDataTransfer.DTO.Benchmark;
using ZensaniaDataTransfer.DTO.Common;

namespace ZENSANIA.SystemInfoAndBenchmark.Tests
{
    public enum CpuSubTests
    {
        BooleanOperationsTest,
        ListOperationsTest,
        TreestructureOperationsTest
    }
}
