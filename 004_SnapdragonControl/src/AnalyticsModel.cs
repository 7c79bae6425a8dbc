using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace SnapdragonControl
{
    /// <summary>
    /// Sends the app's analytics events. It creates the subscribers that turn app events into
    /// telemetry; they send only while PreferencesModel.AnalyticsEnabled allows it. An event that
    /// cannot be posted is kept as a file in the telemetry folder.
    /// </summary>
    public class AnalyticsModel
    {
        private const string PostAnalyticsURL = "https://analytics.example/ee/va6/v1/interact?configId=<analytics-config-id>";
        private const string IdentityCookie = "kndctr_<ORG_ID>_AdobeOrg_identity=<IDENTITY_TOKEN>";

        private static readonly HttpClient s_httpClient = new();
        private static string s_telemetryPath = "";

        private readonly object[] m_telemetrySubscribers;

        public AnalyticsModel(string telemetryPath)
        {
            s_telemetryPath = telemetryPath;
            m_telemetrySubscribers = new object[]
            {
                new ACPLaunchTelemetry(),
                new ACPScreenViewTelemetry(),
                new ACPAppCheckForUpdateTelemetry(),
                new ACPAppUpdateTelemetry(),
                new ACPAppProfileCreateTelemetry(),
            };
        }

        /// <summary>
        /// The request body as JSON, with the property names as TelemetryHttpBody declares them.
        /// </summary>
        public static string GetSerializedTelemetry(TelemetryHttpBody telemetryBody)
        {
            return JsonSerializer.Serialize(telemetryBody);
        }

        public static async Task PostTelemetryEvent(string jsonBody, ACPTelemetryEvents telemetryEvent)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, PostAnalyticsURL);
                request.Headers.Add("Cookie", IdentityCookie);
                request.Headers.TryAddWithoutValidation("User-Agent", TelemetryStringConsts.UserAgent());
                request.Content = new StringContent(jsonBody);
                using var response = await s_httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Logger.Get.Error("Posting the {0} telemetry event failed: {1}", telemetryEvent, ex.Message);
                try
                {
                    Directory.CreateDirectory(s_telemetryPath);
                    File.WriteAllText(Path.Combine(s_telemetryPath, $"{telemetryEvent}_{DateTime.Now:yyyyMMdd_HHmmssfff}.json"), jsonBody);
                }
                catch (Exception saveEx)
                {
                    Logger.Get.Error("Keeping the {0} telemetry event failed: {1}", telemetryEvent, saveEx.Message);
                }
            }
        }
    }
}
