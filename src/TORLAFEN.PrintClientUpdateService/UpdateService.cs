/*
 * Runs a background loop that waits, asks the update endpoint for the latest version, and, when
 * that differs from the running assembly's version, downloads, verifies and silently runs the
 * installer. ExecuteAsync delays by _checkInterval and then calls CheckForUpdatesAsync, which
 * parses the response into UpdateInfo, stores the server's next interval and hands off to
 * DownloadAndInstallUpdate. That method runs the installer only after VerifyChecksum matches the
 * file's SHA-512 hash, then asks the host to stop.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TORLAFEN.PrintClient.PrintDriverContract;
using TORLAFEN.PrintClientUpdateService.DTO;

namespace TORLAFEN.PrintClientUpdateService
{
    public class UpdateService : BackgroundService
    {
        private readonly ILogger<UpdateService> _logger;
        private readonly IHostApplicationLifetime _hostApplicationLifetime;
        /// <summary>
        /// Built once per instance from shared configuration; the machine identifier goes as a
        /// query parameter on every check.
        /// </summary>
        private readonly string UpdateCheckUrl = $"{JsonConfigManager.Settings.FullApiUrl}printclient/checkupdate?machineIdentifier={SharedConfigManager.MachineIdentifier}"; 
        private readonly string DownloadDirectory = Path.GetTempPath();
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Counted in seconds because ExecuteAsync passes it to TimeSpan.FromSeconds; each parsed
        /// response replaces it with NextCheckInterval.
        /// </summary>
        private int _checkInterval = 120; // Default interval before first check

        public UpdateService(ILogger<UpdateService> logger, IHostApplicationLifetime hostApplicationLifetime)
        {
            _logger = logger;
            _hostApplicationLifetime = hostApplicationLifetime;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    _logger.LogInformation("Next update check in {Delay} seconds...", _checkInterval);
                 
                    // The delay comes before the check, so the first check waits the initial 120
                    // seconds; cancelling the token ends the wait early with a
                    // TaskCanceledException.
                    await Task.Delay(TimeSpan.FromSeconds(_checkInterval), stoppingToken);
                    await CheckForUpdatesAsync(stoppingToken);
                }
                catch (TaskCanceledException tce)
                {
                    // After logging, the while condition sees the requested stop and leaves the
                    // loop.
                    _logger.LogInformation(tce, "Task cancelled.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in update service.");
                }
            }
        }

        private async Task CheckForUpdatesAsync(CancellationToken token)
        {
            _logger.LogInformation("Checking for updates...");

            try
            {
                var json = await _httpClient.GetStringAsync(UpdateCheckUrl, token);
                var updateInfo = System.Text.Json.JsonSerializer.Deserialize<UpdateInfo>(json);
                if (updateInfo == null)
                {
                    throw new Exception("Failed to parse update info.");
                }
                // Applied before the version checks, so the server sets the next delay even when
                // no update follows.
                _checkInterval = updateInfo.NextCheckInterval;

                var currentVersion = GetCurrentVersion();
                var availableVersion = updateInfo.Version;

                // AssemblyName.Version can be null when no version is set; the update is then
                // skipped.
                if (currentVersion == null || availableVersion == null)
                {
                    _logger.LogError("Version comparison failed. Skipping update.");
                    return;
                }

                _logger.LogInformation("Current version: {Current}, Available version: {Available}", currentVersion, availableVersion);

                if (availableVersion != currentVersion)
                {
                    _logger.LogInformation("Newer version detected. Updating...");
                    await DownloadAndInstallUpdate(updateInfo, token);
                }
                else
                {
                    _logger.LogInformation("Already on the latest version. No update needed.");
                }
            }
            catch (Exception ex)
            {
                // Errors from fetching, parsing or installing stop here and never reach
                // ExecuteAsync.
                _logger.LogError(ex, "Failed to update application.");
            }
        }

        private static Version GetCurrentVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        private async Task DownloadAndInstallUpdate(UpdateInfo updateInfo, CancellationToken token)
        {
            // Ten digits of local day, month, hour, minute and second keep names apart;
            // FileMode.Create overwrites a same-second name.
            string installerPath = Path.Combine(DownloadDirectory, $"TORLAFENPrintClientInstaller{DateTime.Now:ddMMHHmmss}.exe");
            _logger.LogInformation("Downloading update from {Url}...", updateInfo.DownloadUrl);

            Directory.CreateDirectory(DownloadDirectory);
            _logger.LogInformation("Creating directory " + DownloadDirectory + "...");


            // Both streams are disposed before VerifyChecksum reopens the file for reading.
            using (var response = await _httpClient.GetStreamAsync(updateInfo.DownloadUrl))
            using (var fileStream = new FileStream(installerPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await response.CopyToAsync(fileStream, token);
            }

            // Verify checksum before running
            if (!VerifyChecksum(installerPath, updateInfo.Checksum))
            {
                _logger.LogError("Checksum verification failed! Aborting update.");
                // The rejected file is removed and nothing runs; the next pass sees the same
                // version difference and tries again.
                File.Delete(installerPath);
                return;
            }

            _logger.LogInformation("Running installer...");
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = "/VERYSILENT",
                    UseShellExecute = true,
                    CreateNoWindow = true
                }
            };
            // The process is started but not awaited, and its exit code is never read.
            process.Start();

            // Stop updater service
            _hostApplicationLifetime.StopApplication();

            // StopApplication only requests shutdown, so this line still runs while the host
            // begins stopping.
            _logger.LogInformation("Updater service stopping. Installer is running.");
        }

        /// <summary>
        /// Hashes the whole file with SHA-512 and compares hex text case-insensitively by lowering
        /// both sides; for hash bytes AB 0C, BitConverter gives "AB-0C", which becomes "ab0c".
        /// </summary>
        private static bool VerifyChecksum(string filePath, string expectedChecksum)
        {
            using (var sha512 = System.Security.Cryptography.SHA512.Create())
            using (var stream = File.OpenRead(filePath))
            {
                var hash = sha512.ComputeHash(stream);
                var fileChecksum = BitConverter.ToString(hash).Replace("-", "").ToLower();

                return fileChecksum == expectedChecksum.ToLower();
            }
        }
    }
}
