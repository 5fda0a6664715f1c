/*
 * Runs the print service end to end against one shared PrintServer. Each test registers terminals
 * through its own API client, starts a host wired like the service's program, queues requests on
 * the server, and then reads the server's completion and fault reports, its console lines and the
 * completed jobs from Cups. Polling is measured by counting console lines that carry a terminal's
 * request URL. Every started host and every registered terminal is recorded, so Dispose can stop
 * the hosts and then unregister the terminals, leaving the shared server ready for the next test.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TORLAFEN.PrintClient.Api;
using TORLAFEN.PrintClient.PrintDriverContract;
using TORLAFEN.PrintService;
using Xunit;
using static tests.PrintServer;

namespace tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, which these tests need because they
/// share one server, its console log and the printer queues.
/// </summary>
[Collection(nameof(PrintServer))]
public class PrintServiceTests : IDisposable
{
    private readonly PrintServer server;
    /// <summary>
    /// Used only from the test side, to register and unregister terminals and to send log batches;
    /// the service host gets its own client.
    /// </summary>
    private readonly IPrintApiClient api = new PrintApiClient();
    /// <summary>
    /// Every started host is stopped in Dispose, even when an assertion fails first.
    /// </summary>
    private readonly List<IHost> hosts = new();
    /// <summary>
    /// Every registered terminal is unregistered in Dispose, so later tests' polls and reports are
    /// not mixed with these.
    /// </summary>
    private readonly List<string> terminals = new();

    public PrintServiceTests(PrintServer server)
    {
        this.server = server;
    }

    /// <summary>
    /// The print service's host, joined as its Program joins it.
    /// </summary>
    private IHost StartService(IPrintApiClient printApiClient = null)
    {
        // Both DriverConfigurationHost and Service get the same IPrintApiClient singleton, so a
        // caller-supplied client replaces the default one for the whole service.
        var host = Host.CreateDefaultBuilder()
            .ConfigureServices(services => services
                .AddSingleton<IDriverConfigurationHost, DriverConfigurationHost>()
                .AddSingleton(printApiClient ?? new PrintApiClient())
                .AddHostedService<Service>())
            .Build();
        // Start waits for the hosted service's start, so the client is already registered when the
        // test queues requests.
        host.Start();
        hosts.Add(host);
        return host;
    }

    private string Register(string printer, string printType)
    {
        // The returned name is what the server uses in poll URLs and in the terminal's queue.
        var name = RegisterTerminal(api, printer, printType);
        terminals.Add(name);
        return name;
    }

    /// <summary>
    /// The trailing "&amp;" keeps a name from matching a longer one: polls for "T12" look like
    /// "requests?printTerminalName=T12&amp;", which "T1&amp;" does not match.
    /// </summary>
    private int Polls(string terminal) => server.Console.Count(l => l.Contains("requests?printTerminalName=" + terminal + "&"));

    public void Dispose()
    {
        // Hosts stop first, so no service is still polling when its terminals are unregistered.
        hosts.ForEach(host => host.StopAsync().Wait());
        terminals.ForEach(terminal => api.Unregister(terminal));
    }

    [Fact]
    public void Start_RegistersClientAndPollsEachTerminal()
    {
        var pdf = Register("PDF", PrintTypes.Generic);
        var label = Register("Labels", PrintTypes.ZPL);
        StartService();

        // At least one poll per terminal shows that every registered terminal was picked up, not
        // only the first.
        Assert.True(Eventually(() => Polls(pdf) > 0 && Polls(label) > 0));
        Assert.Contains(server.Console, l => l.Contains("POST /test/print/printclient/register"));
    }

    [Fact]
    public void Generic_PrintsPdfCopiesAndReportsCompletion()
    {
        var terminal = Register("PDF", PrintTypes.Generic);
        // Jobs from earlier tests on the same printer are taken out with Except, leaving only the
        // jobs made here.
        var jobsBefore = Cups.CompletedJobs("PDF");
        StartService();

        // The request asks for 2 copies, so two new completed jobs are expected below.
        var request = server.Queue(terminal, PrintSetting(server.FileUrl("sample.pdf"), 2));

        Assert.NotNull(server.Reported("completion", request));
        Assert.True(Eventually(() => Cups.CompletedJobs("PDF").Except(jobsBefore).Count() == 2));
        var pdf = File.ReadAllBytes(Path.Combine(Root, "stubs", "PrintServer", "files", "sample.pdf"));
        // Each copy must be spooled byte for byte as the PDF the server serves.
        Assert.All(Cups.CompletedJobs("PDF").Except(jobsBefore), job => Assert.Equal(pdf, Cups.SpooledData(job)));
    }

    [Fact]
    public void Generic_PrinterNotInstalled_ReportsFault()
    {
        // A printer name with no installed printer behind it.
        var terminal = Register("NoSuchPrinter", PrintTypes.Generic);
        StartService();

        var request = server.Queue(terminal, PrintSetting(server.FileUrl("sample.pdf"), 1));

        Assert.NotEmpty(server.Reported("fault", request)?.GetProperty("message").GetString());
        // A failed request gets a fault and never also a completion.
        Assert.Null(server.Reported("completion", request, 1));
    }

    [Fact]
    public void Zpl_SendsLabelRawCopiesAndReportsCompletion()
    {
        var terminal = Register("Labels", PrintTypes.ZPL);
        // Jobs already on the printer are snapshotted so only this test's jobs are compared.
        var jobsBefore = Cups.CompletedJobs("Labels");
        StartService();

        // 3 copies should give three raw jobs, each holding the label file unchanged.
        var request = server.Queue(terminal, PrintSetting(server.FileUrl("label.zpl"), 3));

        Assert.NotNull(server.Reported("completion", request));
        Assert.True(Eventually(() => Cups.CompletedJobs("Labels").Except(jobsBefore).Count() == 3));
        var label = File.ReadAllBytes(Path.Combine(Root, "stubs", "PrintServer", "files", "label.zpl"));
        Assert.All(Cups.CompletedJobs("Labels").Except(jobsBefore), job => Assert.Equal(label, Cups.SpooledData(job)));
        // Request data with curly braces is printed like any other.
        Assert.NotNull(server.Reported("completion", server.Queue(terminal, PrintSetting(server.FileUrl("label.zpl") + "?batch={7}", 1))));
    }

    [Fact]
    public void Zpl_UnknownPrinter_ReportsFault()
    {
        var terminal = Register("NoSuchLabelPrinter", PrintTypes.ZPL);
        StartService();

        var request = server.Queue(terminal, PrintSetting(server.FileUrl("label.zpl"), 1));

        // The fault message must equal the platform's message text for that Win32 error code.
        Assert.Equal(new System.ComponentModel.Win32Exception(1801).Message, server.Reported("fault", request)?.GetProperty("message").GetString());
    }

    [Fact]
    public void MissingTemplateOrPdfTool_ReportsFaultsAndPollingGoesOn()
    {
        var pdf = Register("PDF", PrintTypes.Generic);
        var label = Register("Labels", PrintTypes.ZPL);
        StartService();

        // A missing file on either print type only faults that request.
        Assert.NotNull(server.Reported("fault", server.Queue(pdf, PrintSetting(server.FileUrl("missing.pdf"), 1))));
        Assert.NotNull(server.Reported("fault", server.Queue(label, PrintSetting(server.FileUrl("missing.zpl"), 1))));
        // The settings are global and read by the running service, so the tool path is swapped
        // here and restored in finally, even when the assertion fails.
        var toolPath = JsonConfigManager.Settings.PdfToolPath;
        JsonConfigManager.Settings.PdfToolPath = Path.Combine(Root, "no-such-tool");
        try
        {
            var request = server.Queue(pdf, PrintSetting(server.FileUrl("sample.pdf"), 1));
            Assert.StartsWith("Missing PDF print tool:", server.Reported("fault", request)?.GetProperty("message").GetString());
        }
        finally
        {
            JsonConfigManager.Settings.PdfToolPath = toolPath;
        }
        // A normal request after these faults still completes, so the terminal is still being
        // polled.
        Assert.NotNull(server.Reported("completion", server.Queue(pdf, PrintSetting(server.FileUrl("sample.pdf"), 1))));
    }

    [Fact]
    public void TraceEntries_AreSentAsOneBatchOnceTheBufferIsExceeded()
    {
        var batches = server.Recorded("log").Count;
        // Two entries stay buffered and the third goes past the buffer, so exactly one batch
        // holding all three is sent.
        var logger = new PrintLogInfo(api, "test", 2, int.MaxValue, "MACHINE-1");

        logger.Log("A", "first", "", 0, "T");
        logger.Log("A", "second", "", 0, "T");
        // Gives an early send time to reach the server before the count is checked.
        Thread.Sleep(500);
        Assert.Equal(batches, server.Recorded("log").Count);
        logger.Log("A", "third", "", 0, "T");

        var batch = Assert.Single(server.Recorded("log").Skip(batches)).GetProperty("messages").EnumerateArray().ToList();
        Assert.Equal(new[] { "first", "second", "third" }, batch.Select(e => e.GetProperty("message").GetString()));
        Assert.All(batch, e => Assert.Equal("MACHINE-1", e.GetProperty("machineName").GetString()));
    }

    [Fact]
    public void Unregister_RemovesThatTerminalWhileTheOthersGoOn()
    {
        var removed = Register("Labels", PrintTypes.ZPL);
        // Two terminals on one printer, so removing one must not stop the other.
        var kept = Register("Labels", PrintTypes.ZPL);
        var configurationHost = StartService().Services.GetRequiredService<IDriverConfigurationHost>();
        // Waiting for a poll makes sure the unregister hits a terminal that is already running.
        Assert.True(Eventually(() => Polls(removed) > 0));

        Assert.True(api.Unregister(removed).IsSuccess);

        Assert.True(Eventually(() => !configurationHost.IsConfigured(removed)));
        var removedRequest = server.Queue(removed, PrintSetting(server.FileUrl("label.zpl"), 1));
        var keptRequest = server.Queue(kept, PrintSetting(server.FileUrl("label.zpl"), 1));
        Assert.NotNull(server.Reported("completion", keptRequest));
        // The unregistered terminal's request must stay unprinted.
        Assert.Null(server.Reported("completion", removedRequest, 2));
        Assert.True(configurationHost.IsConfigured(kept));
    }

    [Fact]
    public void Tracing_SendsHeartbeatCompletionAndErrorsWithMachineName()
    {
        var terminal = Register("Labels", PrintTypes.ZPL);
        StartService();

        server.Queue(terminal, PrintSetting(server.FileUrl("label.zpl"), 1));
        // A body that is not a print setting makes processing fail, which produces the error
        // entry.
        server.Queue(terminal, "<NotAPrintSetting />");

        // Log batches from every terminal and every earlier test land in one record, so the
        // entries are filtered by this terminal's name.
        List<System.Text.Json.JsonElement> Entries() => server.Recorded("log")
            .SelectMany(batch => batch.GetProperty("messages").EnumerateArray())
            .Where(entry => entry.GetProperty("printTerminalName").GetString() == terminal).ToList();
        string[] expected = { "I'm alive", "Print request completed", "Failed to process. Error:" };
        Assert.True(Eventually(() => expected.All(m => Entries().Any(e => e.GetProperty("message").GetString().StartsWith(m)))));
        Assert.All(Entries(), e => Assert.Equal(Environment.MachineName, e.GetProperty("machineName").GetString()));
    }

    [Fact]
    public void WrongAccessToken_IsLoggedAndStartupKeepsRetrying()
    {
        // This client bypasses the host and DI so it can carry a token the server refuses.
        var http = new HttpClient { BaseAddress = new Uri(JsonConfigManager.Settings.FullApiUrl) };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("AccessToken", "wrong");
        var printApiClient = new PrintApiClient(http);
        // Counts register calls the server answered with 401.
        int Refused() => server.Console.Count(l => l.Contains("printclient/register \"401"));
        var refusedBefore = Refused();
        using var cancellation = new CancellationTokenSource();

        // The host awaits this start, which retries every 10 s until the server accepts the client.
        var starting = new Service(printApiClient, new DriverConfigurationHost(printApiClient)).StartAsync(cancellation.Token);

        // The refusal must be written to a .log file under EventLogFolder.
        Assert.True(Eventually(() => Directory.Exists(EventLogFolder) && Directory.EnumerateFiles(EventLogFolder, "*.log", SearchOption.AllDirectories)
            .Any(f => File.ReadAllText(f).Contains("Access Token missing or incorrect"))));
        // Two more refusals than before show that startup tries again after a failure.
        Assert.True(Eventually(() => Refused() >= refusedBefore + 2));
        Assert.False(starting.IsCompleted);
        // Cancelling ends the retry loop; the start task is left unobserved.
        cancellation.Cancel();
    }

    [Fact]
    public void Stop_DisposesTheDrivers()
    {
        var terminal = Register("Labels", PrintTypes.ZPL);
        var host = StartService();
        Assert.True(Eventually(() => Polls(terminal) > 0));
        // A startup attempt run again, as the retry pipeline does, replaces the drivers it started.
        var service = host.Services.GetServices<IHostedService>().OfType<Service>().Single();
        // Invokes the private startup method a second time on the running service.
        typeof(Service).GetMethod("RetryStartupConfiguration", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(service, new object[] { CancellationToken.None });

        host.StopAsync().Wait();
        // Polls already in flight may still arrive, so counting starts after one second.
        Thread.Sleep(1000);
        var polls = Polls(terminal);
        Thread.Sleep(1000);

        // No new polls in the next second means no driver from either startup attempt is still
        // running.
        Assert.Equal(polls, Polls(terminal));
    }
}
