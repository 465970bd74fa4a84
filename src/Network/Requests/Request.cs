/*
 * Base for XML requests posted to the portal URL. Each subclass constructor sets RequestType and a
 * serializer for its own type; SendRequest then fills the header fields from application
 * properties, serializes the object, waits briefly for a data connection, posts the XML and turns
 * the reply into a Response. A file download is saved to local storage instead of being parsed.
 * Every failure is returned as a Response with code 599 rather than thrown.
 */
using GARVENOR.Network.Requests;
using PELRAZO.Models;
using PELRAZO.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PELRAZO.Network.Requests
{
    public class Request
    {
        /// <summary>
        /// Subclasses assign this for their own type, so their payload members are written under
        /// the Request root; if it is left unassigned, the Serialize call in SendRequest throws.
        /// </summary>
        protected XmlSerializer serializerRequest;

        [XmlElement("request_type")]
        public RequestTypes RequestType { get; set; }

        [XmlElement("token_type")]
        public TokenTypes TokenType { get; set; }

        [XmlElement("token")]
        public string Token { get; set; }

        [XmlElement("request_customer_name")]
        public string RequestCustomerName { get; set; }

        [XmlElement("deviceid")]
        public string DeviceID { get; set; }

        [XmlElement("device_model")]
        public string DeviceModel { get; set; }

        [XmlElement("appid")]
        public string AppID { get; set; }

        [XmlElement("appversion")]
        public string AppVersion { get; set; }

        [XmlElement("portal")]
        public string Portal { get; set; }



        /// <summary>
        /// Protected, so XmlSerializer leaves it out of the XML; it holds the body of the last
        /// send.
        /// </summary>
        protected string Xml { get; set; }
        /// <summary>
        /// When true, SendRequest casts this object to RequestGetFile to read the filename, so the
        /// instance must be of that type.
        /// </summary>
        protected bool IsFileDownload { get; set; }


        /// <summary>
        /// The base constructor overwrites this default with the "portalurl" application property
        /// once one is stored.
        /// </summary>
        //Set the used host of the service to use
        string url = "https://portal.example/interfaces/apps_data_receiver.php";

        protected XmlSerializer serializerResponse = new XmlSerializer(typeof(Response));
        protected HttpClient httpClient = new HttpClient();
        /// <summary>
        /// The catch blocks in SendRequest replace and return this field.
        /// </summary>
        protected Response resp = new Response();
        private NetworkStatusMonitor netstatus = new NetworkStatusMonitor();



        /// <summary>
        /// Every subclass constructor chains to this one, so Application.Current must already exist
        /// when any request is created.
        /// </summary>
        public Request()
        {
            if (Application.Current.Properties.ContainsKey("portalurl"))
                url = Convert.ToString(
                        Application.Current.Properties["portalurl"]);
        }

        //#### Send the request #######
        public async Task<Response> SendRequest()
        {
            // isParsingResponse is set once parsing starts, so a parse failure reports an invalid
            // server response instead of the raw exception text.
            string response = "";
            bool isParsingResponse = false;
            try
            {
                // BuildHttpClient also fills the header fields, so it must run before
                // serialization or those fields would be written empty.
                httpClient = BuildHttpClient();

                //Build XML string from the request
                using (var writer = new Utf8StringWriter())
                {
                    serializerRequest.Serialize(writer, this);
                    Xml = writer.ToString();
                }

                netstatus.UpdateNetworkStatus();
                // Polls up to 10 times at 200 ms, blocking the calling thread for at most about 2
                // seconds; without a data connection it throws TaskCanceledException so that the
                // timeout message is reported.
                int i = 0;
                while (netstatus.State != NetworkState.ConnectedData && i < 10)
                {
                    i++;
                    System.Threading.Thread.Sleep(200);
                    netstatus.UpdateNetworkStatus();
                }
                if (netstatus.State != NetworkState.ConnectedData)
                    throw new TaskCanceledException();


                var content = new StringContent(Xml, Encoding.UTF8, "text/html");

                // 45 seconds here overrides the 15 seconds set in BuildHttpClient; if it runs out,
                // PostAsync throws TaskCanceledException.
                httpClient.Timeout = new TimeSpan(0, 0, 45);
                HttpResponseMessage httpResponse = await httpClient.PostAsync(url, content);


                //Get response from request
                response = await httpResponse.Content.ReadAsStringAsync();

                // On download, the reply is returned as code 820 with the full local path of the
                // saved file as the message.
                if (IsFileDownload)
                {
                    byte[] file = await httpResponse.Content.ReadAsByteArrayAsync();
                    string path = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string filename = (this as RequestGetFile).filename;
                    File.WriteAllBytes(Path.Combine(path, filename), file);
                    var resp = new Response();
                    resp.response_code = "820";
                    resp.response_message = Path.Combine(path, filename);
                    return resp;
                }
                //Deserialize the Response
                response = HttpUtility.HtmlDecode(response);
                using (TextReader sr = new StringReader(response))
                {
                    isParsingResponse = true;
                    var doc = new XmlDocument();
                    doc.Load(sr);
                    
                    var r = new Response();
                    // If any of these nodes is missing, SelectSingleNode returns null and reading
                    // InnerText throws, which the general catch reports as an invalid server
                    // response.
                    r.response_code = doc.SelectSingleNode("response/response_code").InnerText;
                    r.response_data1 = doc.SelectSingleNode("response/response_data1").InnerText;
                    r.response_data2 = doc.SelectSingleNode("response/response_data2").InnerText;
                    r.response_date = doc.SelectSingleNode("response/response_date").InnerText;
                    r.response_message = doc.SelectSingleNode("response/response_message").InnerText;
                    r.response_simpledata = doc.SelectSingleNode("response/response_simpledata").InnerText;
                    // Keeps the node itself, or null when the reply has no response_xml element.
                    r.response_xml = doc.SelectSingleNode("response/response_xml");
                    return r;
                }
            }
            catch (TaskCanceledException)
            {
                resp = new Response();
                resp.response_code = "599";
                resp.response_message = "Fehler bei der Datenübertragung - Timeout bei der Verbindung zum Server";
                return resp;
            }
            catch (Exception ex)
            {
                resp = new Response();
                resp.response_code = "599";
                // Once parsing has begun, a fixed message replaces the exception text; before
                // that, ex.Message is shown.
                resp.response_message = "Fehler bei der Datenübertragung: " + (isParsingResponse ? "Der Server hat eine ungültige Antwort gesendet" : ex.Message);
                if (ex.InnerException != null)
                    resp.response_message += "\n" + ex.InnerException.Message;
                // Strips one fixed phrase and collapses doubled line breaks in the joined message.
                resp.response_message = resp.response_message.Replace("Der Text zu diesem Fehlercode wurde nicht gefunden.", "");
                resp.response_message = resp.response_message.Replace("\n\r\n\r", "\n\r");
                return resp;
            }
        }


        /// <summary>
        /// Each call makes a new client with a new handler.
        /// </summary>
        protected HttpClient BuildHttpClient()
        {
            SetHeaderData();

            HttpClientHandler handler = new HttpClientHandler();

            httpClient = new HttpClient(handler);
            httpClient.Timeout = TimeSpan.FromMilliseconds(15000);
            return httpClient;
        }

        /// <summary>
        /// The Properties indexer throws if appid, model, devid or clientcode is missing; inside
        /// SendRequest that becomes a 599 reply. Token is set only when one is stored, and
        /// TokenType is always SIMPLE.
        /// </summary>
        private void SetHeaderData()
        {
            AppVersion = AppInfo.VersionString; 
            AppID = Application.Current.Properties["appid"] as string;
            DeviceModel = Application.Current.Properties["model"] as string;
            DeviceID = Application.Current.Properties["devid"] as string;
            RequestCustomerName = Application.Current.Properties["clientcode"] as string;

            if (Application.Current.Properties.ContainsKey("token"))
            {
                Token = Application.Current.Properties["token"] as string;
            }
            TokenType = TokenTypes.SIMPLE;
        }


    }
}
