/*
 * Presents a stored service notification as a list row, reading the file name, document type and
 * date through the wrapped NotificaAruba.
 */
using FatturaElettronicaCommon;
using FatturaElettronicaDB.Model;

namespace FatturaElettronicaLogic.Models
{
    public class NotificaMetadata : NotifyUIBase
    {
        private NotificaAruba _notificaAruba;

        public NotificaMetadata()
        {
        }

        public NotificaMetadata(NotificaAruba notificaAruba)
        {
            _notificaAruba = notificaAruba;
        }

        public string NomeNotifica
        {
            get
            {
                return string.Format("{0} - {1} - [{2}] {3}", _notificaAruba.Date.ToString("dd/MM/yyyy HH:mm:ss"), NomeFile, 
                    _notificaAruba.DocType, 
                    FatturaElettronicaDB.Model.DescrizioneNotifica.Descrizione(_notificaAruba.DocType));
            }
        }

        public string NomeFile
        {
            get
            {
                return _notificaAruba.Filename;
            }
        }

        public string DocType
        {
            get
            {
                return _notificaAruba.DocType;
            }
        }
    }
}
