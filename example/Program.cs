// Console host for the plug-in: does the host's part and no more. It loads a saved source, saves it
// through the plug-in's editor over an in-process IPC client that plays the service (which creates
// and starts the source's adapter), then runs adapter commands read from standard input.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using EasyModbus;
using ElviZo.Contracts.Ipc;
using ElviZo.Contracts.Sources;
using ElviZo.Logging;
using Norrelio.Plugin.ModbusServer;
using Norrelio.Services.Ipc;
using Norrelio.ViewModels;
using TalmeDor.Sources.Abstractions;

// With no path argument the usage line is printed and nothing is created.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- example/source.json");
    return;
}
var source = JsonSerializer.Deserialize<SourceDto>(File.ReadAllText(args[0]))!;
CLogHelper.Instance.SaveLog = true;

var plugin = new ModbusServerPluginDefinition();
var service = new Service();
// Factory must be set before saving, because SendAsync builds the adapter through Factory when the
// save arrives as UpsertSource.
service.Factory = plugin.CreateAdapterFactory(service);
// The cast to the concrete editor type gives access to SaveCommand.
var editor = (ModbusServerSourceEditorViewModel)plugin.CreateEditorViewModel(service, source);
// Saving is what fills service.Adapter, so the next line relies on the save having reached
// SendAsync with an UpsertSource request.
await editor.SaveCommand.ExecuteAsync(null);
var adapter = service.Adapter!;

const string Help = "commands: test, browse, refresh, read <id>, write <id> <value>, stop, quit";
Console.WriteLine(Help);
string? line;
// The loop ends at end of input or on a line that reads "quit" once trimmed.
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Splitting into at most three parts keeps spaces inside a write value, so "write a1 hello
    // world" gives the parts "write", "a1" and "hello world".
    var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    // An empty line, an unknown word, or read or write with too few arguments all fall to the last
    // arm, which prints Help again.
    object? result = parts.FirstOrDefault() switch
    {
        "test" => await adapter.TestConnectionAsync(),
        "browse" => await adapter.BrowseCatalogAsync(true),
        "refresh" => await adapter.RefreshValuesAsync(Array.Empty<string>()),
        "read" when parts.Length > 1 => await adapter.ReadAsync(new SourceReadRequest { ItemId = parts[1] }),
        "write" when parts.Length > 2 => await adapter.WriteAsync(new SourceWriteRequest { ItemId = parts[1], Value = Parse(parts[2]) }),
        "stop" => await Stop(),
        _ => Help
    };
    // With Service.Json, null properties are left out and enums print as names.
    Console.WriteLine(JsonSerializer.Serialize(result, Service.Json));
}
// The adapter is stopped only if it is still connected, so a stop already run by the "stop"
// command is not repeated.
if (adapter.ConnectionState == SourceConnectionState.Connected) await adapter.StopAsync();

// Returns the state after stopping so the loop prints it.
async Task<object> Stop()
{
    await adapter.StopAsync();
    return adapter.ConnectionState;
}

// Bool is tried first, then Int32, then raw text, so "true" becomes a bool, "42" becomes an Int32
// and "4.5" is kept as the JsonValue "4.5".
static SourceValueData Parse(string text)
{
    if (bool.TryParse(text, out var boolValue)) return SourceValueData.FromBool(boolValue);
    if (int.TryParse(text, out var intValue)) return SourceValueData.FromInt32(intValue);
    return new SourceValueData { JsonValue = text };
}

/// <summary>Plays the service: keeps the saved source and runs its adapter.</summary>
sealed class Service : IServiceProvider, IIpcClient
{
    /// <summary>
    /// The same options serve the snapshot lines and the command results.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly IAviLogger _logger = new ConsoleLogger("Host");
    public ISourceAdapterFactory? Factory { get; set; }
    public SourceDto? Source { get; private set; }
    public ISourceAdapter? Adapter { get; private set; }

    /// <summary>
    /// Only the logger and this object as IIpcClient are resolved; any other type gives null.
    /// </summary>
    public object? GetService(Type serviceType) =>
        serviceType == typeof(IAviLogger) ? _logger : serviceType == typeof(IIpcClient) ? this : null;

    /// <summary>
    /// Only UpsertSource is acted on; every other command just gets Ok.
    /// </summary>
    public async Task<IpcResponseEnvelope> SendAsync(IpcRequestEnvelope envelope)
    {
        if (envelope.Command == IpcCommand.UpsertSource && envelope.Payload is UpsertSourceRequest request)
        {
            Source = request.Source;
            // The previous adapter is stopped before it is replaced.
            if (Adapter != null) await Adapter.StopAsync();
            Adapter = Factory!.Create(Source);
            // The handler is attached before StartAsync, so snapshots published from the start
            // onward are printed.
            Adapter.ValuesSnapshotPublished += snapshot => Console.WriteLine("snapshot " + JsonSerializer.Serialize(snapshot.Values, Json));
            // A failed start is only reported: Source and Adapter stay set and the reply is still
            // Ok.
            try
            {
                await Adapter.StartAsync();
                Console.WriteLine($"source '{Source.Name}' saved and started: {Adapter.ConnectionState}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"source '{Source.Name}' saved, start failed: {ex.Message}");
            }
        }
        return new IpcResponseEnvelope { Code = IpcResultCode.Ok };
    }
}

/// <summary>The host's logger, on the console: region, level, message.</summary>
sealed class ConsoleLogger(string region) : IAviLogger
{
    public void Info(string message) => Console.WriteLine($"[{region}] INFO {message}");
    public void Debug(string message) => Console.WriteLine($"[{region}] DEBUG {message}");
    public void Error(Exception exception, string message) => Console.WriteLine($"[{region}] ERROR {message}: {exception.Message}");
    /// <summary>
    /// A new logger is returned for the given region; this one keeps its own region.
    /// </summary>
    public IAviLogger ForRegion(string region) => new ConsoleLogger(region);
}
