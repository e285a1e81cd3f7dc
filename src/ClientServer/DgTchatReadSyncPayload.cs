/*
 * Holds an initialize flag and read times keyed by integer, decoded by JsonConvert through the
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientServer
{
    public class DgTchatReadSyncPayload : Payload
    {
        [JsonProperty("initialize")]
        public bool Initialize { get; set; }

        [JsonProperty("reads")]
        public Dictionary<int, DateTime> Reads { get; set; }

        public DgTchatReadSyncPayload() {}
    }
}
