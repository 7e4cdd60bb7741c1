using System.Net;
using System.Net.Sockets;
using ElviZo.Contracts.Sources;
using ElviZo.Contracts.Sources.Modbus;
using Norrelio.Plugin.ModbusServer;
using TalmeDor.Sources.Abstractions;
using Xunit;

namespace Tests;

public class PluginTests
{
    private static SourceDto Source(int port) => ModbusServerSettingsCodec.ToSourceDto(new ModbusSourceEditorModel
    {
        Name = "Plant",
        Port = port,
        Points =
        {
            new ModbusPointDto { Id = "hr", Name = "Setpoint", Area = ModbusPointArea.HoldingRegister, Address = 3, Access = SourceItemAccess.ReadWrite | SourceItemAccess.InternalWrite },
            new ModbusPointDto { Id = "coil", Name = "Pump", Area = ModbusPointArea.Coil, Address = 2, Access = SourceItemAccess.Read },
            new ModbusPointDto { Id = "ir", Name = "Level", Area = ModbusPointArea.InputRegister, Address = 0, Access = SourceItemAccess.Read },
            new ModbusPointDto { Id = "coil0", Name = "Valve", Area = ModbusPointArea.Coil, Address = 0, Access = SourceItemAccess.Read }
        }
    });

    private static ISourceAdapter CreateAdapter(TestHost host, int port) =>
        new ModbusServerPluginDefinition().CreateAdapterFactory(host).Create(Source(port));

    [Fact]
    public async Task AdapterServesClientsPublishesTheirWritesAndTakesHostWrites()
    {
        var plugin = new ModbusServerPluginDefinition();
        Assert.Equal("norrelio.plugin.modbusserver", plugin.SourceTypeId);
        Assert.Equal(0x89, plugin.SourceImage[0]);
        var host = new TestHost();
        var port = RawModbusClient.FreePort();
        var adapter = CreateAdapter(host, port);
        var published = new List<SourceItemValue>();
        adapter.ValuesSnapshotPublished += snapshot => { lock (published) published.AddRange(snapshot.Values); };

        Assert.Contains(port.ToString(), (await adapter.TestConnectionAsync()).Detail);
        await adapter.StartAsync();
        Assert.Equal(SourceConnectionState.Connected, adapter.ConnectionState);
        try
        {
            using var client = new RawModbusClient(port);
            client.Send(6, 0, 3, 0, 42);
            client.Send(5, 0, 2, 0xFF, 0);
            Assert.Contains(published, v => v.ItemId == "hr" && v.Value.Int32Value == 42);
            Assert.Contains(published, v => v.ItemId == "coil" && v.Value.BoolValue == true);
            Assert.Contains(host.Lines, l => l.Contains("Client connected: 127.0.0.1:"));

            Assert.True((await adapter.WriteAsync(new SourceWriteRequest { ItemId = "hr", Value = SourceValueData.FromInt32(7) })).Success);
            Assert.Equal(new byte[] { 3, 2, 0, 7 }, client.Send(3, 0, 3, 0, 1));
            Assert.Equal(7, (await adapter.ReadAsync(new SourceReadRequest { ItemId = "hr" })).ItemValue!.Value.Int32Value);
            var all = await adapter.RefreshValuesAsync(Array.Empty<string>());
            Assert.True(all.FullSnapshot);
            Assert.Equal(4, all.Values.Count);
        }
        finally
        {
            await adapter.StopAsync();
        }
        Assert.Equal(SourceConnectionState.Disconnected, adapter.ConnectionState);
    }

    [Fact]
    public async Task AdapterRulesAndErrors()
    {
        var host = new TestHost();
        var factory = new ModbusServerPluginDefinition().CreateAdapterFactory(host);
        Assert.False(factory.CanCreate("other"));
        Assert.Throws<InvalidOperationException>(() => factory.Create(new SourceDto { SourceType = "other" }));

        var blocker = new TcpListener(IPAddress.Any, RawModbusClient.FreePort());
        blocker.Start();
        var adapter = CreateAdapter(host, ((IPEndPoint)blocker.LocalEndpoint).Port);
        try
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => adapter.StartAsync());
        }
        finally
        {
            blocker.Stop();
        }
        Assert.Equal(SourceConnectionState.Disconnected, adapter.ConnectionState);

        Assert.Equal("Point not found.", (await adapter.ReadAsync(new SourceReadRequest { ItemId = "nope" })).Error);
        async Task<string?> Write(string id, SourceValueData value) => (await adapter.WriteAsync(new SourceWriteRequest { ItemId = id, Value = value })).Error;
        SourceValueData Json(string json) => new() { JsonValue = json };
        Assert.Equal("Point not found.", await Write("nope", SourceValueData.FromInt32(1)));
        Assert.Equal("Point is read-only for internal access.", await Write("coil", SourceValueData.FromBool(true)));

        Assert.Null(await Write("Direct Access", Json("{\"Type\":\"Holding Register\",\"Address\":3,\"Value\":5}")));
        Assert.Equal(5, (await adapter.ReadAsync(new SourceReadRequest { ItemId = "hr" })).ItemValue!.Value.Int32Value);
        Assert.Equal("Direct Access 'Type' is required.", await Write("DirectAccess", Json("{\"Address\":1,\"Value\":1}")));
        Assert.Equal("Direct Access 'Address' must be a non-negative integer.", await Write("DirectAccess", Json("{\"Type\":\"Coils\",\"Address\":-1,\"Value\":1}")));
        Assert.Equal("Unsupported or invalid Modbus Area type: 'Foo'.", await Write("DirectAccess", Json("{\"Type\":\"Foo\",\"Address\":1,\"Value\":1}")));
        Assert.Equal("Failed to convert 'maybe' to a boolean.", await Write("DirectAccess", Json("{\"Type\":\"Coils\",\"Address\":1,\"Value\":\"maybe\"}")));

        var catalog = await adapter.BrowseCatalogAsync();
        Assert.Equal(new[] { "coil0", "coil", "hr", "ir", "Direct Access" }, catalog.Items.Select(i => i.Id));
    }
}
