// Stand-in for the TalmeDor service's source adapter contracts and base class, which can't be had:
// each public call runs the adapter's On...Async; state and published snapshots are handed to the host.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElviZo.Contracts.Sources;
using TalmeDor.Sources.Abstractions;

namespace TalmeDor.Sources.Abstractions
{
    public interface ISourceAdapter
    {
        SourceConnectionState ConnectionState { get; }
        event Action<SourceValuesSnapshot>? ValuesSnapshotPublished;
        Task<SourceTestResult> TestConnectionAsync(CancellationToken ct = default);
        Task StartAsync(CancellationToken ct = default);
        Task StopAsync(CancellationToken ct = default);
        Task<SourceCatalogSnapshot> BrowseCatalogAsync(bool forceRefresh = false, CancellationToken ct = default);
        Task<SourceValuesSnapshot> RefreshValuesAsync(IReadOnlyCollection<string> itemIds, CancellationToken ct = default);
        Task<SourceReadResult> ReadAsync(SourceReadRequest request, CancellationToken ct = default);
        Task<SourceWriteResult> WriteAsync(SourceWriteRequest request, CancellationToken ct = default);
    }

    public interface ISourceAdapterFactory
    {
        bool CanCreate(string sourceType);
        ISourceAdapter Create(SourceDto definition);
    }
}

namespace TalmeDor.Sources
{
    public abstract class SourceAdapterBase : ISourceAdapter
    {
        protected SourceAdapterBase(SourceDto definition, SourceCapabilities capabilities)
        {
            SourceId = definition.Id;
            SourceName = definition.Name;
            Capabilities = capabilities;
        }

        public Guid SourceId { get; }
        public string SourceName { get; }
        public SourceCapabilities Capabilities { get; }
        public SourceConnectionState ConnectionState { get; private set; } = SourceConnectionState.Disconnected;

        public event Action<SourceValuesSnapshot>? ValuesSnapshotPublished;

        public Task<SourceTestResult> TestConnectionAsync(CancellationToken ct = default) => OnTestConnectionAsync(ct);
        public Task StartAsync(CancellationToken ct = default) => OnStartAsync(ct);
        public Task StopAsync(CancellationToken ct = default) => OnStopAsync(ct);
        public Task<SourceCatalogSnapshot> BrowseCatalogAsync(bool forceRefresh = false, CancellationToken ct = default) => OnBrowseCatalogAsync(forceRefresh, ct);
        public Task<SourceValuesSnapshot> RefreshValuesAsync(IReadOnlyCollection<string> itemIds, CancellationToken ct = default) => OnRefreshValuesAsync(itemIds, ct);
        public Task<SourceReadResult> ReadAsync(SourceReadRequest request, CancellationToken ct = default) => OnReadAsync(request, ct);
        public Task<SourceWriteResult> WriteAsync(SourceWriteRequest request, CancellationToken ct = default) => OnWriteAsync(request, ct);

        protected abstract Task<SourceTestResult> OnTestConnectionAsync(CancellationToken ct);
        protected abstract Task OnStartAsync(CancellationToken ct);
        protected abstract Task OnStopAsync(CancellationToken ct);
        protected abstract Task<SourceCatalogSnapshot> OnBrowseCatalogAsync(bool forceRefresh, CancellationToken ct);
        protected abstract Task<SourceValuesSnapshot> OnRefreshValuesAsync(IReadOnlyCollection<string> itemIds, CancellationToken ct);
        protected abstract Task<SourceReadResult> OnReadAsync(SourceReadRequest request, CancellationToken ct);
        protected abstract Task<SourceWriteResult> OnWriteAsync(SourceWriteRequest request, CancellationToken ct);

        protected Task SetConnectionStateAsync(SourceConnectionState state, string detail)
        {
            ConnectionState = state;
            return Task.CompletedTask;
        }

        protected Task PublishValuesSnapshotAsync(SourceValuesSnapshot snapshot)
        {
            ValuesSnapshotPublished?.Invoke(snapshot);
            return Task.CompletedTask;
        }
    }
}
