/*
 * Sends one launch telemetry event once four controller initialization events have each fired and
 * analytics is both available and enabled. Each handler sets its flag and rechecks the full
 * condition, so arrival order does not matter. Whichever event completes the set triggers the
 * post. The analytics dialog completion also rechecks, which covers the case where initialization
 * finished before the preference became available.
 */
using System;
using System.Threading.Tasks;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    public class ACPLaunchTelemetry
    {
        // Result flags on initialization complete events
        private bool GameCoversInitComplete = false;
        private bool InstalledDriverVersionAvailable = false;
        private bool PackageScanComplete = false;
        private bool GameMetadataInitComplete = false;
        private bool LaunchEventSent = false;

        private void CheckAndSendTelemetryData()
        {
            // Once sent, a later event or a second dialog completion posts nothing more.
            if (!LaunchEventSent && GameCoversInitComplete && InstalledDriverVersionAvailable && PackageScanComplete && GameMetadataInitComplete && Models.Manager.PreferencesModel.AnalyticsPreferenceAvailable && Models.Manager.PreferencesModel.AnalyticsEnabled)
            {
                // Set before the post is queued, so any later check cannot send a second launch
                // event.
                LaunchEventSent = true;
                // The launch event carries no payload.
                TelemetryHttpBody TelemetryBody = new TelemetryHttpBody(ACPTelemetryEvents.ACPLaunch, null);
                var jsonBody = AnalyticsModel.GetSerializedTelemetry(TelemetryBody);
                _ = Task.Run(async () => await AnalyticsModel.PostTelemetryEvent(jsonBody, ACPTelemetryEvents.ACPLaunch));
            }
        }

        public ACPLaunchTelemetry()
        {
            Controller.GameCoversInitComplete += (o, e) =>
            {
                GameCoversInitComplete = true;
                CheckAndSendTelemetryData();
            };

            Controller.InstalledDriverVersionAvailable += (o, e) =>
            {
                InstalledDriverVersionAvailable = true;
                CheckAndSendTelemetryData();
            };

            Controller.PackageScanComplete += (o, e) =>
            {
                PackageScanComplete = true;
                CheckAndSendTelemetryData();
            };

            Controller.GameMetadataInitComplete += (o, e) =>
            {
                GameMetadataInitComplete = true;
                CheckAndSendTelemetryData();
            };

            View.AnalyticsDialogComplete += (o, e) =>
            {
                // No flag changes here; only the preference state may have changed since the last
                // check.
                CheckAndSendTelemetryData();
            };
        }
    }
}
