using System.ComponentModel;
using ElviZo.Contracts.Ipc;
using ElviZo.Contracts.Sources;
using ElviZo.Contracts.Sources.Modbus;
using Norrelio.Plugin.ModbusServer;
using Norrelio.ViewModels;
using Xunit;

namespace Tests;

public class EditorTests
{
    [Fact]
    public void CodecRoundTripKeepsPointsAndExtraSettingsAndRefusesBadInput()
    {
        var model = new ModbusSourceEditorModel
        {
            Name = "Plant",
            Port = 1502,
            UnitId = 7,
            Points = { new ModbusPointDto { Id = "hr", Area = ModbusPointArea.HoldingRegister, Address = 9, ValueType = SourceValueType.Int32 } },
            ExtraSettings = new() { ["other"] = "kept" }
        };
        var dto = ModbusServerSettingsCodec.ToSourceDto(model);
        var back = ModbusServerSettingsCodec.ToEditorModel(dto);
        Assert.Equal((1502, 7), (back.Port, back.UnitId));
        Assert.Equal(("hr", ModbusPointArea.HoldingRegister, 9), (back.Points[0].Id, back.Points[0].Area, back.Points[0].Address));
        Assert.Equal("kept", back.ExtraSettings!["other"]);
        Assert.False(back.ExtraSettings.ContainsKey(ModbusServerSettingsCodec.PointsJsonKey));

        Assert.Throws<InvalidOperationException>(() => ModbusServerSettingsCodec.ToEditorModel(new SourceDto { SourceType = "other" }));
        dto.Settings![ModbusServerSettingsCodec.PointsJsonKey] = "{not json";
        Assert.Empty(ModbusServerSettingsCodec.ReadPoints(dto));
    }

    [Fact]
    public void PointEditorGivesBackATrimmedPoint()
    {
        var vm = new ModbusPointEditViewModel(new ModbusPointDto { Id = "p", ValueType = SourceValueType.Bool })
        {
            Id = " p1 ",
            Name = " Pump ",
            Category = "  ",
            Unit = " bar ",
        };
        Assert.Equal("Bool", vm.ValueTypeString);
        vm.ValueTypeString = "(auto)";
        var point = vm.GetPoint();
        Assert.Equal(("p1", "Pump", null, "bar", null), (point.Id, point.Name, point.Category, point.Unit, point.Notes));
        Assert.Null(point.ValueType);
    }

    [Fact]
    public async Task SourceEditorPagesSortsAndSavesThroughIpc()
    {
        var host = new TestHost();
        var points = Enumerable.Range(0, 25).Select(i => new ModbusPointDto { Id = "p" + i, Name = "P" + i, Address = i }).ToList();
        var source = ModbusServerSettingsCodec.ToSourceDto(new ModbusSourceEditorModel { Id = Guid.NewGuid(), Name = "Plant", Port = 1502, Points = points, ExtraSettings = new() { ["other"] = "kept" } });
        var vm = (ModbusServerSourceEditorViewModel)new ModbusServerPluginDefinition().CreateEditorViewModel(host, source);

        Assert.Equal(3, vm.TotalPages);
        vm.NextPageCommand.Execute(null);
        Assert.Equal(Enumerable.Range(10, 10), vm.PaginatedPoints.Select(p => p.Address));
        vm.FirstPageCommand.Execute(null);
        vm.SortPoints("Address", ListSortDirection.Descending);
        Assert.Equal(Enumerable.Range(15, 10).Reverse(), vm.PaginatedPoints.Select(p => p.Address));

        var saved = false;
        vm.Saved += () => saved = true;
        vm.Name = "Renamed";
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.True(saved);
        var sent = Assert.Single(host.Sent);
        Assert.Equal(IpcCommand.UpsertSource, sent.Command);
        var dto = ((UpsertSourceRequest)sent.Payload!).Source;
        Assert.Equal((source.Id, "Renamed"), (dto.Id, dto.Name));
        Assert.Equal(25, ModbusServerSettingsCodec.ReadPoints(dto).Count);
        Assert.Equal("kept", dto.Settings!["other"]);
    }
}
