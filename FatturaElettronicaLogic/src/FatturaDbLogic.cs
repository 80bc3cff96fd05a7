/*
 * Provides data access over two kinds of Entity Framework contexts: a GlobalDbContext for user
 * profiles and global settings, and one UserDbContext per user database, chosen by dbName. Each
 * profile or global-setting method opens a GlobalDbContext in a using block for that one call.
 * Nearly every per-user method first calls switchDatabase, which caches one context per name in
 * _dbsUser and points _dbUser at it, so later calls with the same name reuse that context and the
 * entities it already tracks. The Add/Edit methods called with transaction set to true skip
 * switchDatabase and run raw SQL on whatever _dbUser was selected last, so callers are expected to
 * call BeginTransaction with the same name first. The last-request timestamps are kept as text in
 * an Impostazioni table and are read back by fixed character positions.
 */
using FatturaElettronicaDB;
using FatturaElettronicaDB.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace FatturaElettronicaLogic
{
    /// <summary>
    /// State lives on the instance: the database selected by one call stays selected for the next,
    /// and cached per-user contexts stay open for the object's lifetime.
    /// </summary>
    public class FatturaDbLogic
    {
        /// <summary>
        /// Context picked by the most recent switchDatabase call. It is null until the first
        /// switch. The transaction branches and GetFatturaRicevutaByNumero(int) use it without
        /// switching, so they act on whichever database was selected last.
        /// </summary>
        private UserDbContext _dbUser;
        /// <summary>
        /// Cache of open per-user contexts keyed by dbName with the default case-sensitive
        /// comparer, so "A" and "a" get separate contexts. It is created lazily by switchDatabase.
        /// </summary>
        private Dictionary<string, UserDbContext> _dbsUser;

        private string _dbUserName = string.Empty;

        public FatturaDbLogic()
        {
        }

        #region UTENTI - PROFILI

        /// <summary>
        /// Loads every profile and marks each one as saved through SetIsSalvato(true). With notrack
        /// set, AsNoTracking keeps the context from tracking the entities. Either way the rows are
        /// turned into a list before the context closes, so the caller never triggers a query on a
        /// disposed context.
        /// </summary>
        public List<ProfiloUtente> GetProfiliUtente(bool notrack = false)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                // The Select has a side effect, so the final ToList is what actually runs
                // SetIsSalvato on each item.
                var profili = (notrack ? dbContext.ProfiliUtente.AsNoTracking().ToList()
                                       : dbContext.ProfiliUtente.ToList())
                                .Select(p => { p.SetIsSalvato(true); return p; })
                                .ToList();
                dbContext.Dispose();
                return profili;
            }
        }

        /// <summary>
        /// Returns the profile with this Id, or null when there is none. SingleOrDefaultAsync
        /// throws if more than one row matches. Unlike GetProfiliUtente, the result is not marked
        /// as saved.
        /// </summary>
        public async Task<ProfiloUtente> GetProfiloUtenteById(int Id)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                var profilo = await dbContext.ProfiliUtente.SingleOrDefaultAsync(pu => pu.Id == Id);
                if (profilo == null)
                    return null;
                dbContext.Dispose();
                return profilo;
            }
        }

        /// <summary>
        /// Synchronous lookup by exact NomeProfilo. It returns null when nothing matches and throws
        /// InvalidOperationException when two profiles share the name.
        /// </summary>
        public ProfiloUtente GetProfiloUtenteByNomeProfilo(string nomeProfilo)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                var profilo = dbContext.ProfiliUtente.SingleOrDefault(p => p.NomeProfilo == nomeProfilo);
                if (profilo == null)
                    return null;
                dbContext.Dispose();
                return profilo;
            }
        }

        /// <summary>
        /// Inserts the profile through a context that is disposed right after saving. Later changes
        /// to this object must therefore go through EditProfiloUtente, which reloads the row by Id.
        /// </summary>
        public async Task AddProfiloUtente(ProfiloUtente profiloUtente)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                dbContext.ProfiliUtente.Add(profiloUtente);
                await dbContext.SaveChangesAsync();
                dbContext.Dispose();
            }
        }

        /// <summary>
        /// Loads the stored row by Id and copies the passed object's scalar property values onto it
        /// with SetValues, so only changed columns are written. If no row has that Id, nothing is
        /// saved and no error is raised.
        /// </summary>
        public async Task EditProfiloUtente(ProfiloUtente profiloUtente)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                var item = dbContext.ProfiliUtente.Find(profiloUtente.Id);

                if (item != null)
                {
                    dbContext.Entry(item).CurrentValues.SetValues(profiloUtente);
                    await dbContext.SaveChangesAsync();
                }

                dbContext.Dispose();
            }
        }

        /// <summary>
        /// Removes the stored row with the same Id. When there is none, SaveChangesAsync still runs
        /// but has nothing to write, so the call does nothing.
        /// </summary>
        public async Task DeleteProfiloUtente(ProfiloUtente profiloUtente)
        {
            using (GlobalDbContext dbContext = GlobalDbContext.Instance())
            {
                ProfiloUtente profilo = dbContext.ProfiliUtente.Find(profiloUtente.Id);
                if (profilo != null)
                {
                    dbContext.ProfiliUtente.Remove(profilo);
                }
                await dbContext.SaveChangesAsync();
                dbContext.Dispose();
            }
        }

        #endregion

        #region IO - Impostazioni

        /// <summary>
        /// Returns the stored timestamp for this key, or midnight on January 1 of anno when no row
        /// exists. When a row exists, anno is ignored and the stored value is returned whatever its
        /// year.
        /// </summary>
        public DateTime GetLast_ArubaOutGetByFilename(string dbName, int anno)
        {
            this.switchDatabase(dbName);
            DateTime date = new DateTime(anno, 1, 1);
            string cmd = "SELECT Value FROM Impostazioni WHERE Key = 'UltimaRichiestaArubaOutGetByFilename'";
            // The untyped SqlQuery overload returns plain objects, so Cast<string> is needed
            // before ToList.
            List<string> result = _dbUser.Database.SqlQuery(typeof(string), cmd).Cast<string>().ToList();
            if (result.Count > 0)
            {
                // Parsing by fixed positions matches the "yyyy-MM-dd HH:mm:ss" layout the setter
                // writes. Year is taken from characters 0-3, month 5-6, day 8-9, hour 11-12,
                // minute 14-15 and second 17-18, skipping the separators at 4, 7, 10, 13 and 16. A
                // value shorter than 19 characters throws ArgumentOutOfRangeException, and
                // non-digits throw FormatException.
                string value = result.First();
                int year = int.Parse(value.Substring(0, 4));
                int month = int.Parse(value.Substring(5, 2));
                int day = int.Parse(value.Substring(8, 2));
                int hour = int.Parse(value.Substring(11, 2));
                int minute = int.Parse(value.Substring(14, 2));
                int second = int.Parse(value.Substring(17, 2));
                date = new DateTime(year, month, day, hour, minute, second);
            }
            return date;
        }

        /// <summary>
        /// Writes the timestamp in the same 19-character layout the getter parses, using 24-hour
        /// hours. INSERT OR REPLACE overwrites the existing row only when Key has a unique
        /// constraint; the getter takes First() in any case.
        /// </summary>
        public void SetLast_ArubaOutGetByFilename(string dbName, DateTime dateTime)
        {
            this.switchDatabase(dbName);
            string dt = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = "INSERT OR REPLACE INTO Impostazioni(Key, Value) VALUES ('UltimaRichiestaArubaOutGetByFilename', '" + dt + "')";
            _dbUser.Database.ExecuteSqlCommand(sql);
            // ExecuteSqlCommand has already run the statement at this point. SaveChanges only
            // flushes any other pending tracked changes on the cached context for this database.
            _dbUser.SaveChanges();
        }

        /// <summary>
        /// Same read pattern and fixed-position parsing as GetLast_ArubaOutGetByFilename, for a
        /// different key.
        /// </summary>
        public DateTime GetLast_ArubaOutFindByUsername(string dbName, int anno)
        {
            this.switchDatabase(dbName);
            DateTime date = new DateTime(anno, 1, 1);
            string cmd = "SELECT Value FROM Impostazioni WHERE Key = 'UltimaRichiestaArubaOutFindByUsername'";
            List<string> result = _dbUser.Database.SqlQuery(typeof(string), cmd).Cast<string>().ToList();
            if (result.Count > 0)
            {
                string value = result.First();
                int year = int.Parse(value.Substring(0, 4));
                int month = int.Parse(value.Substring(5, 2));
                int day = int.Parse(value.Substring(8, 2));
                int hour = int.Parse(value.Substring(11, 2));
                int minute = int.Parse(value.Substring(14, 2));
                int second = int.Parse(value.Substring(17, 2));
                date = new DateTime(year, month, day, hour, minute, second);
            }
            return date;
        }

        /// <summary>
        /// Same write pattern as SetLast_ArubaOutGetByFilename, for the key that
        /// GetLast_ArubaOutFindByUsername reads.
        /// </summary>
        public void SetLast_ArubaOutFindByUsername(string dbName, DateTime dateTime)
        {
            this.switchDatabase(dbName);
            string dt = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = "INSERT OR REPLACE INTO Impostazioni(Key, Value) VALUES ('UltimaRichiestaArubaOutFindByUsername', '" + dt + "')";
            _dbUser.Database.ExecuteSqlCommand(sql);
            _dbUser.SaveChanges();
        }

        /// <summary>
        /// Same read pattern and fixed-position parsing, for the key that
        /// SetLast_ArubaInFindByUsername writes.
        /// </summary>
        public DateTime GetLast_ArubaInFindByUsername(string dbName, int anno)
        {
            this.switchDatabase(dbName);
            DateTime date = new DateTime(anno, 1, 1);
            string cmd = "SELECT Value FROM Impostazioni WHERE Key = 'UltimaRichiestaArubaInFindByUsername'";
            List<string> result = _dbUser.Database.SqlQuery(typeof(string), cmd).Cast<string>().ToList();
            if (result.Count > 0)
            {
                string value = result.First();
                int year = int.Parse(value.Substring(0, 4));
                int month = int.Parse(value.Substring(5, 2));
                int day = int.Parse(value.Substring(8, 2));
                int hour = int.Parse(value.Substring(11, 2));
                int minute = int.Parse(value.Substring(14, 2));
                int second = int.Parse(value.Substring(17, 2));
                date = new DateTime(year, month, day, hour, minute, second);
            }
            return date;
        }

        /// <summary>
        /// Same write pattern, for the key that GetLast_ArubaInFindByUsername reads.
        /// </summary>
        public void SetLast_ArubaInFindByUsername(string dbName, DateTime dateTime)
        {
            this.switchDatabase(dbName);
            string dt = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = "INSERT OR REPLACE INTO Impostazioni(Key, Value) VALUES ('UltimaRichiestaArubaInFindByUsername', '" + dt + "')";
            _dbUser.Database.ExecuteSqlCommand(sql);
            _dbUser.SaveChanges();
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Selects the context for dbName and starts a transaction on its connection. The caller
        /// owns the returned transaction and must commit or dispose it. Add/Edit calls made with
        /// transaction set to true run on this same _dbUser and so join it, as long as no call with
        /// another dbName switches away in between. GetFattureInviate and GetFattureRicevute for
        /// the same name dispose and replace this context.
        /// </summary>
        public DbContextTransaction BeginTransaction(string dbName)
        {
            this.switchDatabase(dbName);
            return _dbUser.Database.BeginTransaction();
        }

        #endregion

        #region Codici Attivazione

        /// <summary>
        /// Inserts the code and returns codice.Id as it stands after SaveChangesAsync, which is
        /// where EF writes back any store-generated key.
        /// </summary>
        public async Task<int> AddCodiceAttivazione(string dbName, CodiceAttivazione codice)
        {
            this.switchDatabase(dbName);
            _dbUser.CodiciAttivazione.Add(codice);
            await _dbUser.SaveChangesAsync();
            return codice.Id;
        }

        /// <summary>
        /// Returns the first code with an exact match, or null. No ordering is applied, so with
        /// duplicate codes the row returned is not defined.
        /// </summary>
        public async Task<CodiceAttivazione> GetCodiceAttivazioneByCodice(string dbName, string codice)
        {
            this.switchDatabase(dbName);
            return await _dbUser.CodiciAttivazione.Where(c => c.Codice == codice).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns every activation code in the selected user database.
        /// </summary>
        public async Task<List<CodiceAttivazione>> GetCodiciAttivazioneUtente(string dbName)
        {
            this.switchDatabase(dbName);
            return await _dbUser.CodiciAttivazione.ToListAsync();
        }

        #endregion

        #region Login

        /// <summary>
        /// Inserts the login record and returns its Id after saving, the same way
        /// AddCodiceAttivazione does.
        /// </summary>
        public async Task<int> AddLoginAruba(string dbName, LoginAruba login)
        {
            this.switchDatabase(dbName);
            _dbUser.LoginAruba.Add(login);
            await _dbUser.SaveChangesAsync();
            return login.Id;
        }

        /// <summary>
        /// Treats the highest Id for the username as the most recent login. Returns null when the
        /// user has none.
        /// </summary>
        public async Task<LoginAruba> GetLastLoginAruba(string dbName, string username)
        {
            this.switchDatabase(dbName);
            return await _dbUser.LoginAruba.Where(la => la.UserName == username).OrderByDescending(la => la.Id).FirstOrDefaultAsync();
        }

        #endregion

        #region Fattura - Out

        /// <summary>
        /// Passes force so a fresh context answers each call instead of one holding entities loaded
        /// earlier. All rows are loaded, then filtered in memory. A null anno keeps every year; a
        /// null or 0 mese keeps every month, so mese 0 with an anno returns that whole year.
        /// </summary>
        public List<FatturaArubaOut> GetFattureInviate(string dbName, int? anno = null, int? mese = null)
        {
            this.switchDatabase(dbName, true);
            var fatture = _dbUser.FattureInviate.ToList();
            if (anno != null)
                fatture = fatture.Where(fi => fi.InvoiceDateAnno == anno).ToList();
            if (mese != null && mese != 0)
                fatture = fatture.Where(f => f.InvoiceDateMese == mese).ToList();
            return fatture;
        }

        /// <summary>
        /// Replace removes ".p7m" and ".xml" wherever they appear, not only at the end. For
        /// example, "name.xml.p7m" becomes "name", which matches stored Filename values such as
        /// "name.xml" or "name.xml.p7m" by prefix, provided the invoice number is also equal.
        /// </summary>
        public async Task<FatturaArubaOut> GetFatturaInviataByFilenameAruba(string dbName, string filename, string numeroFattura)
        {
            this.switchDatabase(dbName);
            filename = filename.Replace(".p7m", "").Replace(".xml", "");
            return await _dbUser.FattureInviate.Where(fi => fi.Filename.StartsWith(filename) && fi.InvoiceNumber == numeroFattura).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Exact match on the original file name. Returns the first hit or null.
        /// </summary>
        public async Task<FatturaArubaOut> GetFatturaInviataByFilenameOriginale(string dbName, string filename)
        {
            this.switchDatabase(dbName);
            return await _dbUser.FattureInviate.Where(fi => fi.FilenameOriginale == filename).FirstOrDefaultAsync();
        }

        /// <summary>
        /// With transaction set, dbName is not used: the SQL built by SqlAddCommand runs on the
        /// current _dbUser and the entity object is not attached to the context. Without it, the
        /// entity is added and saved through change tracking on the context for dbName.
        /// </summary>
        public async Task AddFatturaInviata(string dbName, FatturaArubaOut fattura, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = fattura.SqlAddCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                _dbUser.FattureInviate.Add(fattura);
                await _dbUser.SaveChangesAsync();
            }
        }

        /// <summary>
        /// The transaction branch runs the SQL from SqlEditCommand on the current context. The
        /// other branch copies values onto the stored row. When no row has the Id, that branch
        /// writes nothing.
        /// </summary>
        public async Task EditFatturaInviata(string dbName, FatturaArubaOut fattura, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = fattura.SqlEditCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                // Find looks in the context's local cache before querying, so on a reused context
                // it returns the already tracked instance.
                var item = _dbUser.FattureInviate.Find(fattura.Id);
                if (item != null)
                {
                    _dbUser.Entry(item).CurrentValues.SetValues(fattura);
                    await _dbUser.SaveChangesAsync();
                }
            }
        }

        #endregion

        #region Fattura - In

        /// <summary>
        /// Mirrors GetFattureInviate: it uses a fresh context, filters in memory, and treats a null
        /// or 0 mese as all months.
        /// </summary>
        public List<FatturaArubaIn> GetFattureRicevute(string dbName, int? anno = null, int? mese = null)
        {
            this.switchDatabase(dbName, true);
            var fatture = _dbUser.FattureRicevute.ToList();
            if (anno != null)
                fatture = fatture.Where(f => f.InvoiceDateAnno == anno).ToList();
            if (mese != null && mese != 0)
                fatture = fatture.Where(f => f.InvoiceDateMese == mese).ToList();
            return fatture;
        }

        /// <summary>
        /// Matches on both the given id and the invoice number. Returns the first hit or null.
        /// </summary>
        public async Task<FatturaArubaIn> GetFatturaRicevutaByNumero(string dbName, string arubaId, string numero)
        {
            this.switchDatabase(dbName);
            return await _dbUser.FattureRicevute.Where(fi => fi.ArubaId == arubaId && fi.InvoiceNumber == numero).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Does not call switchDatabase, so it searches whichever database was selected last. If
        /// none has been selected yet, _dbUser is null and the call throws.
        /// </summary>
        public async Task<FatturaArubaIn> GetFatturaRicevutaByNumero(int idfattura)
        {
            return await _dbUser.FattureRicevute.Where(fi => fi.Id == idfattura).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same two paths as AddFatturaInviata: raw SQL on the current context when transaction is
        /// set, or a tracked insert on the context for dbName otherwise.
        /// </summary>
        public async Task AddFatturaRicevuta(string dbName, FatturaArubaIn fattura, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = fattura.SqlAddCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                _dbUser.FattureRicevute.Add(fattura);
                await _dbUser.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Same two paths as EditFatturaInviata, for received invoices.
        /// </summary>
        public async Task EditFatturaRicevuta(string dbName, FatturaArubaIn fattura, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = fattura.SqlEditCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                var item = _dbUser.FattureRicevute.Find(fattura.Id);
                if (item != null)
                {
                    _dbUser.Entry(item).CurrentValues.SetValues(fattura);
                    await _dbUser.SaveChangesAsync();
                }
            }
        }

        #endregion

        #region Notifiche Out

        /// <summary>
        /// Returns every notification whose NomeFileAruba equals the given name. The list is empty
        /// when none match.
        /// </summary>
        public async Task<List<NotificaArubaOut>> NotificheFatturaInviataByFilename(string dbName, string nomeFileAruba)
        {
            this.switchDatabase(dbName);
            return await _dbUser.NotificheFattureInviate.Where(n => n.NomeFileAruba == nomeFileAruba).ToListAsync();
        }

        /// <summary>
        /// The count runs in the database through CountAsync, without loading the invoices.
        /// </summary>
        public async Task<int> GetNumeroFattureInviate(string dbName, int anno)
        {
            this.switchDatabase(dbName);
            // Invoices in status Scartata or ErroreElaborazione are left out of the yearly count of
            // sent invoices.
            return await _dbUser.FattureInviate.Where(f => f.InvoiceDateAnno == anno && f.InvoiceStatus != (int)InvoiceStatus.Scartata && f.InvoiceStatus != (int)InvoiceStatus.ErroreElaborazione).CountAsync();
        }

        /// <summary>
        /// Looks up a notification by its own Filename. Returns the first hit or null.
        /// </summary>
        public async Task<NotificaArubaOut> GetNotificaFatturaInviata_ByFilenameNotifica(string dbName, string filename)
        {
            this.switchDatabase(dbName);
            return await _dbUser.NotificheFattureInviate.Where(n => n.Filename == filename).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Raw SQL on the current context when transaction is set; otherwise a tracked insert on
        /// the context for dbName.
        /// </summary>
        public async Task AddNotificaFatturaInviata(string dbName, NotificaArubaOut notifica, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = notifica.SqlAddCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                _dbUser.NotificheFattureInviate.Add(notifica);
                await _dbUser.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Follows the same transaction/Find-and-copy split as the other Edit methods. A missing Id
        /// writes nothing.
        /// </summary>
        public async Task EditNotificaFatturaInviata(string dbName, NotificaArubaOut notifica, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = notifica.SqlEditCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                var item = _dbUser.NotificheFattureInviate.Find(notifica.Id);
                if (item != null)
                {
                    _dbUser.Entry(item).CurrentValues.SetValues(notifica);
                    await _dbUser.SaveChangesAsync();
                }
            }
        }

        #endregion

        #region Notifiche In

        /// <summary>
        /// Returns all notifications of received invoices with a matching NomeFileAruba. The list
        /// is empty when none match.
        /// </summary>
        public async Task<List<NotificaArubaIn>> NotificheFatturaRicevutaByFilename(string dbName, string nomeFileAruba)
        {
            this.switchDatabase(dbName);
            return await _dbUser.NotificheFattureRicevute.Where(n => n.NomeFileAruba == nomeFileAruba).ToListAsync();
        }

        /// <summary>
        /// Counts in the database for the given invoice year.
        /// </summary>
        public async Task<int> GetNumeroFattureRicevute(string dbName, int anno)
        {
            this.switchDatabase(dbName);
            // Received invoices in status Scartata are left out of the yearly count; unlike the sent
            // count, ErroreElaborazione still counts here.
            return await _dbUser.FattureRicevute.Where(f => f.InvoiceDateAnno == anno && f.InvoiceStatus != (int)InvoiceStatus.Scartata).CountAsync();
        }

        /// <summary>
        /// Looks up a received-invoice notification by its Filename. Returns the first hit or null.
        /// </summary>
        public async Task<NotificaArubaIn> GetNotificaFatturaRicevuta_ByFilenameNotifica(string dbName, string filename)
        {
            this.switchDatabase(dbName);
            return await _dbUser.NotificheFattureRicevute.Where(n => n.Filename == filename).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same transaction split as AddNotificaFatturaInviata, for received-invoice notifications.
        /// </summary>
        public async Task AddNotificaFatturaRicevuta(string dbName, NotificaArubaIn notifica, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = notifica.SqlAddCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                _dbUser.NotificheFattureRicevute.Add(notifica);
                await _dbUser.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Same transaction/Find-and-copy split. Nothing is saved when no row has the Id.
        /// </summary>
        public async Task EditNotificaFatturaRicevuta(string dbName, NotificaArubaIn notifica, bool transaction = false)
        {
            if (transaction)
            {
                var cmd = notifica.SqlEditCommand();
                await _dbUser.Database.ExecuteSqlCommandAsync(cmd);
            }
            else
            {
                this.switchDatabase(dbName);
                var item = _dbUser.NotificheFattureRicevute.Find(notifica.Id);
                if (item != null)
                {
                    _dbUser.Entry(item).CurrentValues.SetValues(notifica);
                    await _dbUser.SaveChangesAsync();
                }
            }
        }

        #endregion

        #region Controll (Not async)

        /// <summary>
        /// Returns true when at least one matching sent invoice exists. Count() counts every match
        /// before the comparison with zero.
        /// </summary>
        public bool ControlloFatturaInviata(string dbName, string numero, string pivaCliente)
        {
            this.switchDatabase(dbName);
            // A number counts as a duplicate only for the same receiver VAT code. Invoices in
            // status Scartata or Rifiutata are ignored, so those numbers can be reused.
            return _dbUser.FattureInviate.Where(f => f.InvoiceNumber == numero && f.ReceiverVatCode == pivaCliente
                    && f.InvoiceStatus != (int)InvoiceStatus.Scartata && f.InvoiceStatus != (int)InvoiceStatus.Rifiutata).Count() > 0;
        }

        #endregion

        #region Impostazioni

        /// <summary>
        /// Reads a global setting through a short-lived GlobalDbContext. The value is captured
        /// before the context is disposed at the end of the using block.
        /// </summary>
        public string GetImpostazione(string key)
        {
            String value = null;

            using (GlobalDbContext globalDbContext = GlobalDbContext.Instance())
            {
                value = globalDbContext.GetImpostazione(key);
            }
            return value;
        }

        /// <summary>
        /// Delegates to GlobalDbContext.SetImpostazione. Whether and how the value is saved is
        /// decided there, before the context is disposed.
        /// </summary>
        public void SetImpostazione(string key, string value)
        {
            using (GlobalDbContext globalDbContext = GlobalDbContext.Instance())
            {
                globalDbContext.SetImpostazione(key, value);
            }
        }

        #endregion

        #region Tools

        /// <summary>
        /// Points _dbUser at the context for dbName. Without force, the first call for a name
        /// creates and caches a context and later calls reuse it. With force, a cached context for
        /// the name is disposed and replaced, and a name not yet cached is created and added. A
        /// null dbName makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private void switchDatabase(string dbName, bool force = false)
        {
            if (_dbsUser == null)
                _dbsUser = new Dictionary<string, UserDbContext>();

            if(force)
            {
                if (_dbsUser.ContainsKey(dbName))
                {
                    // Disposing the old context detaches whatever it tracked. A transaction begun
                    // on it through BeginTransaction can no longer be used afterwards.
                    _dbsUser[dbName].Dispose();
                    _dbUser = UserDbContext.Instance(dbName);
                    _dbsUser[dbName] = _dbUser;
                    return;
                }

                _dbUser = UserDbContext.Instance(dbName);
                _dbsUser.Add(dbName, _dbUser);
            }
            else
            {
                if (_dbsUser.ContainsKey(dbName))
                {
                    _dbUser = _dbsUser[dbName];
                    return;
                }

                _dbUser = UserDbContext.Instance(dbName);
                _dbsUser.Add(dbName, _dbUser);
            }
        }

        #endregion
    }
}
