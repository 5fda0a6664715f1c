/*
 * Runs the update service in its own host with fake logging. Each test uses its own PrintServer,
 * started with arguments for the version it reports, the next check interval or a files folder, or
 * no server at all. The delay before the first check is set through reflection on the private
 * _checkInterval field before the host starts, so tests need not wait the default 120 seconds.
 * Results are read from the fake log records, from checkupdate lines on the server console, from
 * the host's ApplicationStopping token and from installer files written to the temp folder since
 * the test began.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using TORLAFEN.PrintClient.PrintDriverContract;
using TORLAFEN.PrintClientUpdateService;
using Xunit;
using static tests.PrintServer;

namespace tests;

public class UpdateServiceTests : IDisposable
{
    private readonly List<IHost> hosts = new();
    /// <summary>
    /// xUnit builds a new instance for each test, so this is the start time of the current test.
    /// </summary>
    private readonly DateTime started = DateTime.Now;

    /// <summary>
    /// The update service's host, joined as its Program joins it, with its log collected. The
    /// first check comes after firstInterval seconds instead of the service's 120.
    /// </summary>
    private (IHost host, FakeLogCollector log) StartService(string apiUrl, int? firstInterval)
    {
        // The API URL is global configuration and must be set before the host builds the service.
        JsonConfigManager.UpdateApiUrl(apiUrl, "test");
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddWindowsService(options => options.ServiceName = "TORLAFEN.PrintClientUpdateService");
        builder.Services.AddHostedService<UpdateService>();
        // Log records are kept in memory for Logged to read.
        builder.Logging.AddFakeLogging();
        var host = builder.Build();
        // The field is set on the very instance the host will run, before Start, so the first wait
        // uses it; null leaves the default.
        if (firstInterval != null)
            typeof(UpdateService).GetField("_checkInterval", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(host.Services.GetServices<IHostedService>().OfType<UpdateService>().Single(), firstInterval);
        host.Start();
        hosts.Add(host);
        return (host, host.Services.GetFakeLogCollector());
    }

    /// <summary>
    /// Waits until at least times records start with message.
    /// </summary>
    private static bool Logged(FakeLogCollector log, string message, int times = 1) =>
        Eventually(() => log.GetSnapshot().Count(r => r.Message.StartsWith(message)) >= times);

    /// <summary>
    /// True once the host has begun stopping, which is how the update service ending itself shows.
    /// </summary>
    private static bool Stopping(IHost host) =>
        host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested;

    private List<string> NewInstallers() => Directory.GetFiles(Path.GetTempPath(), "TORLAFENPrintClientInstaller*.exe")
        .Where(f => File.GetLastWriteTime(f) >= started.AddSeconds(-1)).ToList();

    private static int Checks(PrintServer server) => server.Console.Count(l => l.Contains("printclient/checkupdate"));

    [Fact]
    public void Start_WaitsItsFirstIntervalBeforeAsking()
    {
        using var server = new PrintServer("");
        var (_, log) = StartService(server.Url, null);

        // The default first interval is logged, and no check reaches the server in the next
        // second.
        Assert.True(Logged(log, "Next update check in 120 seconds..."));
        Thread.Sleep(1000);
        Assert.Equal(0, Checks(server));
    }

    [Fact]
    public void SameVersion_NeedsNoUpdateAndChecksAgainAfterNextCheckInterval()
    {
        // The server reports the service's own assembly version and a next interval of 1 second.
        using var server = new PrintServer($"--Version {typeof(UpdateService).Assembly.GetName().Version} --NextCheckInterval 1");
        var (host, log) = StartService(server.Url, 0);

        // Two "latest version" records show that a second check followed the server's interval.
        Assert.True(Logged(log, "Already on the latest version. No update needed.", 2));
        Assert.True(Logged(log, "Next update check in 1 seconds..."));
        Assert.True(Checks(server) >= 2);
        Assert.False(Stopping(host));
    }

    [Fact]
    public void OtherVersion_DownloadsVerifiesAndStartsTheInstallerThenStops()
    {
        using var server = new PrintServer("--Version 9.9.9.9");
        var (host, log) = StartService(server.Url, 0);

        Assert.True(Logged(log, "Running installer..."));
        // After starting the installer, the service stops its own host.
        Assert.True(Eventually(() => Stopping(host)));
        var installer = Assert.Single(NewInstallers());
        // The downloaded installer must match the server's file exactly; it is then removed from
        // the temp folder.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "stubs", "PrintServer", "files", "TORLAFENPrintClientInstaller.exe")), File.ReadAllBytes(installer));
        File.Delete(installer);
    }

    [Fact]
    public void ChecksumMismatch_AbortsDeletesTheFileAndKeepsRunning()
    {
        var files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        var installer = Path.Combine(files, "TORLAFENPrintClientInstaller.exe");
        File.WriteAllText(installer, "as served at start");
        using var server = new PrintServer($"--Version 9.9.9.9 --Files {files}");
        // The file changes after the server has started with the first content, so the download
        // fails checksum verification.
        File.WriteAllText(installer, "changed since");
        var (host, log) = StartService(server.Url, 0);

        Assert.True(Logged(log, "Checksum verification failed! Aborting update."));
        // No installer is left in the temp folder after the abort.
        Assert.Empty(NewInstallers());
        Assert.False(Stopping(host));
        Directory.Delete(files, true);
    }

    [Fact]
    public void NoServer_LogsTheFailureAndKeepsRunning()
    {
        // An address with no PrintServer behind it, so every check fails.
        var (host, log) = StartService("http://127.0.0.1:9", 0);

        // Two failure records show that checking goes on after a failure.
        Assert.True(Logged(log, "Failed to update application.", 2));
        Assert.False(Stopping(host));
    }

    public void Dispose()
    {
        hosts.ForEach(host => host.StopAsync().Wait());
    }
}
