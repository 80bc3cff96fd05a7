/*
 * Holds two types. InvoiceStatusDescription pairs each InvoiceStatus value with a display label
 * and an Italian description, and can be looked up by enum or by label ignoring case. FatturaAruba
 * is the abstract base of the sent and received invoice entities and carries their shared columns.
 * Dates are stored as TEXT columns behind unmapped DateTime wrappers that convert through the Util
 * helpers. Their setters also fill integer year and month columns.
 */
using FatturaElettronicaDB.Model.Base;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Linq.Mapping;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;
using static FatturaElettronicaCommon.Util;

namespace FatturaElettronicaDB.Model
{
    /// <summary>
    /// Descrizioni degli stati possibili di una fattura
    /// </summary>
    public class InvoiceStatusDescription
    {
        /// <summary>
        /// Private, so instances only come from the static properties below.
        /// </summary>
        private InvoiceStatusDescription(InvoiceStatus invStatus, string value, string description)
        {
            Status = invStatus;
            Value = value;
            Description = description;
        }

        /// <summary>
        /// Status is the enum, Value is the label that FromValue matches after lowercasing, and
        /// Description is the longer text.
        /// </summary>
        public InvoiceStatus Status { get; private set; }
        public string Value { get; private set; }
        public string Description { get; private set; }


