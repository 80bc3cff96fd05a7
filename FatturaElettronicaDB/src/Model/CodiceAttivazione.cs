/*
 * Entity for a row of the CodiceAttivazione table holding one Codice string. It can also render
 * itself as raw SQL INSERT and UPDATE text from the column and value lists built by TableBase
 * helpers.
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
    /// This is the LINQ to SQL Table attribute, aliased above. The EF table name still comes from
    /// the class name.
    /// </summary>
    [Table(Name = "CodiceAttivazione")]
    public class CodiceAttivazione : TableBase
    {
        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32 Id { get; set; }
                

        [Column(Name = "Codice", DbType = "TEXT")]
        public String Codice { get; set; }
        
        /// <summary>
        /// Keys and Values are read from the same map, so the column order and the value order
        /// match. Values go into the SQL text exactly as the helper formats them.
        /// </summary>
        public string SqlAddCommand()
        {
            var propertiesMap = propertiesNamesValues();
            return $@"INSERT INTO CodiceAttivazione ({string.Join(",", propertiesMap.Keys)}) VALUES ({string.Join(",", propertiesMap.Values)})";
        }

        /// <summary>
        /// Updates the row whose Id equals this instance's Id, using the "column=value" pairs built
        /// by the helper.
        /// </summary>
        public string SqlEditCommand()
        {
            List<string> propertyValues = editPropertiesNamesValues();
            return $@"UPDATE CodiceAttivazione SET {string.Join(",", propertyValues)} WHERE Id = {Id}";
        }

    }
}
