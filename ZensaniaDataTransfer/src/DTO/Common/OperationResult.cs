using System;

namespace ZensaniaDataTransfer.DTO.Common
{
    /// <summary>
    /// Outcome of an operation; a new instance stands for success until it is told otherwise.
    /// </summary>
    public class OperationResult
    {
        public bool Successful { get; set; } = true;
        public string ShortMessage { get; set; }
        public string DetailedMessage { get; set; }

        public OperationResult()
        {
        }

        /// <summary>
        /// Keeps the exception's message and stack text only, so the result stays serializable.
        /// </summary>
        public OperationResult(Exception exception, bool successful)
        {
            Successful = successful;
            ShortMessage = exception?.Message;
            DetailedMessage = exception?.StackTrace;
        }

        public override string ToString()
        {
            return $"{ShortMessage}\n{DetailedMessage}";
        }
    }
}
