/*
 * Plain data shapes with public setters for the service's JSON messages: error bodies, the upload
 * result, the sign-in token, notification lists and paged invoice searches. The types nest rather
 * than call each other: FindByUsernameResponse holds InvoiceFile items, each with SenderReceiver
 * parties and InvoiceDetails entries, and NotificationGetByResult holds Notification items.
 */
using System;

namespace FatturaArubaLogic.Models
{
    public class Error
    {
        public Error()
        {
        }

        public string error { get; set; }

        public string message { get; set; }
    }

    /// <summary>
    /// Sign-in errors carry error_description, unlike Error above, which carries message.
    /// </summary>
    public class ErrorLogin
    {
        public ErrorLogin()
        {
        }
        public string error { get; set; }
        public string error_description { get; set; }
    }
    /// <summary>
    /// WSEmulator.PostAsync fills either uploadFileName or the errorCode and errorDescription pair
    /// and leaves the other side as empty strings, so there an empty errorCode marks success.
    /// </summary>
    public class UploadResponse
    {
        public UploadResponse()
        {
        }

        public string uploadFileName { get; set; }

        public string errorCode { get; set; }

        public string errorDescription { get; set; }
    }

    /// <summary>
    /// WSEmulator parses a body into this shape when the URL contains "uploadSigned".
    /// </summary>
    public class UploadSignedRequest
    {
        public UploadSignedRequest()
        {
        }

        public string dataFile { get; set; }
    }

    public class SigninResponse
    {

        public SigninResponse()
        {
        }

        public string access_token { get; set; }

        public string token_type { get; set; }

        public int expires_in { get; set; }

        public string refresh_token { get; set; }

        public string client_id { get; set; }

        public string userName { get; set; }

        public DateTime issued { get; set; }

        public DateTime expires { get; set; }
    }

    public class NotificationGetByResult
    {
        public NotificationGetByResult()
        {
        }
        /// <summary>
        /// count arrives alongside the array rather than being derived from it, and nothing here
        /// checks that the two agree.
        /// </summary>
        public int count { get; set; }
        public Notification[] notifications { get; set; }
    }

    public class Notification
    {
        public Notification()
        {
        }

        /// <summary>
        /// Nullable, so a missing or null date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public Nullable<DateTime> date { get; set; }

        public string docType { get; set; }

        public string file { get; set; }

        public string filename { get; set; }

        public string invoiceId { get; set; }

        public Nullable<DateTime> notificationDate { get; set; }

        public string number { get; set; }

        public string result { get; set; }
    }

    public class SenderReceiver
    {
        public SenderReceiver()
        {
        }

        public string description { get; set; }

        public string countryCode { get; set; }

        public string vatCode { get; set; }

        public string fiscalCode { get; set; }
    }

    public class InvoiceFile
    {
        public InvoiceFile()
        {
        }

        public string id { get; set; }

        public SenderReceiver sender { get; set; }

        public SenderReceiver receiver { get; set; }

        public string invoiceType { get; set; }

        public string docType { get; set; }

        public string file { get; set; }

        public string filename { get; set; }

        public InvoiceDetails[] invoices { get; set; }

        public string username { get; set; }

        public Nullable<DateTime> lastUpdate { get; set; }

        public int idSdi { get; set; }
    }

    public class FindByUsernameResponse
    {
        public FindByUsernameResponse()
        {
        }

        public InvoiceFile[] content { get; set; }

        public bool last { get; set; }

        public int totalElements { get; set; }

        public int totalPages { get; set; }

        public int size { get; set; }

        public int number { get; set; }

        public bool first { get; set; }

        public int numberOfElements { get; set; }
    }

    public class InvoiceDetails
    {
        public InvoiceDetails()
        {
        }

        /// <summary>
        /// Not nullable, unlike the dates on Notification and InvoiceFile, so an absent value
        /// leaves DateTime.MinValue.
        /// </summary>
        public DateTime invoiceDate { get; set; }

        public string number { get; set; }

        public string status { get; set; }
    }
}
