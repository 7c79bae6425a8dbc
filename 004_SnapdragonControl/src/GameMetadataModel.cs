/*
 * Downloads and caches a Steam store header image for each game in the package model's Steam
 * library list. Each per-game result is reported through a MetadataDownloadComplete event posted
 * to the main thread queue. The constructor subscribes to two controller events, and once both
 * have fired, InitializeGameMetadata walks the list. For each game it either reuses an existing
 * header_image_<appId>.jpg or starts an unawaited fetch of the store's app details, then downloads
 * the header image URL found there. A static per-path semaphore map serializes writes to the same
 * file across instances, and GameHeaderImagePath records each image file that exists or was
 * downloaded with content.
 */
using Microsoft.UI.Dispatching;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SnapdragonControl
{
    public class GameMetadataModel : IDisposable
    {
        /// <summary>
        /// Sum of the Stopwatch spans measured around each GetGameImages call in
        /// InitializeGameMetadata; nothing in this class resets it, so it keeps growing across
        /// repeated initialization passes.
        /// </summary>
        public TimeSpan GameMetadataDownloadTime;
        /// <summary>
        /// Default cache folder under the local application data folder; the constructor creates it
        /// when no other path is given.
        /// </summary>
        public static readonly string GameMetadataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvavan", "SnapdragonControlPanel", "GameMetadata");
        /// <summary>
        /// Built from the static default folder, so it does not follow a custom folder passed to
        /// the constructor.
        /// </summary>
        public static readonly string GameListFilePath = Path.Combine(GameMetadataPath, "GameList.json");

        private const string m_appListFile = "GameList.json";
        private const string m_getAppListURL = "https://api.steampowered.com/ISteamApps/GetAppList/v0002/?format=json";
        /// <summary>
        /// The app id is appended as is, so "440" gives a query ending in appids=440.
        /// </summary>
        private const string m_getAppDetailsURL = "https://store.steampowered.com/api/appdetails?appids=";

        // Static semaphore dictionary to handle concurrent downloads of the same game image across multiple instances
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> s_fileLocks = new();

        /// <summary>
        /// Maps app id to the local header image path; filled only for files that already existed
        /// or were written with a non-zero length.
        /// </summary>
        public ConcurrentDictionary<string, string> GameHeaderImagePath = new();

        /// <summary>
        /// Set by the two event handlers; InitializeGameMetadata does its work only while both are
        /// true, and ResetEventTracking clears both.
        /// </summary>
        private bool m_packageScanComplete;
        private bool m_gameCoversInitComplete;
        /// <summary>
        /// App id text to game name, filled by GetGameListAsync; the first name seen for an id is
        /// kept.
        /// </summary>
        private Dictionary<string, string> m_gameList = new Dictionary<string, string>();
        private EventHandler m_gameCoversInitCompleteHandler;
        private EventHandler m_packageScanCompleteHandler;
        private bool m_disposed = false;
        private readonly HttpClient m_httpClient;
        /// <summary>
        /// True only when the constructor created the HttpClient itself, which is the one case
        /// where Dispose disposes it.
        /// </summary>
        private readonly bool m_ownsHttpClient;
        private readonly string m_gameMetadataPath;

        public GameMetadataModel() : this(null, null) { }

        public GameMetadataModel(HttpClient httpClient) : this(httpClient, null) { }

        /// <summary>
        /// A null path selects the default folder, and a null client makes this instance create and
        /// own one.
        /// </summary>
        public GameMetadataModel(HttpClient httpClient, string gameMetadataPath)
        {
            // Use provided path or default
            m_gameMetadataPath = gameMetadataPath ?? GameMetadataPath;

            // The folder must exist before File.Open in DownloadGameImage can create image files
            // in it; CreateDirectory also creates missing parent folders.
            if (!Directory.Exists(m_gameMetadataPath))
            {
                Directory.CreateDirectory(m_gameMetadataPath);
            }

            // Use provided HttpClient or create new one
            if (httpClient != null)
            {
                m_httpClient = httpClient;
                m_ownsHttpClient = false; // Don't dispose shared client
            }
            else
            {
                m_httpClient = new HttpClient();
                m_ownsHttpClient = true; // This instance owns the client
            }

            // The handlers are kept in fields so Dispose can unsubscribe the same delegate
            // instances; a new lambda would not match and would not be removed.
            m_gameCoversInitCompleteHandler = (object o, EventArgs e) =>
            {
                m_gameCoversInitComplete = true;
                // Whichever of the two events arrives second triggers the pass, and while both
                // flags stay set, any later firing of either event runs the whole pass again.
                InitializeGameMetadata();
            };

            m_packageScanCompleteHandler = (object o, EventArgs e) =>
            {
                m_packageScanComplete = true;
                InitializeGameMetadata();
            };

            Events.Controller.GameCoversInitComplete += m_gameCoversInitCompleteHandler;
            Events.Controller.PackageScanComplete += m_packageScanCompleteHandler;
        }

        public void InitializeGameMetadata()
        {
            // Proceed only after both the game cover initialization and the package scan have completed.
            if (m_gameCoversInitComplete && m_packageScanComplete)
            {
                // Time the image download portion
                System.Diagnostics.Stopwatch gameImageDownloadTime = new System.Diagnostics.Stopwatch();

                foreach (var currentGame in Models.Manager.PackageModel.SteamLibraryGames)
                {
                    // For app id "440" this gives <folder>/header_image_440.jpg, the same name
                    // GetGameImagesAsync writes, so this existence check finds earlier downloads.
                    string currentGameImagePath = Path.Combine(m_gameMetadataPath, "header_image_" + currentGame + ".jpg");

                    // Only download the current game's header image if one doesn't already exist,
                    // otherwise use the existing header image.
                    if (File.Exists(currentGameImagePath) == false)
                    {
                        gameImageDownloadTime.Restart();

                        // GetGameImages is async void and is not awaited, so the loop moves on at
                        // its first await; downloads for all games overlap and each one signals
                        // its own completion event.
                        GetGameImages(currentGame);

                        gameImageDownloadTime.Stop();
                        GameMetadataDownloadTime += gameImageDownloadTime.Elapsed;
                    }
                    else
                    {
                        // An existing dictionary entry keeps its old value here; only a missing
                        // entry takes the file path.
                        GameHeaderImagePath.AddOrUpdate(currentGame, currentGameImagePath, (key, oldValue) => oldValue);
                        RaiseMetadataDownloadCompleteEvent(currentGame, currentGameImagePath);
                    }
                }

                // Raised on the calling thread right after the loop, while started downloads may
                // still be running, unlike the per-game events that go through the main thread
                // queue.
                Events.Controller.GameMetadataInitComplete?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears both flags so the next pair of events starts a fresh pass; the handlers stay
        /// subscribed and the accumulated download time is kept.
        /// </summary>
        public void ResetEventTracking()
        {
            m_gameCoversInitComplete = false;
            m_packageScanComplete = false;
            GameHeaderImagePath.Clear();
        }

        /// <summary>
        /// Callers cannot await this; the fetched names land in m_gameList, and GetGameListAsync
        /// logs its own failures.
        /// </summary>
        public async void GetGameList()
        {
            await GetGameListAsync();
        }

        public async void GetGameImages(string appId)
        {
            // A blank id returns without raising any completion event for that id.
            if (string.IsNullOrWhiteSpace(appId))
            {
                return;
            }

            await GetGameImagesAsync(appId);
        }

        private async Task GetGameListAsync()
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the status check happens
                // before the body is read.
                using var response = await m_httpClient.GetAsync(m_getAppListURL, HttpCompletionOption.ResponseHeadersRead);

                if (response.IsSuccessStatusCode == false)
                {
                    Logger.Get.Error($"Failed to get game list, HTTP status: {response.StatusCode}");
                    return;
                }

                string responseContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(responseContent))
                {
                    Logger.Get.Error("Received empty response when getting game list");
                    return;
                }

                // The loops expect a root object whose property holds an object whose properties
                // hold arrays of entries with appid and name, such as
                // {"applist":{"apps":[{"appid":10,"name":"X"}]}}.
                dynamic appList = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);

                foreach (var appListRoot in appList)
                {
                    foreach (var apps in appListRoot.Value)
                    {
                        foreach (var app in apps.Value)
                        {
                            // Duplicate ids, within one response or across repeated calls, keep
                            // the first name instead of throwing on Add.
                            if (!m_gameList.ContainsKey(app.appid.ToString()))
                            {
                                m_gameList.Add(app.appid.ToString(), app.name.ToString());
                            }
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonException jsonEx)
            {
                Logger.Get.Error("Failed to parse JSON response when getting game list: " + jsonEx.Message);
                return;
            }
            catch (Exception ex)
            {
                Logger.Get.Error("GetGameListAsync failed, exception =" + ex.Message.ToString());
                return;
            }
        }

        /// <summary>
        /// Expects a reply shaped like
        /// {"&lt;appId&gt;":{"success":true,"data":{"header_image":"&lt;url&gt;"}}} and raises
        /// exactly one completion event for the id on every path.
        /// </summary>
        async Task GetGameImagesAsync(string appId)
        {
            try
            {
                using var response = await m_httpClient.GetAsync(m_getAppDetailsURL + appId, HttpCompletionOption.ResponseHeadersRead);

                if (response.IsSuccessStatusCode == false)
                {
                    RaiseMetadataDownloadCompleteEvent(appId, "");
                    Logger.Get.Error($"Failed to get game details for appId={appId}, HTTP status: {response.StatusCode}");
                    return;
                }

                string responseContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(responseContent))
                {
                    RaiseMetadataDownloadCompleteEvent(appId, "");
                    Logger.Get.Error($"Received empty response for appId={appId}");
                    return;
                }

                dynamic appData = Newtonsoft.Json.JsonConvert.DeserializeObject(responseContent);

                foreach (var payload in appData)
                {
                    foreach (var dataElement in payload.Value)
                    {
                        // A false success flag only skips that property; without a data property
                        // the loops end and the failure event below is raised.
                        if (dataElement.Name == "success" && dataElement.Value == false)
                        {
                            continue;
                        }

                        if (dataElement.Name == "data")
                        {
                            foreach (var dataGroup in dataElement.Value)
                            {
                                if (dataGroup.Name == "header_image")
                                {
                                    string gameHeaderImagePath = Path.Combine(m_gameMetadataPath, "header_image_" + appId + ".jpg");

                                    // Get the header image both to display as well as to set the 
                                    // GameHeaderImagePath property.
                                    await DownloadGameImage(appId, dataGroup.Value.ToString(), gameHeaderImagePath);
                                    // Returning here stops the failure event after the loops;
                                    // DownloadGameImage raises its own success or failure event.
                                    return;
                                }
                            }
                        }
                    }
                }

                // If we get successfully through the dataChildren without downloading the image, 
                // raise a failure event to unblock the UI.
                RaiseMetadataDownloadCompleteEvent(appId, "");
            }
            catch (Newtonsoft.Json.JsonException jsonEx)
            {
                RaiseMetadataDownloadCompleteEvent(appId, "");
                Logger.Get.Error($"Failed to parse JSON response for appId={appId}: {jsonEx.Message}");
                return;
            }
            catch (Exception ex)
            {
                RaiseMetadataDownloadCompleteEvent(appId, "");
                Logger.Get.Error("GetGameImageAsync failed, exception =" + ex.Message.ToString());
                return;
            }
        }

        /// <summary>
        /// Handlers run on the main thread's dispatcher queue; an empty path means failure, and the
        /// TryEnqueue result is ignored.
        /// </summary>
        void RaiseMetadataDownloadCompleteEvent(string appId, string gameHeaderImagePath)
        {
            Globals.mainThreadQueue.TryEnqueue(() =>
            {
                Events.Controller.MetadataDownloadComplete?.Invoke(this, new Events.GameMetadataArgs { AppID = appId, GameHeaderImagePath = gameHeaderImagePath });
            });
        }

        async Task DownloadGameImage(string appId, string url, string fileName)
        {
            // A header_image value that converts to an empty string ends here with a failure event
            // and no lock taken.
            if (url.Length == 0)
            {
                RaiseMetadataDownloadCompleteEvent(appId, "");
                Logger.Get.Error("Unable to download game image for appId =" + appId);
                return;
            }

            // Get or create a semaphore for this specific file path to prevent concurrent downloads
            var fileLock = s_fileLocks.GetOrAdd(fileName, _ => new SemaphoreSlim(1, 1));

            try
            {
                // The wait sits inside the outer try, so the outer finally's cleanup check also
                // runs after this point.
                await fileLock.WaitAsync();

                try
                {
                    // Double-check if file was created while waiting for the lock
                    if (File.Exists(fileName))
                    {
                        // Unlike InitializeGameMetadata, this replaces any earlier value with the
                        // file path.
                        GameHeaderImagePath.AddOrUpdate(appId, fileName, (key, oldValue) => fileName);
                        RaiseMetadataDownloadCompleteEvent(appId, fileName);
                        return;
                    }

                    using var response = await m_httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);

                    if (response.IsSuccessStatusCode == false)
                    {
                        RaiseMetadataDownloadCompleteEvent(appId, "");
                        Logger.Get.Error($"Failed to download game image for appId={appId}, HTTP status: {response.StatusCode}");
                        return;
                    }

                    // Verify content type before writing
                    var contentType = response.Content.Headers.ContentType?.MediaType;
                    // A missing content type is accepted; only a declared non-image type such as
                    // text/html is rejected before anything is written.
                    if (contentType != null && !contentType.StartsWith("image/"))
                    {
                        RaiseMetadataDownloadCompleteEvent(appId, "");
                        Logger.Get.Error($"Downloaded content for appId={appId} is not an image, content-type: {contentType}");
                        return;
                    }

                    // FileMode.Create truncates any existing file, and the using blocks close both
                    // streams before the length check below reads the file size.
                    using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                    using (Stream streamToWriteTo = File.Open(fileName, FileMode.Create))
                    {
                        await streamToReadFrom.CopyToAsync(streamToWriteTo);
                    }

                    // Verify the file was successfully created and has content
                    if (!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
                    {
                        // A zero-length file is removed so the existence checks in
                        // InitializeGameMetadata and above do not treat it as a cached image.
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }

                        RaiseMetadataDownloadCompleteEvent(appId, "");
                        Logger.Get.Error($"Downloaded file for appId={appId} is empty or was not created");
                        return;
                    }

                    GameHeaderImagePath.AddOrUpdate(appId, fileName, (key, oldValue) => fileName);
                    RaiseMetadataDownloadCompleteEvent(appId, fileName);
                }
                finally
                {
                    // Released before the outer finally runs, so a CurrentCount of 1 there means
                    // no caller holds or has entered this semaphore.
                    fileLock.Release();
                }
            }
            catch (Exception ex)
            {
                // Clean up partial file if it exists
                try
                {
                    // An exception during the copy can leave a partial file, and deleting it keeps
                    // later existence checks from reporting it as a finished image.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception cleanupEx)
                {
                    Logger.Get.Error($"Failed to clean up partial file {fileName}: {cleanupEx.Message}");
                }

                RaiseMetadataDownloadCompleteEvent(appId, "");
                Logger.Get.Error("DownloadGameImage failed, exception =" + ex.Message.ToString());
                return;
            }
            finally
            {
                // Clean up semaphore if no longer needed
                if (fileLock.CurrentCount == 1 && s_fileLocks.TryRemove(fileName, out var removedSemaphore))
                {
                    // The map entry is removed and disposed only when the semaphore is free and
                    // the removal succeeds, so the next call for this path creates a new one.
                    removedSemaphore.Dispose();
                }
            }
        }

        // IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes repeated calls do nothing; with disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe from events to prevent memory leaks
                    if (m_gameCoversInitCompleteHandler != null)
                    {
                        // Removing the stored delegate instance detaches this object from the
                        // controller events, so later events no longer run InitializeGameMetadata
                        // on it.
                        Events.Controller.GameCoversInitComplete -= m_gameCoversInitCompleteHandler;
                        m_gameCoversInitCompleteHandler = null;
                    }

                    if (m_packageScanCompleteHandler != null)
                    {
                        Events.Controller.PackageScanComplete -= m_packageScanCompleteHandler;
                        m_packageScanCompleteHandler = null;
                    }

                    // Dispose managed resources only if we own them
                    if (m_ownsHttpClient && m_httpClient != null)
                    {
                        // A client passed in by the caller is left for the caller to dispose.
                        m_httpClient.Dispose();
                    }

                    // Note: We don't clean up static semaphores here since they're shared
                    // across multiple GameMetadataModel instances. The semaphore cleanup
                    // happens in the finally block where they're checked for use.
                }

                // Set even when disposing is false, so a later Dispose(true) call will not
                // unsubscribe the handlers or dispose the client.
                m_disposed = true;
            }
        }
    }
}
