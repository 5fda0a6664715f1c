// Stand-in for the print server (not part of this repository): keeps print types, clients,
// terminals and queued requests in memory and answers the print client's API calls.
// Options (command line or environment): --AccessToken, --TracingEnabled, --TracingBufferSize,
// --TracingBufferFlushIntervalMs, --Version, --Installer, --NextCheckInterval, --Files.
// Its own input, for the server's operators: POST /stub/queue?terminal=NAME with the request
// (PrintSetting XML or REMOVE) as body; GET /stub/recorded lists what clients reported.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

// Routes under /{clientId}/print pass a filter that answers 401 unless the Authorization header is
// "AccessToken" plus the configured token; the update check and file download sit outside it.
// Registered terminals and request queues are keyed by upper-cased terminal name. Requests queued
// through /stub/queue, or a REMOVE queued by unregistering, wait until a /requests call for that
// terminal drains the whole queue at once. Completion, fault and log posts are printed and kept
// for /stub/recorded; the installer's SHA-512 checksum is computed once at startup, empty if the
// file is absent.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
var options = app.Configuration;
var token = options["AccessToken"] ?? "dev-token";
var filesFolder = Path.GetFullPath(options["Files"] ?? Path.Combine(AppContext.BaseDirectory, "files"));
var installer = options["Installer"] ?? "TORLAFENPrintClientInstaller.exe";
var installerPath = Path.Combine(filesFolder, installer);
var checksum = File.Exists(installerPath)
    ? Convert.ToHexString(SHA512.HashData(File.ReadAllBytes(installerPath))).ToLowerInvariant() : "";

var printTypes = new[] { new PrintType(1, "Generic", "Generic"), new PrintType(2, "ZPL", "ZPL") };
var clients = new ConcurrentDictionary<string, string>();
var terminals = new ConcurrentDictionary<string, Terminal>();
var queues = new ConcurrentDictionary<string, ConcurrentQueue<PrintRequest>>();
var recorded = new ConcurrentQueue<object>();
var nextRequestId = 0;

void Show(HttpContext context, object? body = null) =>
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {context.Request.Path}{context.Request.QueryString} {(body == null ? "" : JsonSerializer.Serialize(body))}");
void Record(HttpContext context, string what, JsonElement body)
{
    Show(context, body);
    recorded.Enqueue(new { What = what, Body = body });
}
ConcurrentQueue<PrintRequest> Queue(string terminal) => queues.GetOrAdd(terminal.ToUpperInvariant(), _ => new());
int Enqueue(string terminal, string dataXml)
{
    var request = new PrintRequest(Interlocked.Increment(ref nextRequestId), dataXml);
    Queue(terminal).Enqueue(request);
    return request.Id;
}
object Fail(string property, string message) => new { IsSuccess = false, Faults = new[] { new { PropertyName = property, ErrorMessage = message } } };

var print = app.MapGroup("/{clientId}/print");
print.AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    if (http.Request.Headers.Authorization != $"AccessToken {token}")
    {
        Show(http, "401 Unauthorized");
        return Results.Unauthorized();
    }
    return await next(context);
});

print.MapGet("/config", (HttpContext c) =>
{
    Show(c);
    return new
    {
        TracingEnabled = options.GetValue("TracingEnabled", false),
        TracingBufferSize = options.GetValue("TracingBufferSize", 10),
        TracingBufferFlushIntervalMs = options.GetValue("TracingBufferFlushIntervalMs", 5000)
    };
});
print.MapGet("/types", (HttpContext c) => { Show(c); return new { IsSuccess = true, PrintTypes = printTypes }; });
print.MapGet("/checkstatus", (HttpContext c) => { Show(c); return new { IsSuccess = true }; });
print.MapPost("/printclient/register", (HttpContext c, JsonElement body) =>
{
    Show(c, body);
    clients[body.GetProperty("machineIdentifier").GetString()!] = body.GetProperty("version").ToString();
    return new { IsSuccess = true };
});
print.MapPost("/printer/register", (HttpContext c, JsonElement body) =>
{
    Show(c, body);
    var name = body.GetProperty("name").GetString();
    var type = printTypes.FirstOrDefault(t => t.Id == body.GetProperty("printTypeId").GetInt32());
    if (string.IsNullOrWhiteSpace(name))
        return Fail("Name", "Print terminal name must not be empty.");
    if (type == null)
        return Fail("PrintTypeId", "Unknown print type.");
    var terminal = new Terminal(terminals.Count + 1, name, body.GetProperty("physicalName").GetString(), type.Id, type.Name,
        body.GetProperty("machineIdentifier").GetString()!);
    if (!terminals.TryAdd(name.ToUpperInvariant(), terminal))
        return Fail("Name", $"Print terminal '{name}' already exists.");
    return new { IsSuccess = true };
});
print.MapPost("/printer/unregister", (HttpContext c, JsonElement body) =>
{
    Show(c, body);
    var name = body.GetProperty("name").GetString() ?? "";
    if (!terminals.TryRemove(name.ToUpperInvariant(), out _))
        return Fail("Name", $"Print terminal '{name}' does not exist.");
    Enqueue(name, "REMOVE");
    return new { IsSuccess = true };
});
print.MapGet("/printclient/terminals", (HttpContext c, string machineIdentifier) =>
{
    Show(c);
    return new { IsSuccess = true, Terminals = terminals.Values.Where(t => t.MachineIdentifier == machineIdentifier).OrderBy(t => t.Id) };
});
print.MapGet("/requests", (HttpContext c, string printTerminalName) =>
{
    Show(c);
    var requests = new List<PrintRequest>();
    while (Queue(printTerminalName).TryDequeue(out var request))
        requests.Add(request);
    return new { IsSuccess = true, PrintRequests = requests };
});
print.MapPost("/completion", (HttpContext c, JsonElement body) => { Record(c, "completion", body); return new { IsSuccess = true }; });
print.MapPost("/fault", (HttpContext c, JsonElement body) => { Record(c, "fault", body); return new { IsSuccess = true }; });
print.MapPost("/logger/log", (HttpContext c, JsonElement body) => { Record(c, "log", body); return new { IsSuccess = true }; });

// The update service sends no token and parses with default (PascalCase) options.
app.MapGet("/{clientId}/print/printclient/checkupdate", (HttpContext c) =>
{
    Show(c);
    return Results.Json(new
    {
        Version = options["Version"] ?? "1.0.0.0",
        DownloadUrl = $"{c.Request.Scheme}://{c.Request.Host}/files/{installer}",
        Checksum = checksum,
        NextCheckInterval = options.GetValue("NextCheckInterval", 120)
    }, new JsonSerializerOptions());
});
app.MapGet("/files/{name}", (HttpContext c, string name) =>
{
    Show(c);
    var path = Path.Combine(filesFolder, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path) : Results.NotFound();
});

app.MapPost("/stub/queue", async (HttpContext c, string terminal) =>
{
    var dataXml = await new StreamReader(c.Request.Body).ReadToEndAsync();
    Show(c, dataXml);
    return Results.Ok(Enqueue(terminal, dataXml));
});
app.MapGet("/stub/recorded", () => recorded.ToArray());

app.Run();

record PrintType(int Id, string Name, string TypeName);
record Terminal(int Id, string Name, string? PhysicalName, int PrintTypeId, string PrintTypeName, string MachineIdentifier);
record PrintRequest(int Id, string DataXml);
