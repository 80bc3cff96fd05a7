/*
 * Plain result record for one uploaded invoice, with no logic: file names, outcome code and
 * description, invoice date and number, transmission format, and the recipient's country, name,
 * tax code and VAT number.
 */
using System;

namespace FatturaElettronicaLogic.Models
{
    public class RisultatoUpload
    {
        public RisultatoUpload()
        {
        }

        public string NomeFile { get; set; }
        public string NomeFileOriginale { get; set; }

        public string Codice { get; set; }
        public string Descrizione { get; set; }

        public DateTime DataFattura { get; set; }
        public string NumeroFattura { get; set; }
        
        public string FormatoTrasmissione { get; set; }

        public string DestinatarioCodicePaese { get; set; }
        public string DestinatarioDescrizione { get; set; }
        public string DestinatarioCodiceFiscale { get; set; }
        public string DestinatarioPartitaIva { get; set; }

    }
}
