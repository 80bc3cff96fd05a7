/*
 * Entity view of the Impostazioni key/value table that BaseDbContext creates. Key is unique
 * through the index BaseDbContext adds, and Required matches the NOT NULL columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;

namespace FatturaElettronicaDB.Model
{
    [Table(Name = "Impostazioni")]
    public class Impostazione
    {
        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32 Id { get; set; }
                

        /// <summary>
        /// Declared VARCHAR here, while the table declares TEXT; SQLite gives both text affinity.
        /// </summary>
        [Column(Name = "Key", DbType = "VARCHAR")]
        [Required]
        public String Key { get; set; }
                
        [Column(Name = "Value", DbType = "VARCHAR")]
        [Required]
        public String Value { get; set; }
        
    }
}
