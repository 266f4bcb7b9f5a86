using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using IxviVex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxviVex.Configuration
{
    /// <summary>
    /// Asks the licence server to register a serial number or to start a trial. The server's address
    /// is the "licenseServer" value of OneClickMerge.settings.json beside the add-on's dll. The request
    /// is POSTed as JSON to &lt;address&gt;register or &lt;address&gt;trial and the reply body is read as a
    /// Registration. Whatever goes wrong (no setting, no server, a refusal, no token) comes back as a
    /// Registration whose error says so.
    /// </summary>
    public static class Registrations
    {
        public const string SettingsFileName = "OneClickMerge.settings.json";

        public static Task<Registration> RegisterSerialNumber(string emailAddress, string serialNumber, string productId)
        {
            return Post("register", new { emailAddress, serialNumber, productId });
        }

        public static Task<Registration> StartTrial(string emailAddress, string productId)
        {
            return Post("trial", new { emailAddress, productId });
        }

        public static string LicenseServerAddress()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Registrations).Assembly.Location), SettingsFileName);
            string address = (string)JObject.Parse(File.ReadAllText(file))["licenseServer"];
            if (string.IsNullOrWhiteSpace(address))
                throw new InvalidDataException("licenseServer is not set in " + file);
            return address.EndsWith("/") ? address : address + "/";
        }

        private static async Task<Registration> Post(string path, object request)
        {
            string url;
            try
            {
                url = LicenseServerAddress() + path;
            }
            catch (Exception ex)
            {
                return new Registration { error = "The licence server setting could not be read: " + ex.Message };
            }

            HttpResponseMessage response;
            string body;
            try
            {
                response = await RestAPI.PostHttpResponse(url, null, JsonConvert.SerializeObject(request));
                body = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return new Registration { error = "The licence server at " + url + " could not be reached: " + ex.GetBaseException().Message };
            }

            Registration reply = null;
            try
            {
                reply = JsonConvert.DeserializeObject<Registration>(body);
            }
            catch (JsonException) { }
            if (reply == null)
                reply = new Registration();
            if (!string.IsNullOrWhiteSpace(reply.error))
                return reply;
            if (!response.IsSuccessStatusCode)
                reply.error = "The licence server refused the request (" + (int)response.StatusCode + " " + response.ReasonPhrase + ").";
            else if (string.IsNullOrWhiteSpace(reply.token))
                reply.error = "The licence server sent no token.";
            return reply;
        }
    }
}
