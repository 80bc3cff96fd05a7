/*
 * Builds a display row for one electronic invoice from one of three sources: a parsed Fattura with
 * a body index (a local document, normally in the DaInviare state), an outgoing record with its
 * earlier sends, or an incoming record. Each constructor fills the same text, date and flag
 * properties. The parsed-document path reads the parties from the header and the rest from one
 * body. The record paths turn the service status into ok, alert or error flags through
 * elaboraStatoFatturaAruba. For DaInviare rows, validation of the held document runs at
 * construction when asked, otherwise on the first read of ValoreStato or Errori, and again after
 * SetFattura. Most getters are computed from StatoFattura.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using System.ComponentModel.DataAnnotations;

using FluentValidation.Results;

using FatturaElettronica;

using FatturaElettronicaCommon;
using FatturaElettronicaDB.Model;

namespace FatturaElettronicaLogic.Models
{
    /// <summary>
    /// Drives most computed properties below: DaInviare rows are validated locally and can be
    /// deleted, Inviata rows show an upload icon and the list of earlier sends, and Ricevuta rows
    /// show the supplier instead of the customer.
    /// </summary>
    public enum StatoFattura
    {
        DaInviare,
        Inviata,
        Ricevuta,
    }

    public class FatturaMetadata : NotifyUIBase
    {
        #region Var Private

        /// <summary>
        /// Parsed invoice behind rows built by the first constructor; the two record-based
        /// constructors leave it null, so GetFattura then returns null.
        /// </summary>
        private Fattura _fattura;
        /// <summary>
        /// Selects which entry of FatturaElettronicaBody this row describes; stays 0 for
        /// record-based rows.
        /// </summary>
        private int _bodyIndex;
        /// <summary>
        /// Result of the last validation; it stays null until validaFattura runs in the DaInviare
        /// state, which is how ValoreStato and Errori know to validate on first read.
        /// </summary>
        private FluentValidation.Results.ValidationResult _validResult;

        /// <summary>
        /// Count shown by NumeroAllegati; the first constructor and SetFattura keep it in step with
        /// AllegatiPresenti, and record-based rows set it to 0.
        /// </summary>
        public int _numeroAllegati;

        private bool _letta;
        /// <summary>
        /// Starts true so the send-list button depends only on state and list contents until a
        /// caller hides it through ListaInviiBtnVisibile.
        /// </summary>
        private bool _listaInviiBtnVisible = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads parties from the header and date, number, type and attachments from body
        /// bodyIndex. Pass valida true to validate now rather than on the first read of ValoreStato
        /// or Errori.
        /// </summary>
        public FatturaMetadata(string nomefile, Fattura fattura, int bodyIndex, StatoFattura statoFattura, bool valida = false)
        {
            _fattura = fattura;
            _bodyIndex = bodyIndex;

            NomeFile = nomefile;

            // Set before the validation at the end, since validaFattura does nothing unless the
            // state is DaInviare.
            StatoFattura = statoFattura;

            EliminabileVisibile = true;
            ListaInvii = new List<FatturaMetadata>();

            // Header
            
            var header = fattura.FatturaElettronicaHeader;

            FormatoTrasmissione = header.DatiTrasmissione.FormatoTrasmissione;

            // Anagrafica is cast to DenominazioneNomeCognome; a company name sits in
            // Denominazione, and when that is null or empty the person's CognomeNome is used
            // instead. The customer below follows the same rule.
            DenominazioneFornitore = ((FatturaElettronica.Common.DenominazioneNomeCognome)header.CedentePrestatore.DatiAnagrafici.Anagrafica).Denominazione;
            if (string.IsNullOrEmpty(DenominazioneFornitore))
            {
                DenominazioneFornitore = ((FatturaElettronica.Common.DenominazioneNomeCognome)header.CedentePrestatore.DatiAnagrafici.Anagrafica).CognomeNome;
            }
            PartitaIvaFornitore = header.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice;

            DenominazioneCliente = ((FatturaElettronica.Common.DenominazioneNomeCognome)header.CessionarioCommittente.DatiAnagrafici.Anagrafica).Denominazione;
            if (string.IsNullOrEmpty(DenominazioneCliente))
            {
                DenominazioneCliente = ((FatturaElettronica.Common.DenominazioneNomeCognome)header.CessionarioCommittente.DatiAnagrafici.Anagrafica).CognomeNome;
            }
            PartitaIvaCliente = header.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.IdCodice;

            // Body

            var body = fattura.FatturaElettronicaBody[bodyIndex];

            // Year and month come from the document date, so a date in March gives Mese 3;
            // DataDocumento shows it with two-digit day and month, e.g. day 5 of March as "05/03/"
            // followed by the four-digit year.
            Anno = body.DatiGenerali.DatiGeneraliDocumento.Data.Year;
            Mese = body.DatiGenerali.DatiGeneraliDocumento.Data.Month;

            NumeroDocumento = body.DatiGenerali.DatiGeneraliDocumento.Numero;

            DataDocumento = body.DatiGenerali.DatiGeneraliDocumento.Data.ToString("dd/MM/yyyy");
            DataDocumentoDT = body.DatiGenerali.DatiGeneraliDocumento.Data;

            // A local document has no send or receive time yet: the text stays empty and the
            // DateTime is DateTime.MinValue, while the last change is the moment the row is built.
            DataUltimaModificaDT = DateTime.Now;
            DataInvioRicezione = string.Empty;
            DataInvioRicezioneDT = DateTime.MinValue;

            var tipoDocumento = body.DatiGenerali.DatiGeneraliDocumento.TipoDocumento;
            var descrDocumento = FatturaGlobal.DescrizioneTipoDocumento(tipoDocumento);
            // Shown as the code in brackets followed by its description, e.g. code TD01 yields
            // "(TD01) " plus whatever FatturaGlobal.DescrizioneTipoDocumento returns for it.
            TipoDocumento = string.Format("({0}) {1}", tipoDocumento, descrDocumento);


            AllegatiPresenti = body.Allegati.Count > 0;
            _numeroAllegati = body.Allegati.Count;

            // Local rows start as read and not printed, with DataStampa at DateTime.MinValue.
            Letta = true;

            Stampata = false;
            DataStampa = DateTime.MinValue;

            if (valida)
            {
                validaFattura();
            }
        }

        /// <summary>
        /// Fills only the customer fields, so the supplier ones stay null, and stores listaInvii as
        /// given to feed the send-list properties. No parsed document is held, so TipoDocumento is
        /// empty and attachments are reported as none.
        /// </summary>
        public FatturaMetadata(FatturaArubaOut fattura, StatoFattura statoFattura, List<FatturaMetadata> listaInvii)
        {
            FormatoTrasmissione = fattura.InvoiceType;

            DenominazioneCliente = fattura.ReceiverDescription;
            PartitaIvaCliente = fattura.ReceiverVatCode;

            StatoFattura = statoFattura;

            // The record's integer status is cast to InvoiceStatus and described; this must come
            // before elaboraStatoFatturaAruba, which switches on it to set the ok, alert and error
            // flags.
            StatoFatturaAruba = InvoiceStatusDescription.FromInvoiceStatus((InvoiceStatus)fattura.InvoiceStatus);
            
            elaboraStatoFatturaAruba();

            // False here makes FatturaEliminabile false whatever the state.
            EliminabileVisibile = false;
            ListaInvii = listaInvii;

            Anno = fattura.InvoiceDateAnno;
            Mese = fattura.InvoiceDateMese;

            NumeroDocumento = fattura.InvoiceNumber;

            DataDocumento = fattura.InvoiceDate.ToString("dd/MM/yyyy");
            DataDocumentoDT = fattura.InvoiceDate;
            
            DataUltimaModificaDT = fattura.LastUpdate;
            // Outgoing rows take their send time from DataInvio, formatted down to the second.
            DataInvioRicezione = fattura.DataInvio.ToString("dd/MM/yyyy HH:mm:ss");
            DataInvioRicezioneDT = fattura.DataInvio;
            TipoDocumento = string.Empty;
            
            AllegatiPresenti = false;
            _numeroAllegati = 0;
            
            NomeFile = fattura.Filename;
            NomeFileOriginale = fattura.FilenameOriginale;
            
            Letta = true;

            Stampata = false;
            DataStampa = DateTime.MinValue;
        }

        /// <summary>
        /// Fills only the supplier fields and ArubaId, starts an empty send list, and copies the
        /// read, printed and print-date values from the record instead of using defaults.
        /// </summary>
        public FatturaMetadata(FatturaArubaIn fattura, StatoFattura statoFattura)
        {
            FormatoTrasmissione = fattura.InvoiceType;

            ArubaId = fattura.ArubaId;

            DenominazioneFornitore = fattura.SenderDescription;
            PartitaIvaFornitore = fattura.SenderVatCode;

            StatoFattura = statoFattura;

            StatoFatturaAruba = InvoiceStatusDescription.FromInvoiceStatus((InvoiceStatus)fattura.InvoiceStatus);
            
            elaboraStatoFatturaAruba();
            
            EliminabileVisibile = false;
            ListaInvii = new List<FatturaMetadata>();
            
            Anno = fattura.InvoiceDateAnno;
            Mese = fattura.InvoiceDateMese;
            
            NumeroDocumento = fattura.InvoiceNumber;
            
            DataDocumento = fattura.InvoiceDate.ToString("dd/MM/yyyy");
            DataDocumentoDT = fattura.InvoiceDate;
            
            DataUltimaModificaDT = fattura.LastUpdate;
            // Incoming rows have no separate receive time here, so LastUpdate serves as both last
            // change and receive time.
            DataInvioRicezione = fattura.LastUpdate.ToString("dd/MM/yyyy HH:mm:ss");
            DataInvioRicezioneDT = fattura.LastUpdate;
            TipoDocumento = string.Empty;
            
            AllegatiPresenti = false;
            _numeroAllegati = 0;
            
            NomeFile = fattura.Filename;
            
            // Goes through the Letta setter, which also raises the FontLetta change.
            Letta = fattura.Letta;

            Stampata = fattura.Stampata;
            DataStampa = fattura.DataStampa;
        }

        #endregion

        #region Properties

        // Doc
        public string FormatoTrasmissione { get; set; }
        /// <summary>
        /// Set only by the incoming-record constructor; null otherwise.
        /// </summary>
        public string ArubaId { get; set; }
        public string NomeFile { get; set; }
        /// <summary>
        /// Set only by the outgoing-record constructor; null otherwise.
        /// </summary>
        public string NomeFileOriginale { get; set; }
        /// <summary>
        /// Read-only; only the first constructor sets the underlying field.
        /// </summary>
        public int BodyIndex { get { return _bodyIndex; } }

        // Stato

        public InvoiceStatusDescription StatoFatturaAruba { get; set; }
        public StatoFattura StatoFattura { get; set; }

        /// <summary>
        /// For DaInviare the text reflects local validation, which runs on first read if needed;
        /// every other state shows the description of the service status set by the record
        /// constructors.
        /// </summary>
        public string ValoreStato
        {
            get
            {
                switch (StatoFattura)
                {
                    case StatoFattura.DaInviare:
                        if (_validResult == null)
                        {
                            validaFattura();
                        }

                        if (!_validResult.IsValid)
                        {
                            return "Contiene Errori";
                        }
                        else
                        {
                            return "Valida";
                        }
                        
                    default:
                        return StatoFatturaAruba.Value;
                }
            }
        }

        /// <summary>
        /// Needs both the visibility flag, which is false for record-based rows, and the DaInviare
        /// state.
        /// </summary>
        public bool FatturaEliminabile { get { return EliminabileVisibile && StatoFattura == StatoFattura.DaInviare; } }

        public bool EliminabileVisibile { get; set; }

        public bool SelezioneVisibile { get; set; }
        public bool IsSelezionata { get; set; }

        // Data
        public string DataInvioRicezioneIcon
        {
            get
            {
                switch (StatoFattura)
                {
                    case StatoFattura.Inviata:
                        return "CloudUploadAltSolid";
                    case StatoFattura.Ricevuta:
                        return "CloudDownloadAltSolid";
                    default:
                        return string.Empty;
                }
            }
        }
        public bool DataInvioRicezioneVisible
        {
            get
            {
                switch (StatoFattura)
                {
                    case StatoFattura.Inviata:
                    case StatoFattura.Ricevuta:
                        return true;
                    default:
                        return false;
                }
            }
        }

        // Versioni
        public List<FatturaMetadata> ListaInvii { get; set; }
        /// <summary>
        /// True only for sent rows that have earlier sends and whose list has been opened through
        /// ListaInviiAperta.
        /// </summary>
        public bool ListaInviiVisibile
        {
            get
            {
                return (StatoFattura == StatoFattura.Inviata && ListaInvii.Count() > 0 && ListaInviiAperta);
            }
        }

        /// <summary>
        /// The setter only stores a flag; the getter also needs the Inviata state and a non-empty
        /// ListaInvii, so setting true cannot show the button on its own.
        /// </summary>
        public bool ListaInviiBtnVisibile 
        {
            get
            {
                return (_listaInviiBtnVisible && StatoFattura == StatoFattura.Inviata && ListaInvii.Count() > 0);
            }

            set
            {
                _listaInviiBtnVisible = value;
            }
        }

        public bool ListaInviiAperta { get; set; }
        
        /// <summary>
        /// The chevron points down while the list is closed and up while it is open.
        /// </summary>
        public string ListaInviiBtnIcon
        {
            get
            {
                if (!ListaInviiAperta)
                {
                    return "ChevronDownSolid";
                }
                else
                {
                    return "ChevronUpSolid";
                }
            }
        }

        // CF
        public string DenominazioneFornitore { get; private set; }
        public string PartitaIvaFornitore { get; private set; }
        public string DenominazioneCliente { get; private set; }
        public string PartitaIvaCliente { get; private set; }

        /// <summary>
        /// Counterparty name: the supplier for received rows, the customer for every other state.
        /// </summary>
        public string DenominazioneCliFor
        {
            get
            {
                switch (StatoFattura)
                {
                    case StatoFattura.Ricevuta:
                        return DenominazioneFornitore;

                    default:
                        return DenominazioneCliente;
                }
            }
        }
        
        // Body

        public int Anno { get; private set; }
        public int Mese { get; private set; }
        public string NumeroDocumento { get; private set; }
        public string DataDocumento { get; private set; }
        public DateTime DataDocumentoDT { get; private set; }
        public DateTime DataUltimaModificaDT { get; private set; }
        public string DataInvioRicezione { get; private set; }
        public DateTime DataInvioRicezioneDT { get; private set; }

        public string TipoDocumento { get; private set; }
        
        public bool AllegatiPresenti { get; private set; }
        /// <summary>
        /// e.g. three attachments read "N° Allegati: 3".
        /// </summary>
        public string NumeroAllegati
        {
            get
            {
                return "N° Allegati: " + _numeroAllegati;
            }
        }

        // Stato

        public bool OkVisible { get; private set; }
        /// <summary>
        /// Set either by validaFattura, which sets only OkVisible and AlertVisible as opposites, or
        /// by elaboraStatoFatturaAruba; validation never touches ErrorVisible, so rows from a
        /// parsed document keep it false.
        /// </summary>
        public bool AlertVisible { get; private set; }
        public bool ErrorVisible { get; private set; }
        /// <summary>
        /// Set only by validation, so it stays 0 on record-based rows.
        /// </summary>
        public int NumeroErrori { get; private set; }
        /// <summary>
        /// Lists each validation error as "Errore[code] - path: message", with the dots in the
        /// property path turned into arrows, e.g. DatiGenerali.DatiGeneraliDocumento becomes
        /// "DatiGenerali -&gt; DatiGeneraliDocumento". A new list is built on every read.
        /// </summary>
        public List<string> Errori
        {
            get
            {
                if (_validResult == null)
                {
                    validaFattura();
                }

                List<string> errori = new List<string>();
                // Sent and received invoices are never validated: they have no errors to list.
                if (_validResult == null) return errori;
                foreach (var error in _validResult.Errors)
                {
                    errori.Add(string.Format("Errore[{0}] - {1}: {2}", error.ErrorCode, error.PropertyName.Replace(".", " -> "), error.ErrorMessage));
                }
                return errori;
            }
        }

        /// <summary>
        /// FontLetta is derived from this value, so the setter raises its change notification; no
        /// notification is raised for Letta itself.
        /// </summary>
        public bool Letta
        {
            get
            {
                return _letta;
            }

            set
            {
                _letta = value;

                RaisePropertyChanged(() => FontLetta);
            }
        }

        /// <summary>
        /// Read rows show in normal weight, unread rows in bold.
        /// </summary>
        public string FontLetta
        {
            get
            {
                if (Letta)
                {
                    return "Normal";
                }
                else
                {
                    return "Bold";
                }
            }
        }

        /// <summary>
        /// Plain properties with no change notification; incoming records supply their values, and
        /// the other constructors start them at false and DateTime.MinValue.
        /// </summary>
        public bool Stampata { get; set; }
        public DateTime DataStampa { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the held document, which is null for rows built from records.
        /// </summary>
        public Fattura GetFattura()
        {
            return _fattura;
        }

        /// <summary>
        /// Replaces the document and refreshes document type and attachment count from this
        /// instance's body, then revalidates, which updates the flags only while the state is DaInviare.
        /// </summary>
        public void SetFattura(Fattura fattura)
        {
            _fattura = fattura;

            var tipoDocumento = _fattura.FatturaElettronicaBody[_bodyIndex].DatiGenerali.DatiGeneraliDocumento.TipoDocumento;
            TipoDocumento = string.Format("({0}) {1}", tipoDocumento, FatturaGlobal.DescrizioneTipoDocumento(tipoDocumento));
            AllegatiPresenti = _fattura.FatturaElettronicaBody[_bodyIndex].Allegati.Count > 0;

            _numeroAllegati = _fattura.FatturaElettronicaBody[_bodyIndex].Allegati.Count;

            validaFattura();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs the library validation on the held document only in the DaInviare state; in any
        /// other state _validResult, the flags and NumeroErrori are left as they were. After a run
        /// exactly one of OkVisible and AlertVisible is true, and NumeroErrori equals the error
        /// count.
        /// </summary>
        private void validaFattura()
        {
            if (StatoFattura == StatoFattura.DaInviare)
            {
                _validResult = _fattura.Validate();

                OkVisible = (_validResult.Errors.Count == 0);
                AlertVisible = (_validResult.Errors.Count != 0);

                NumeroErrori = _validResult.Errors.Count;
            }
        }

        /// <summary>
        /// Sets at most one flag true. Sent, resent, notified and accepted give ok. Both
        /// missing-internal statuses and omitted give alert. Missing XML, refused, rejected, upload
        /// error and send error give error. Any other status clears all three.
        /// </summary>
        private void elaboraStatoFatturaAruba()
        {
            switch (StatoFatturaAruba.Status)
            {
                case InvoiceStatus.InvoiceMissingInteral:
                    OkVisible = false;
                    AlertVisible = true;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceMissingInternal:
                    OkVisible = false;
                    AlertVisible = true;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceMissingXml:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = true;
                    break;

                case InvoiceStatus.InvoiceOmitted:
                    OkVisible = false;
                    AlertVisible = true;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceRefused:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = true;
                    break;

                case InvoiceStatus.InvoiceRejected:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = true;
                    break;

                case InvoiceStatus.InvoiceUploadError:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = true;
                    break;

                case InvoiceStatus.InvoiceResended:
                    OkVisible = true;
                    AlertVisible = false;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceSent:
                    OkVisible = true;
                    AlertVisible = false;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceSendError:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = true;
                    break;

                case InvoiceStatus.InvoiceNotified:
                    OkVisible = true;
                    AlertVisible = false;
                    ErrorVisible = false;
                    break;

                case InvoiceStatus.InvoiceAccepted:
                    OkVisible = true;
                    AlertVisible = false;
                    ErrorVisible = false;
                    break;

                default:
                    OkVisible = false;
                    AlertVisible = false;
                    ErrorVisible = false;
                    break;

            }
        }

        #endregion
    }
}
