/*
 * Entity for a received invoice in the FatturaArubaIn table. It adds sender fields, read and
 * printed flags, and a print date to the shared FatturaAruba columns. Like the other entities, it
 * builds raw INSERT and UPDATE SQL from the TableBase helpers.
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
    /// <summary>
    /// The table name must match the CREATE TABLE statement in UserDbContext.
    /// </summary>
    [Table(Name = "FatturaArubaIn")]
    public class FatturaArubaIn : FatturaAruba
    {

        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32? Id { get; set; }
                
        /// <summary>
        /// SenderDescription and SenderVatCode have indexes in UserDbContext, so searches by them
        /// avoid full scans.
        /// </summary>
        [Column(Name = "SenderDescription", DbType = "TEXT")]
        public string SenderDescription { get; set; }
                
        [Column(Name = "SenderCountryCode", DbType = "TEXT")]
        public string SenderCountryCode { get; set; }
                
        [Column(Name = "SenderVatCode", DbType = "TEXT")]
        public string SenderVatCode { get; set; }
                
        [Column(Name = "SenderFiscalCode", DbType = "TEXT")]
        public string SenderFiscalCode { get; set; }

        /// <summary>
        /// Bools are kept in INTEGER columns; the migration sets Letta and Stampata to 0 on rows
        /// that existed before the columns were added.
        /// </summary>
        [Column(Name = "Letta", DbType = "INTEGER")]
        public bool Letta { get; set; }

        [Column(Name = "Stampata", DbType = "INTEGER")]
        public bool Stampata { get; set; }

        [Column(Name = "DataStampaDB", DbType = "TEXT")]
        public string DataStampaDB { get; set; }
        /// <summary>
        /// Unlike the FatturaAruba dates, this setter writes only the text column, with no year or
        /// month columns.
        /// </summary>
        [NotMapped]
        public DateTime DataStampa {
            get { return stringToSystemDate(DataStampaDB); }
            set
            {
                DataStampaDB = systemDateToString(value);
            }
        }

        /// <summary>
        /// Column and value lists come from one map, so their order matches.
        /// </summary>
        public string SqlAddCommand()
        {
            var propertiesMap = propertiesNamesValues();
            return $@"INSERT INTO FatturaArubaIn ({string.Join(",", propertiesMap.Keys)}) VALUES ({string.Join(",", propertiesMap.Values)})";
        }

        /// <summary>
        /// Targets the row matching this instance's Id.
        /// </summary>
        public string SqlEditCommand()
        {
            List<string> propertyValues = editPropertiesNamesValues();
            return $@"UPDATE FatturaArubaIn SET {string.Join(",", propertyValues)} WHERE Id = {Id}";
        }

    }
}
