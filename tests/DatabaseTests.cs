/*
 * Checks that opening the global and the per-user database contexts creates the SQLite file under
 * FatturaGlobal.DatabasePath. It also checks that opening brings the schema to the current
 * version, 7 for global and 17 per user, and keeps a copy in a Backup folder before changing it.
 * The date text helpers are checked as well. Each test gets a new random temp folder, so
 * Instance() starts from no file unless the test made one.
 */
using FatturaElettronicaCommon;
using FatturaElettronicaDB;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FatturaElettronica.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            // DatabasePath is static, so every context opened afterwards uses this folder. xUnit
            // makes a new instance for each test, so each test gets its own folder.
            FatturaGlobal.DatabasePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [Fact]
        public void GlobalDatabase()
        {
            using (var db = GlobalDbContext.Instance())
            {
                Assert.True(File.Exists(Path.Combine(FatturaGlobal.DatabasePath, FatturaGlobal.NomeDatabaseGlobal)));
                // A newly created database already reports schema version 7.
                Assert.Equal("7", db.GetImpostazione("dbSchemaVersion"));
                Assert.Null(db.GetImpostazione("chiave"));
                db.SetImpostazione("chiave", "uno");
                // Setting a key that already exists replaces it: the later value is the one read
                // back.
                db.SetImpostazione("chiave", "due");
                Assert.Equal("due", db.GetImpostazione("chiave"));
            }
        }

        [Fact]
        public void GlobalDatabaseUpgrade()
        {
            // Takes a new database back to the first schema step, with one profile in it.
            using (var db = GlobalDbContext.Instance())
            {
                // The columns that later steps add are dropped here, and version 1 is marked
                // below. Together these make the next Instance() run every upgrade step over an
                // existing row.
                db.Database.ExecuteSqlCommand("ALTER TABLE ProfiloUtente DROP COLUMN PathFattureInviateEsporta; ALTER TABLE ProfiloUtente DROP COLUMN PathFattureRicevuteEsporta; ALTER TABLE ProfiloUtente DROP COLUMN AutomatizzaEsportazione; ALTER TABLE ProfiloUtente DROP COLUMN CreaSottocartella");
                db.Database.ExecuteSqlCommand("INSERT INTO ProfiloUtente (Posizione, ServizioIntegrato, NomeProfilo) VALUES (1, 0, 'vecchio')");
                db.SetImpostazione("dbSchemaVersion", "1");
            }

            using (var db = GlobalDbContext.Instance())
            {
                // The old profile survives the upgrade, and the re-added AutomatizzaEsportazione
                // column reads false.
                var profilo = db.ProfiliUtente.Single();
                Assert.Equal("vecchio", profilo.NomeProfilo);
                Assert.False(profilo.AutomatizzaEsportazione);
                Assert.Equal("7", db.GetImpostazione("dbSchemaVersion"));
            }
            // The Backup copy named with ".defv1dbv1" is the file as it stood at version 1, copied
            // before upgrading.
            var backup = Path.Combine(FatturaGlobal.DatabasePath, "Backup", FatturaGlobal.NomeDatabaseGlobal + ".defv1dbv1");
            using (var db = GlobalDbContext.Instance())
                Assert.Equal(1, db.Database.SqlQuery<int>($"ATTACH '{backup}' AS b; SELECT COUNT(*) FROM b.ProfiloUtente").Single());
        }

        [Fact]
        public void UserDatabase()
        {
            // The first Instance creates the file. Disposing and opening again exercises a start
            // with an existing, current database.
            UserDbContext.Instance("utente.db").Dispose();
            using (var db = UserDbContext.Instance("utente.db"))
            {
                Assert.Equal("17", db.GetImpostazione("dbSchemaVersion"));
                // "sql IS NOT NULL" skips the indexes SQLite makes by itself for primary keys and
                // unique constraints, so the 20 counted are the ones the schema creates
                // explicitly.
                var indici = db.Database.SqlQuery<string>("SELECT name FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL").ToList();
                Assert.Equal(20, indici.Count);
                Assert.Contains("NotificaArubaOut_NomeFileAruba", indici);
                Assert.Empty(db.FattureInviate);
            }
            // Only the creation was copied: the second start found the schema up to date.
            Assert.Equal(new[] { "utente.db.defv0dbv0" }, Directory.GetFiles(Path.Combine(FatturaGlobal.DatabasePath, "Backup")).Select(Path.GetFileName));
        }

        [Fact]
        public void DateText()
        {
            var data = new DateTime(2026, 5, 7, 14, 3, 9);
            // Dates are written as yyyy-MM-dd HH:mm:ss and parse back to the same value. Null or
            // empty text gives DateTime.MinValue.
            Assert.Equal("2026-05-07 14:03:09", Util.systemDateToString(data));
            Assert.Equal(data, Util.stringToSystemDate("2026-05-07 14:03:09"));
            Assert.Equal(DateTime.MinValue, Util.stringToSystemDate(null));
            Assert.Equal(DateTime.MinValue, Util.stringToSystemDate(string.Empty));
        }
    }
}
