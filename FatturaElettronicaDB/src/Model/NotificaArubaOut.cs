/*
 * Row of the sent-notifications table: adds the database-generated Id and builds INSERT and UPDATE
 * text from the inherited columns through TableBase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using TableAttribute = System.Data.Linq.Mapping.TableAttribute;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;

namespace FatturaElettronicaDB.Model
{
    [Table(Name = "NotificaArubaOut")]
    public class NotificaArubaOut : NotificaAruba
    {
        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32? Id { get; set; }

        public string SqlAddCommand()
        {
            var propertiesMap = propertiesNamesValues();
            // Keys and Values come from the same Dictionary, so each column name lines up with its
            // literal. Id is left out because it is database-generated.
            return $@"INSERT INTO NotificaArubaOut ({string.Join(",", propertiesMap.Keys)}) VALUES ({string.Join(",", propertiesMap.Values)})";
        }

        public string SqlEditCommand()
        {
            List<string> propertyValues = editPropertiesNamesValues();
            // Meant for a row read back with its Id. The primary key itself is not in the SET
            // list.
            return $@"UPDATE NotificaArubaOut SET {string.Join(",", propertyValues)} WHERE Id = {Id}";
        }
    }
}
