/*
 * Registers the Modbus server source type with the host. It supplies a fixed type id, an icon read
 * from an embedded resource, an adapter factory that gets a logger, and an editor view model and
 * view type for configuring a source. Services are fetched from the host's provider when each
 * object is created.
 */
using System;
using Norrelio.Services.Ipc;
using ElviZo.Contracts.Plugins;
using ElviZo.Logging;
using TalmeDor.Sources.Abstractions;
using TalmeDor.Sources.Modbus;

namespace Norrelio.Plugin.ModbusServer;

public class ModbusServerPluginDefinition : ISourcePluginDefinition
{
    public string SourceTypeId => "norrelio.plugin.modbusserver";
    /// <summary>
    /// The resource is read again on every access, not cached.
    /// </summary>
    public byte[] SourceImage => GetEmbeddedIconBytes();

    public ISourceAdapterFactory CreateAdapterFactory(IServiceProvider services)
    {
        // Falls back to a no-op logger when the host registers none.
        var logger = (IAviLogger?)services.GetService(typeof(IAviLogger)) ?? NullAviLogger.Instance;
        return new ModbusServerSourceAdapterFactory(logger);
    }

    public object CreateEditorViewModel(IServiceProvider services, ElviZo.Contracts.Sources.SourceDto? source)
    {
        var ipc = (IIpcClient)services.GetService(typeof(IIpcClient))!;
        // A new source starts with only its type set to this plugin's id.
        var dto = source ?? new ElviZo.Contracts.Sources.SourceDto { SourceType = SourceTypeId };
        return new ViewModels.ModbusServerSourceEditorViewModel(ipc, dto);
    }

    public Type? EditorViewType => typeof(Views.Editors.ModbusServerSourceEditorView);

    public PluginRuleIntegration? RuleIntegration => null;

    private byte[] GetEmbeddedIconBytes()
    {
        using var stream = GetType().Assembly.GetManifestResourceStream("Norrelio.Plugin.ModbusServer.icon.png");
        if (stream == null) return Array.Empty<byte>();

        var bytes = new byte[stream.Length];
        stream.Read(bytes, 0, bytes.Length);
        return bytes;
    }
}
