/*
 * Describes a JSON settings file for Newtonsoft.Json: a version plus a list of named groups of
 * options, whose names and lists start empty rather than null on new objects.
 */
using Newtonsoft.Json;

namespace EvviZa.SupportedGames.Cyberpunk2077
{
    public class CyberpunkConfiguration
    {
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("data")]
        public List<CyberpunkConfigGroup> Data { get; set; } = new();
    }

    public class CyberpunkConfigGroup
    {
        [JsonProperty("group_name")]
        public string GroupName { get; set; } = string.Empty;

        [JsonProperty("options")]
        public List<CyberpunkConfigOption> Options { get; set; } = new();
    }
}
