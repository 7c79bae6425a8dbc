// Stand-in: the JSON shape of one release, as the stand-in release server (stubs/ReleaseServer)
// sends it and QPMApiClient reads it. Both projects compile this file.
using System.Text.Json.Serialization;

namespace SnapdragonControlUtilities
{
    internal sealed class Release
    {
        /// <summary>
        /// The release's own version; for a driver it names the universal package, which holds one
        /// driver per chipset.
        /// </summary>
        [JsonPropertyName("version")]
        public string Version { get; set; } = "";

        [JsonPropertyName("branch")]
        public string Branch { get; set; } = "";

        /// <summary>
        /// yyyy-MM-dd.
        /// </summary>
        [JsonPropertyName("date")]
        public string Date { get; set; } = "";

        /// <summary>
        /// Drivers only: chipset name to driver version string, "&lt;version&gt;_&lt;yyyyMMdd&gt;".
        /// </summary>
        [JsonPropertyName("drivers")]
        public Dictionary<string, string> Drivers { get; set; }
    }

    internal sealed class DownloadLink
    {
        [JsonPropertyName("url")]
        public string Url { get; set; } = "";
    }
}
