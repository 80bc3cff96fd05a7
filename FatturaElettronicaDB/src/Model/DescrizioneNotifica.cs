namespace FatturaElettronicaDB.Model
{
    /// <summary>
    /// Descriptions of the notification types of the exchange system (SDI).
    /// </summary>
    public static class DescrizioneNotifica
    {
        /// <summary>
        /// An unknown type gives an empty string.
        /// </summary>
        public static string Descrizione(string docType)
        {
            switch (docType)
            {
                case "RC": return "Ricevuta di consegna";
                case "NS": return "Notifica di scarto";
                case "MC": return "Notifica di mancata consegna";
                case "NE": return "Notifica esito cedente/prestatore";
                case "MT": return "File dei metadati";
                case "EC": return "Notifica di esito cessionario/committente";
                case "SE": return "Notifica di scarto esito";
                case "DT": return "Notifica di decorrenza termini";
                case "AT": return "Attestazione di avvenuta trasmissione con impossibilità di recapito";
                default: return string.Empty;
            }
        }
    }
}
