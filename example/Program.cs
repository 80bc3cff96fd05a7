/*
 * Runs one pass against the provider. It makes sure a profile exists, signs in and records the
 * token reply in a per-user database named after the username. It then uploads the invoice file
 * and copies the account's sent invoices, and each one's notifications, into that database unless
 * they are already stored. Finally it prints every stored sent invoice with the names of its
 * notifications.
 */
using FatturaArubaLogic;
using FatturaArubaLogic.Models;
using FatturaElettronicaCommon;
using FatturaElettronicaDB.Model;
using FatturaElettronicaLogic;
using FatturaElettronicaLogic.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Esempio
{
    /// <summary>
    /// Sends one invoice through the provider's service, keeps the sent invoices and their
    /// notifications in the user's database, then lists them.
    /// Arguments: database folder, username, password, invoice file.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Wait blocks Main until the async work ends, and a failure there surfaces wrapped in
            // an AggregateException. Fewer than four arguments throw IndexOutOfRangeException
            // before anything runs.
            esegui(args[0], args[1], args[2], args[3]).Wait();
        }

        private static async Task esegui(string cartella, string username, string password, string fileFattura)
        {
            // Set before any database call so the databases go in the given folder. The getter of
            // DatabasePath creates the folder when it is missing.
            FatturaGlobal.DatabasePath = cartella;
            var dbLogic = new FatturaDbLogic();
            // For example, the username "demo" gives "demo.db".
            var dbName = username + ".db";
            // The profile is keyed by NomeProfilo, so a second run with the same username adds
            // nothing.
            if (dbLogic.GetProfiloUtenteByNomeProfilo(username) == null)
                await dbLogic.AddProfiloUtente(new ProfiloUtente { NomeProfilo = username, UsernameAruba = username, PasswordAruba = password });

            var ws = new FatturaArubaWS();
            var login = await ws.Signin(new SigninParams(username, password));
            await dbLogic.AddLoginAruba(dbName, new LoginAruba { AccessToken = login.access_token, TokenType = login.token_type, ExpiresIn = login.expires_in, RefreshToken = login.refresh_token, ClientId = login.client_id, UserName = login.userName, Issued = login.issued, Expires = login.expires });

            // The whole file is read into memory and sent Base64-encoded in dataFile.
            var upload = await ws.UploadInvoice(login.access_token, new UploadRequest { dataFile = Convert.ToBase64String(File.ReadAllBytes(fileFattura)) });
            Console.WriteLine("Inviata: " + upload.uploadFileName);

            // Only the invoices in the reply to this one call are processed.
            var inviate = await ws.FattureInviate_FindByUsername(login.access_token, username, new FindByUsernameRequest());
            foreach (var invio in inviate.content)
            {
                // Only the first invoice detail of each file is used, for the duplicate check, the
                // stored number, date and status, and the year and month given to the
                // notifications.
                var dettaglio = invio.invoices[0];
                // The lookup by provider file name and invoice number keeps reruns from storing
                // the same invoice twice.
                if (await dbLogic.GetFatturaInviataByFilenameAruba(dbName, invio.filename, dettaglio.number) == null)
                {
                    // A null lastUpdate falls back to the current time for both LastUpdate and
                    // DataInvio. The provider's status text becomes the number of an InvoiceStatus
                    // through InvoiceStatusDescription.
                    await dbLogic.AddFatturaInviata(dbName, new FatturaArubaOut
                    {
                        ArubaId = invio.id, InvoiceType = invio.invoiceType, Filename = invio.filename, FilenameOriginale = Path.GetFileName(fileFattura),
                        Username = invio.username, LastUpdate = invio.lastUpdate ?? DateTime.Now, DataInvio = invio.lastUpdate ?? DateTime.Now, IdSdi = invio.idSdi,
                        ReceiverDescription = invio.receiver.description, ReceiverCountryCode = invio.receiver.countryCode, ReceiverVatCode = invio.receiver.vatCode, ReceiverFiscalCode = invio.receiver.fiscalCode,
                        InvoiceDate = dettaglio.invoiceDate, InvoiceNumber = dettaglio.number, InvoiceStatus = (int)InvoiceStatusDescription.FromValue(dettaglio.status).Status
                    });
                }

                // Notifications are fetched for every listed invoice, including ones stored
                // earlier, so notifications that arrived later are picked up too.
                var notifiche = await ws.NotificaFattureInviate_GetByInvoiceFilename(login.access_token, invio.filename);
                foreach (var notifica in notifiche.notifications)
                {
                    // Notifications are de-duplicated by their own file name.
                    if (await dbLogic.GetNotificaFatturaInviata_ByFilenameNotifica(dbName, notifica.filename) == null)
                    {
                        // Null dates from the provider fall back to the current time, which the
                        // Date setters store as text.
                        await dbLogic.AddNotificaFatturaInviata(dbName, new NotificaArubaOut
                        {
                            Date = notifica.date ?? DateTime.Now, DocType = notifica.docType, Filename = notifica.filename, InvoiceId = notifica.invoiceId,
                            NotificationDate = notifica.notificationDate ?? DateTime.Now, Number = notifica.number, Result = notifica.result,
                            AnnoFattura = dettaglio.invoiceDate.Year, MeseFattura = dettaglio.invoiceDate.Month, NomeFileOriginale = Path.GetFileName(fileFattura), NomeFileAruba = invio.filename
                        });
                    }
                }
            }

            // Lists what the per-user database holds, including invoices stored in earlier runs.
            foreach (var fattura in dbLogic.GetFattureInviate(dbName))
            {
                var riga = new FatturaMetadata(fattura, StatoFattura.Inviata, new List<FatturaMetadata>());
                Console.WriteLine("{0} - {1} - {2} - {3}", riga.NomeFile, riga.NumeroDocumento, riga.DenominazioneCliFor, riga.ValoreStato);
                foreach (var notifica in await dbLogic.NotificheFatturaInviataByFilename(dbName, fattura.Filename))
                    Console.WriteLine("    " + new NotificaMetadata(notifica).NomeNotifica);
            }
        }
    }
}
