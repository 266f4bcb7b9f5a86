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
    /// is the "licenseServer" value of OneClickMerge.settings.json beside the add-on's dll; the request
    /// is POSTed as JSON to &lt;address&gt;register or &lt;address&gt;trial and the reply is read as a
    /// Registration. When the server cannot be reached, the Registration's error says so.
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

        private static async Task<Registration> Post(string path, object request)
        {
            string url = null;
            try
            {
                string settings = Path.Combine(Path.GetDirectoryName(typeof(Registrations).Assembly.Location), SettingsFileName);
                url = (string)JObject.Parse(File.ReadAllText(settings))["licenseServer"] + path;
                HttpResponseMessage response = await RestAPI.PostHttpResponse(url, null, JsonConvert.SerializeObject(request));
                return JsonConvert.DeserializeObject<Registration>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex)
            {
                return new Registration { error = "The licence server " + url + " could not be reached: " + ex.GetBaseException().Message };
            }
        }
    }
}
