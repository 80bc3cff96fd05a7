/*
 * Unit tests for the invoice view models. They check how FatturaMetadata turns a local draft or a
 * sent or received invoice record into display text, status flags and error lists. They also check
 * the lookups between status text and status values, the label built for a notification, and the
 * change events raised by LottoFatture. Each test builds its own objects, so no state is shared
 * between tests.
 */
using FatturaElettronicaDB.Model;
using FatturaElettronicaLogic.Models;
using System;
using System.Collections.Generic;
using Xunit;

namespace FatturaElettronica.Tests
{
    public class ModelsTests
    {
        /// <summary>
        /// Builds a minimal invoice that passes the checks in BozzaFattura: a seller VAT code and
        /// company name, a buyer with a personal name, one body with a date, document type TD04 and
        /// exactly one attachment. Callers pass a null number or a wrong format to trigger single,
        /// known errors.
        /// </summary>
        private static Fattura fattura(string numero, string formato = "FPR12")
        {
            var fattura = new Fattura();
            var header = fattura.FatturaElettronicaHeader;
            header.DatiTrasmissione.FormatoTrasmissione = formato;
            header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice = "01234567890";
            header.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione = "Rossi S.r.l.";
            header.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodice = "09876543210";
            header.CessionarioCommittente.DatiAnagrafici.Anagrafica.CognomeNome = "Bianchi Luigi";
            var body = new FatturaElettronicaBody();
            body.DatiGenerali.DatiGeneraliDocumento.Numero = numero;
            body.DatiGenerali.DatiGeneraliDocumento.Data = new DateTime(2026, 12, 1);
            body.DatiGenerali.DatiGeneraliDocumento.TipoDocumento = "TD04";
            body.Allegati.Add(new Allegati());
            fattura.FatturaElettronicaBody.Add(body);
            return fattura;
        }

        [Fact]
        public void BozzaFattura()
        {
            // A draft still to be sent is validated when it is built, so a valid invoice gives the
            // "Valida" state, the OK icon and permission to delete.
            var bozza = new FatturaMetadata("f.xml", fattura("FT-1"), 0, StatoFattura.DaInviare);
            Assert.Equal("Valida", bozza.ValoreStato);
            Assert.True(bozza.OkVisible && !bozza.AlertVisible && bozza.FatturaEliminabile);
            Assert.Equal("(TD04) Nota di credito", bozza.TipoDocumento);
            Assert.Equal("Bianchi Luigi", bozza.DenominazioneCliFor);
            Assert.Equal("Rossi S.r.l.", bozza.DenominazioneFornitore);
            Assert.Equal("01/12/2026", bozza.DataDocumento);
            Assert.Equal("N° Allegati: 1", bozza.NumeroAllegati);

            // Exactly three faults are injected: the format FPX12, a seller with no company name
            // and no personal name, and a null document number.
            var errata = fattura(null, "FPX12");
            errata.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione = null;
            // SetFattura replaces the invoice on the existing object, and the state, icons and
            // error list are expected to be recomputed from it.
            bozza.SetFattura(errata);
            Assert.Equal("Contiene Errori", bozza.ValoreStato);
            Assert.True(bozza.AlertVisible && !bozza.OkVisible);
            // One error per injected fault; each message gives a code, the path to the faulty node
            // with the body index, and the reason.
            Assert.Equal(3, bozza.NumeroErrori);
            Assert.Contains("Errore[00001] - FatturaElettronicaHeader -> DatiTrasmissione -> FormatoTrasmissione: Il formato di trasmissione deve essere FPA12 o FPR12", bozza.Errori);
            Assert.Contains("Errore[00003] - FatturaElettronicaHeader -> CedentePrestatore -> DatiAnagrafici -> Anagrafica: Manca la denominazione o il cognome e nome", bozza.Errori);
            Assert.Contains("Errore[00005] - FatturaElettronicaBody[0] -> DatiGenerali -> DatiGeneraliDocumento -> Numero: Manca il numero del documento", bozza.Errori);
        }

