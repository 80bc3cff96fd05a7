/*
 * Holds the columns shared by the sent and received notification tables. The two derived classes
 * add only the Id and their table name, and TableBase turns the Column-attributed properties here
 * into SQL literals. Dates live in the text columns DateDB and NotificationDateDB. The DateTime
 * wrappers have no Column attribute, so TableBase skips them and only the text reaches the INSERT
 * or UPDATE.
 */
using FatturaElettronicaDB.Model.Base;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Linq.Mapping;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;
using static FatturaElettronicaCommon.Util;

namespace FatturaElettronicaDB.Model
{
    /// <summary>
    /// A notification of the exchange system about an invoice, sent (NotificaArubaOut) or received
    /// (NotificaArubaIn).
    /// </summary>
    public abstract class NotificaAruba : TableBase
    {
        // Properties
        [Column(Name = "DateDB", DbType = "TEXT")]
        public string DateDB { get; set; }
        /// <summary>
        /// Reading parses DateDB, and null or empty text gives DateTime.MinValue. Writing stores
        /// "yyyy-MM-dd HH:mm:ss", so a value with milliseconds comes back without them.
        /// </summary>
        [NotMapped]
        public DateTime Date {
            get { return stringToSystemDate(DateDB); }
            set { DateDB = systemDateToString(value); }
        }

        [Column(Name = "DocType", DbType = "TEXT")]
        public string DocType { get; set; }

        [Column(Name = "Filename", DbType = "TEXT")]
        public string Filename { get; set; }

        [Column(Name = "InvoiceId", DbType = "TEXT")]
        public string InvoiceId { get; set; }

        [Column(Name = "NotificationDateDB", DbType = "TEXT")]
        public string NotificationDateDB { get; set; }
        /// <summary>
        /// Same conversion as Date, over NotificationDateDB.
        /// </summary>
        [NotMapped]
        public DateTime NotificationDate {
            get { return stringToSystemDate(NotificationDateDB); }
            set { NotificationDateDB = systemDateToString(value); }
        }

        [Column(Name = "Number", DbType = "TEXT")]
        public string Number { get; set; }

        [Column(Name = "Result", DbType = "TEXT")]
        public string Result { get; set; }

        /// <summary>
        /// Program fills AnnoFattura and MeseFattura from the year and month of the invoice's date,
        /// not of the notification. TableBase writes them as plain invariant-culture numbers.
        /// </summary>
        [Column(Name = "AnnoFattura", DbType = "INTEGER")]
        public int AnnoFattura { get; set; }

        [Column(Name = "MeseFattura", DbType = "INTEGER")]
        public int MeseFattura { get; set; }

        [Column(Name = "NomeFileOriginale", DbType = "TEXT")]
        public string NomeFileOriginale { get; set; }

        /// <summary>
        /// Program sets this to the provider's file name of the invoice, which differs from
        /// Filename, the notification's own file name.
        /// </summary>
        [Column(Name = "NomeFileAruba", DbType = "TEXT")]
        public string NomeFileAruba { get; set; }
    }
}
