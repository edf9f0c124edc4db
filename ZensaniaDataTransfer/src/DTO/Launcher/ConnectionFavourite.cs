using System.Data.Common;

namespace ZensaniaDataTransfer.DTO.Launcher
{
    /// <summary>
    /// A saved SQL Server connection, read from Connection.xml: the server, the database and the
    /// SQL login to use on it.
    /// </summary>
    public class ConnectionFavourite
    {
        public SqlServer SqlServer { get; set; }
        public Database Database { get; set; }

        /// <summary>
        /// The file holds no certificate settings, so the connection is not encrypted.
        /// </summary>
        public string GetConnectionString()
        {
            var builder = new DbConnectionStringBuilder
            {
                ["Data Source"] = SqlServer?.Server,
                ["Initial Catalog"] = Database?.DatabaseName,
                ["User ID"] = SqlServer?.UserName,
                ["Password"] = SqlServer?.Password,
                ["Encrypt"] = "False"
            };
            return builder.ConnectionString;
        }
    }

    public class SqlServer
    {
        /// <summary>
        /// Display name of the server; Server is the address that is connected to.
        /// </summary>
        public string ServerName { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class Database
    {
        public string DatabaseName { get; set; }
    }
}
