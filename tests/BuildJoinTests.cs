/*
 * Checks that a BenchmarkResult holding a nested sub-test result survives being saved to XML by
 * Serializer and read back by Deserializer. Names, durations and the sub-test description are all
 * compared.
 */
using System;
using System.IO;
using SerializeHelper;
using SerializeHelper.Model;
using Xunit;
using ZensaniaDataTransfer.DTO.Benchmark;

namespace Tests
{
    public class BuildJoinTests
    {
        [Fact]
        public void BenchmarkResultSurvivesXmlSaveAndOpen()
        {
            var folder = TempFolder.Create();
            var result = new BenchmarkResult();
            var test = new TestResult { OperationName = "CPU Performance Test", Duration = TimeSpan.FromSeconds(12.5) };
            test.TestResults.Add(new TestResult { OperationName = "Boolean", Duration = TimeSpan.FromMilliseconds(1234), SubTestDescription = new TestDescription("Boolean Operation Test", 0, Guid.NewGuid()) });
            result.TestResult.Add(test);

            // The "new" subfolder does not exist yet, so the save has to create it before it can
            // report success.
            Assert.True(new Serializer().SaveObjectToXml(result, Path.Combine(folder, "new"), "result.xml").Successful);
            var back = new Deserializer().OpenFromXml<BenchmarkResult>(Path.Combine(folder, "new"), out SerializeHelperReturnParameter ret, null, "result.xml");

            Assert.True(ret.Successful);
            Assert.False(ret.FileDoesNotExist);
            var backTest = Assert.Single(back.TestResult);
            Assert.Equal("CPU Performance Test", backTest.OperationName);
            // A fractional TimeSpan such as 12.5 seconds must come back exactly equal after the
            // XML round trip.
            Assert.Equal(TimeSpan.FromSeconds(12.5), backTest.Duration);
            var sub = Assert.Single(backTest.TestResults);
            Assert.Equal("Boolean Operation Test", sub.SubTestDescription.Name);
            Assert.Equal(TimeSpan.FromMilliseconds(1234), sub.Duration);
        }
    }
}
