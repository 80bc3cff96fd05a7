/*
 * Opens a SQLite file as an Entity Framework context and, during construction, creates or upgrades
 * it by running ordered lists of SQL statements. There are two lists: a built-in one that creates
 * the Impostazioni key/value table, and one supplied by the subclass. The length of each list is
 * its target version. The version already applied is read from the Impostazioni rows
 * "defaultDbSchemaVersion" and "dbSchemaVersion". The file is copied to a Backup folder before
 * pending statements run, and constraint statements run on every construction. GetImpostazione and
 * SetImpostazione read and upsert those rows, each on its own short-lived connection built from
 * the saved connection string.
 */
using FatturaElettronicaCommon;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;

namespace FatturaElettronicaDB
{
    public class BaseDbContext : DbContext
    {
        private string _dbConnectionString;

        private string[] _dbSchema;

        private string[] _dbConstraints;

        private string _dbName;

        /// <summary>
        /// Built-in migration steps; the position of each entry is its version number, so new
        /// entries must only be appended.
        /// </summary>
        private string[] _defaultDbSchema = new String[] { 
            "CREATE TABLE Impostazioni (Id INTEGER PRIMARY KEY AUTOINCREMENT, Key TEXT NOT NULL, Value TEXT NOT NULL)"
        };

        /// <summary>
        /// Run on every construction, so each entry must be repeatable; IF NOT EXISTS makes a rerun
        /// do nothing. The unique index is what lets SetImpostazione replace by Key.
        /// </summary>
        private string[] _defaultDbConstraints = new String[] {
            "CREATE UNIQUE INDEX IF NOT EXISTS impostazioni_key_index ON Impostazioni(Key)"
        };

        /// <summary>
        /// The connection string is saved before migrating because every helper below opens fresh
        /// SQLiteConnections with it. Migration runs inside the constructor, so any instance is up
        /// to date before first use. schemaUpdates and constraintsUpdates must not be null, since
        /// their Length is read.
        /// </summary>
        public BaseDbContext(DbConnection existingConnection, bool contextOwnsConnection, string dbName, string[] schemaUpdates, string[] constraintsUpdates) : base(existingConnection, contextOwnsConnection)
        {
            _dbName = dbName;
            _dbConnectionString = existingConnection.ConnectionString;
            _dbSchema = schemaUpdates;
            _dbConstraints = constraintsUpdates;

            createUpdateDatabase(dbName);
        }

        protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // Without this, EF would look for pluralized table names, which would not match the
            // singular names that the CREATE TABLE statements use.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }

        private void createUpdateDatabase(string dbName)
        {
            // The path is rebuilt from FatturaGlobal.DatabasePath and dbName, so it only points at
            // the connected file if the subclass built its DataSource the same way.
            string dbFullPath = Path.Combine(FatturaGlobal.DatabasePath, dbName);

            int defaultDbVersion = 0;
            int dbVersion = 0;
            if (!File.Exists(dbFullPath))
                SQLiteConnection.CreateFile(dbFullPath);
            else
            {
                // A missing key makes GetImpostazione return null; TryParse then fails and leaves
                // 0, so every step of that list runs again.
                int.TryParse(GetImpostazione("defaultDbSchemaVersion"), out defaultDbVersion);
                int.TryParse(GetImpostazione("dbSchemaVersion"), out dbVersion);
            }
            
            // Example: a built-in list of 1 entry, a subclass list of 17, and stored versions 1
            // and 6 give a backup named dbName + ".defv1dbv6", and subclass entries 6 to 16 run. A
            // freshly created file has versions 0/0, so it is backed up as well.
            if (defaultDbVersion < _defaultDbSchema.Length || dbVersion < _dbSchema.Length)
            {
                // effettua una copia del database prima di applicare modifiche
                string backupFolder = Path.Combine(FatturaGlobal.DatabasePath, "Backup");
                string backupFilename = String.Format("{0}.defv{1}dbv{2}", _dbName, defaultDbVersion, dbVersion);
                Directory.CreateDirectory(backupFolder);
                // Overwrite is true, so a second attempt from the same version pair replaces the
                // earlier backup instead of throwing.
                File.Copy(Path.Combine(FatturaGlobal.DatabasePath, _dbName), Path.Combine(backupFolder, backupFilename), true);
            }

            using (var conn = new SQLiteConnection(_dbConnectionString))
            {
                conn.Open();

                for (int i = defaultDbVersion; i < _defaultDbSchema.Length; i++)
                {
                    using (var cmd = new SQLiteCommand(_defaultDbSchema[i], conn))
                        cmd.ExecuteNonQuery();
                }

                foreach (var constr in _defaultDbConstraints)
                {
                    using (var cmd = new SQLiteCommand(constr, conn))
                        cmd.ExecuteNonQuery();
                }

                // The built-in list runs first, so Impostazioni already exists when subclass steps
                // touch it.
                for (int i = dbVersion; i < _dbSchema.Length; i++)
                {
                    using (var cmd = new SQLiteCommand(_dbSchema[i], conn))
                        cmd.ExecuteNonQuery();
                }

                foreach (var constr in _dbConstraints)
                {
                    using (var cmd = new SQLiteCommand(constr, conn))
                        cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            // The new version is written only after every statement above has run. If a statement
            // throws, the stored number stays at its old value. The stored value is the list
            // length, not the count of statements run in this pass.
            if (_defaultDbSchema.Length > defaultDbVersion)
            {
                SetImpostazione("defaultDbSchemaVersion", _defaultDbSchema.Length.ToString());
            }

            if (_dbSchema.Length > dbVersion)
            {
                SetImpostazione("dbSchemaVersion", _dbSchema.Length.ToString());
            }
        }

        /// <summary>
        /// Returns the Value of the first row matching key, or null when there is no match; a null
        /// key is looked up as the empty string.
        /// </summary>
        public string GetImpostazione(string key)
        {
            using (var conn = new SQLiteConnection(_dbConnectionString))
            {
                string val = null;

                conn.Open();
                SQLiteDataReader dataReader;

                using (var cmd = new SQLiteCommand("SELECT Value FROM Impostazioni WHERE Key = @key", conn))
                {
                    cmd.Parameters.AddWithValue("@key", key ?? string.Empty);
                    dataReader = cmd.ExecuteReader();

                    if (dataReader != null && dataReader.Read())
                    {
                        val = dataReader.GetString(0);
                    }

                    dataReader.Close();
                }
                conn.Close();

                return val;
            }                
        }

        /// <summary>
        /// INSERT OR REPLACE relies on the unique index on Key: a row with the same key is deleted
        /// and re-inserted, otherwise a new row is added. Null key or value becomes the empty
        /// string, because both columns are NOT NULL.
        /// </summary>
        public void SetImpostazione(string key, string value)
        {
            var sql = "INSERT OR REPLACE INTO Impostazioni(Key, Value) VALUES (@key, @value)";
            
            using (var conn = new SQLiteConnection(_dbConnectionString))
            {
                conn.Open();

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@key", key ?? string.Empty);
                    cmd.Parameters.AddWithValue("@value", value ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }
        }
    }
}
