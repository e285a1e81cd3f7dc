using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Utils;

namespace Platforms.Windows
{
    /// <summary>
    /// Sends one push to one device token by posting it as JSON to the push service whose URL is
    /// the GAME_PUSH_URL setting (environment variable).
    /// </summary>
    public static class FcmPushNotificationSender
    {
        public const string PushUrlSetting = "GAME_PUSH_URL";

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Null when the push was accepted; otherwise the error text and whether the token must be
        /// dropped (the service answers 404 Not Found or 410 Gone for a token it no longer knows).
        /// </summary>
        public static async Task<Pair<string, bool>> SendAsync(string token, Dictionary<string, string> data, int matchId,
            string title, string body)
        {
            string url = Environment.GetEnvironmentVariable(PushUrlSetting);
            if (string.IsNullOrWhiteSpace(url))
            {
                return new Pair<string, bool>(PushUrlSetting + " is not set: push not sent", false);
            }

            string json = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "token", token },
                { "match_id", matchId },
                { "title", title },
                { "body", body },
                { "data", data }
            });

            try
            {
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(url.Trim(), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return null;
                    }

                    string answer = await response.Content.ReadAsStringAsync();
                    bool dropToken = response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Gone;
                    return new Pair<string, bool>("HTTP " + (int)response.StatusCode + " " + answer, dropToken);
                }
            }
            catch (Exception e)
            {
                return new Pair<string, bool>(e.Message, false);
            }
        }
    }
}
