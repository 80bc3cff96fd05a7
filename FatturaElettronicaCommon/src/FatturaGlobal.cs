using System;
using System.IO;

namespace FatturaElettronicaCommon
{
    /// <summary>
    /// Values shared by every part: where the databases live and the descriptions of the FatturaPA
    /// document types.
    /// </summary>
    public static class FatturaGlobal
    {
        private static string _databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FatturaElettronica");

        /// <summary>
        /// Folder of the global and per-user databases, created on first read when missing.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                Directory.CreateDirectory(_databasePath);
                return _databasePath;
            }
            set { _databasePath = value; }
        }

        public static string NomeDatabaseGlobal { get; } = "FatturaElettronicaGlobal.db";

        /// <summary>
        /// Description of a TipoDocumento code, for example "Fattura" for TD01; an unknown code
        /// gives an empty string.
        /// </summary>
        public static string DescrizioneTipoDocumento(string tipoDocumento)
        {
            switch (tipoDocumento)
            {
                case "TD01": return "Fattura";
                case "TD02": return "Acconto/anticipo su fattura";
                case "TD03": return "Acconto/anticipo su parcella";
                case "TD04": return "Nota di credito";
                case "TD05": return "Nota di debito";
                case "TD06": return "Parcella";
                case "TD16": return "Integrazione fattura reverse charge interno";
                case "TD17": return "Integrazione/autofattura per acquisto servizi dall'estero";
                case "TD18": return "Integrazione per acquisto di beni intracomunitari";
                case "TD19": return "Integrazione/autofattura per acquisto di beni ex art.17 c.2 DPR 633/72";
                case "TD20": return "Autofattura per regolarizzazione e integrazione delle fatture";
                case "TD21": return "Autofattura per splafonamento";
                case "TD22": return "Estrazione beni da Deposito IVA";
                case "TD23": return "Estrazione beni da Deposito IVA con versamento dell'IVA";
                case "TD24": return "Fattura differita di cui all'art.21, comma 4, lett. a)";
                case "TD25": return "Fattura differita di cui all'art.21, comma 4, terzo periodo lett. b)";
                case "TD26": return "Cessione di beni ammortizzabili e per passaggi interni";
                case "TD27": return "Fattura per autoconsumo o per cessioni gratuite senza rivalsa";
                default: return string.Empty;
            }
        }
    }
}
