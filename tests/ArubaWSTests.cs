/*
 * Runs the FatturaArubaWS client end to end against an ArubaWSServer inside the test process.
 * xUnit builds a new instance for each test. The constructor finds a free loopback port, starts a
 * new server there and points both service addresses, held in environment variables, at it before
 * it creates the client. Dispose stops that server afterwards, so every test starts from an empty
 * service. Most tests sign in, upload the sample invoice as mario, then read it back either as
 * sent by mario or as received by luigi.
 */
using ArubaWS;
using FatturaArubaLogic;
using FatturaArubaLogic.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace FatturaElettronica.Tests
{
    /// <summary>
    /// FatturaArubaWS against the stand-in service, started on a free loopback port for each test.
    /// The sample invoice goes from mario (01234567890) to luigi (09876543210).
    /// </summary>
    public class ArubaWSTests : IDisposable
    {
        /// <summary>
        /// Each account string is username, password and VAT code joined by colons, as Main takes
        /// them. mario's code is the one uploaded file names are built on, such as IT01234567890_
        /// followed by five hex digits.
        /// </summary>
        private readonly ArubaWSServer _server = new ArubaWSServer("mario:segreta:01234567890", "luigi:riservata:09876543210");
        private readonly FatturaArubaWS _ws;

        public ArubaWSTests()
        {
            // Binding port 0 lets the system choose a free port. The listener is stopped only to
            // free that port for the server, so runs don't depend on a fixed port number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server.Start(port);
            // The variables are set before the client is constructed, and wsIndirizzoErrato shows
            // the client takes its address when it is built. They are process-wide, so each
            // constructor overwrites whatever an earlier test left in them.
            Environment.SetEnvironmentVariable("FATTURA_ARUBA_AUTH_URL", $"http://127.0.0.1:{port}");
            Environment.SetEnvironmentVariable("FATTURA_ARUBA_WS_URL", $"http://127.0.0.1:{port}");
            _ws = new FatturaArubaWS();
        }

        public void Dispose()
        {
            // The environment variables are not restored here; the next test's constructor sets
            // them again.
            _server.Stop();
        }

        private static string File64(string name)
        {
            // Sample files are read from the test output folder and sent base64-encoded, the form
            // the upload requests carry in dataFile.
            return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)));
        }

        private async Task<string> token(string username, string password)
        {
            return (await _ws.Signin(new SigninParams(username, password))).access_token;
        }

        private async Task<string> uploadEsempio()
        {
            // Each call signs in again and uploads the same sample. The service gives every upload
            // its own file name, so FattureInviate can upload twice and find two invoices.
            return (await _ws.UploadInvoice(await token("mario", "segreta"), new UploadRequest { dataFile = File64("FatturaEsempio.xml") })).uploadFileName;
        }

        /// <summary>
        /// A client whose service address has a path that the stand-in doesn't serve: it answers 404.
        /// </summary>
        private static FatturaArubaWS wsIndirizzoErrato()
        {
            // The suffix is added to the value the constructor set, so within one test it yields a
            // single "/altro", and the next test starts again from the plain address.
            Environment.SetEnvironmentVariable("FATTURA_ARUBA_WS_URL", Environment.GetEnvironmentVariable("FATTURA_ARUBA_WS_URL") + "/altro");
            return new FatturaArubaWS();
        }

        [Fact]
        public async Task Signin()
        {
            var risposta = await _ws.Signin(new SigninParams("mario", "segreta"));
            Assert.False(string.IsNullOrEmpty(risposta.access_token));
            Assert.Equal("mario", risposta.userName);
            Assert.Equal("FatturaElettronica", risposta.client_id);
            // Both times come back filled in, with the expiry later than the issue time.
            Assert.True(risposta.expires > risposta.issued && risposta.issued > DateTime.MinValue);

            // A refused sign-in comes back as a plain Exception carrying the service's own
            // message, not as a typed one.
            var ex = await Assert.ThrowsAsync<Exception>(() => _ws.Signin(new SigninParams("mario", "sbagliata")));
            Assert.Equal("Nome utente o password non validi", ex.Message);
        }

        [Fact]
        public async Task RefreshToken()
        {
            var signin = await _ws.Signin(new SigninParams("mario", "segreta"));
            var refresh = await _ws.RefreshToken(signin.refresh_token);
            // Refreshing issues a different access token for the same user.
            Assert.NotEqual(signin.access_token, refresh.access_token);
            Assert.Equal("mario", refresh.userName);

            // A refresh token serves once.
            await Assert.ThrowsAsync<ArubaWSInvalidGrantException>(() => _ws.RefreshToken(signin.refresh_token));
        }

        [Fact]
        public async Task UploadInvoice()
        {
            Assert.Matches("^IT01234567890_[0-9A-F]{5}\\.xml$", await uploadEsempio());

            var token = await this.token("mario", "segreta");
            // The base64 of a bare <a/> element is well-formed XML but not an invoice, and it is
            // refused with the service's reason text.
            var ex = await Assert.ThrowsAsync<Exception>(() => _ws.UploadInvoice(token, new UploadRequest { dataFile = Convert.ToBase64String(Encoding.UTF8.GetBytes("<a/>")) }));
            Assert.Equal("File fattura non valido: FatturaElettronica mancante", ex.Message);
            // An access token the service never issued gives the authentication error message.
            ex = await Assert.ThrowsAsync<Exception>(() => _ws.UploadInvoice("scaduto", new UploadRequest { dataFile = File64("FatturaEsempio.xml") }));
            Assert.Equal("Errore di autenticazione", ex.Message);
            // An empty token with an empty request yields null rather than an exception.
            Assert.Null(await _ws.UploadInvoice("", new UploadRequest()));
            // A path the server doesn't serve answers 404, and the client reports the HTTP reason
            // phrase "Not Found" as the message.
            ex = await Assert.ThrowsAsync<Exception>(() => wsIndirizzoErrato().UploadInvoice(token, new UploadRequest { dataFile = File64("FatturaEsempio.xml") }));
            Assert.Equal("Not Found", ex.Message);
        }

        [Fact]
        public async Task UploadSignedInvoice()
        {
            var token = await this.token("mario", "segreta");
            // A signed .p7m upload keeps its double extension, and the service still reads the
            // invoice inside it: the number FT-1 comes back through the sent-invoice lookup.
            var risposta = await _ws.UploadSignedInvoice(token, new UploadSignedRequest { dataFile = File64("FatturaEsempio.xml.p7m") });
            Assert.EndsWith(".xml.p7m", risposta.uploadFileName);
            Assert.Equal("FT-1", (await _ws.FattureInviate_GetByFilename(token, risposta.uploadFileName)).invoices[0].number);

            // The plain XML sample sent through the signed upload is refused because it carries no
            // signature.
            var ex = await Assert.ThrowsAsync<Exception>(() => _ws.UploadSignedInvoice(token, new UploadSignedRequest { dataFile = File64("FatturaEsempio.xml") }));
            Assert.Contains("il file non risulta firmato", ex.Message);
            ex = await Assert.ThrowsAsync<Exception>(() => wsIndirizzoErrato().UploadSignedInvoice(token, new UploadSignedRequest { dataFile = File64("FatturaEsempio.xml.p7m") }));
            Assert.Equal("Not Found", ex.Message);
        }

        [Fact]
        public async Task UploadSimulato()
        {
            // The upload below is tried while a Simulato.txt file containing "1" sits beside the
            // client's assembly. The token is obtained before that file exists.
            var simulato = Path.Combine(Path.GetDirectoryName(typeof(FatturaArubaWS).Assembly.Location), "Simulato.txt");
            var token = await this.token("mario", "segreta");
            File.WriteAllText(simulato, "1");
            try
            {
                var risposta = await _ws.UploadInvoice(token, new UploadRequest { dataFile = File64("FatturaEsempio.xml") });
                // Either outcome passes. One is an empty errorCode with a name built on the
                // buyer's VAT code 09876543210 and ending in .xml.p7m. The other is an empty name
                // with an error description.
                if (risposta.errorCode == string.Empty)
                    Assert.Matches("^IT09876543210_[0-9A-F]{5}\\.xml\\.p7m$", risposta.uploadFileName);
                else
                    Assert.True(risposta.uploadFileName == string.Empty && risposta.errorDescription != string.Empty);
            }
            finally
            {
                // Deleting in finally keeps the file from affecting later tests even when an
                // assertion above fails.
                File.Delete(simulato);
            }
            // The upload made while the file was present left nothing among mario's sent invoices
            // on the service.
            Assert.Empty((await _ws.FattureInviate_FindByUsername(token, "mario", new FindByUsernameRequest())).content);
        }

        [Fact]
        public async Task FattureInviate()
        {
            var filename = await uploadEsempio();
            await uploadEsempio();
            var token = await this.token("mario", "segreta");

            // Worked paging: two matching uploads with size 1 make pages 0 and 1. Page 1 therefore
            // holds one element and is last but not first, which also shows that pages count from
            // zero.
            var pagina = await _ws.FattureInviate_FindByUsername(token, "mario", new FindByUsernameRequest { size = 1, page = 1, vatcodeReceiver = "09876543210", startDate = DateTime.Today });
            Assert.Equal(2, pagina.totalElements);
            Assert.True(pagina.last && !pagina.first && pagina.content.Length == 1);
            // "1" occurs inside 09876543210, so the empty result shows the receiver filter does
            // not match on a substring.
            Assert.Empty((await _ws.FattureInviate_FindByUsername(token, "mario", new FindByUsernameRequest { vatcodeReceiver = "1" })).content);
            // An end date of yesterday leaves out both uploads made today.
            Assert.Empty((await _ws.FattureInviate_FindByUsername(token, "mario", new FindByUsernameRequest { endDate = DateTime.Today.AddDays(-1) })).content);

            var fattura = await _ws.FattureInviate_GetByFilename(token, filename);
            Assert.Equal("FT-1", fattura.invoices[0].number);
            // Reading by the id found through the file name leads back to the same file name.
            Assert.Equal(filename, (await _ws.FattureInviate_GetByInvoiceId(token, fattura.id)).filename);

            // A missing invoice gives the service's status and message chained into one text.
            var ex = await Assert.ThrowsAsync<Exception>(() => _ws.FattureInviate_GetByFilename(token, "IT0_00000.xml"));
            Assert.Equal("NotFound - Not Found - Exception: NotFound - Fattura non trovata", ex.Message);
        }

        [Fact]
        public async Task FattureRicevute()
        {
            var filename = await uploadEsempio();
            var token = await this.token("luigi", "riservata");

            // luigi finds mario's upload among his received invoices by the sender's VAT code.
            // Single holds because the server is new for each test.
            var fattura = (await _ws.FattureRicevute_FindByUsername(token, "luigi", new FindByUsernameRequest { vatcodeSender = "01234567890" })).content.Single();
            Assert.Equal(fattura.id, (await _ws.FattureRicevute_GetByFilename(token, filename)).id);
            Assert.Equal(filename, (await _ws.FattureRicevute_GetByInvoiceId(token, fattura.id)).filename);

            // The zip holds an entry named exactly as the uploaded file, and its XML carries the
            // invoice number.
            using (var zip = new ZipArchive(new MemoryStream(await _ws.FattureRicevute_GetZipByFilename(token, filename))))
            using (var xml = new StreamReader(zip.GetEntry(filename).Open()))
                Assert.Contains("<Numero>FT-1</Numero>", xml.ReadToEnd());
            var ex = await Assert.ThrowsAsync<Exception>(() => _ws.FattureRicevute_GetZipByFilename(token, "IT0_00000.xml"));
            Assert.Equal("NotFound - Not Found - Exception: NotFound - Fattura non trovata", ex.Message);
        }

        [Fact]
        public async Task NotificheFattureInviate()
        {
            var filename = await uploadEsempio();
            var token = await this.token("mario", "segreta");

            var notifiche = await _ws.NotificaFattureInviate_GetByInvoiceFilename(token, filename);
            // A newly uploaded sent invoice has exactly one notification, of type RC.
            var notifica = notifiche.notifications.Single();
            Assert.Equal("RC", notifica.docType);
            // The lookups by invoice id and by notification file name lead back to the same single
            // notification and invoice.
            Assert.Equal(1, (await _ws.NotificaFattureInviate_GetByInvoiceId(token, notifica.invoiceId)).count);
            Assert.Equal(notifica.invoiceId, (await _ws.NotificaFattureInviate_GetByFilename(token, notifica.filename)).invoiceId);
        }

        [Fact]
        public async Task NotificheFattureRicevute()
        {
            var filename = await uploadEsempio();
            var token = await this.token("luigi", "riservata");

            var notifica = (await _ws.NotificaFattureRicevute_GetByInvoiceFilename(token, filename)).notifications.Single();
            // On the received side the single notification is of type MT, and the lookups by id
            // and by file name agree with it.
            Assert.Equal("MT", notifica.docType);
            Assert.Equal(notifica.filename, (await _ws.NotificaFattureRicevute_GetByInvoiceId(token, notifica.invoiceId)).notifications.Single().filename);
            Assert.Equal(notifica.invoiceId, (await _ws.NotificaFattureRicevute_GetByFilename(token, notifica.filename)).invoiceId);
        }
    }
}
