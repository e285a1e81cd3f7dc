/*
 * Carries a color as an ARGB hex string under hexa_color, converting a nullable Unity Color
 * through the Colors helper when built from a value.
 */
namespace ClientServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using UnityEngine;
    using Utils;

    [Serializable]
    public class ColorPayload : Payload
    {
        public const string HEXA_COLOR_KEY = "hexa_color";
            
        [JsonProperty(HEXA_COLOR_KEY)]
        public string ArgbHexaColor { get; set; }
        
        [JsonIgnore]
        private Color? Color => ArgbHexaColor == null ? null : Colors.TryParseArgbColor(ArgbHexaColor);
        
        public ColorPayload(Color? color)
        {
            ArgbHexaColor = Colors.GetArgbHexFromColor(color);
        }
        
        [JsonConstructor]
        public ColorPayload(string payloadJson)
        {
            var jsonObject   = JObject.Parse(payloadJson);
            // A missing key leaves the string null.
            ArgbHexaColor    = (string)jsonObject[HEXA_COLOR_KEY];
        }
    }
}
