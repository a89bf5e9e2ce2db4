/*
 * Sends POST requests to a backend web API and reports the outcome through a callback. The URL is
 * built from fixed host, game and version parts plus the endpoint. The JSON body starts with the
 * title id and the current session ticket, and caller fields are merged over them. BestHTTP sends
 * the request asynchronously. The callback then receives the endpoint, a success flag, and either
 * the response text or an error message.
 */
using System;
using System.Text;
using System.Collections.Generic;

using BestHTTP;
using Newtonsoft.Json;

using GaltaRio.ToolBox.Accounts;
using GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.ToolBox.Common.Utilities
{
    public static class PandoraHelpers
    {
        private static readonly string BaseURL = "backend.example";
        private static readonly string BaseGame = "ludo";
        private static readonly string APIVersion = "v2";
        private static readonly string URLFormat = "https://{0}/{1}/api/{2}/{3}";
        
        private static readonly string HdrAcceptEncoding = "gzip";
        private static readonly string HdrContentType = "application/json; charset=UTF-8";
    
        private static readonly string ParamGameId = "game_id";
        private static readonly string ParamSessionTicket = "session_ticket";
    
        private static string _getEndpointURL(string aEndpoint)
        {
            return string.Format(URLFormat, BaseURL, BaseGame, APIVersion, aEndpoint);
        }

        /// <summary>
        /// Returns right after sending and reports the result later through aCallback, which may be
        /// null. A null or empty endpoint fails synchronously with success false and sends nothing.
        /// </summary>
        public static void request(string aEndpoint, Dictionary<string, string> aData, Action<string, bool, string> aCallback)
        {
            if(string.IsNullOrEmpty(aEndpoint))
            {
                Log.Error("PANDORA: REQUEST: Endpoint can't be null or empty!");
                if(aCallback != null) aCallback(aEndpoint, false, "Endpoint cannot be null or empty!");
                return;
            }
        
            string reqURL = _getEndpointURL(aEndpoint);
            // The base fields are written first, so a caller entry with the key game_id or
            // session_ticket replaces them instead of being dropped.
            Dictionary<string, string> reqData = new Dictionary<string, string>();
            reqData[ParamGameId] = PlayFab.PlayFabSettings.TitleId;
            reqData[ParamSessionTicket] = AccountManager.SessionTicket;

            if(aData != null)
            {
                foreach(KeyValuePair<string, string> param in aData)
                {
                    reqData[param.Key] = param.Value;
                }
            }
        
            BestHTTP.HTTPRequest req;
            req = new BestHTTP.HTTPRequest(new Uri(reqURL));
            req.MethodType = BestHTTP.HTTPMethods.Post;
            req.DisableCache = true;
            req.Priority = 10001;
            req.SetHeader("Accept-Encoding", HdrAcceptEncoding);
            req.SetHeader("Content-Type", HdrContentType);
            // The user agent carries the app identifier, app version, Unity version and runtime
            // platform.
            req.SetHeader("User-Agent", string.Format("{0} {1} (Unity {2}) ({3})", UnityEngine.Application.identifier, UnityEngine.Application.version, UnityEngine.Application.unityVersion, UnityEngine.Application.platform));
            
            // The merged dictionary becomes one flat JSON object of string values, encoded as
            // UTF-8 to match the Content-Type header.
            string reqJSON = JsonConvert.SerializeObject(reqData);
            req.RawData = UTF8Encoding.UTF8.GetBytes(reqJSON);

            // Only the caller's fields are logged, not the merged body, so the session ticket does
            // not appear in this log line.
            Log.Info("PANDORA: REQUEST: {0}: Fetching => \'{1}\'\n{2}", aEndpoint, reqURL, JsonConvert.SerializeObject(aData));
            
            req.Callback = (aRequest, aResponse) => {
                // A null response means no reply arrived, and the exception message is passed on
                // as the error, or "No response" when there is none (a timed-out or aborted request).
                if(aResponse == null)
                {
                    string msg = aRequest.Exception != null ? aRequest.Exception.Message : "No response";
                    Log.Error("PANDORA: REQUEST: {0}: \'{1}\' => {2}\n{3}", aEndpoint, reqURL, msg, aRequest.Exception);
                    if(aCallback != null) aCallback(aEndpoint, false, msg);
                }
                else if(aResponse.StatusCode != 200)
                {
                    // Any status other than 200 counts as a failure, including other 2xx codes.
                    // The error text is the code followed by the response message, for example
                    // "404 Not Found".
                    string msg = string.Format("{0} {1}", aResponse.StatusCode, aResponse.Message);
                    Log.Error("PANDORA: REQUEST: {0}: \'{1}\' => {2}\n{3}", aEndpoint, reqURL, msg, aResponse.DataAsText);
                    if(aCallback != null) aCallback(aEndpoint, false, msg);
                }
                else
                {
                    string msg = string.Format("{0} {1}", aResponse.StatusCode, aResponse.Message);
                    Log.Info("PANDORA: REQUEST: {0}: \'{1}\' => {2}\n{3}", aEndpoint, reqURL, msg, aResponse.DataAsText);
                    // On success the raw response text goes to the callback unparsed, and the
                    // caller decodes it.
                    if(aCallback != null) aCallback(aEndpoint, true, aResponse.DataAsText);
                }
            };
        
            // Send queues the request and returns; the lambda above runs once it completes or
            // fails.
            req.Send();
        }
    }
}
