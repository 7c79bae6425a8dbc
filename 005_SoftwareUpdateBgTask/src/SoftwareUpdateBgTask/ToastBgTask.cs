/*
 * Runs as a Windows background task that checks whether newer graphics driver, NPU driver or
 * control panel releases exist than the ones recorded as installed, and raises a toast when any
 * do. Run reads the installed dates, versions and chipset from the app's local settings into
 * fields, then awaits the release queries, which fill the matching "available" fields. Each
 * installed date is then compared with its available date: a newer release is written back to
 * local settings, and an older or missing one has its fields cleared. SendToast depends on that
 * clearing, because it builds its text from whichever available version strings are still
 * non-empty. Telemetry posting is a separate path: saved files are sent to an analytics endpoint
 * and deleted once sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using Windows.Storage;
using SnapdragonControlUtilities;


namespace SoftwareUpdateBgTask
{
    public sealed class ToastBgTask : IBackgroundTask
    {
        /// <summary>
        /// Target of every telemetry POST made by PostTelemetryEvent.
        /// </summary>
        private const string PostAnalyticsURL = "https://analytics.example/ee/va6/v1/interact?configId=<analytics-config-id>";
        /// <summary>
        /// Installed values loaded by GetInstalledSoftwareInfo; a date whose settings key is absent
        /// stays at default(DateTime), so any release found later counts as newer.
        /// </summary>
        private string m_installedDriverVersion = "";
        private DateTime m_installedDriverDate;
        private string m_installedACPVersion = "";
        private DateTime m_installedACPDate;
        private string m_installedNPUDriverVersion = "";
        private DateTime m_installedNPUDriverDate;
        /// <summary>
        /// Results of the release queries. A query that fails or is skipped leaves its date at
        /// default(DateTime), which IsUpdateAvailable never treats as newer.
        /// </summary>
        private string m_availableDriverVersion = "";
        private DateTime m_availableDriverDate;
        private string m_availableACPDateString = "";
        private DateTime m_availableACPDate;
        /// <summary>
        /// Holds the release's root folder id rather than a version number, and is what gets stored
        /// under "AvailableDriverVersion"; m_availableDriverVersion holds the parsed version that
        /// the toast shows.
        /// </summary>
        private string m_availableQPMDriverVersion = "";
        private string m_availableACPVersion = "";
        private QPMApiClient.DriverType m_availableDriverType;
        private string m_availableNPUDriverVersion = "";
        private string m_availableQPMNPUDriverVersion = "";
        private DateTime m_availableNPUDriverDate;
        private QPMApiClient.SnapdragonChipset m_snapdragonChipset;
        private QPMApiClient.NPUDriverType m_availableNPUDriverType;

        /// <summary>
        /// The method is async void, so the deferral is the only signal that keeps the task alive
        /// until every awaited query has finished.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // Get a deferral to allow async operations
            var deferral = taskInstance.GetDeferral();

            try
            {
                ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
                bool updateAvailable = false;

                // Must run before the queries, because they read m_snapdragonChipset and the
                // comparisons below need the installed dates.
                GetInstalledSoftwareInfo(localSettings);

                // Check if driver updates are supported on this device
                if (m_snapdragonChipset == QPMApiClient.SnapdragonChipset.Snapdragon_X)
                {
                    // Both driver queries are skipped on any other chipset, including the default
                    // value 0 used when the chipset setting is missing, so neither driver can be
                    // reported on such devices.
                    await GetLatestReleaseAsyncUGD();
                    await GetLatestReleaseAsyncNPU();
                }
                else
                {
                    Console.WriteLine("Driver update check is not supported on this device. Skipping QPM query.");
                }
                // The control panel query runs on every chipset.
                await GetLatestReleaseAsyncSCP();

                if (IsUpdateAvailable(m_installedDriverDate, m_availableDriverDate))
                {
                    localSettings.Values["AvailableDriverVersion"] = m_availableQPMDriverVersion;
                    localSettings.Values["AvailableDriverType"] = m_availableDriverType.ToString();
                    updateAvailable = true;
                }
                else
                {
                    // Clearing the version string keeps this driver out of SendToast's count and
                    // message when it is not newer than the installed one.
                    m_availableDriverDate = new DateTime();
                    m_availableDriverVersion = "";
                }
                if (IsUpdateAvailable(m_installedACPDate, m_availableACPDate))
                {
                    // The raw date string from the query is stored as received, not the parsed
                    // DateTime.
                    localSettings.Values["AvailableACPReleaseDate"] = m_availableACPDateString;
                    localSettings.Values["AvailableACPVersion"] = m_availableACPVersion;
                    updateAvailable = true;
                }
                else
                {
                    m_availableACPDate = new DateTime();
                    m_availableACPVersion = "";
                }
                if (IsUpdateAvailable(m_installedNPUDriverDate, m_availableNPUDriverDate))
                {
                    localSettings.Values["AvailableNPUDriverVersion"] = m_availableQPMNPUDriverVersion;
                    localSettings.Values["AvailableNPUDriverType"] = m_availableNPUDriverType.ToString();
                    updateAvailable = true;
                }
                else
                {
                    m_availableNPUDriverDate = new DateTime();
                    m_availableNPUDriverVersion = "";
                }
                if (updateAvailable)
                {
                    // Only called when at least one comparison found a newer release, so the toast
                    // always has at least one version line or the summary line.
                    SendToast();
                }
            }
            finally
            {
                // Complete the deferral to mark the task as complete
                deferral.Complete();
            }
        }
        
        /// <summary>
        /// Each date key is read with DateTime.Parse, which throws on text it cannot read; the
        /// exception leaves Run before any query is made, and the finally block still completes the
        /// deferral.
        /// </summary>
        void GetInstalledSoftwareInfo(ApplicationDataContainer settings)
        {
            if (settings.Values.ContainsKey("InstalledDriverDate"))
            {
                string installedDriverDateStr = settings.Values["InstalledDriverDate"].ToString();
                m_installedDriverDate = DateTime.Parse(installedDriverDateStr);
                m_installedDriverVersion = settings.Values["InstalledDriverVersion"].ToString();
            }
            if (settings.Values.ContainsKey("InstalledACPDate"))
            {
                string installedACPDateStr = settings.Values["InstalledACPDate"].ToString();
                m_installedACPDate = DateTime.Parse(installedACPDateStr);
                m_installedACPVersion = settings.Values["InstalledACPVersion"].ToString();
            }
            if (settings.Values.ContainsKey("SnapdragonChipset"))
            {
                // A stored value that is not an int falls back to 0, which makes the chipset check
                // in Run fail.
                m_snapdragonChipset = (QPMApiClient.SnapdragonChipset)((settings.Values["SnapdragonChipset"] as int?) ?? 0);
            }

            if (settings.Values.ContainsKey("InstalledNPUDriverDate"))
            {
                string installedNPUDriverDateStr = settings.Values["InstalledNPUDriverDate"].ToString();
                m_installedNPUDriverDate = DateTime.Parse(installedNPUDriverDateStr);
            }
            // The NPU version is read under its own key check, separately from the NPU date.
            if (settings.Values.ContainsKey("InstalledNPUDriverVersion"))
            {
                m_installedNPUDriverVersion = settings.Values["InstalledNPUDriverVersion"].ToString();
            }
        }

        /// <summary>
        /// True only when the installed date is strictly earlier. When neither date was set, both
        /// are default(DateTime), Compare returns 0, and no update is reported.
        /// </summary>
        private bool IsUpdateAvailable(DateTime installedDate, DateTime availableDate)
        {
            return DateTime.Compare(installedDate, availableDate) < 0;
        }

        // This obtains the newest UGD driver available across both GA and Early branches in a single pass.
        // Early release drivers are included only when the "Check Early Release Driver" app setting is enabled.
        // Each branch candidate is queried independently and the one with the latest release date is selected.
        private async Task GetLatestReleaseAsyncUGD()
        {
            var localSettings = ApplicationData.Current.LocalSettings;

            // Determine whether early release drivers should be included in the scan.
            bool includeEarlyRelease = false;
            if (localSettings.Values.ContainsKey("CheckEarlyReleaseDriver"))
            {
                // A stored value that is not a bool counts as false, so only early release builds
                // are affected.
                includeEarlyRelease = (localSettings.Values["CheckEarlyReleaseDriver"] as bool?) ?? false;
            }

            // Build the ordered list of driver types to evaluate.
            var driverTypesToQuery = new List<QPMApiClient.DriverType>
            {
                QPMApiClient.DriverType.GameReady
            };
            if (includeEarlyRelease)
            {
                driverTypesToQuery.Add(QPMApiClient.DriverType.EarlyRelease);
            }

            // MinValue as the starting best means the first successful candidate with any real
            // date is kept.
            DateTime newestReleaseDate = DateTime.MinValue;

            // Derive the branch name once; it is the same for every driver type on this chip.
            string branchName = QPMApiClient.GetDriverBranchName();

            // Query every candidate branch independently and keep whichever has the latest release date.
            foreach (var driverType in driverTypesToQuery)
            {
                string productId = QPMApiClient.GetDriverProductId(driverType);
                bool useAuthApi = QPMApiClient.ShouldUseAuthAPIForDriver(driverType);
                var (success, releaseDateString, rootFolderId, driverVersion, resolvedBranchName, releaseTimestampOffset, errorMessage, errorType)
                    = await QPMApiClient.GetLatestUniversalDriverReleaseAsync(productId, branchName, useAuthApi, m_snapdragonChipset);

                if (success)
                {
                    Console.WriteLine($"Successfully got latest release info for {driverType} GPU drivers. Branch: {resolvedBranchName}; Date: {releaseDateString}; Version: {driverVersion}");

                    // The date used for ranking comes from parsing the version string, not from
                    // releaseDateString.
                    var (releaseDate, talvavanDriverVersion) = QPMApiClient.ParseDriverVersionStr(driverVersion);

                    // Keep this candidate only if its release date is newer than the best found so far.
                    if (releaseDate > newestReleaseDate)
                    {
                        newestReleaseDate = releaseDate;
                        m_availableDriverDate = newestReleaseDate;
                        m_availableQPMDriverVersion = rootFolderId;
                        m_availableDriverVersion = talvavanDriverVersion;
                        m_availableDriverType = driverType;
                    }
                }
                else
                {
                    // A failed branch is only logged, and the other branch can still supply a
                    // result; if both fail, the available fields keep their defaults.
                    Console.WriteLine($"Unable to get the {driverType} GPU driver release info from QPM. {errorType}: {errorMessage}");
                }
            }
        }

        /// <summary>
        /// Queries a single fixed product id on the app branch, with no early release choice, and
        /// fills the control panel fields used by Run and SendToast.
        /// </summary>
        private async Task GetLatestReleaseAsyncSCP()
        {
            // Use the app-specific branch name.
            string branchName = QPMApiClient.GetAppBranchName();
            bool useAuthApi = QPMApiClient.ShouldUseAuthAPIForApp();
            var (success, releaseDateString, appVersion, rootFolderId, releaseTimestampOffset, errorMessage, errorType)
                = await QPMApiClient.GetLatestReleaseAsync("8c27a76d-bac2-11f0-ae67-064291a33d05", branchName, useAuthApi);

            if (success)
            {
                m_availableACPDateString = releaseDateString;                
                // The parsed date drives the comparison in Run, while the raw string is kept for
                // writing to settings.
                m_availableACPDate = QPMApiClient.ParseReleaseDateStr(releaseDateString);
                m_availableACPVersion = appVersion;
                Console.WriteLine("Successfully got latest release info for SCP. Date: " + m_availableACPDate.ToShortDateString() + "; Version: " + appVersion);
            }
            else
            {
                Console.WriteLine("Unable to get the SCP release info from QPM. " + errorType + ": " + errorMessage);
            }
        }

        /// <summary>
        /// Follows the same candidate loop as GetLatestReleaseAsyncUGD, but uses the NPU setting,
        /// NPU product ids and NPU branch, and writes only the NPU fields.
        /// </summary>
        private async Task GetLatestReleaseAsyncNPU()
        {
            var localSettings = ApplicationData.Current.LocalSettings;

            // Determine whether early release drivers should be included in the scan.
            bool includeEarlyRelease = false;
            if (localSettings.Values.ContainsKey("CheckEarlyReleaseNPUDriver"))
            {
                includeEarlyRelease = (localSettings.Values["CheckEarlyReleaseNPUDriver"] as bool?) ?? false;
            }

            // Build the ordered list of driver types to evaluate.
            var driverTypesToQuery = new List<QPMApiClient.NPUDriverType>
            {
                QPMApiClient.NPUDriverType.Production
            };
            if (includeEarlyRelease)
            {
                driverTypesToQuery.Add(QPMApiClient.NPUDriverType.EarlyRelease);
            }

            DateTime newestReleaseDate = DateTime.MinValue;

            // Fetched once before the loop, so every NPU candidate is queried against the same
            // branch.
            string branchName = QPMApiClient.GetNPUDriverBranchName();

            // Query every candidate branch independently and keep whichever has the latest release date.
            foreach (var driverType in driverTypesToQuery)
            {
                string productId = QPMApiClient.GetNPUDriverProductId(driverType);
                bool useAuthApi = QPMApiClient.ShouldUseAuthAPIForNPUDriver(driverType);
                var (success, releaseDateString, rootFolderId, driverVersion, resolvedBranchName, releaseTimestampOffset, errorMessage, errorType)
                    = await QPMApiClient.GetLatestUniversalDriverReleaseAsync(productId, branchName, useAuthApi, m_snapdragonChipset);

                if (success)
                {
                    Console.WriteLine($"Successfully got latest release info for {driverType} NPU driver. Branch: {resolvedBranchName}; Date: {releaseDateString}; Version: {driverVersion}");

                    var (releaseDate, talvavanDriverVersion) = QPMApiClient.ParseDriverVersionStr(driverVersion);

                    // Keep this candidate only if its release date is newer than the best found so far.
                    if (releaseDate > newestReleaseDate)
                    {
                        newestReleaseDate = releaseDate;
                        m_availableNPUDriverDate = newestReleaseDate;
                        m_availableQPMNPUDriverVersion = rootFolderId;
                        m_availableNPUDriverVersion = talvavanDriverVersion;
                        m_availableNPUDriverType = driverType;
                    }
                }
                else
                {
                    Console.WriteLine($"Unable to get the {driverType} NPU driver release info from QPM. {errorType}: {errorMessage}");
                }
            }
        }

        void SendToast()
        {
            // Index of the next unused text element in the template; it is incremented after each
            // text that is placed.
            int itemCounter = 0;
            XmlDocument toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText04);
            // The template's first image element gets the app's tile asset.
            XmlElement toastImageAttributes = (XmlElement)toastXml.GetElementsByTagName("image")[0];
            toastImageAttributes.SetAttribute("src", "Assets/LargeTile.scale-400.png");

            // Set toast headline
            XmlNodeList toastTextElements = toastXml.GetElementsByTagName("text");
            // The headline takes text slot 0; version lines follow in the next slots.
            toastTextElements[itemCounter++].AppendChild(toastXml.CreateTextNode("Snapdragon Software Update Available"));

            // The count relies on Run having cleared the version strings of releases that are not
            // newer.
            int updateAvailableCount = 0;
            if (!string.IsNullOrEmpty(m_availableDriverVersion)) updateAvailableCount++;
            if (!string.IsNullOrEmpty(m_availableACPVersion)) updateAvailableCount++;
            if (!string.IsNullOrEmpty(m_availableNPUDriverVersion)) updateAvailableCount++;

            // The summary line replaces the individual lines only when all three releases are new;
            // with two new releases, both version lines are shown, filling slots 1 and 2.
            if (updateAvailableCount > 2)
            {
                toastTextElements[itemCounter++].AppendChild(toastXml.CreateTextNode("Multiple software updates are available."));
            }
            else
            {
                if (!string.IsNullOrEmpty(m_availableDriverVersion))
                {
                    toastTextElements[itemCounter++].AppendChild(toastXml.CreateTextNode($"Graphics Driver v{m_availableDriverVersion} available."));
                }
                if (!string.IsNullOrEmpty(m_availableACPVersion))
                {
                    toastTextElements[itemCounter++].AppendChild(toastXml.CreateTextNode($"Snapdragon Control Panel v{m_availableACPVersion} available."));
                }
                if (!string.IsNullOrEmpty(m_availableNPUDriverVersion))
                {
                    toastTextElements[itemCounter++].AppendChild(toastXml.CreateTextNode($"NPU Driver v{m_availableNPUDriverVersion} available."));
                }
            }

            // The notifier is created with no app id, so the toast is shown under the calling
            // app's identity.
            ToastNotification toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }

        /// <summary>
        /// Each file is posted and then deleted, so a file left in place after a failed upload or
        /// delete is sent again on a later run. A read failure skips only that file.
        /// </summary>
        private async Task SendACPTelemetry()
        {
            // Nothing happens when the "TelemetryPath" setting is absent or names a folder that
            // does not exist.
            ApplicationDataContainer localSettings = ApplicationData.Current.LocalSettings;
            if (localSettings.Values.ContainsKey("TelemetryPath"))
            {
                string telemetryPath = localSettings.Values["TelemetryPath"].ToString();
                if (Directory.Exists(telemetryPath))
                {
                    // This outer catch covers listing the folder; errors on a single file are
                    // handled by the inner try so the loop moves on to the next file.
                    try
                    {
                        string[] files = Directory.GetFiles(telemetryPath);
                        foreach (string file in files)
                        {
                            try
                            {
                                string httpBody = File.ReadAllText(file);
                                // A failed upload keeps the file, so it is sent on a later run.
                                if (!await PostTelemetryEvent(httpBody))
                                {
                                    // The file stays in place and the loop continues with the next
                                    // file.
                                    continue;
                                }
                                try
                                {
                                    // Deletion happens only after a confirmed upload; if it fails,
                                    // the file is logged and will be posted again on a later run.
                                    File.Delete(file);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("Cannot delete file '{0}': {1}", file, e.Message);
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Unable to read file '{0}': {1}", file, e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Unable to scan all files in the folder '{0}': {1}", telemetryPath, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a success status; a network error or a non-success status
        /// (EnsureSuccessStatusCode throws) is logged and returns false, so the caller keeps the
        /// file.
        /// </summary>
        private async Task<bool> PostTelemetryEvent(string httpBody)
        {
            try
            {
                // A new HttpClient is created and disposed for each event.
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, PostAnalyticsURL);
                    request.Headers.Add("Cookie", "kndctr_<ORG_ID>_AdobeOrg_identity=<IDENTITY_TOKEN>");
                    // The file text is sent unchanged as a string body.
                    request.Content = new StringContent(httpBody);

                    HttpResponseMessage response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    // The response body is read and then discarded; only the status decides the
                    // result.
                    await response.Content.ReadAsStringAsync();
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Post telemetry event failed: {0}", e.Message);
                return false;
            }
        }
    }
}
