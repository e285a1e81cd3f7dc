/*
 * Holds the HTTP plumbing shared by the server tools. The base URL comes from FileTool's stored
 * value, with a built-in default used when none is stored. GET requests are sent synchronously
 * with a JWT header and return an error string, while POST requests are sent as async form posts
 * that return a parsed JObject or null. Reachability is checked by opening the base URL with a
 * 3-second timeout, and that check decides whether failures are reported as the exception text or
 * as the not-connected message.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Platforms;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utils;

namespace Tools
{
    public static class ConnectionTool
    {
        public static string RennetoServerBaseUrl
        {
            get
            {
                string baseUrl = FileTool.Get().GetStoredBaseUrl();
                // A null or empty stored URL selects the default; a stored URL is trimmed of
                // surrounding whitespace.
                return string.IsNullOrEmpty(baseUrl) ? "https://www.game-server.example/" : baseUrl.Trim();
            }
        }

        public static string NotConnectedMessage => "Vous ne semblez pas être connecté(e) à Internet.";

        /// <summary>
        /// Returns an error if there has been an error.
        /// Returns null if everything went well.
        /// </summary>
        public static string SendGetRequest(string url, ref JObject htmlData, string jwt = null)
        {
            // Blocks the caller until the response arrives. htmlData is only assigned when parsing
            // succeeds.
            var webRequest = (HttpWebRequest) WebRequest.Create(url);

            if (jwt != null)
            {
                webRequest.Headers.Add("Authorization", "Bearer " + jwt);
            }
            
            try
            {
                using (var webResponse = (HttpWebResponse) webRequest.GetResponse())
                using (var stream = webResponse.GetResponseStream())
                using (var streamReader = new StreamReader(stream))
                {
                    htmlData = JObject.Parse(streamReader.ReadToEnd());
                }
            }
            catch (Exception exception)
            {
                // Prefers the inner exception's message, which usually carries the underlying
                // network cause.
                return IsConnectedToTheInternet() ? (exception.InnerException?.Message ?? exception.Message) : NotConnectedMessage;
            }

            return null;
        }

        public static async Task<JObject> SendPostRequest(string url, Dictionary<string, string> urlParams, string jwt = null, bool trackAccountLoginRequest = false)
        {
            using (var client = new HttpClient())
            {
                // The base URL is read on every call, so a changed stored URL takes effect on the
                // next request.
                client.BaseAddress = new Uri(RennetoServerBaseUrl);

                if (jwt != null)
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + jwt);
                }

                var content = new FormUrlEncodedContent(urlParams);
                // The status code is not checked, so any body is handed to the JSON parser.
                var response = await client.PostAsync(url, content);
                if (trackAccountLoginRequest)
                {
                    ConnectionPerformanceTracker.Mark("account_http_response_headers_received");
                }
                var htmlData = await response.Content.ReadAsStringAsync();
                if (trackAccountLoginRequest)
                {
                    ConnectionPerformanceTracker.Mark("account_http_response_body_received");
                }
                JObject jObject = null;
                try
                {
                    jObject = JObject.Parse(htmlData);
                    if (trackAccountLoginRequest)
                    {
                        ConnectionPerformanceTracker.Mark("account_http_response_parsed");
                    }
                }
                catch (Exception exception)
                {
                    // A body that is not a JSON object is logged together with the raw text, and
                    // null is returned.
                    Logger.Log("SendPostRequest error: " + exception + "\n" + htmlData);
                }

                return jObject;
            }
        }

        public static bool IsConnectedToTheInternet()
        {
            try
            {
                // The 3000 ms limit applies to both connecting and reading; any exception means
                // not connected.
                using (var client = new WebClientWithTimeout(3000))
                {
                    using (client.OpenRead(RennetoServerBaseUrl))
                    {
                        return true;
                    }
                }
            }
            catch 
            {
                return false; 
            }
        }

        public static Task<bool> IsConnectedToTheInternetAsync()
        {
            // Runs the blocking probe on the thread pool so async callers are not stalled.
            return Task.Run(IsConnectedToTheInternet);
        }
        
        /// <summary>
        /// Query-string form, URL-encoded here. The dictionary form below is left raw because
        /// FormUrlEncodedContent encodes it.
        /// </summary>
        public static string GetGlobalApiParams => $"pt={WebUtility.UrlEncode(PlatformDependant.Get().OsType)}&vcj={WebUtility.UrlEncode(PlatformDependant.Get().AppFullVersion)}";
        /// <summary>
        /// Builds a new dictionary on each access, so callers may merge it without affecting later
        /// calls.
        /// </summary>
        public static Dictionary<string, string> GetGlobalApiParamsDict => new()
        {
            { "pt", PlatformDependant.Get().OsType },
            { "vcj", PlatformDependant.Get().AppFullVersion }
        };

        private class WebClientWithTimeout: WebClient
        {
            private int Timeout { get; }

            public WebClientWithTimeout(int timeout)
            {
                Timeout = timeout;
            }

            /// <summary>
            /// The timeout is applied only when the request is an HttpWebRequest.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri)
            {
                var webRequest = base.GetWebRequest(uri);
                if (webRequest is HttpWebRequest)
                {
                    var httpWebRequest = webRequest as HttpWebRequest;
                    httpWebRequest.Timeout = Timeout;
                    httpWebRequest.ReadWriteTimeout = Timeout;
                }

                return webRequest;
            }
        }
    }
}
