/*
 * Posts a screen-view telemetry event with no payload when system info initialization completes.
 * It posts again when the analytics dialog completes, provided analytics is available and enabled
 * at that moment.
 */
using System;
using System.Threading.Tasks;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    public class ACPScreenViewTelemetry
    {
        private void CheckAndSendTelemetryData()
        {
            if (Models.Manager.PreferencesModel.AnalyticsPreferenceAvailable && Models.Manager.PreferencesModel.AnalyticsEnabled)
            {
                TelemetryHttpBody TelemetryBody = new TelemetryHttpBody(ACPTelemetryEvents.ScreenView, null);
                var jsonBody = AnalyticsModel.GetSerializedTelemetry(TelemetryBody);
                _ = Task.Run(async () => await AnalyticsModel.PostTelemetryEvent(jsonBody, ACPTelemetryEvents.ScreenView));
            }
        }

        public ACPScreenViewTelemetry()
        {
            Controller.SystemInfoInitComplete += (o, e) =>
            {
                CheckAndSendTelemetryData();
            };

            // There is no sent flag, so if both handlers pass the check, two screen-view events
            // are posted.
            View.AnalyticsDialogComplete += (o, e) =>
            {
                CheckAndSendTelemetryData();
            };
        }
    }
}
