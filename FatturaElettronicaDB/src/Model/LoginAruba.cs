/*
 * Maps one row of the LoginAruba table to the fields of a provider sign-in reply, which Program
 * copies from the Signin result and stores through AddLoginAruba. Unlike the notification classes
 * it does not derive from TableBase, so it has no SQL builders of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using TableAttribute = System.Data.Linq.Mapping.TableAttribute;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;

namespace FatturaElettronicaDB.Model
{
    /// <summary>
    /// One sign-in to the provider: the fields of its token reply.
    /// </summary>
    [Table(Name = "LoginAruba")]
    public class LoginAruba
    {
        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32 Id { get; set; }

        [Column(Name = "AccessToken", DbType = "TEXT")]
        public string AccessToken { get; set; }

        [Column(Name = "TokenType", DbType = "TEXT")]
        public string TokenType { get; set; }

        /// <summary>
        /// Program copies expires_in of the reply here. With the loopback service that is 1800, the
        /// seconds between Issued and Expires.
        /// </summary>
        [Column(Name = "ExpiresIn", DbType = "INTEGER")]
        public int ExpiresIn { get; set; }

        [Column(Name = "RefreshToken", DbType = "TEXT")]
        public string RefreshToken { get; set; }

        [Column(Name = "ClientId", DbType = "TEXT")]
        public string ClientId { get; set; }

        [Column(Name = "UserName", DbType = "TEXT")]
        public string UserName { get; set; }

        /// <summary>
        /// Issued and Expires are DateTime properties in TEXT columns. NotificaAruba instead keeps
        /// its dates as formatted strings through Util.
        /// </summary>
        [Column(Name = "Issued", DbType = "TEXT")]
        public DateTime Issued { get; set; }

        [Column(Name = "Expires", DbType = "TEXT")]
        public DateTime Expires { get; set; }
    }
}
