/*
 * Context for a per-user invoice database whose file name is passed in. It gives the base class an
 * ordered migration list that creates the invoice, notification, login and activation-code tables
 * and later adds columns and removes settings. It also gives an index list that runs on every
 * construction. Instance builds and initializes the context, and the DbSets expose the six tables.
 */
using FatturaElettronicaCommon;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.IO;
using FatturaElettronicaDB.Model;

namespace FatturaElettronicaDB
{
    public class UserDbContext : BaseDbContext
    {
        /// <summary>
        /// Append only, because the stored dbSchemaVersion counts the entries applied. Example: a
        /// database at version 6 has only the six CREATE TABLEs, so it runs entries 6 to 16 and
        /// stores 17. The DELETEs name IMPOSTAZIONI in upper case; SQLite table names ignore case,
        /// and the base class creates the table before these run.
        /// </summary>
        private static string[] _dbSchema = new string[]
        {
            "CREATE TABLE FatturaArubaOut (Id INTEGER PRIMARY KEY AUTOINCREMENT, ArubaId TEXT, InvoiceType TEXT, Filename TEXT, FilenameOriginale TEXT, Username TEXT, LastUpdateDB TEXT, LastUpdateAnno INTEGER, LastUpdateMese INTEGER, IdSdi INTEGER, ReceiverDescription TEXT, ReceiverCountryCode TEXT, ReceiverVatCode TEXT, ReceiverFiscalCode TEXT, InvoiceDateDB TEXT, InvoiceDateAnno INTEGER, InvoiceDateMese INTEGER, InvoiceNumber TEXT, InvoiceStatus INTEGER)",
            "CREATE TABLE FatturaArubaIn (Id INTEGER PRIMARY KEY AUTOINCREMENT, ArubaId TEXT, InvoiceType TEXT, Filename TEXT, Username TEXT, LastUpdateDB TEXT, LastUpdateAnno INTEGER, LastUpdateMese INTEGER, IdSdi INTEGER, SenderDescription TEXT, SenderCountryCode TEXT, SenderVatCode TEXT, SenderFiscalCode TEXT, InvoiceDateDB TEXT, InvoiceDateAnno INTEGER, InvoiceDateMese INTEGER, InvoiceNumber TEXT, InvoiceStatus INTEGER)",
            "CREATE TABLE LoginAruba (Id INTEGER PRIMARY KEY AUTOINCREMENT, AccessToken TEXT, TokenType TEXT, ExpiresIn INTEGER, RefreshToken TEXT, ClientId TEXT, UserName TEXT, Issued TEXT, Expires TEXT)",
            "CREATE TABLE NotificaArubaIn (Id INTEGER PRIMARY KEY AUTOINCREMENT, DateDB TEXT, DocType TEXT, Filename TEXT, InvoiceId TEXT, NotificationDateDB TEXT, Number TEXT, Result TEXT, AnnoFattura INTEGER, MeseFattura INTEGER, NomeFileOriginale TEXT, NomeFileAruba TEXT)",
            "CREATE TABLE NotificaArubaOut (Id INTEGER PRIMARY KEY AUTOINCREMENT, DateDB TEXT, DocType TEXT, Filename TEXT, InvoiceId TEXT, NotificationDateDB TEXT, Number TEXT, Result TEXT, AnnoFattura INTEGER, MeseFattura INTEGER, NomeFileOriginale TEXT, NomeFileAruba TEXT)",
            "CREATE TABLE CodiceAttivazione (Id INTEGER PRIMARY KEY AUTOINCREMENT, Codice TEXT)",
            // Aggiunta dei campi DataInvioDB
            "ALTER TABLE FatturaArubaOut ADD COLUMN DataInvioDB TEXT",
            "UPDATE FatturaArubaOut SET DataInvioDB = LastUpdateDB",
            // Aggiunta dei campi letta, Stampata, DataStampaDB
            "ALTER TABLE FatturaArubaIn ADD COLUMN Letta INTEGER",
            "UPDATE FatturaArubaIn SET Letta = 0",
            "ALTER TABLE FatturaArubaIn ADD COLUMN Stampata INTEGER",
            "UPDATE FatturaArubaIn SET Stampata = 0",
            "ALTER TABLE FatturaArubaIn ADD COLUMN DataStampaDB TEXT",
            "UPDATE FatturaArubaIn SET DataStampaDB = '2019-01-01 00:00:00'",
            // Cancellazione delle date ultima scarico a causa di un errore avvenuto con la libreria Aruba
            // Questo errore ha fatto sì che venissero scaricati solamente pochi file
            "DELETE FROM IMPOSTAZIONI WHERE Key='UltimaRichiestaArubaOutGetByFilename'",
            "DELETE FROM IMPOSTAZIONI WHERE Key='UltimaRichiestaArubaOutFindByUsername'",
            "DELETE FROM IMPOSTAZIONI WHERE Key='UltimaRichiestaArubaInFindByUsername'"
        };

