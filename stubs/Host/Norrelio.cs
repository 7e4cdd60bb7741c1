// Stand-ins for the Norrelio GUI's IPC client and editor contract, which can't be had.
using System;
using System.Threading.Tasks;
using ElviZo.Contracts.Ipc;

namespace Norrelio.Services.Ipc
{
    public interface IIpcClient
    {
        Task<IpcResponseEnvelope> SendAsync(IpcRequestEnvelope envelope);
    }
}

namespace Norrelio.ViewModels
{
    public interface ISourceEditorViewModel
    {
        string SourceType { get; }
        event Action? Saved;
        event Action? Cancelled;
    }
}
