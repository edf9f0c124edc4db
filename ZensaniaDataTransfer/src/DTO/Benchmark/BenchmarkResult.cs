using System.Collections.Generic;
using ZensaniaDataTransfer.DTO.Common;

namespace ZensaniaDataTransfer.DTO.Benchmark
{
    /// <summary>
    /// Everything one benchmark run returns: a result per executed test and the overall outcome.
    /// </summary>
    public class BenchmarkResult
    {
        public List<TestResult> TestResult { get; set; } = new List<TestResult>();
        public OperationResult OperationResult { get; set; } = new OperationResult();
    }
}