        [Fact]
        public void FatturaInviata()
        {
            var fattura = new FatturaArubaOut { InvoiceNumber = "FT-1", ReceiverDescription = "Bianchi", InvoiceDate = new DateTime(2026, 12, 1), DataInvio = new DateTime(2026, 12, 2, 9, 30, 0), InvoiceStatus = (int)InvoiceStatus.Scartata };
            // A sent invoice takes its state from InvoiceStatus and not from validation, so
            // Scartata shows the error icon and the error list stays empty.
            var invio = new FatturaMetadata(fattura, StatoFattura.Inviata, new List<FatturaMetadata>());
            // The row receives a list holding one earlier send, while invio receives an empty
            // list; this is the difference the button checks below rely on.
            var riga = new FatturaMetadata(fattura, StatoFattura.Inviata, new List<FatturaMetadata> { invio });
            Assert.Equal("Scartata", riga.ValoreStato);
            Assert.True(riga.ErrorVisible && !riga.OkVisible && !riga.AlertVisible);
            Assert.Empty(riga.Errori);
            Assert.Equal("Bianchi", riga.DenominazioneCliFor);
            // The send time is formatted as day/month/year followed by a 24-hour time with
            // seconds.
            Assert.Equal("02/12/2026 09:30:00", riga.DataInvioRicezione);
            Assert.Equal(2026, riga.Anno);
            Assert.False(invio.ListaInviiBtnVisibile);
            Assert.True(riga.ListaInviiBtnVisibile);
            Assert.False(riga.ListaInviiVisibile);
            // The sends list stays hidden until it is opened; opening it also switches the toggle
            // button to the up chevron.
            riga.ListaInviiAperta = true;
            Assert.True(riga.ListaInviiVisibile);
            Assert.Equal("ChevronUpSolid", riga.ListaInviiBtnIcon);

            // Other statuses map to other icons: PresaInCarico shows the alert icon and Consegnata
            // shows the OK icon.
            fattura.InvoiceStatus = (int)InvoiceStatus.PresaInCarico;
            Assert.True(new FatturaMetadata(fattura, StatoFattura.Inviata, new List<FatturaMetadata>()).AlertVisible);
            fattura.InvoiceStatus = (int)InvoiceStatus.Consegnata;
            Assert.True(new FatturaMetadata(fattura, StatoFattura.Inviata, new List<FatturaMetadata>()).OkVisible);
        }

        [Fact]
        public void FatturaRicevuta()
        {
            // A received invoice takes its date from LastUpdate; the Letta flag drives the font
            // and Stampata is passed through unchanged.
            var fattura = new FatturaArubaIn { SenderDescription = "Rossi", LastUpdate = new DateTime(2026, 12, 3, 8, 0, 0), Letta = false, Stampata = true, InvoiceStatus = (int)InvoiceStatus.Ricevuta };
            var riga = new FatturaMetadata(fattura, StatoFattura.Ricevuta);
            Assert.Equal("Ricevuta", riga.ValoreStato);
            Assert.False(riga.OkVisible || riga.AlertVisible || riga.ErrorVisible);
            Assert.Equal("Rossi", riga.DenominazioneCliFor);
            Assert.Equal("03/12/2026 08:00:00", riga.DataInvioRicezione);
            // An unread invoice is shown in bold.
            Assert.Equal("Bold", riga.FontLetta);
            Assert.True(riga.Stampata);
            Assert.False(riga.ListaInviiBtnVisibile);
        }

        [Fact]
        public void StatiFattura()
        {
            Assert.Equal(InvoiceStatus.RecapitoImpossibile, InvoiceStatusDescription.FromValue("Recapito Impossibile").Status);
            Assert.Equal("Decorrenza Termini", InvoiceStatusDescription.FromInvoiceStatus(InvoiceStatus.DecorrenzaTermini).Value);
            // Lowercase text is still expected to resolve to a status.
            Assert.Equal(9, (int)InvoiceStatusDescription.FromValue("rifiutata").Status);
            // Unknown text, and a status that has no description, both give null rather than
            // throwing.
            Assert.Null(InvoiceStatusDescription.FromValue("sconosciuto"));
            Assert.Null(InvoiceStatusDescription.FromInvoiceStatus(InvoiceStatus.InvoiceMissingXml));
        }

        [Fact]
        public void Notifica()
        {
            var notifica = new NotificaMetadata(new NotificaArubaOut { Date = new DateTime(2026, 12, 2, 10, 15, 0), Filename = "IT01_1_RC_001.xml", DocType = "RC" });
            // The label joins the date, the file name, the document type in brackets and its
            // description, separated by dashes.
            Assert.Equal("02/12/2026 10:15:00 - IT01_1_RC_001.xml - [RC] Ricevuta di consegna", notifica.NomeNotifica);
        }

        [Fact]
        public void Lotto()
        {
            var lotto = new LottoFatture();
            var cambiate = new List<string>();
            // Records every property name raised, so both the order and the number of
            // notifications can be checked.
            lotto.PropertyChanged += (s, e) => cambiate.Add(e.PropertyName);
            lotto.PartitaIva = "01234567890";
            lotto.Anno = 2026;
            lotto.Lotto = 3;
            lotto.NumeroFatture = 12;
            lotto.Codice = "L3";
            // Each setter raises exactly one event, named after its own property, in the order the
            // properties were set.
            Assert.Equal(new[] { "PartitaIva", "Anno", "Lotto", "NumeroFatture", "Codice" }, cambiate);
            Assert.Equal(12, lotto.NumeroFatture);
            Assert.Equal("01234567890", new LottoFatture("01234567890", 2026, 3, 12, "L3").PartitaIva);
            // The parameterless constructor leaves numeric fields at zero.
            Assert.Equal(0, new LottoFatture().Anno);
        }
    }
}
