/*
 * Fakes the host for plug-in tests. Service lookups return this object, so the plug-in's logger
 * and IPC client are both this object. Every log message is collected in Lines, and every request
 * is stored in Sent and answered at once with Ok.
 */
using ElviZo.Contracts.Ipc;
using ElviZo.Logging;
using Norrelio.Services.Ipc;

namespace Tests;

/// <summary>Plays the host: hands the plug-in its logger and IPC client, and keeps what they got.</summary>
internal sealed class TestHost : IServiceProvider, IAviLogger, IIpcClient
{
    public List<string> Lines { get; } = new();
    public List<IpcRequestEnvelope> Sent { get; } = new();

    /// <summary>
    /// Any requested type this class implements resolves to this instance, and any other type
    /// resolves to null.
    /// </summary>
    public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

    public void Info(string message) { lock (Lines) Lines.Add(message); }
    public void Debug(string message) { lock (Lines) Lines.Add(message); }
    public void Error(Exception exception, string message) { lock (Lines) Lines.Add(message); }
    public IAviLogger ForRegion(string region) => this;

    public Task<IpcResponseEnvelope> SendAsync(IpcRequestEnvelope envelope)
    {
        Sent.Add(envelope);
        return Task.FromResult(new IpcResponseEnvelope { Code = IpcResultCode.Ok });
    }
}
