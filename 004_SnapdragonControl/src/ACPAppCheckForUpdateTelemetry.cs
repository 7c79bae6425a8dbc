/*
 * Posts a check-for-update telemetry event, carrying the arguments of the controller's
 * available-app query completion, each time that query completes. It posts only while analytics is
 * both available and enabled.
 */
using System;
using System.Threading.Tasks;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    public class ACPAppCheckForUpdateTelemetry
    {
        public ACPAppCheckForUpdateTelemetry()
        {
            Controller.SendTelemetryQueryQPMAvailableAppComplete += (o, e) =>
            {
                if (Models.Manager.PreferencesModel.AnalyticsPreferenceAvailable && Models.Manager.PreferencesModel.AnalyticsEnabled)
                {
                    TelemetryHttpBody TelemetryBody = new TelemetryHttpBody(ACPTelemetryEvents.ACPCheckForUpdate, e);
                    var jsonBody = AnalyticsModel.GetSerializedTelemetry(TelemetryBody);
                    // The post is queued on the thread pool, and the handler returns without
                    // awaiting it.
                    _ = Task.Run(async () => await AnalyticsModel.PostTelemetryEvent(jsonBody, ACPTelemetryEvents.ACPCheckForUpdate));
                }
            };
        }
    }
}
