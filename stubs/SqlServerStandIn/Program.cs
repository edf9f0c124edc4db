// Stand-in for Microsoft SQL Server, which can't run on this machine: a small TDS 7.4 server on
// 127.0.0.1 that Microsoft.Data.SqlClient talks to over an unencrypted connection. It accepts any
// SQL login, keeps each connection's tables in memory (as SQL Server keeps # temp tables) and
// carries out the statements the SQL benchmark sends. Anything else is answered with an error.
//
// Start: dotnet run --project stubs/SqlServerStandIn -- [port]   (default 14330; stop with Ctrl+C)
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            using (var server = new TdsServer(port))
            {
                server.Start();
                Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
