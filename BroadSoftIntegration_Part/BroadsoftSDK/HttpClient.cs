/*
 * Talks to the softphone's local HTTP API in two steps. Connect posts the given data to the
 * connect endpoint and stores the session_id from the JSON reply. SendMessage then issues GET
 * commands that carry that session id in the query string. If Connect never ran or got an empty
 * reply, SessionId stays null and SendMessage still sends the request with an empty session_id
 * value. Connect passes failures up to its caller, while SendMessage only logs them.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json.Linq;

namespace BroadSoftIntegration_Part.BroadsoftSDK
{
    /// <summary>
    /// HttpClient class to communicate over http webrequests
    /// </summary>
    public class HttpClient : IHttpClient
    {
        /// <summary>
        /// to get session id 
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// connect to broadsoft client and receive session id
        /// </summary>
        /// <param name="data">data to be sent </param>
        /// <param name="url">weblink</param>
        /// <throws></throws>
        public void Connect(string data, string url)
        {
            // Both catch blocks rethrow, so a network or JSON parsing failure reaches the caller
            // of Connect; ApiWrapper.StartClient does not catch it.
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "/connect");
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";

                // The body is written and the writer disposed before GetResponse is called, so the
                // whole payload is flushed before the response is awaited.
                using (var stream = request.GetRequestStream())
                {
                    using (var streamWriter = new StreamWriter(stream, Encoding.UTF8))
                    {
                        streamWriter.Write(data);
                    }
                }
                // A null response stream is replaced by Stream.Null, so the reader yields an empty
                // string and the else branch logs it instead of throwing.
                using (var stream = request.GetResponse().GetResponseStream() ?? Stream.Null)
                {
                    using (var streamReader = new StreamReader(stream))
                    {
                        var connectionResponse = streamReader.ReadToEnd();

                        if (!string.IsNullOrEmpty(connectionResponse))
                        {
                            // The session_id value from the JSON reply becomes SessionId, which
                            // ApiWrapper appends to the WebSocket URL.
                            dynamic responseJson = JObject.Parse(connectionResponse);
                            SessionId = responseJson.session_id;
                        }
                        else
                        {
                            // SessionId keeps its earlier value here (null on a new instance), so
                            // ApiWrapper will not open a WebSocket.
                            Log.Write("Invalid Session id received in http api response");
                        }

                    }
                }
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Send a http message to the client
        /// </summary>
        /// <param name="url">weblink</param>
        /// <param name="message">message to be sent</param>
        public void SendMessage(string url, string message)
        {
            try
            {
                // The command is appended unescaped, so callers must escape values themselves, as
                // API_MakeCall does with Uri.EscapeDataString; e.g. the message CallHold&hold=1
                // gives <url>/api?session_id=<id>&cmd=CallHold&hold=1.
                using (var httpWebResponse = (HttpWebResponse)WebRequest.Create(url + "/api?session_id=" + SessionId + "&cmd=" + message).GetResponse())
                {
                    // GetResponse throws WebException for error statuses, and the catch below logs
                    // those; this branch logs any other status that is not 200.
                    if (httpWebResponse != null && httpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        Log.Write("Error during http get request: " + httpWebResponse.StatusDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a command to the softphone can be lost without the
                // caller knowing.
                Log.Write("Exception while sending web request to Broadsoft via http api: " + ex.Message);
            }
        }
    }
}