        /// <summary>
        /// Runs on every construction, so each entry uses IF NOT EXISTS. The LoginAruba index names
        /// userName, which SQLite matches to the UserName column because identifiers ignore case.
        /// </summary>
        private static string[] _dbConstraints = new string[]
        {
            "CREATE INDEX IF NOT EXISTS FatturaArubaIn_ArubaId ON FatturaArubaIn (ArubaId)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaIn_InvoiceNumber ON FatturaArubaIn (InvoiceNumber)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaIn_SenderVatCode ON FatturaArubaIn (SenderVatCode)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaIn_SenderDescription ON FatturaArubaIn (SenderDescription)",

            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_ArubaId ON FatturaArubaOut (ArubaId)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_InvoiceNumber ON FatturaArubaOut (InvoiceNumber)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_Filename ON FatturaArubaOut (Filename)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_FilenameOriginale ON FatturaArubaOut (FilenameOriginale)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_ReceiverVatCode ON FatturaArubaOut (ReceiverVatCode)",
            "CREATE INDEX IF NOT EXISTS FatturaArubaOut_ReceiverDescription ON FatturaArubaOut (ReceiverDescription)",
            
            "CREATE INDEX IF NOT EXISTS LoginAruba_userName ON LoginAruba (userName)",

            "CREATE INDEX IF NOT EXISTS NotificaArubaIn_DocType ON NotificaArubaIn (DocType)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaIn_Number ON NotificaArubaIn (Number)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaIn_Filename ON NotificaArubaIn (Filename)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaIn_NomeFileAruba ON NotificaArubaIn (NomeFileAruba)",

            "CREATE INDEX IF NOT EXISTS NotificaArubaOut_DocType ON NotificaArubaOut (DocType)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaOut_Number ON NotificaArubaOut (Number)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaOut_Filename ON NotificaArubaOut (Filename)",
            "CREATE INDEX IF NOT EXISTS NotificaArubaOut_NomeFileAruba ON NotificaArubaOut (NomeFileAruba)"
        };

        /// <summary>
        /// The DataSource is built from the same DatabasePath and dbName that the base class checks
        /// and backs up, so both point at the same file. The context owns the connection.
        /// </summary>
        protected UserDbContext(string dbName) : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder() {  
                DataSource = Path.Combine(FatturaGlobal.DatabasePath, dbName), ForeignKeys = true 
            }.ConnectionString 
        }, true, dbName, _dbSchema, _dbConstraints) { }

        /// <summary>
        /// With force false, EF initialization runs only once per context type in the app domain.
        /// The caller must dispose the returned context.
        /// </summary>
        public static UserDbContext Instance(string dbName)
        {
            var db = new UserDbContext(dbName);
            db.Database.Initialize(false);
            return db;
        }

        /// <summary>
        /// Table names come from the entity class names, because pluralization is removed; the
        /// DbSet property names do not affect them.
        /// </summary>
        public DbSet<FatturaArubaOut> FattureInviate { get; set; }

        public DbSet<FatturaArubaIn> FattureRicevute { get; set; }

        public DbSet<LoginAruba> LoginAruba { get; set; }

        public DbSet<NotificaArubaOut> NotificheFattureInviate { get; set; }

        public DbSet<NotificaArubaIn> NotificheFattureRicevute { get; set; }

        /// <summary>
        /// Maps to the CodiceAttivazione table created by the sixth migration entry.
        /// </summary>
        public DbSet<CodiceAttivazione> CodiciAttivazione { get; set; }

    }
}
