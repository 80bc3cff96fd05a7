/*
 * Simulates the upload endpoint in memory: PostAsync reads the JSON body, then draws at random
 * whether the upload succeeds, returning either a generated file name or an entry from a fixed
 * error table. All draws share one static Random, so results depend on the order of calls from
 * every caller. The reply is an HTTP 200 carrying an UploadResponse as UTF-8 JSON whichever
 * outcome is drawn.
 */
using FatturaArubaLogic.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
namespace FatturaArubaLogic
{
    public static class WSEmulator
    {
        /// <summary>
        /// getError picks from these pairs with equal weight by list index.
        /// </summary>
        static List<KeyValuePair<string, string>>  Errors = new List<KeyValuePair<string, string>>(){
            new KeyValuePair<string, string>("0001", "Errore Generico"),
            new KeyValuePair<string, string>("0002", "Errore parametri in input mancanti o non validi"),
            new KeyValuePair<string, string>("0012", "Errore Autenticazione"),
            new KeyValuePair<string, string>("0013", "Si e' verificato un errore in fase di registrazione della richiesta"),
            new KeyValuePair<string, string>("0018", "Errore validazione firma fattura elettronica inviata, il file non risulta firmato"),
            new KeyValuePair<string, string>("0033", "Il file fattura elettronica inviato supera la dimensione massima accettata"),
            new KeyValuePair<string, string>("0071", "Errore in fase di verifica nome file per utente"),
            new KeyValuePair<string, string>("0072", "Errore in fase di caricamento lista fatture per utente"),
            new KeyValuePair<string, string>("0082", "Si e' verificato un’errore in fase di recupero notifiche"),
            new KeyValuePair<string, string>("0092", "Errore generico schema xsd")
        };

        /// <summary>
        /// One generator for every draw: generators created within the same clock tick share a seed.
        /// </summary>
        static Random r = new Random();
            public static async Task <HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
            // Only one branch below fills its fields, so success leaves both error fields empty
            // and failure leaves uploadFileName empty.
            var errorCode = "";
            var errorDescription = "";
            var uploadFileName = "";

            var body = await content.ReadAsStringAsync();
            // Malformed JSON makes JsonConvert throw here, before any outcome is drawn.
            if (url.Contains("uploadSigned"))
            {
                var data = JsonConvert.DeserializeObject<UploadSignedRequest>(body);
            }
            else
            {
                var data = JsonConvert.DeserializeObject<UploadRequest>(body);
            }
            
            
            if (correct())
            {
                uploadFileName = "IT09876543210_" + getHexCode() + ".xml.p7m";
            }
            else
            {
                var err = getError();
                errorCode = err.Key;
                errorDescription = err.Value;
            }

            HttpResponseMessage result = new HttpResponseMessage();
 
            var response = new UploadResponse()
            {
                errorCode = errorCode,
                errorDescription = errorDescription,
                uploadFileName = uploadFileName
            };
            result.StatusCode = System.Net.HttpStatusCode.OK;
            result.Content = new StringContent(JsonConvert.SerializeObject(response), System.Text.Encoding.UTF8, "application/json");

            return result;
        }

        static bool correct()
        {
            // Next(1, 100) returns 1 to 99 and 31 to 99 pass, so 69 of 99 draws succeed, about 70
            // percent.
            return r.Next(1, 100) > 30;
        }

        static KeyValuePair<string, string> getError()
        {
            var idx = r.Next(0, Errors.Count);
            return Errors[idx];
        }

        static string getHexCode()
        {
            // The upper bound is exclusive, so codes run from 0x10000 to 0xFFFFE and always print
            // as five uppercase hex digits, such as "10000".
            return r.Next(0x010000, 0xFFFFF).ToString("X");
        }
    }
}
