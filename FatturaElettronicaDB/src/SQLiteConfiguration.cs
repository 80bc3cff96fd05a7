/*
 * Registers the SQLite ADO.NET and EF6 provider factories, and the EF provider services, so Entity
 * Framework can build models and queries for contexts on SQLiteConnection.
 */
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace FatturaElettronicaDB {

    /// <summary>
    /// Configuration for EntityFramework
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration {

        /// <summary>
        /// Class constructor
        /// </summary>
        public SQLiteConfiguration() {
            SetProviderFactory("System.Data.SQLite", System.Data.SQLite.SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", System.Data.SQLite.EF6.SQLiteProviderFactory.Instance);
            // The services object is taken from the EF6 factory through GetService and cast, then
            // registered under the same "System.Data.SQLite" invariant name as the first factory.
            SetProviderServices("System.Data.SQLite", (System.Data.Entity.Core.Common.DbProviderServices)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)));
        }
    }
}
