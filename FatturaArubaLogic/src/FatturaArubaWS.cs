/*
 * Wraps the REST endpoints of an electronic-invoicing web service. Signin and RefreshToken post
 * form data to the auth host and return a SigninResponse; the remaining methods take a bearer
 * token string and upload to or query the service host. Every request except a simulated upload
 * goes through one HttpClient held by the instance, and each token-taking call writes its bearer
 * header onto that client's default headers, so that header is state shared by all calls on the
 * same instance. Replies are read as text and turned into models with one set of JSON settings,
 * and failed statuses become exceptions built from the service's error body or the HTTP reason
 * phrase. Uploads are sent to WSEmulator instead when a Simulato.txt file beside the assembly
 * holds a positive integer.
 */
using FatturaArubaLogic.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace FatturaArubaLogic
{
    /// <summary>
    /// Each instance owns its HttpClient, hosts and JSON settings, all fixed at construction except
    /// the Authorization header, which every token-taking method overwrites before it sends.
    /// </summary>
    public class FatturaArubaWS
    {
        /// <summary>
        /// Shared by every request of this instance; it keeps the last bearer token written to it
        /// until the next token-taking call replaces it.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Base of the auth host, kept without a trailing slash because Signin and RefreshToken
        /// append a path that starts with '/'.
        /// </summary>
        private string _authUrl = "https://auth.fatturazioneelettronica.aruba.it";
        /// <summary>
        /// Base of the service host; uploads and look-ups append a path starting with '/', and
        /// look-ups by id add the id as one more segment.
        /// </summary>
        private string _wsUrl = "https://ws.fatturazioneelettronica.aruba.it";
        /// <summary>
        /// Used for every deserialization in this class, but not for serializing the upload bodies.
        /// </summary>
        private JsonSerializerSettings _jsonConvertSettings;

        /// <summary>
        /// The environment is read only here, so changing the variables later has no effect on an
        /// instance that already exists.
        /// </summary>
        public FatturaArubaWS()
        {
            _client = new HttpClient();
            // FATTURA_ARUBA_AUTH_URL and FATTURA_ARUBA_WS_URL, when set, replace the two hosts.
            _authUrl = Environment.GetEnvironmentVariable("FATTURA_ARUBA_AUTH_URL") ?? _authUrl;
            _wsUrl = Environment.GetEnvironmentVariable("FATTURA_ARUBA_WS_URL") ?? _wsUrl;
            // Thirty seconds for the whole request; when it runs out, HttpClient cancels the
            // request and the awaiting method throws instead of returning.
            _client.Timeout = new TimeSpan(0, 0, 30);
            // NullValueHandling.Ignore leaves members at their defaults when the JSON holds null,
            // and MissingMemberHandling.Ignore lets replies carry properties the models do not
            // declare without failing deserialization.
            _jsonConvertSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };
        }

        /// <summary>
        /// Posts the credentials as a form to the sign-in path and returns the parsed token reply.
        /// Only status 200 counts as success: a 400 is read as an ErrorLogin whose
        /// error_description becomes the exception message, and any other status, other 2xx codes
        /// included, throws with the reason phrase.
        /// </summary>
        public async Task<SigninResponse> Signin(SigninParams parameters)
        {
            var uri = "/auth/signin";
            var url = $"{_authUrl}{uri}";

            // Sent as application/x-www-form-urlencoded through FormUrlEncodedContent, which
            // encodes each value; grant_type comes from the caller here, while RefreshToken fixes
            // it.
            var contentList = new List<KeyValuePair<string, string>>();
            contentList.Add(new KeyValuePair<string, string>("grant_type", parameters.grant_type));
            contentList.Add(new KeyValuePair<string, string>("username", parameters.username));
            contentList.Add(new KeyValuePair<string, string>("password", parameters.password));

            var requestContent = new FormUrlEncodedContent(contentList);

            var response = await _client.PostAsync(url, requestContent);

            // Read before the status check because the 400 branch needs to parse it.
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorLogin = JsonConvert.DeserializeObject<ErrorLogin>(responseContentText, _jsonConvertSettings);
                throw new Exception(errorLogin.error_description);
            }
            else if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.ReasonPhrase);
            }

            // The raw text is rewritten before deserialization so the renamed keys can match
            // SigninResponse members; see signinResponseCleaner.
            responseContentText = signinResponseCleaner(responseContentText);

            var signinResponse = JsonConvert.DeserializeObject<SigninResponse>(responseContentText, _jsonConvertSettings);
            return signinResponse;
        }

        /// <summary>
        /// Uses the same sign-in path as Signin, but with grant_type fixed to refresh_token and no
        /// credentials. A 400 whose error is invalid_grant gets its own exception type, so a caller
        /// can catch that case separately from other failures.
        /// </summary>
        public async Task<SigninResponse> RefreshToken(string refreshToken)
        {
            var uri = "/auth/signin";
            var url = $"{_authUrl}{uri}";

            var contentList = new List<KeyValuePair<string, string>>();
            contentList.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
            contentList.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));

            var requestContent = new FormUrlEncodedContent(contentList);

            var response = await _client.PostAsync(url, requestContent);

            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorLogin = JsonConvert.DeserializeObject<ErrorLogin>(responseContentText, _jsonConvertSettings);
                if (errorLogin.error == "invalid_grant")
                {
                    throw new ArubaWSInvalidGrantException();
                }
                else
                {
                    // Any other 400 throws an Exception with no message, so here the error body's
                    // description is not passed on, unlike in Signin.
                    throw new Exception();
                }
            }
            else if (response.StatusCode != HttpStatusCode.OK)
            {
                // Any status other than 200 and 400 ends here, 201 and 204 included.
                throw new Exception(response.ReasonPhrase);
            }

            // Same clean-up as in Signin, so both methods parse the reply the same way.
            responseContentText = signinResponseCleaner(responseContentText);

            var signinResponse = JsonConvert.DeserializeObject<SigninResponse>(responseContentText, _jsonConvertSettings);
            return signinResponse;
        }

        /// <summary>
        /// Posts the request as JSON to the upload path and returns the parsed UploadResponse. A
        /// null or empty token returns null at once, with no request sent and no exception, so
        /// callers have to check the result for null.
        /// </summary>
        public async Task<UploadResponse> UploadInvoice(string token, UploadRequest request)
        {
            if (string.IsNullOrEmpty(token)) return null;

            var uri = "/services/invoice/upload";
            var url = $"{_wsUrl}{uri}";

            // Serialized with default Newtonsoft settings, not _jsonConvertSettings, so null
            // members of the request are written out as JSON null.
            var requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            // Set on the shared client's default headers, so it also goes out with every later
            // request from this instance until it is replaced.
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            HttpResponseMessage response;
            // Checked on every upload, so creating or editing Simulato.txt takes effect without a
            // restart; a simulated reply then passes through the same status handling and parsing
            // as a real one.
            if (!invioSimulato())
            {
                response = await _client.PostAsync(url, requestContent);
            }
            else
            {
                response = await WSEmulator.PostAsync(url, requestContent);
            }

            // Read before the status check because the 400 branch parses it as an Error.
            var responseContentText = await response.Content.ReadAsStringAsync();

            // 400 and 401 have their own messages; any other status that is not a success is
            // reported with the HTTP reason phrase. Only a success body is read as an UploadResponse.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorUpload = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                throw new Exception(errorUpload.message);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Exception("Errore di autenticazione");
            }
            else if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.ReasonPhrase);
            }

            // Reached for any 2xx status; an empty body, as with a 204, makes DeserializeObject
            // return null, which is then returned.
            var uploadResponse = JsonConvert.DeserializeObject<UploadResponse>(responseContentText, _jsonConvertSettings);
            return uploadResponse;
        }

        /// <summary>
        /// Same flow as UploadInvoice, including the simulation switch and the handling of failed
        /// statuses, but it targets the uploadSigned endpoint.
        /// </summary>
        public async Task<UploadResponse> UploadSignedInvoice(string token, UploadSignedRequest request)
        {
            if (string.IsNullOrEmpty(token)) return null;

            var uri = "/services/invoice/uploadSigned";
            var url = $"{_wsUrl}{uri}";

            var requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            HttpResponseMessage response;
            if (!invioSimulato())
            {
                response = await _client.PostAsync(url, requestContent);
            }
            else
            {
                response = await WSEmulator.PostAsync(url, requestContent);
            }

            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var errorUpload = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                throw new Exception(errorUpload.message);
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Exception("Errore di autenticazione");
            }
            else if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.ReasonPhrase);
            }

            var uploadResponse = JsonConvert.DeserializeObject<UploadResponse>(responseContentText, _jsonConvertSettings);
            return uploadResponse;
        }

        /// <summary>
        /// Lists invoices on the out path for one username, with extra filters taken from
        /// request.ToUrlParams(). Returns null without a request when the token or username is null
        /// or empty; a null request throws NullReferenceException while the URL is built, before
        /// anything is sent.
        /// </summary>
        public async Task<FindByUsernameResponse> FattureInviate_FindByUsername(string token, string username, FindByUsernameRequest request)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(username)) return null;

            var uri = "/services/invoice/out/findByUsername";
            // Built by concatenation: username is URL-encoded into the query. ToUrlParams output is
            // appended straight after it.
            var url = $"{_wsUrl}{uri}?username={System.Web.HttpUtility.UrlEncode(username)}{request.ToUrlParams()}";

            // Overwrites the header left by any earlier call on this instance.
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);


            // A GET, so all inputs travel in the query string; the reply is read as text for both
            // the error and the success branch.
            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            // Only 200, 201 and 204 count as success, so other 2xx codes such as 202 fall into the
            // error branch. A 204 normally has an empty body, which deserializes to null and is
            // returned as null.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                // The exception thrown inside this try is caught by its own catch, so every
                // failure ends with the outer message. The catch walks to the innermost exception
                // and appends its message: the first formatted message, a JSON parse error when
                // the body is not JSON, or a NullReferenceException message when the body parses
                // to null.
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    // Example: a 404 whose body is {"message":"not found"} ends as NotFound -
                    // (reason phrase) - Exception: NotFound - not found.
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            FindByUsernameResponse invoiceFileResult;
            // A deserialization exception reaches the caller unchanged; no fallback value is
            // returned.
            try
            {
                invoiceFileResult = JsonConvert.DeserializeObject<FindByUsernameResponse>(responseContentText, _jsonConvertSettings);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return invoiceFileResult;
        }

        /// <summary>
        /// Fetches one invoice on the out path by its file name as an InvoiceFile, with the same
        /// null return on empty arguments and the same status handling as the list call.
        /// </summary>
        public async Task<InvoiceFile> FattureInviate_GetByFilename(string token, string filename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(filename)) return null;

            var uri = "/services/invoice/out/getByFilename";
            // Unlike username in the list calls, filename goes into the query without UrlEncode,
            // so callers pass it already in the form the query should carry.
            var url = $"{_wsUrl}{uri}?filename={filename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            // Reached for 200, 201 or 204; with an empty 204 body the method returns null.
            var invoiceFileResult = JsonConvert.DeserializeObject<InvoiceFile>(responseContentText, _jsonConvertSettings);
            return invoiceFileResult;
        }

        /// <summary>
        /// Same as the look-up by file name, except that the invoice id becomes a path segment
        /// after the out path instead of a query value.
        /// </summary>
        public async Task<InvoiceFile> FattureInviate_GetByInvoiceId(string token, string invoiceId)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceId)) return null;

            var uri = "/services/invoice/out";
            // invoiceId is appended without encoding, so a value holding '/' adds further path
            // segments.
            var url = $"{_wsUrl}{uri}/{invoiceId}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var invoiceFileResult = JsonConvert.DeserializeObject<InvoiceFile>(responseContentText, _jsonConvertSettings);
            return invoiceFileResult;
        }

        /// <summary>
        /// Counterpart of the out-path list call on the in path: same arguments, same null returns,
        /// same success codes and same error messages.
        /// </summary>
        public async Task<FindByUsernameResponse> FattureRicevute_FindByUsername(string token, string username, FindByUsernameRequest request)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(username)) return null;

            var uri = "/services/invoice/in/findByUsername";
            var url = $"{_wsUrl}{uri}?username={System.Web.HttpUtility.UrlEncode(username)}{request.ToUrlParams()}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);


            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            FindByUsernameResponse invoiceFileResult;
            try
            {
                invoiceFileResult = JsonConvert.DeserializeObject<FindByUsernameResponse>(responseContentText, _jsonConvertSettings);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return invoiceFileResult;
        }

        /// <summary>
        /// In-path counterpart of the out-path look-up by file name; status handling and parsing
        /// are the same.
        /// </summary>
        public async Task<InvoiceFile> FattureRicevute_GetByFilename(string token, string filename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(filename)) return null;

            var uri = "/services/invoice/in/getByFilename";
            var url = $"{_wsUrl}{uri}?filename={filename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var invoiceFileResult = JsonConvert.DeserializeObject<InvoiceFile>(responseContentText, _jsonConvertSettings);
            return invoiceFileResult;
        }

        /// <summary>
        /// Returns the zip's bytes. A failed status ends in the same exception as the other look-ups,
        /// rather than the error body being returned as the zip.
        /// </summary>
        public async Task<byte[]> FattureRicevute_GetZipByFilename(string token, string filename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(filename)) return null;

            var uri = "/services/invoice/in/getZipByFilename";
            var url = $"{_wsUrl}{uri}?filename={filename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            // The body is not read as text here, unlike in the other look-ups, so a successful
            // reply can be returned as raw bytes below.
            var response = await _client.GetAsync(url);

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                // The body is decoded as text only on failure, to look for the service's error
                // message.
                var responseContentText = await response.Content.ReadAsStringAsync();
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            // Returns the whole body as bytes; a 204 with no content gives an empty array rather
            // than null.
            var responseContent = await response.Content.ReadAsByteArrayAsync();
            return responseContent;
        }

        /// <summary>
        /// In-path counterpart of the look-up by invoice id, returning an InvoiceFile.
        /// </summary>
        public async Task<InvoiceFile> FattureRicevute_GetByInvoiceId(string token, string invoiceId)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceId)) return null;

            var uri = "/services/invoice/in";
            var url = $"{_wsUrl}{uri}/{invoiceId}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var invoiceFileResult = JsonConvert.DeserializeObject<InvoiceFile>(responseContentText, _jsonConvertSettings);
            return invoiceFileResult;
        }

        /// <summary>
        /// Fetches one notification on the out notification path by the notification's own file
        /// name and returns a single Notification, whereas the next two methods look up by the
        /// invoice's file name or id and return a NotificationGetByResult.
        /// </summary>
        public async Task<Notification> NotificaFattureInviate_GetByFilename(string token, string filename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(filename)) return null;

            // Same query shape and unencoded filename as the invoice look-ups by file name.
            var uri = "/services/notification/out/getByFilename";
            var url = $"{_wsUrl}{uri}?filename={filename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var result = JsonConvert.DeserializeObject<Notification>(responseContentText, _jsonConvertSettings);
            return result;
        }

        public async Task<NotificationGetByResult> NotificaFattureInviate_GetByInvoiceFilename(string token, string invoiceFilename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceFilename)) return null;

            var uri = "/services/notification/out/getByInvoiceFilename";
            // The query parameter here is named invoiceFilename, not filename; its value goes in
            // without encoding, like the other file names.
            var url = $"{_wsUrl}{uri}?invoiceFilename={invoiceFilename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            // Parsed as NotificationGetByResult rather than Notification; 204 with an empty body
            // again yields null.
            var notificationGetByResult = JsonConvert.DeserializeObject<NotificationGetByResult>(responseContentText, _jsonConvertSettings);
            return notificationGetByResult;
        }

        /// <summary>
        /// The id goes in as a path segment after the out notification path, as in the invoice
        /// look-up by id.
        /// </summary>
        public async Task<NotificationGetByResult> NotificaFattureInviate_GetByInvoiceId(string token, string invoiceId)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceId)) return null;

            var uri = "/services/notification/out";
            var url = $"{_wsUrl}{uri}/{invoiceId}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var notificationGetByResult = JsonConvert.DeserializeObject<NotificationGetByResult>(responseContentText, _jsonConvertSettings);
            return notificationGetByResult;
        }

        /// <summary>
        /// In-path counterpart of the notification look-up by file name; status handling and
        /// parsing are the same.
        /// </summary>
        public async Task<Notification> NotificaFattureRicevute_GetByFilename(string token, string filename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(filename)) return null;

            var uri = "/services/notification/in/getByFilename";
            var url = $"{_wsUrl}{uri}?filename={filename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var result = JsonConvert.DeserializeObject<Notification>(responseContentText, _jsonConvertSettings);
            return result;
        }

        /// <summary>
        /// In-path counterpart of the notification look-up by invoice file name, with the same
        /// invoiceFilename query parameter.
        /// </summary>
        public async Task<NotificationGetByResult> NotificaFattureRicevute_GetByInvoiceFilename(string token, string invoiceFilename)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceFilename)) return null;

            var uri = "/services/notification/in/getByInvoiceFilename";
            var url = $"{_wsUrl}{uri}?invoiceFilename={invoiceFilename}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var notificationGetByResult = JsonConvert.DeserializeObject<NotificationGetByResult>(responseContentText, _jsonConvertSettings);
            return notificationGetByResult;
        }

        /// <summary>
        /// In-path counterpart of the notification look-up by invoice id, returning a
        /// NotificationGetByResult.
        /// </summary>
        public async Task<NotificationGetByResult> NotificaFattureRicevute_GetByInvoiceId(string token, string invoiceId)
        {
            if (string.IsNullOrEmpty(token)) return null;
            if (string.IsNullOrEmpty(invoiceId)) return null;

            var uri = "/services/notification/in";
            var url = $"{_wsUrl}{uri}/{invoiceId}";

            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await _client.GetAsync(url);
            var responseContentText = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created && response.StatusCode != HttpStatusCode.NoContent)
            {
                try
                {
                    var error = JsonConvert.DeserializeObject<Error>(responseContentText, _jsonConvertSettings);
                    throw new Exception($"{response.StatusCode} - {error.message}");
                }
                catch (Exception ex)
                {
                    while (ex.InnerException != null) ex = ex.InnerException;
                    throw new Exception($"{response.StatusCode} - {response.ReasonPhrase} - Exception: {ex.Message}");
                }
            }

            var notificationGetByResult = JsonConvert.DeserializeObject<NotificationGetByResult>(responseContentText, _jsonConvertSettings);
            return notificationGetByResult;
        }

        /// <summary>
        /// Renames three keys in the raw sign-in reply so they can match plain member names: a key
        /// holding a colon or starting with a dot cannot be a C# identifier.
        /// </summary>
        private string signinResponseCleaner(string response)
        {
            // Plain string replacement over the whole text, applied in order; for example
            // {".expires":"x","as:client_id":"y"} becomes {"expires":"x","client_id":"y"}. A value
            // holding the same substrings is changed too.
            response = response
                .Replace("as:client_id", "client_id")
                .Replace(".issued", "issued")
                .Replace(".expires", "expires");
            return response;
        }

        /// <summary>
        /// Decides whether uploads go to WSEmulator. The answer is true only when Simulato.txt
        /// exists in the directory of the executing assembly and its whole content parses as an int
        /// greater than zero; a missing file, text that is not a number, zero or a negative value
        /// all give false.
        /// </summary>
        private bool invioSimulato()
        {
            // Location of the assembly that contains this class, so the switch file is looked for
            // beside that assembly rather than in the current working directory.
            var executingAssemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var executingAssemblyDirectory = Path.GetDirectoryName(executingAssemblyLocation);
            var FatturApiSimulatoFile = Path.Combine(executingAssemblyDirectory, "Simulato.txt");
            // The file is looked up and read on every call; nothing is cached between uploads.
            if (File.Exists(FatturApiSimulatoFile))
            {
                var answerFile = File.ReadAllText(FatturApiSimulatoFile);
                // int.TryParse with default styles accepts surrounding whitespace and a sign, so a
                // file holding 1 and a newline parses to 1 and turns simulation on, while 1.0 or
                // yes fail to parse and leave it off.
                var isNumeric = int.TryParse(answerFile, out int n);
                if (isNumeric == true)
                {
                    // Example: 5 gives true; 0 and -2 give false.
                    if (n > 0) return true; else return false;
                }
                else return false;
            }
            else return false;
        }
    }
}
