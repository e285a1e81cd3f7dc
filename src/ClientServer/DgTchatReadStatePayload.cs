/*
 * Holds a baseline time and read times keyed by integer, decoded by JsonConvert through the
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientServer
{
    public class DgTchatReadStatePayload : Payload
    {
        [JsonProperty("baseline")]
        public DateTime Baseline { get; set; }

        [JsonProperty("reads")]
        public Dictionary<int, DateTime> Reads { get; set; }

        public DgTchatReadStatePayload() {}
    }
}
