// Stand-in for Mono.Data.Sqlite, the engine's SQLite provider: its connection, on
// Microsoft.Data.Sqlite, taking the "URI=file:<path>" connection strings that the game writes.
namespace Mono.Data.Sqlite
{
    public sealed class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        private const string UriPrefix = "URI=file:";

        public SqliteConnection(string connectionString) : base(ToMicrosoftConnectionString(connectionString))
        {
        }

        /// <summary>
        /// Pooling is off, so a database file can be deleted once its connections are closed.
        /// </summary>
        private static string ToMicrosoftConnectionString(string connectionString)
        {
            var path = connectionString.StartsWith(UriPrefix) ? connectionString.Substring(UriPrefix.Length) : connectionString;
            return new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
        }
    }
}
