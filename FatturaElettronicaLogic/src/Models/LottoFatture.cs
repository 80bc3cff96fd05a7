/*
 * Holds one batch entry: VAT number, year, batch number, invoice count and code. Each value is
 * kept through NotifyUIBase's GetValue and SetValue and announced with a property change. The full
 * constructor assigns through the setters, so each value there also raises its notification.
 */
using FatturaElettronicaCommon;

namespace FatturaElettronicaLogic.Models
{
    public class LottoFatture : NotifyUIBase
    {
        public LottoFatture() { }

        public LottoFatture(string piva, int anno, int lotto, int numfatt, string codice)
        {
            PartitaIva = piva;
            Anno = anno;
            Lotto = lotto;
            NumeroFatture = numfatt;
            Codice = codice;
        }

        /// <summary>
        /// Each setter stores the value through SetValue, keyed by the property expression, then
        /// raises the change explicitly; the getter reads back from the same store.
        /// </summary>
        public string PartitaIva
        {
            get { return GetValue(() => PartitaIva); }
            set
            {
                SetValue(() => PartitaIva, value);
                RaisePropertyChanged(() => PartitaIva);
            }
        }

        public int Anno
        {
            get { return GetValue(() => Anno); }
            set
            {
                SetValue(() => Anno, value);
                RaisePropertyChanged(() => Anno);
            }
        }

        public int Lotto
        {
            get { return GetValue(() => Lotto); }
            set
            {
                SetValue(() => Lotto, value);
                RaisePropertyChanged(() => Lotto);
            }
        }

        public int NumeroFatture
        {
            get { return GetValue(() => NumeroFatture); }
            set
            {
                SetValue(() => NumeroFatture, value);
                RaisePropertyChanged(() => NumeroFatture);
            }
        }

        public string Codice
        {
            get { return GetValue(() => Codice); }
            set
            {
                SetValue(() => Codice, value);
                RaisePropertyChanged(() => Codice);
            }
        }
    }
}
