/*
 * Sets or withdraws a licence holder's tester status through a POST to the server API and turns
 * the JSON reply into an error message, which is null on success. SubscribeAsTester supplies the
 * platform's OS type, SetTesterStatus builds the parameters, and SendAndHandlePostRequest sends
 * them and checks the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Platforms;
using UnityEngine;
using Utils;

namespace Tools
{
    public static class TesterTool
    {
        private const string SUB_URL_API_TESTER = "api/classique/classijeu.client.php";

        public static async Task<string> SubscribeAsTester(string licenceNumber, bool isTester)
        {
			return await SetTesterStatus(licenceNumber, isTester, PlatformDependant.Get().OsType);
        }
        
        /// <summary>
        /// If the global parameters also contain action or licence, ToDictionary throws on the
        /// duplicate key.
        /// </summary>
        public static async Task<string> SetTesterStatus(string licenceNumber, bool isTester, string pt)
        {
	        // Merge the tester request parameters with the global API parameters
	        Dictionary<string, string> urlParamsDict = new Dictionary<string, string>
		        {
			        { "action", "testeur" },
			        { "licence", licenceNumber }
		        }
		        .Concat(ConnectionTool.GetGlobalApiParamsDict)
		        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	        // Assigned after the merge, so it overrides any global pt; withdrawing puts a minus in
	        // front of pt.
	        urlParamsDict["pt"] = (isTester ? "" : "-") + pt;

	        // Send the API POST request
	        var jsonResult = await SendAndHandlePostRequest(urlParamsDict);

	        // Only the message is returned; the parsed JSON is dropped here.
	        return jsonResult.first;
        }

        private static async Task<Pair<string, JObject>> SendAndHandlePostRequest(Dictionary<string, string> urlParams)
        {
	        JObject json;
	        try
	        {
		        json = await ConnectionTool.SendPostRequest(SUB_URL_API_TESTER, urlParams, null, false);
	        }
	        catch (Exception e)
	        {
		        // When online, the exception text is reported; when offline, the shared
		        // not-connected message is reported instead.
		        return new Pair<string, JObject>(ConnectionTool.IsConnectedToTheInternet() ? e.Message
			        : ConnectionTool.NotConnectedMessage, null);
	        }

	        if (json == null)
	        {
		        return new Pair<string, JObject>("Le serveur a retourné une réponse vide.", json);
	        }

	        // The reply must contain ok, and its string form must parse as a boolean;
	        // bool.TryParse ignores letter case.
	        if (!json.TryGetValue("ok", out JToken okState) || !bool.TryParse((string)okState, out bool ok))
	        {
		        return new Pair<string, JObject>("Le serveur a retourné une réponse invalide.", json);
	        }

	        if (!ok)
	        {
		        if (!json.TryGetValue("erreur", out JToken error))
		        {
			        return new Pair<string, JObject>("Le serveur a retourné une réponse invalide.", json);
		        }
		        string strError = (string)error;
		        // A failure whose erreur is empty or null gets the generic invalid-reply text.
		        string errMessage = string.IsNullOrEmpty(strError) ? "Le serveur a retourné une réponse invalide." : strError;
		        return new Pair<string, JObject>(errMessage, json);
	        }
	        return new Pair<string, JObject>(null, json);
        }
    }
}
