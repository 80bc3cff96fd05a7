// Stand-in for the e-invoicing provider's REST service (sign-in, invoices and notifications): a
// small HTTP server on loopback that keeps everything in memory. An invoice uploaded by one account
// reaches the account whose VAT code is its receiver's, and both get the notifications.
using FatturaArubaLogic.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace ArubaWS
{
    public class ArubaWSServer
    {
        private class Account
        {
            public string Username;
            public string Password;
            public string VatCode;
        }

        private static readonly Dictionary<string, Func<InvoiceFile, string>> _filtri = new Dictionary<string, Func<InvoiceFile, string>>
        {
            { "countrySender", i => i.sender.countryCode },
            { "vatcodeSender", i => i.sender.vatCode },
            { "fiscalcodeSender", i => i.sender.fiscalCode },
            { "countryReceiver", i => i.receiver.countryCode },
            { "vatcodeReceiver", i => i.receiver.vatCode },
            { "fiscalcodeReceiver", i => i.receiver.fiscalCode }
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Account> _accounts;
        private readonly Dictionary<string, Account> _accessTokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _refreshTokens = new Dictionary<string, Account>();
        private readonly List<InvoiceFile> _fattureInviate = new List<InvoiceFile>();
        private readonly List<InvoiceFile> _fattureRicevute = new List<InvoiceFile>();
        private readonly List<Notification> _notificheInviate = new List<Notification>();
        private readonly List<Notification> _notificheRicevute = new List<Notification>();
        private int _progressivo;

        /// <summary>
        /// Each account is given as "username:password:vatcode".
        /// </summary>
        public ArubaWSServer(params string[] accounts)
        {
            _accounts = accounts.Select(a => a.Split(':')).Select(a => new Account { Username = a[0], Password = a[1], VatCode = a[2] }).ToList();
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch (Exception) { return; }
                    lock (_listener) handle(ctx);
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void handle(HttpListenerContext ctx)
        {
            var body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var query = ctx.Request.QueryString;
            var parti = ctx.Request.Url.AbsolutePath.Split('/');
            if (ctx.Request.Url.AbsolutePath == "/auth/signin")
            {
                signin(ctx, HttpUtility.ParseQueryString(body));
                return;
            }

            Account account;
            var authorization = ctx.Request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ") || !_accessTokens.TryGetValue(authorization.Substring(7), out account))
            {
                reply(ctx, 401, new Error { error = "unauthorized", message = "Token non valido" });
                return;
            }
            if ((parti.Length != 5 && parti.Length != 4) || parti[1] != "services" || (parti[2] != "invoice" && parti[2] != "notification"))
            {
                reply(ctx, 404, new Error { error = "not_found", message = "Servizio inesistente" });
                return;
            }
            if (parti[3] == "upload" || parti[3] == "uploadSigned")
            {
                upload(ctx, account, body, parti[3] == "uploadSigned");
                return;
            }

            var fatture = (parti[3] == "out" ? _fattureInviate : _fattureRicevute).Where(f => f.username == account.Username).ToList();
            var azione = parti.Length == 5 ? parti[4] : string.Empty;
            if (parti[2] == "invoice")
            {
                if (azione == "findByUsername")
                    reply(ctx, 200, pagina(fatture.Where(f => f.username == query["username"]), query));
                else if (azione == "getZipByFilename")
                    replyZip(ctx, fatture.FirstOrDefault(f => f.filename == query["filename"]));
                else if (azione == "getByFilename")
                    reply(ctx, fatture.FirstOrDefault(f => f.filename == query["filename"]), "Fattura");
                else
                    reply(ctx, fatture.FirstOrDefault(f => f.id == azione), "Fattura");
                return;
            }

            var notifiche = (parti[3] == "out" ? _notificheInviate : _notificheRicevute).Where(n => fatture.Any(f => f.id == n.invoiceId)).ToList();
            if (azione == "getByFilename")
            {
                reply(ctx, notifiche.FirstOrDefault(n => n.filename == query["filename"]), "Notifica");
                return;
            }
            var fattura = azione == "getByInvoiceFilename" ? fatture.FirstOrDefault(f => f.filename == query["invoiceFilename"]) : fatture.FirstOrDefault(f => f.id == azione);
            var notificheFattura = notifiche.Where(n => n.invoiceId == fattura?.id).ToArray();
            reply(ctx, fattura == null ? null : new NotificationGetByResult { count = notificheFattura.Length, notifications = notificheFattura }, "Fattura");
        }

        /// <summary>
        /// The password grant and the refresh_token grant; a refresh token serves once.
        /// </summary>
        private void signin(HttpListenerContext ctx, NameValueCollection form)
        {
            Account account = null;
            if (form["grant_type"] == "password")
                account = _accounts.FirstOrDefault(a => a.Username == form["username"] && a.Password == form["password"]);
            else if (form["grant_type"] == "refresh_token" && _refreshTokens.TryGetValue(form["refresh_token"] ?? string.Empty, out account))
                _refreshTokens.Remove(form["refresh_token"]);

            if (account == null)
            {
                var descrizione = form["grant_type"] == "password" ? "Nome utente o password non validi" : "Refresh token non valido";
                reply(ctx, 400, new ErrorLogin { error = "invalid_grant", error_description = descrizione });
                return;
            }

            var accessToken = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = account;
            _refreshTokens[refreshToken] = account;
            // In this stub the issued access tokens are never checked against expires_in and stay
            // valid until the server stops, unlike an OAuth-style service, which rejects a bearer
            // token after it expires.
            var issued = DateTime.UtcNow;
            reply(ctx, 200, new Dictionary<string, object>
            {
                { "access_token", accessToken },
                { "token_type", "bearer" },
                { "expires_in", 1800 },
                { "refresh_token", refreshToken },
                { "as:client_id", "FatturaElettronica" },
                { "userName", account.Username },
                { ".issued", issued },
                { ".expires", issued.AddSeconds(1800) }
            });
        }

        /// <summary>
        /// Reads the FatturaPA XML (from inside the CMS envelope when signed), keeps it under a new
        /// file name and delivers it to the receiver's account, when one has its VAT code.
        /// </summary>
        private void upload(HttpListenerContext ctx, Account account, string body, bool signed)
        {
            string dataFile;
            XElement xml, header;
            SenderReceiver sender, receiver;
            InvoiceDetails[] invoices;
            try
            {
                dataFile = JObject.Parse(body).Value<string>("dataFile");
                var bytes = Convert.FromBase64String(dataFile);
                if (signed)
                {
                    var cms = new SignedCms();
                    cms.Decode(bytes);
                    cms.CheckSignature(true);
                    bytes = cms.ContentInfo.Content;
                }
                xml = XDocument.Load(new MemoryStream(bytes)).Root;
                if (xml.Name.LocalName != "FatturaElettronica") throw new FormatException("FatturaElettronica mancante");
                header = elemento(xml, "FatturaElettronicaHeader");
                sender = soggetto(elemento(header, "CedentePrestatore"));
                receiver = soggetto(elemento(header, "CessionarioCommittente"));
                invoices = xml.Elements().Where(e => e.Name.LocalName == "FatturaElettronicaBody").Select(b => elemento(b, "DatiGeneraliDocumento"))
                    .Select(d => new InvoiceDetails { number = testo(d, "Numero"), invoiceDate = DateTime.ParseExact(testo(d, "Data"), "yyyy-MM-dd", CultureInfo.InvariantCulture) })
                    .ToArray();
                if (invoices.Length == 0) throw new FormatException("FatturaElettronicaBody mancante");
            }
            catch (CryptographicException)
            {
                reply(ctx, 400, new Error { error = "0018", message = "Errore validazione firma fattura elettronica inviata, il file non risulta firmato" });
                return;
            }
            catch (Exception ex)
            {
                reply(ctx, 400, new Error { error = "0002", message = "File fattura non valido: " + ex.Message });
                return;
            }

            var destinatario = _accounts.FirstOrDefault(a => a.VatCode == receiver.vatCode);
            // In this stub the final state is set at upload time: Consegnata when a configured
            // account has the receiver's VAT code, else Non Consegnata. The real exchange system
            // reaches such states only after processing the file, not within the upload call.
            foreach (var invoice in invoices) invoice.status = destinatario != null ? "Consegnata" : "Non Consegnata";
            var fattura = new InvoiceFile
            {
                id = Guid.NewGuid().ToString(),
                sender = sender,
                receiver = receiver,
                invoiceType = testo(header, "FormatoTrasmissione"),
                docType = testo(xml, "TipoDocumento"),
                file = dataFile,
                filename = $"{sender.countryCode}{sender.vatCode}_{++_progressivo:X5}.xml" + (signed ? ".p7m" : string.Empty),
                invoices = invoices,
                username = account.Username,
                lastUpdate = DateTime.Now,
                idSdi = _progressivo
            };
            _fattureInviate.Add(fattura);
            notifica(_notificheInviate, fattura, destinatario != null ? "RC" : "MC");

            if (destinatario != null)
            {
                var ricevuta = JsonConvert.DeserializeObject<InvoiceFile>(JsonConvert.SerializeObject(fattura));
                ricevuta.id = Guid.NewGuid().ToString();
                ricevuta.username = destinatario.Username;
                foreach (var invoice in ricevuta.invoices) invoice.status = "Ricevuta";
                _fattureRicevute.Add(ricevuta);
                notifica(_notificheRicevute, ricevuta, "MT");
            }
            reply(ctx, 200, new UploadResponse { uploadFileName = fattura.filename });
        }

        private static void notifica(List<Notification> notifiche, InvoiceFile fattura, string docType)
        {
            var contenuto = $"<Notifica Tipo=\"{docType}\"><NomeFile>{fattura.filename}</NomeFile></Notifica>";
            notifiche.Add(new Notification
            {
                date = DateTime.Now,
                docType = docType,
                file = Convert.ToBase64String(Encoding.UTF8.GetBytes(contenuto)),
                filename = fattura.filename.Replace(".p7m", string.Empty).Replace(".xml", string.Empty) + "_" + docType + "_001.xml",
                invoiceId = fattura.id,
                notificationDate = DateTime.Now,
                number = fattura.invoices[0].number
            });
        }

        /// <summary>
        /// The filters of FindByUsernameRequest.ToUrlParams: dates on the day of the last update,
        /// sender and receiver codes exact; then page and size.
        /// </summary>
        private static FindByUsernameResponse pagina(IEnumerable<InvoiceFile> fatture, NameValueCollection query)
        {
            DateTime startDate, endDate;
            if (DateTime.TryParse(query["startDate"], out startDate)) fatture = fatture.Where(f => f.lastUpdate >= startDate);
            if (DateTime.TryParse(query["endDate"], out endDate)) fatture = fatture.Where(f => f.lastUpdate < endDate.AddDays(1));
            foreach (var filtro in _filtri)
            {
                var valore = query[filtro.Key];
                if (valore != null) fatture = fatture.Where(f => filtro.Value(f) == valore);
            }

            var elenco = fatture.ToList();
            var page = int.Parse(query["page"] ?? "0");
            var size = int.Parse(query["size"] ?? "10");
            var content = elenco.Skip(page * size).Take(size).ToArray();
            var totalPages = (elenco.Count + size - 1) / size;
            return new FindByUsernameResponse
            {
                content = content,
                totalElements = elenco.Count,
                totalPages = totalPages,
                size = size,
                number = page,
                first = page == 0,
                last = page >= totalPages - 1,
                numberOfElements = content.Length
            };
        }

        private static XElement elemento(XElement parent, string name)
        {
            var e = parent.Descendants().FirstOrDefault(x => x.Name.LocalName == name);
            if (e == null) throw new FormatException(name + " mancante");
            return e;
        }

        private static string testo(XElement parent, string name)
        {
            return elemento(parent, name).Value;
        }

        private static SenderReceiver soggetto(XElement soggetto)
        {
            var anagrafica = elemento(soggetto, "Anagrafica");
            return new SenderReceiver
            {
                countryCode = testo(soggetto, "IdPaese"),
                vatCode = testo(soggetto, "IdCodice"),
                fiscalCode = soggetto.Descendants().FirstOrDefault(e => e.Name.LocalName == "CodiceFiscale")?.Value,
                description = anagrafica.Elements().Any(e => e.Name.LocalName == "Denominazione") ? testo(anagrafica, "Denominazione") : testo(anagrafica, "Cognome") + " " + testo(anagrafica, "Nome")
            };
        }

        private static void replyZip(HttpListenerContext ctx, InvoiceFile fattura)
        {
            if (fattura == null)
            {
                reply(ctx, null, "Fattura");
                return;
            }
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var entry = zip.CreateEntry(fattura.filename).Open())
                {
                    var bytes = Convert.FromBase64String(fattura.file);
                    entry.Write(bytes, 0, bytes.Length);
                }
                send(ctx, 200, "application/zip", stream.ToArray());
            }
        }

        /// <summary>
        /// The item found, or 404 with a message naming what was missing.
        /// </summary>
        private static void reply(HttpListenerContext ctx, object trovato, string cosa)
        {
            if (trovato == null) reply(ctx, 404, new Error { error = "not_found", message = cosa + " non trovata" });
            else reply(ctx, 200, trovato);
        }

        private static void reply(HttpListenerContext ctx, int status, object body)
        {
            send(ctx, status, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        }

        private static void send(HttpListenerContext ctx, int status, string contentType, byte[] bytes)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
