// Stand-in for the host's IPC contracts (ElviZo.Contracts.Ipc), which can't be had:
// the envelope, command and response the source editor sends to the service.
using ElviZo.Contracts.Sources;

namespace ElviZo.Contracts.Ipc;

public enum IpcCommand { UpsertSource }

public enum IpcResultCode { Ok, Error }

public class IpcRequestEnvelope
{
    public IpcCommand Command { get; set; }
    public object? Payload { get; set; }
    public string ClientId { get; set; } = "";
}

public class IpcResponseEnvelope
{
    public IpcResultCode Code { get; set; }
    public string? ErrorMessage { get; set; }
}

public class UpsertSourceRequest
{
    public SourceDto Source { get; set; } = new();
}
