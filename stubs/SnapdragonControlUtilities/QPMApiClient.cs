// Stand-in for the maker's SnapdragonControlUtilities.QPMApiClient (not served): the client of the
// release server that the update jobs and the background task ask for app, GPU driver and NPU
// driver releases. It holds only the members those callers use. It talks to the server at the
// address of the SNAPDRAGON_RELEASE_SERVER environment variable, by default the stand-in server of
// stubs/ReleaseServer on this machine; it asks for no authentication.
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text.Json;

namespace SnapdragonControlUtilities
{
    public static class QPMApiClient
    {
        public enum DriverType
        {
            GameReady,
            EarlyRelease,
        }

        public enum NPUDriverType
        {
            Production,
            EarlyRelease,
        }

        public enum SnapdragonChipset
        {
            Unknown,
            Snapdragon_X = 8380,
            Snapdragon_X2,
        }

        /// <summary>
        /// Receives the client's error messages; the app points it at its logger.
        /// </summary>
        public static Action<string> ErrorLogger;

        public const string ServerSetting = "SNAPDRAGON_RELEASE_SERVER";
        public const string DefaultServer = "http://127.0.0.1:5180/";

        private const string ReleaseBranch = "production";

        private static readonly HttpClient s_http = new();

        public static string GetAppBranchName() => ReleaseBranch;
        public static string GetDriverBranchName() => ReleaseBranch;
        public static string GetNPUDriverBranchName() => ReleaseBranch;

        public static bool ShouldUseAuthAPIForApp() => false;
        public static bool ShouldUseAuthAPIForDriver(DriverType driverType) => false;
        public static bool ShouldUseAuthAPIForNPUDriver(NPUDriverType driverType) => false;

        public static string GetDriverProductId(DriverType driverType) =>
            driverType == DriverType.EarlyRelease ? "adreno-gpu-driver-early-release" : "adreno-gpu-driver";

        public static string GetNPUDriverProductId(NPUDriverType driverType) =>
            driverType == NPUDriverType.EarlyRelease ? "hexagon-npu-driver-early-release" : "hexagon-npu-driver";

