using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;

namespace FatturaElettronicaDB.Model.Base
{
    /// <summary>
    /// Builds the column lists of SqlAddCommand and SqlEditCommand from the Column attributes of
    /// the table's properties. Each value is written as an SQL literal: text in quotes with quotes
    /// doubled, NULL for null, 1 or 0 for bools, numbers in the invariant culture.
    /// </summary>
    public abstract class TableBase
    {
        /// <summary>
        /// Column name to value, for an INSERT. The database-generated key is left out.
        /// </summary>
        protected Dictionary<string, string> propertiesNamesValues()
        {
            return colonne().Where(c => !c.Key.IsDbGenerated).ToDictionary(c => c.Key.Name, c => valoreSql(c.Value));
        }

        /// <summary>
        /// "Column = value" items, for an UPDATE. The primary key is left out.
        /// </summary>
        protected List<string> editPropertiesNamesValues()
        {
            return colonne().Where(c => !c.Key.IsPrimaryKey).Select(c => $"{c.Key.Name} = {valoreSql(c.Value)}").ToList();
        }

        private IEnumerable<KeyValuePair<ColumnAttribute, object>> colonne()
        {
            return GetType().GetProperties()
                .Select(p => new { Column = p.GetCustomAttribute<ColumnAttribute>(), Property = p })
                .Where(c => c.Column != null)
                .Select(c => new KeyValuePair<ColumnAttribute, object>(c.Column, c.Property.GetValue(this)));
        }

        private static string valoreSql(object value)
        {
            if (value == null) return "NULL";
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
