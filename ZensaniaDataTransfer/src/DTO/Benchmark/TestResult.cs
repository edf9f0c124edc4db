using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ZensaniaDataTransfer.DTO.Common;

namespace ZensaniaDataTransfer.DTO.Benchmark
{
    /// <summary>
    /// Timing of one test or sub-test; a test holds its sub-results in TestResults.
    /// </summary>
    public class TestResult
    {
        public Guid ID { get; set; }
        public TestDescription SubTestDescription { get; set; }
        public string OperationName { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// XmlSerializer writes a TimeSpan as an empty element, so the XML holds it as an
        /// xs:duration in the Duration element instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration { get; set; }

        [XmlElement("Duration")]
        public string DurationXml
        {
            get => XmlConvert.ToString(Duration);
            set => Duration = XmlConvert.ToTimeSpan(value);
        }

        public List<TestResult> TestResults { get; set; } = new List<TestResult>();
        public OperationResult OperationResult { get; set; } = new OperationResult();

        public override string ToString()
        {
            var text = $"{OperationName}: {Duration}";
            if (!OperationResult.Successful)
            {
                text += $"\n  Error: {OperationResult.ShortMessage}";
            }

            TestResults.ForEach(x => text += $"\n  - {x.OperationName}: {x.Duration}");
            return text;
        }
    }
}
