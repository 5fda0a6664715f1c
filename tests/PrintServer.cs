using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using TORLAFEN.PrintClient.Api;
using Xunit;

namespace tests;

/// <summary>
/// Starts the stand-in print server on a free port and points the settings file that
/// JsonConfigManager finds first (config/ beside the test assembly) at it.
/// </summary>
public sealed class PrintServer : IDisposable
{
    public const string Token = "test-token";
    public static readonly string Root = FindRoot();
    public static readonly string EventLogFolder = Path.Combine(AppContext.BaseDirectory, "eventlog");
    public readonly string Url;
    public readonly ConcurrentQueue<string> Console = new();
    private readonly Process process;
    private readonly HttpClient http = new();

    public PrintServer() : this("--TracingEnabled true --TracingBufferSize 0 --TracingBufferFlushIntervalMs 0")
    {
    }

    /// <summary>
    /// Options go to the stand-in as they are; files are served from the stand-in's own folder
    /// unless options name another with --Files.
    /// </summary>
    internal PrintServer(string options)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        var config = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "config")).FullName;
        File.WriteAllText(Path.Combine(config, "printclientsettings.json"), JsonSerializer.Serialize(new
        {
            PdfToolPath = Path.Combine(Root, "stubs", "PdfTool", "pdftool"),
            ClientId = "test",
            AccessToken = Token,
            ApiUrl = Url,
            PollingInterval = 300
        }));
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);

        process = Process.Start(new ProcessStartInfo("dotnet",
            $"\"{Path.Combine(Root, "stubs", "PrintServer", "bin", "Debug", "net10.0", "PrintServer.dll")}\" --urls {Url} --AccessToken {Token} " +
            $"--Files \"{Path.Combine(Root, "stubs", "PrintServer", "files")}\" {options}")
        { UseShellExecute = false, RedirectStandardOutput = true });
        process.OutputDataReceived += (_, e) => { if (e.Data != null) Console.Enqueue(e.Data); };
        process.BeginOutputReadLine();
        Assert.True(Eventually(() => { try { return http.GetAsync(Url + "/stub/recorded").Result.IsSuccessStatusCode; } catch { return false; } }));
    }

    public string FileUrl(string name) => $"{Url}/files/{name}";

    /// <summary>
    /// Returns the id of the queued request.
    /// </summary>
    public int Queue(string terminal, string dataXml) =>
        int.Parse(http.PostAsync($"{Url}/stub/queue?terminal={terminal}", new StringContent(dataXml)).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);

    /// <summary>
    /// Waits for the client's report of what it did with that request: completion or fault.
    /// </summary>
    public JsonElement? Reported(string what, int printRequestId, int seconds = 30)
    {
        JsonElement? found = null;
        Eventually(() => (found = Recorded(what).Cast<JsonElement?>().FirstOrDefault(r => r.Value.GetProperty("printRequestId").GetInt32() == printRequestId)) != null, seconds);
        return found;
    }

    public static string PrintSetting(string url, int copies) =>
        $"<PrintSetting><PrintTemplateUrl>{url}</PrintTemplateUrl><NumberOfCopies>{copies}</NumberOfCopies></PrintSetting>";

    /// <summary>
    /// Bodies the clients posted to completion, fault or logger/log.
    /// </summary>
    public List<JsonElement> Recorded(string what) =>
        JsonDocument.Parse(http.GetStringAsync(Url + "/stub/recorded").Result).RootElement.EnumerateArray()
            .Where(r => r.GetProperty("what").GetString() == what).Select(r => r.GetProperty("body")).ToList();

    /// <summary>
    /// Registers a terminal of this machine under a new name.
    /// </summary>
    public static string RegisterTerminal(IPrintApiClient api, string printer, string printType)
    {
        var name = printType + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Assert.True(api.Register(name, api.GetPrintTypes().Single(t => t.Name == printType).Id, printer).IsSuccess);
        return name;
    }

    public static bool Eventually(Func<bool> condition, int seconds = 30)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                return false;
            Thread.Sleep(200);
        }
        return true;
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent;
        return dir.FullName;
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}

[CollectionDefinition(nameof(PrintServer))]
public class PrintServerCollection : ICollectionFixture<PrintServer> { }
