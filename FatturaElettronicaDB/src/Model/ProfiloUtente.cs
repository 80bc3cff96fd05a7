/*
 * One row of the ProfiloUtente table: a user profile with the provider credentials, the PEC and
 * domain data, and the folders for invoices to send and for exported sent and received invoices.
 * It does not derive from TableBase. Program creates a profile with only NomeProfilo,
 * UsernameAruba and PasswordAruba when GetProfiloUtenteByNomeProfilo finds none, so the other
 * columns keep their defaults: null text, zero and false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Linq.Mapping;
using TableAttribute = System.Data.Linq.Mapping.TableAttribute;
using ColumnAttribute = System.Data.Linq.Mapping.ColumnAttribute;

namespace FatturaElettronicaDB.Model
{
    [Table(Name = "ProfiloUtente")]
    public class ProfiloUtente
    {
        // Properties
        [Column(Name = "Id", IsDbGenerated = true, IsPrimaryKey = true, DbType = "INTEGER")]
        [Key]
        public Int32 Id { get; set; }

        [Column(Name = "Posizione", DbType = "INTEGER")]
        public int Posizione { get; set; }

        [Column(Name = "ServizioIntegrato", DbType = "INTEGER")]
        public int ServizioIntegrato { get; set; }

        [Column(Name = "NomeProfilo", DbType = "TEXT")]
        public string NomeProfilo { get; set; }

        [Column(Name = "PartitaIva", DbType = "TEXT")]
        public string PartitaIva { get; set; }

        [Column(Name = "UsernameAruba", DbType = "TEXT")]
        public string UsernameAruba { get; set; }

        /// <summary>
        /// A plain TEXT column. Program stores here the password given on its command line.
        /// </summary>
        [Column(Name = "PasswordAruba", DbType = "TEXT")]
        public string PasswordAruba { get; set; }

        [Column(Name = "Credenziali", DbType = "TEXT")]
        public string Credenziali { get; set; }

        [Column(Name = "Dominio", DbType = "TEXT")]
        public string Dominio { get; set; }

        [Column(Name = "Pec", DbType = "TEXT")]
        public string Pec { get; set; }

        [Column(Name = "PathFattureDaInviare", DbType = "TEXT")]
        public string PathFattureDaInviare { get; set; }

        [Column(Name = "PathFattureInviateEsporta", DbType = "TEXT")]
        public string PathFattureInviateEsporta { get; set; }

        [Column(Name = "PathFattureRicevuteEsporta", DbType = "TEXT")]
        public string PathFattureRicevuteEsporta { get; set; }

        /// <summary>
        /// The bool columns are INTEGER in the table. TableBase would write them as 1 or 0.
        /// </summary>
        [Column(Name = "AutomatizzaEsportazione", DbType = "INTEGER")]
        public bool AutomatizzaEsportazione { get; set; }

        [Column(Name = "CreaSottocartella", DbType = "INTEGER")]
        public bool CreaSottocartella { get; set; }

        /// <summary>
        /// True once the profile has been read from the database.
        /// </summary>
        [NotMapped]
        public bool IsSalvato { get; private set; }

        /// <summary>
        /// The setter of IsSalvato is private, so this is the only way to change it from outside. A
        /// new instance starts with false.
        /// </summary>
        public void SetIsSalvato(bool isSalvato)
        {
            IsSalvato = isSalvato;
        }
    }
}
