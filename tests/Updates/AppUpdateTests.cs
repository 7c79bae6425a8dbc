/*
 * Runs the app update check end to end. The test starts the release server program as a child
 * process on a free loopback port, points QPMApiClient at it through an environment variable and
 * waits until the server answers. It then raises View.AppCheckUpdateClicked and waits for
 * Controller.AppCheckUpdateComplete. ImmediateQueue stands in for the UI thread's queue, and the
 * finally block clears the variable and kills the server's process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.UI.Dispatching;
using SnapdragonControl;
using SnapdragonControl.Events;
using SnapdragonControlUtilities;
using Xunit;

namespace Tests.Updates
{
    /// <summary>
    /// The app update check as the Software update page starts it: AppUpdateModel asks the release
    /// server, here the stand-in of stubs/ReleaseServer on this machine, for the newest app release.
    /// </summary>
    public class AppUpdateTests
    {
        /// <summary>
        /// Runs each callback at once, on the calling thread, in place of the UI thread's queue.
        /// </summary>
        private sealed class ImmediateQueue : IQueue
        {
            /// <summary>
            /// Runs the callback inline and returns true, so callers treat it as queued.
            /// </summary>
            public bool TryEnqueue(DispatcherQueueHandler callback)
            {
                callback();
                return true;
            }

            public bool TryEnqueue(DispatcherQueuePriority priority, DispatcherQueueHandler callback) => TryEnqueue(callback);
        }

        [Fact]
        public async Task CheckForUpdate_FindsTheNewerRelease_AndOffersUpdate()
        {
            // Port 0 lets the operating system choose a free port; the listener is stopped so that
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The server's DLL path is stored as assembly metadata under the key "ReleaseServer";
            // Single throws if that entry is missing or appears twice.
            string serverDll = typeof(AppUpdateTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ReleaseServer").Value;
            // Uses the host that DOTNET_HOST_PATH names when it is set, otherwise "dotnet" found
            // on the PATH.
            var serverProcess = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"\"{serverDll}\" --urls {server}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Set before the model is created and the check is raised, so that the API client
            // sends its request to the local server.
            Environment.SetEnvironmentVariable(QPMApiClient.ServerSetting, server);
            try
            {
                using (var http = new HttpClient())
                {
                    var waitForServer = Stopwatch.StartNew();
                    // Polls every 200 ms until the server answers; after 30 seconds the exception
                    // filter no longer matches, the error propagates and the test fails.
                    while (true)
                    {
                        try
                        {
                            await http.GetStringAsync(server + "/api/products/8c27a76d-bac2-11f0-ae67-064291a33d05/releases");
                            break;
                        }
                        catch (HttpRequestException) when (waitForServer.Elapsed < TimeSpan.FromSeconds(30))
                        {
                            await Task.Delay(200);
                        }
                    }
                }

                // Must be set before the model is created, so that any work queued for the UI
                // thread runs at once on this thread.
                Globals.mainThreadQueue = new ImmediateQueue();
                var model = new AppUpdateModel(false);
                var checkComplete = new TaskCompletionSource<UpdateAppArgs>();
                // TrySetResult ignores any later completions instead of throwing.
                Controller.AppCheckUpdateComplete += (o, e) => checkComplete.TrySetResult(e);

                View.AppCheckUpdateClicked?.Invoke(this, EventArgs.Empty);
                // WaitAsync throws a TimeoutException if no completion arrives within 30 seconds.
                var result = await checkComplete.Task.WaitAsync(TimeSpan.FromSeconds(30));

                Assert.True(result.IsSuccess, result.ErrorMessage);
                Assert.True(result.IsUserInitiated);
                Assert.True(result.IsNewAppAvailable);
                Assert.Equal("1.1.0.0", model.AvailableReleaseVersion);
                // The page offers the Update button for these two statuses only.
                Assert.Contains(model.AppDownloadStatus, new[] { SnapdragonControl.AppDownloadStatus.Downloaded, SnapdragonControl.AppDownloadStatus.NotFound });
            }
            finally
            {
                Environment.SetEnvironmentVariable(QPMApiClient.ServerSetting, null);
                // Kill(true) also ends the server's child processes.
                serverProcess.Kill(true);
                serverProcess.Dispose();
            }
        }
    }
}
