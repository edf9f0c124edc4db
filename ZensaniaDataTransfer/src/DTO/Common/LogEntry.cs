namespace ZensaniaDataTransfer.DTO.Common
{
    /// <summary>
    /// One log line handed to TestSettings.OnLog; ToString gives the text a console shows.
    /// </summary>
    public class LogEntry
    {
        public enum LogType
        {
            Trace,
            INFO,
            Error,
            ERROR
        }

        public LogType Type { get; }
        public string Message { get; }

        public LogEntry(LogType type, string message)
        {
            Type = type;
            Message = message;
        }

        public override string ToString()
        {
            return $"[{Type}] {Message}";
        }
    }
}