        private static Uri Server
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable(ServerSetting);
                var address = string.IsNullOrWhiteSpace(setting) ? DefaultServer : setting;
                return new Uri(address.EndsWith('/') ? address : address + "/");
            }
        }

        private static string ReleasesPath(string productId) => "api/products/" + Uri.EscapeDataString(productId) + "/releases";

        /// <summary>
        /// The newest release of a product on a branch: its date, version and branch.
        /// </summary>
        public static async Task<(bool ok, string date, string version, string branch, TimeSpan queryTime, string errorMessage, string errorType)> GetLatestReleaseAsync(string productId, string branch, bool useAuth)
        {
            var stopwatch = Stopwatch.StartNew();
            var (release, errorMessage, errorType) = await GetAsync<Release>(ReleasesPath(productId) + "/latest?branch=" + Uri.EscapeDataString(branch));
            if (release == null)
            {
                return (false, "", "", "", stopwatch.Elapsed, errorMessage, errorType);
            }
            return (true, release.Date, release.Version, release.Branch, stopwatch.Elapsed, "", "None");
        }

        /// <summary>
        /// The newest universal driver release of a product on a branch, with the driver it holds
        /// for the chipset: its date, universal version, driver version and branch.
        /// </summary>
        public static async Task<(bool ok, string date, string universalVersion, string driverVersion, string branch, TimeSpan duration, string errorMessage, string errorType)> GetLatestUniversalDriverReleaseAsync(string productId, string branch, bool useAuth, SnapdragonChipset chipset)
        {
            var stopwatch = Stopwatch.StartNew();
            var (release, errorMessage, errorType) = await GetAsync<Release>(ReleasesPath(productId) + "/latest?branch=" + Uri.EscapeDataString(branch));
            if (release == null)
            {
                return (false, "", "", "", "", stopwatch.Elapsed, errorMessage, errorType);
            }

            string driverVersion = null;
            if (chipset == SnapdragonChipset.Unknown || release.Drivers == null || !release.Drivers.TryGetValue(chipset.ToString(), out driverVersion))
            {
                errorMessage = $"Release {release.Version} of {productId} has no driver for chipset {chipset}.";
                ErrorLogger?.Invoke(errorMessage);
                return (false, "", "", "", "", stopwatch.Elapsed, errorMessage, "UnsupportedDevice");
            }
            return (true, release.Date, release.Version, driverVersion, release.Branch, stopwatch.Elapsed, "", "None");
        }

        /// <summary>
        /// The address of a release's package, or null when the server has none.
        /// </summary>
        public static async Task<string> GetDownloadUrlAsync(string productId, string version, bool useAuth)
        {
            var (link, _, _) = await GetAsync<DownloadLink>(ReleasesPath(productId) + "/" + Uri.EscapeDataString(version) + "/download");
            return link?.Url;
        }

        /// <summary>
        /// Writes the package at url to folder/fileName: whether it worked, the file's path, its size
        /// and how long it took.
        /// </summary>
        public static async Task<(bool ok, string filePath, long bytes, TimeSpan duration)> DownloadPackageAsync(string url, string folder, string fileName)
        {
            var stopwatch = Stopwatch.StartNew();
            var filePath = Path.Combine(folder, fileName);
            try
            {
                Directory.CreateDirectory(folder);
                using var response = await s_http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                await using (var file = File.Create(filePath))
                {
                    await response.Content.CopyToAsync(file);
                }
                return (true, filePath, new FileInfo(filePath).Length, stopwatch.Elapsed);
            }
            catch (Exception ex)
            {
                ErrorLogger?.Invoke($"Downloading {url} to {filePath} failed: {ex.Message}");
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception)
                {
                }
                return (false, "", 0, stopwatch.Elapsed);
            }
        }

        /// <summary>
        /// A release date as the server sends it (yyyy-MM-dd); DateTime.MinValue when it does not
        /// parse.
        /// </summary>
        public static DateTime ParseReleaseDateStr(string date)
        {
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            {
                return parsed.Date;
            }
            ErrorLogger?.Invoke($"Unable to parse the release date '{date}'.");
            return DateTime.MinValue;
        }

        /// <summary>
        /// A driver version string, "&lt;version&gt;_&lt;yyyyMMdd&gt;", split into the driver's release
        /// date and the version as the installed driver reports it. For example
        /// "31.0.112.0_20250602" gives (2025-06-02, "31.0.112.0"). Without a date the whole string is
        /// the version and the date is DateTime.MinValue.
        /// </summary>
        public static (DateTime releaseDate, string displayVersion) ParseDriverVersionStr(string driverVersion)
        {
            driverVersion ??= "";
            int separator = driverVersion.LastIndexOf('_');
            if (separator > 0 && DateTime.TryParseExact(driverVersion[(separator + 1)..], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return (date, driverVersion[..separator]);
            }
            ErrorLogger?.Invoke($"Unable to parse the driver version '{driverVersion}'.");
            return (DateTime.MinValue, driverVersion);
        }

        /// <summary>
        /// Whether any release of the product holds the installed driver version for the chipset,
        /// which tells the release channel the installed driver came from.
        /// </summary>
        public static async Task<bool> FindInstalledDriverVersion(string installedVersion, string productId, SnapdragonChipset chipset)
        {
            var (releases, _, _) = await GetAsync<List<Release>>(ReleasesPath(productId));
            return releases != null && releases.Any(release =>
                release.Drivers != null &&
                release.Drivers.TryGetValue(chipset.ToString(), out var driverVersion) &&
                ParseDriverVersionStr(driverVersion).displayVersion == installedVersion);
        }

        /// <summary>
        /// GETs a JSON document from the server. On failure the result is null, with a message and
        /// the name of the kind of error (a member of the app's UpdateCheckErrorType).
        /// </summary>
        private static async Task<(T, string, string)> GetAsync<T>(string path) where T : class
        {
            var uri = new Uri(Server, path);
            string errorMessage, errorType;
            try
            {
                using var response = await s_http.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync());
                    if (result != null)
                    {
                        return (result, "", "None");
                    }
                    (errorMessage, errorType) = ($"{uri} sent no content.", "ParsingError");
                }
                else if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                {
                    (errorMessage, errorType) = ($"{uri} refused the request ({(int)response.StatusCode}).", "AuthenticationError");
                }
                else
                {
                    (errorMessage, errorType) = ($"{uri} answered {(int)response.StatusCode} {response.ReasonPhrase}.", "UnknownError");
                }
            }
            catch (HttpRequestException ex)
            {
                (errorMessage, errorType) = ($"{uri} cannot be reached: {ex.Message}", "NetworkError");
            }
            catch (TaskCanceledException ex)
            {
                (errorMessage, errorType) = ($"{uri} did not answer in time: {ex.Message}", "NetworkError");
            }
            catch (JsonException ex)
            {
                (errorMessage, errorType) = ($"{uri} sent JSON that does not parse: {ex.Message}", "ParsingError");
            }
            ErrorLogger?.Invoke(errorMessage);
            return (null, errorMessage, errorType);
        }
    }
}
