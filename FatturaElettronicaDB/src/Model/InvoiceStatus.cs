namespace FatturaElettronicaDB.Model
{
    /// <summary>
    /// States of an invoice, stored as their number. The English names stand for the same states
    /// as the Italian ones; InvoiceMissingXml has a value of its own.
    /// </summary>
    public enum InvoiceStatus
    {
        Sospesa,
        PresaInCarico,
        ErroreElaborazione,
        Inviata,
        Scartata,
        NonConsegnata,
        RecapitoImpossibile,
        Consegnata,
        Accettata,
        Rifiutata,
        DecorrenzaTermini,
        Ricevuta,
        InvoiceMissingXml,

        InvoiceMissingInteral = Sospesa,
        InvoiceMissingInternal = PresaInCarico,
        InvoiceUploadError = ErroreElaborazione,
        InvoiceSent = Inviata,
        InvoiceRejected = Scartata,
        InvoiceOmitted = NonConsegnata,
        InvoiceSendError = RecapitoImpossibile,
        InvoiceNotified = Consegnata,
        InvoiceAccepted = Accettata,
        InvoiceRefused = Rifiutata,
        InvoiceResended = DecorrenzaTermini
    }
}
