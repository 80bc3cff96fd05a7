/*
 * Upload body WSEmulator uses for URLs without "uploadSigned"; credential and domain start empty,
 * dataFile null.
 */
namespace FatturaArubaLogic.Models
{
    public class UploadRequest
    {
        public string credential { get; set; } = string.Empty;

        public string domain { get; set; } = string.Empty;

        public UploadRequest()
        {
        }

        public string dataFile { get; set; }
    }
}
