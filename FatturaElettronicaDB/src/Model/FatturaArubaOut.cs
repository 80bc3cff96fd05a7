/*
 * Entity for a sent invoice in the FatturaArubaOut table. It adds recipient fields, an original
 * file name and a send date to the shared FatturaAruba columns. It exposes some property names as
 * string constants and, like the other entities, builds raw INSERT and UPDATE SQL from the
 * TableBase helpers.
 */
using FatturaElettronicaDB.Model.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Linq.Mapping;
using TableAttribute = System.Data.Linq.Mapping.TableAttribute;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;
using static FatturaElettronicaCommon.Util;

namespace FatturaElettronicaDB.Model
{
    [Table(Name = "FatturaArubaOut")]
    public class FatturaArubaOut : FatturaAruba
    {
        // Literal property names
        public static String PROP_Id = "Id";
        /// <summary>
        /// These hold the property names as strings, so callers can name columns without repeating
        /// literals. Each value equals the matching column name.
        /// </summary>
        public static String PROP_ReceiverDescription = "ReceiverDescription";
        public static String PROP_ReceiverCountryCode = "ReceiverCountryCode";
        public static String PROP_ReceiverVatCode = "ReceiverVatCode";
        public static String PROP_ReceiverFiscalCode = "ReceiverFiscalCode";

        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32? Id { get; set; }
                
        /// <summary>
        /// Has its own column and index, separate from Filename, so an invoice can be found by
        /// either name.
        /// </summary>
        [Column(Name = "FilenameOriginale", DbType = "TEXT")]
        public string FilenameOriginale { get; set; }

        [Column(Name = "ReceiverDescription", DbType = "TEXT")]
        public string ReceiverDescription { get; set; }

        [Column(Name = "ReceiverCountryCode", DbType = "TEXT")]
        public string ReceiverCountryCode { get; set; }

        [Column(Name = "ReceiverVatCode", DbType = "TEXT")]
        public string ReceiverVatCode { get; set; }

        [Column(Name = "ReceiverFiscalCode", DbType = "TEXT")]
        public string ReceiverFiscalCode { get; set; }

        /// <summary>
        /// Added by a later migration step, which copies LastUpdateDB into it for rows that already
        /// existed.
        /// </summary>
        [Column(Name = "DataInvioDB", DbType = "TEXT")]
        public string DataInvioDB { get; set; }
        /// <summary>
        /// The setter writes only DataInvioDB, with no year or month columns.
        /// </summary>
        [NotMapped]
        public DateTime DataInvio {
            get { return stringToSystemDate(DataInvioDB); }
            set
            {
                DataInvioDB = systemDateToString(value);
            }
        }

        /// <summary>
        /// Column and value lists come from the same map, so their positions line up.
        /// </summary>
        public string SqlAddCommand()
        {
            var propertiesMap = propertiesNamesValues();
            return $@"INSERT INTO FatturaArubaOut ({string.Join(",", propertiesMap.Keys)}) VALUES ({string.Join(",", propertiesMap.Values)})";
        }

        /// <summary>
        /// Targets the row matching this instance's Id.
        /// </summary>
        public string SqlEditCommand()
        {
            List<string> propertyValues = editPropertiesNamesValues();
            return $@"UPDATE FatturaArubaOut SET {string.Join(",", propertyValues)} WHERE Id = {Id}";
        }
    }
    
}
