/*
 * Captures every top-level JSON property into Settings as a raw token, keyed by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EvviZa.SupportedGames.SplitFiction
{
    public class SplitFictionConfiguration
    {
        [JsonExtensionData]
        public Dictionary<string, JToken> Settings { get; set; } = [];
    }
}
