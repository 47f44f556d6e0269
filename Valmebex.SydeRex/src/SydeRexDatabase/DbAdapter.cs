using System;
using System.Data.SQLite;
using System.IO;
using GeneralSettings;

namespace Valmebex.SydeRex.SydeRexDatabase
{
    // Opens the SQLite database (SydeRex.db) of the data folder, creating it from Schema.sql when missing.
    public static class DbAdapter
    {
        public const string FileName = "SydeRex.db";
        private const int SchemaVersion = 1;

        // The folder whose schema was last checked: contexts opened on it need no check of their own.
        private static string s_CheckedFolder;

        public static SydeRexEntities GetNewAdapter()
        {
            var folder = LocationSettings.GetCurrentPhocusDBPath();
            if (folder != s_CheckedFolder)
                IsDatabaseUpdateRequired(folder);
            return new SydeRexEntities(Connection(folder));
        }

        public static void SetDataPath(string folder)
        {
            LocationSettings.SetDBPath(folder);
            IsDatabaseUpdateRequired(folder);
        }

        // Creates the database in the folder or brings its schema up to date; true when it had to.
        public static bool IsDatabaseUpdateRequired(string folder)
        {
            Directory.CreateDirectory(folder);
            using (var connection = Connection(folder))
            {
                connection.Open();
                bool required = UserVersion(connection) < SchemaVersion;
                if (required)
                    using (var schema = new StreamReader(typeof(DbAdapter).Assembly.GetManifestResourceStream("Valmebex.SydeRex.SydeRexDatabase.Schema.sql")))
                    using (var command = new SQLiteCommand(schema.ReadToEnd(), connection))
                        command.ExecuteNonQuery();
                s_CheckedFolder = folder;
                return required;
            }
        }

        public static Version GetDatabaseVersion()
        {
            using (var context = GetNewAdapter())
            {
                var connection = (SQLiteConnection)context.Database.Connection;
                connection.Open();
                return new Version((int)UserVersion(connection), 0);
            }
        }

        private static long UserVersion(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand("PRAGMA user_version", connection))
                return (long)command.ExecuteScalar();
        }

        private static SQLiteConnection Connection(string folder)
        {
            return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = Path.Combine(folder, FileName), ForeignKeys = true }.ConnectionString);
        }
    }
}
