/*
 * Pushes a new Dg list to the client. The JSON side also carries an "unavailable" flag, which is
 * false unless present.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Game;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    /// Payload utilisé pour le changement de la liste de dg.
    [Serializable]
    public class DgListUpdatePayload : Payload
    {
        private const string DG_LIST_KEY = "dg_list";

        /// <summary>
        /// The value constructor sets only the list, so Unavailable stays false for payloads built
        /// here.
        /// </summary>
        public DgListUpdatePayload(IEnumerable<ClassicDgSimpleInfo> dgList) => DgList = dgList;

        [JsonConstructor]
        public DgListUpdatePayload(string payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // "dg_list" is required, while "unavailable" on the next line is optional and defaults
            // to false when missing.
            DgList = jsonObject[DG_LIST_KEY].ToObject<IEnumerable<ClassicDgSimpleInfo>>();
            Unavailable = jsonObject["unavailable"]?.Value<bool>() ?? false;
        }

        [JsonProperty(DG_LIST_KEY)]
        public IEnumerable<ClassicDgSimpleInfo> DgList { get; set; }

        /// Service de tchat sur les dg temporairement indisponible.
        [JsonProperty("unavailable")]
        public bool Unavailable { get; set; }
    }
}
