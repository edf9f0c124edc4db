using System;

namespace ZensaniaDataTransfer.DTO.Benchmark
{
    /// <summary>
    /// Describes a benchmark test or one of its sub-tests; Enum is the sub-test's value in its
    /// test's own enum.
    /// </summary>
    public class TestDescription
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid ID { get; set; }
        public string ShortName { get; set; }
        public int Enum { get; set; }

        public TestDescription()
        {
        }

        public TestDescription(string name, int @enum, Guid id)
        {
            Name = name;
            Enum = @enum;
            ID = id;
        }
    }
}
