/*
 * Context for the shared database named FatturaGlobal.NomeDatabaseGlobal, which holds user
 * profiles. It passes the base class the ProfiloUtente migration list and no constraints, and
 * Instance is the only way to get one.
 */
using FatturaElettronicaCommon;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.IO;
using FatturaElettronicaDB.Model;

namespace FatturaElettronicaDB
{
    public class GlobalDbContext : BaseDbContext
    {
        /// <summary>
        /// One entry per version and append only, because the stored dbSchemaVersion counts the
        /// entries applied. Inserting or reordering entries would skip steps or replay them. Each
        /// UPDATE after an ADD COLUMN gives existing rows 0 instead of NULL.
        /// </summary>
        private static string[] _dbSchema = new string[]
        {
            "CREATE TABLE ProfiloUtente (Id INTEGER PRIMARY KEY AUTOINCREMENT, Posizione INTEGER, ServizioIntegrato INTEGER, NomeProfilo TEXT, PartitaIva TEXT, UsernameAruba TEXT, PasswordAruba TEXT, Credenziali TEXT, Dominio TEXT, Pec TEXT, PathFattureDaInviare TEXT)",
            "ALTER TABLE ProfiloUtente ADD COLUMN PathFattureInviateEsporta TEXT",
            "ALTER TABLE ProfiloUtente ADD COLUMN PathFattureRicevuteEsporta TEXT",
            "ALTER TABLE ProfiloUtente ADD COLUMN AutomatizzaEsportazione INTEGER",
            "UPDATE ProfiloUtente SET AutomatizzaEsportazione = 0",
            "ALTER TABLE ProfiloUtente ADD COLUMN CreaSottocartella INTEGER",
            "UPDATE ProfiloUtente SET CreaSottocartella = 0"
        };
        private static string[] _dbConstraints = new string[] { };

        /// <summary>
        /// Protected, so callers go through Instance. The context owns the connection and disposes
        /// it with itself.
        /// </summary>
        protected GlobalDbContext() : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder() 
            {  
                DataSource = Path.Combine(FatturaGlobal.DatabasePath, FatturaGlobal.NomeDatabaseGlobal), ForeignKeys = true 
            }.ConnectionString 
        }, true, FatturaGlobal.NomeDatabaseGlobal, _dbSchema, _dbConstraints) {  }

        public static GlobalDbContext Instance()
        {
            var db = new GlobalDbContext();
            // With force false, EF runs its initialization only if it has not already run for this
            // context type in the app domain. The caller owns the returned context and must
            // dispose it.
            db.Database.Initialize(false);
            return db;
        }

        public DbSet<ProfiloUtente> ProfiliUtente { get; set; }
    }
}
