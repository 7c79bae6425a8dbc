/*
 * Posts app update telemetry with install status. A failed download is reported as an install
 * status with IsInstallSuccess false. Every install completion is reported with its own event
 * arguments. Both paths send only when analytics is enabled, without checking whether the
 * preference is available.
 */
using System;
using System.Threading.Tasks;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    public class ACPAppUpdateTelemetry
    {
        private void CheckAndSendTelemetryData(object args)
        {
            if (Models.Manager.PreferencesModel.AnalyticsEnabled)
            {
                TelemetryHttpBody TelemetryBody = new TelemetryHttpBody(ACPTelemetryEvents.ACPUpdate, args);
                var jsonBody = AnalyticsModel.GetSerializedTelemetry(TelemetryBody);
                _ = Task.Run(async () => await AnalyticsModel.PostTelemetryEvent(jsonBody, ACPTelemetryEvents.ACPUpdate));
            }
        }

        public ACPAppUpdateTelemetry()
        {
            Controller.LatestAppDownloadFromQPMComplete += (o, e) => 
            {
                if (!e.IsDownloadComplete)
                {
                    // A completed download posts nothing from this handler.
                    CheckAndSendTelemetryData(new Events.AppInstallStatus() { IsInstallSuccess = false });
                }
            };

            Controller.LatestAppInstallComplete += (o, e) =>
            {
                CheckAndSendTelemetryData(e);
            };
        }
    }
}
