/*
 * Drives FatturaDbLogic over global and per-user data. Profiles and settings take no database
 * name. Invoices, notifications, activation codes, Aruba logins and last-request times go to the
 * user database named by Db. Helpers build sent and received invoices from a number, a date and a
 * status, so counts and filters can be traced case by case. Where a test reads back through a new
 * FatturaDbLogic, a separate instance from the one that wrote the value does the checking.
 */
using FatturaElettronicaCommon;
using FatturaElettronicaDB.Model;
using FatturaElettronicaLogic;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace FatturaElettronica.Tests
{
    /// <summary>
    /// FatturaDbLogic on real SQLite files in a new folder for each test.
    /// </summary>
    public class DbLogicTests
    {
        /// <summary>
        /// Every user-database call passes this name, and with DatabasePath set per test the file
        /// sits in that test's own folder.
        /// </summary>
        private const string Db = "utente.db";
        private readonly FatturaDbLogic _logic = new FatturaDbLogic();

        public DbLogicTests()
        {
            // A random folder under the temp path for each test, since xUnit builds a new instance
            // for each one.
            FatturaGlobal.DatabasePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        private static FatturaArubaOut inviata(string numero, DateTime data, InvoiceStatus stato, string piva = "02")
        {
            // A sent invoice gets Filename IT01_n.xml.p7m, original name n.xml and receiver "02"
            // unless another is given. The lookups and number checks below rely on these values.
            return new FatturaArubaOut { Filename = $"IT01_{numero}.xml.p7m", FilenameOriginale = numero + ".xml", InvoiceNumber = numero, ReceiverVatCode = piva, InvoiceDate = data, InvoiceStatus = (int)stato };
        }

        private static FatturaArubaIn ricevuta(string numero, DateTime data, InvoiceStatus stato)
        {
            // A received invoice gets ArubaId "id" plus its number, for example "id1" for number
            // 1.
            return new FatturaArubaIn { ArubaId = "id" + numero, InvoiceNumber = numero, InvoiceDate = data, InvoiceStatus = (int)stato };
        }

        [Fact]
        public async Task Profili()
        {
            await _logic.AddProfiloUtente(new ProfiloUtente { NomeProfilo = "Mario", PartitaIva = "01234567890" });
            var profilo = _logic.GetProfiliUtente().Single();
            // IsSalvato is true on the profile read back after saving.
            Assert.True(profilo.IsSalvato);
            Assert.Equal("01234567890", (await _logic.GetProfiloUtenteById(profilo.Id)).PartitaIva);

            profilo.PartitaIva = "09876543210";
            await _logic.EditProfiloUtente(profilo);
            Assert.Equal("09876543210", _logic.GetProfiloUtenteByNomeProfilo("Mario").PartitaIva);

            await _logic.DeleteProfiloUtente(profilo);
            // After deletion, the lookup by profile name gives null.
            Assert.Null(_logic.GetProfiloUtenteByNomeProfilo("Mario"));
        }

        [Fact]
        public void UltimeRichieste()
        {
            // With nothing stored, the getter returns 1 January of the year passed: 2025 gives
            // 2025-01-01.
            Assert.Equal(new DateTime(2025, 1, 1), _logic.GetLast_ArubaOutGetByFilename(Db, 2025));
            var data = new DateTime(2026, 5, 7, 14, 3, 9);
            _logic.SetLast_ArubaOutGetByFilename(Db, data);
            _logic.SetLast_ArubaOutFindByUsername(Db, data.AddDays(1));
            _logic.SetLast_ArubaInFindByUsername(Db, data.AddDays(2));
            // The three times are stored apart, and a second Set on the same one replaces the
            // first: data plus three days, not two, is read back.
            _logic.SetLast_ArubaInFindByUsername(Db, data.AddDays(3));
            Assert.Equal(data, _logic.GetLast_ArubaOutGetByFilename(Db, 2025));
            Assert.Equal(data.AddDays(1), _logic.GetLast_ArubaOutFindByUsername(Db, 2025));
            Assert.Equal(data.AddDays(3), _logic.GetLast_ArubaInFindByUsername(Db, 2025));
        }

        [Fact]
        public async Task Transazioni()
        {
            using (var transazione = _logic.BeginTransaction(Db))
            {
                // The adds pass true, as every call made inside a transaction in this file does.
                // After Rollback neither table keeps a row.
                await _logic.AddFatturaInviata(Db, inviata("1", new DateTime(2026, 1, 2), InvoiceStatus.Inviata), true);
                await _logic.AddFatturaRicevuta(Db, ricevuta("1", new DateTime(2026, 1, 2), InvoiceStatus.Ricevuta), true);
                transazione.Rollback();
            }
            Assert.Empty(_logic.GetFattureInviate(Db));
            Assert.Empty(_logic.GetFattureRicevute(Db));

            using (var transazione = _logic.BeginTransaction(Db))
            {
                var fattura = inviata("2", new DateTime(2026, 1, 2), InvoiceStatus.Inviata);
                // Single quotes in the description and in the notification file name check that
                // text containing the SQL string delimiter is stored and found back intact.
                fattura.ReceiverDescription = "L'Officina";
                await _logic.AddFatturaInviata(Db, fattura, true);
                await _logic.AddNotificaFatturaInviata(Db, new NotificaArubaOut { Filename = "n'1.xml", Date = new DateTime(2026, 1, 3) }, true);
                transazione.Commit();
            }
            var salvata = _logic.GetFattureInviate(Db).Single();
            Assert.Equal("L'Officina", salvata.ReceiverDescription);
            Assert.Equal(new DateTime(2026, 1, 2), salvata.InvoiceDate);
            // A field never set reads back as null.
            Assert.Null(salvata.ReceiverFiscalCode);
            var notifica = await _logic.GetNotificaFatturaInviata_ByFilenameNotifica(Db, "n'1.xml");

            using (var transazione = _logic.BeginTransaction(Db))
            {
                // The invoice status and the notification type change in one transaction and are
                // committed together.
                salvata.InvoiceStatus = (int)InvoiceStatus.Consegnata;
                notifica.DocType = "RC";
                await _logic.EditFatturaInviata(Db, salvata, true);
                await _logic.EditNotificaFatturaInviata(Db, notifica, true);
                transazione.Commit();
            }
            Assert.Equal((int)InvoiceStatus.Consegnata, _logic.GetFattureInviate(Db).Single().InvoiceStatus);
            // A separate instance sees the committed DocType.
            Assert.Equal("RC", (await new FatturaDbLogic().GetNotificaFatturaInviata_ByFilenameNotifica(Db, "n'1.xml")).DocType);
        }

        [Fact]
        public async Task CodiciAttivazione()
        {
            // AddCodiceAttivazione returns the new row's id, and the lookup by code gives that id
            // back. An unknown code gives null, and the list keeps insertion order.
            var id = await _logic.AddCodiceAttivazione(Db, new CodiceAttivazione { Codice = "ABC-123" });
            await _logic.AddCodiceAttivazione(Db, new CodiceAttivazione { Codice = "DEF-456" });
            Assert.Equal(id, (await _logic.GetCodiceAttivazioneByCodice(Db, "ABC-123")).Id);
            Assert.Null(await _logic.GetCodiceAttivazioneByCodice(Db, "XYZ"));
            Assert.Equal(new[] { "ABC-123", "DEF-456" }, (await _logic.GetCodiciAttivazioneUtente(Db)).Select(c => c.Codice));
        }

        [Fact]
        public async Task LoginAruba()
        {
            await _logic.AddLoginAruba(Db, new LoginAruba { UserName = "mario", AccessToken = "a1" });
            await _logic.AddLoginAruba(Db, new LoginAruba { UserName = "mario", AccessToken = "a2", Issued = new DateTime(2026, 1, 1, 10, 0, 0) });
            await _logic.AddLoginAruba(Db, new LoginAruba { UserName = "luigi", AccessToken = "b1" });
            // a2 is both the later of mario's two rows and the one with the later Issued, and
            // luigi's row is not considered. Issued comes back unchanged.
            var login = await new FatturaDbLogic().GetLastLoginAruba(Db, "mario");
            Assert.Equal("a2", login.AccessToken);
            Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 0), login.Issued);
        }

        [Fact]
        public async Task FattureInviate()
        {
            var fattura = inviata("1", new DateTime(2026, 3, 5), InvoiceStatus.Consegnata);
            // Saving fills fattura.Id, which the lookups and the edit below use.
            await _logic.AddFatturaInviata(Db, fattura);
            await _logic.AddFatturaInviata(Db, inviata("2", new DateTime(2026, 4, 1), InvoiceStatus.Scartata));
            await _logic.AddFatturaInviata(Db, inviata("3", new DateTime(2026, 4, 2), InvoiceStatus.ErroreElaborazione));
            await _logic.AddFatturaInviata(Db, inviata("4", new DateTime(2026, 4, 3), InvoiceStatus.Rifiutata));
            await _logic.AddFatturaInviata(Db, inviata("5", new DateTime(2025, 4, 3), InvoiceStatus.Inviata));

            Assert.Equal(5, _logic.GetFattureInviate(Db).Count);
            // Month 0 means the whole year: the four 2026 invoices. Month 3 keeps only invoice 1
            // of 5 March.
            Assert.Equal(4, _logic.GetFattureInviate(Db, 2026, 0).Count);
            Assert.Equal("1", _logic.GetFattureInviate(Db, 2026, 3).Single().InvoiceNumber);
            // Scartata and ErroreElaborazione are not counted; Rifiutata is.
            Assert.Equal(2, await _logic.GetNumeroFattureInviate(Db, 2026));

            // Given IT01_1.xml, the lookup still finds the stored IT01_1.xml.p7m when the number
            // matches too. With number 2 it gives null.
            Assert.Equal(fattura.Id, (await _logic.GetFatturaInviataByFilenameAruba(Db, "IT01_1.xml", "1")).Id);
            Assert.Null(await _logic.GetFatturaInviataByFilenameAruba(Db, "IT01_1.xml", "2"));
            Assert.Equal(fattura.Id, (await _logic.GetFatturaInviataByFilenameOriginale(Db, "1.xml")).Id);

            fattura.ReceiverDescription = "Bianchi";
            await _logic.EditFatturaInviata(Db, fattura);
            // The edited description is read back from the database.
            Assert.Equal("Bianchi", _logic.GetFattureInviate(Db, 2026, 3).Single().ReceiverDescription);

            // Scartata and Rifiutata numbers may be used again; a number counts per customer.
            Assert.True(_logic.ControlloFatturaInviata(Db, "1", "02"));
            Assert.True(_logic.ControlloFatturaInviata(Db, "3", "02"));
            Assert.False(_logic.ControlloFatturaInviata(Db, "1", "03"));
            Assert.False(_logic.ControlloFatturaInviata(Db, "2", "02"));
            Assert.False(_logic.ControlloFatturaInviata(Db, "4", "02"));
        }

        [Fact]
        public async Task FattureRicevute()
        {
            var fattura = ricevuta("1", new DateTime(2026, 3, 5), InvoiceStatus.Ricevuta);
            await _logic.AddFatturaRicevuta(Db, fattura);
            await _logic.AddFatturaRicevuta(Db, ricevuta("2", new DateTime(2026, 4, 1), InvoiceStatus.Scartata));
            await _logic.AddFatturaRicevuta(Db, ricevuta("3", new DateTime(2026, 4, 2), InvoiceStatus.ErroreElaborazione));

            // The April 2026 listing returns Scartata and ErroreElaborazione alike: 2 rows. The
            // 2026 count below is also 2, made of invoices 1 and 3.
            Assert.Equal(2, _logic.GetFattureRicevute(Db, 2026, 4).Count);
            // Only Scartata is left out of the count of received invoices.
            Assert.Equal(2, await _logic.GetNumeroFattureRicevute(Db, 2026));
            // The invoice is found by ArubaId and number together; with a different number the
            // lookup gives null.
            Assert.Equal(fattura.Id, (await _logic.GetFatturaRicevutaByNumero(Db, "id1", "1")).Id);
            Assert.Null(await _logic.GetFatturaRicevutaByNumero(Db, "id1", "2"));

            fattura.Letta = true;
            await _logic.EditFatturaRicevuta(Db, fattura);
            // This overload takes only the row id, with no database name.
            Assert.True((await _logic.GetFatturaRicevutaByNumero(fattura.Id.Value)).Letta);
        }

        [Fact]
        public async Task Notifiche()
        {
            var inviata = new NotificaArubaOut { Filename = "IT01_1_RC_001.xml", NomeFileAruba = "IT01_1.xml", DocType = "RC" };
            await _logic.AddNotificaFatturaInviata(Db, inviata);
            await _logic.AddNotificaFatturaInviata(Db, new NotificaArubaOut { Filename = "IT01_2_MC_001.xml", NomeFileAruba = "IT01_2.xml" });
            // Sent-invoice notifications are looked up by NomeFileAruba, the invoice's file name,
            // so IT01_1.xml returns only the RC one and not the IT01_2 notification.
            Assert.Equal("RC", (await _logic.NotificheFatturaInviataByFilename(Db, "IT01_1.xml")).Single().DocType);
            inviata.Result = "OK";
            await _logic.EditNotificaFatturaInviata(Db, inviata);
            // The edited Result is read back by a separate instance.
            Assert.Equal("OK", (await new FatturaDbLogic().GetNotificaFatturaInviata_ByFilenameNotifica(Db, "IT01_1_RC_001.xml")).Result);

            var ricevuta = new NotificaArubaIn { Filename = "IT01_1_MT_001.xml", NomeFileAruba = "IT01_1.xml", DocType = "MT" };
            await _logic.AddNotificaFatturaRicevuta(Db, ricevuta);
            // Received-invoice notifications are found the same way, by the invoice's file name.
            Assert.Equal("MT", (await _logic.NotificheFatturaRicevutaByFilename(Db, "IT01_1.xml")).Single().DocType);
            ricevuta.Result = "EC01";
            await _logic.EditNotificaFatturaRicevuta(Db, ricevuta);
            Assert.Equal("EC01", (await new FatturaDbLogic().GetNotificaFatturaRicevuta_ByFilenameNotifica(Db, "IT01_1_MT_001.xml")).Result);
        }

        [Fact]
        public void Impostazioni()
        {
            // Settings go to the global database and are read back by a separate instance. A key
            // never set gives null.
            _logic.SetImpostazione("Tema", "Scuro");
            Assert.Equal("Scuro", new FatturaDbLogic().GetImpostazione("Tema"));
            Assert.Null(_logic.GetImpostazione("Lingua"));
        }
    }
}