        // Descrizioni aggiuntive per la fatturazione elettronica
        public static InvoiceStatusDescription Sospesa
        {
            // Each getter builds a new instance on every read, so two reads are different
            // references; compare Status, not the objects.
            get { return new InvoiceStatusDescription(InvoiceStatus.Sospesa, "Sospesa", "La fattura è stata inviata ma ancora non risulta presa in carico"); }
        }
        public static InvoiceStatusDescription PresaInCarico
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.PresaInCarico, "Presa In Carico", "La fattura è in attesa di essere elaborata dai sistemi di Aruba e non risulta ancora trasmessa a SDI."); }
        }
        public static InvoiceStatusDescription ErroreElaborazione
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.ErroreElaborazione, "Errore Elaborazione", "Si è verificato un errore nell’elaborazione della fattura (Problema tecnico nell' invio allo SDI)."); }
        }
        public static InvoiceStatusDescription Inviata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Inviata, "Inviata", "La fattura è stata inviata al Sistema di Interscambio (SDI)."); }
        }
        public static InvoiceStatusDescription Scartata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Scartata, "Scartata", "La fattura è stata rifiutata dal Sistema di Interscambio (SDI) che ha restituito un codice di errore specifico."); }
        }
        public static InvoiceStatusDescription NonConsegnata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.NonConsegnata, "Non Consegnata", "La consegna della fattura da parte del Sistema di Interscambio (SDI) è fallita. Solo per le PA, verranno fatti ulteriori tentativi di consegna nei 10 giorni seguenti."); }
        }
        public static InvoiceStatusDescription RecapitoImpossibile
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.RecapitoImpossibile, "Recapito Impossibile", "La consegna della fattura da parte del Sistema di Intercambio (SDI) non è andata a buon fine. Non verranno effettuati ulteriori tentativi di consegna."); }
        }
        public static InvoiceStatusDescription Consegnata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Consegnata, "Consegnata", "La fattura è stata consegnata da parte del Sistema di Interscambio (SDI)."); }
        }
        public static InvoiceStatusDescription Accettata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Accettata, "Accettata", "Il cliente ha accettato la fattura consegnata dal Sistema di Interscambio (SDI)."); }
        }
        public static InvoiceStatusDescription Rifiutata
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Rifiutata, "Rifiutata", "Il cliente ha rifiutato fa fattura consegnata dal Sistema di Interscambio (SDI)."); }
        }
        public static InvoiceStatusDescription DecorrenzaTermini
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.DecorrenzaTermini, "Decorrenza Termini", "La fattura è stata consegnata da parte del sistema di Interscambio (SDI) ma il cliente non ha inoltrato alcuna risposta nei 15 successivi alla consegna."); }
        }
        public static InvoiceStatusDescription Ricevuta
        {
            get { return new InvoiceStatusDescription(InvoiceStatus.Ricevuta, "Ricevuta", "Fattura ricevuta da un fornitore"); }
        }

        /// <summary>
        /// Returns null for any enum value without a case, such as an integer cast to InvoiceStatus
        /// that matches no name.
        /// </summary>
        public static InvoiceStatusDescription FromInvoiceStatus(InvoiceStatus invStatus)
        {
            switch (invStatus)
            {
                case InvoiceStatus.Sospesa:
                    return Sospesa;
                case InvoiceStatus.PresaInCarico:
                    return PresaInCarico;
                case InvoiceStatus.ErroreElaborazione:
                    return ErroreElaborazione;
                case InvoiceStatus.Inviata:
                    return Inviata;
                case InvoiceStatus.Scartata:
                    return Scartata;
                case InvoiceStatus.NonConsegnata:
                    return NonConsegnata;
                case InvoiceStatus.RecapitoImpossibile:
                    return RecapitoImpossibile;
                case InvoiceStatus.Consegnata:
                    return Consegnata;
                case InvoiceStatus.Accettata:
                    return Accettata;
                case InvoiceStatus.Rifiutata:
                    return Rifiutata;
                case InvoiceStatus.DecorrenzaTermini:
                    return DecorrenzaTermini;
                case InvoiceStatus.Ricevuta:
                    return Ricevuta;
                default:
                    return null;
            }
        }

        public static InvoiceStatusDescription FromValue(string value)
        {
            // A null value throws here. Matching is on the lowercased label with its spaces:
            // "Presa In Carico" gives PresaInCarico, while "PresaInCarico" gives null.
            switch (value.ToLower())
            {
                case "sospesa":
                    return Sospesa;
                case "presa in carico":
                    return PresaInCarico;
                case "errore elaborazione":
                    return ErroreElaborazione;
                case "inviata":
                    return Inviata;
                case "scartata":
                    return Scartata;
                case "non consegnata":
                    return NonConsegnata;
                case "recapito impossibile":
                    return RecapitoImpossibile;
                case "consegnata":
                    return Consegnata;
                case "accettata":
                    return Accettata;
                case "rifiutata":
                    return Rifiutata;
                case "decorrenza termini":
                    return DecorrenzaTermini;
                case "ricevuta":
                    return Ricevuta;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Abstract and without a Table attribute; each subclass supplies its own table name and Id
    /// column.
    /// </summary>
    public abstract class FatturaAruba : TableBase
    {
        // Properties
        [Column(Name = "ArubaId", DbType = "TEXT")]
        public string ArubaId { get; set; }

        [Column(Name = "InvoiceType", DbType = "TEXT")]
        public string InvoiceType { get; set; }
        
        [Column(Name = "Filename", DbType = "TEXT")]
        public string Filename { get; set; }
        
        [Column(Name = "Username", DbType = "TEXT")]
        public string Username { get; set; }

        /// <summary>
        /// Stored text form of LastUpdate; assigning it directly leaves LastUpdateAnno and
        /// LastUpdateMese unchanged.
        /// </summary>
        [Column(Name = "LastUpdateDB", DbType = "TEXT")]
        public string LastUpdateDB { get; set; }
        /// <summary>
        /// NotMapped, so EF ignores it, and the getter parses LastUpdateDB again on each read.
        /// </summary>
        [NotMapped]
        public DateTime LastUpdate {
            get { return stringToSystemDate(LastUpdateDB); }
            // Keeps three columns in step. Example: 15 March 2019 stores its text form, with Anno
            // 2019 and Mese 3.
            set {
                LastUpdateDB = systemDateToString(value);
                LastUpdateAnno = value.Year;
                LastUpdateMese = value.Month;
            }
        }
        /// <summary>
        /// Only the LastUpdate setter fills these, so they can be used as year/month filters
        /// without parsing the text.
        /// </summary>
        [Column(Name = "LastUpdateAnno", DbType = "INTEGER")]
        public int LastUpdateAnno { get; set; }
        [Column(Name = "LastUpdateMese", DbType = "INTEGER")]
        public int LastUpdateMese { get; set; }

        [Column(Name = "IdSdi", DbType = "INTEGER")]
        public int IdSdi { get; set; }

        [Column(Name = "InvoiceDateDB", DbType = "TEXT")]
        public string InvoiceDateDB { get; set; }
        /// <summary>
        /// Same pattern as LastUpdate: one text column plus year and month columns, all written
        /// only through this setter.
        /// </summary>
        [NotMapped]
        public DateTime InvoiceDate {
            get { return stringToSystemDate(InvoiceDateDB); }
            set {
                InvoiceDateDB = systemDateToString(value);
                InvoiceDateAnno = value.Year;
                InvoiceDateMese = value.Month;
            }
        }
        /// <summary>
        /// Carries no DbType, unlike the other columns; the CREATE TABLE statements declare it
        /// INTEGER.
        /// </summary>
        [Column(Name = "InvoiceDateAnno")]
        public int InvoiceDateAnno { get; set; }
        [Column(Name = "InvoiceDateMese")]
        public int InvoiceDateMese { get; set; }

        [Column(Name = "InvoiceNumber", DbType = "TEXT")]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// Holds the status as an integer, so it must be cast to the InvoiceStatus enum before it
        /// can be passed to InvoiceStatusDescription.FromInvoiceStatus.
        /// </summary>
        [Column(Name = "InvoiceStatus", DbType = "INTEGER")]
        public int InvoiceStatus { get; set; }
        
    }
}
