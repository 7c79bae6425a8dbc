/*
 * Reports app profile creation telemetry for each game the controller announces. If the analytics
 * preference is not yet available, games wait in a list. The list is flushed when the view's
 * analytics dialog completes. Each send still requires analytics to be enabled, so queued games
 * are dropped if it is off.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SnapdragonControl.Events;

namespace SnapdragonControl
{
    public class ACPAppProfileCreateTelemetry
    {
        private void CheckAndSendTelemetryData(GameCover game)
        {
            // Only the enabled flag is tested here, because the flush path calls this without
            // checking availability.
            if (Models.Manager.PreferencesModel.AnalyticsEnabled)
            {
                TelemetryHttpBody TelemetryBody = new TelemetryHttpBody(ACPTelemetryEvents.AppProfileCreate, game);
                var jsonBody = AnalyticsModel.GetSerializedTelemetry(TelemetryBody);
                _ = Task.Run(async () => await AnalyticsModel.PostTelemetryEvent(jsonBody, ACPTelemetryEvents.AppProfileCreate));

            }
        }

        /// <summary>
        /// Games held until the analytics dialog completes. The list is cleared after every flush,
        /// whether or not anything was sent.
        /// </summary>
        private List<GameCover> PendingGames = new List<GameCover>();

        public ACPAppProfileCreateTelemetry()
        {
            Controller.SendGameProfileTelemetry += (o, e) =>
            {
                if (Models.Manager.PreferencesModel.AnalyticsPreferenceAvailable)
                {
                    CheckAndSendTelemetryData(e.Game);
                }
                else
                {
                    PendingGames.Add(e.Game);
                }
            };

            View.AnalyticsDialogComplete += (o, e) =>
            {
                foreach (var game in PendingGames)
                {
                    CheckAndSendTelemetryData(game);
                }
                PendingGames.Clear();
            };
        }
    }
}
