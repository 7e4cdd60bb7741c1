using System.Data.SQLite;
using EasyModbus;
using Xunit;

namespace Tests;

public class EasyModbusTests
{
    [Fact]
    public void ClientsWriteAndReadRegistersAndCoils()
    {
        var server = new ModbusServer { Port = RawModbusClient.FreePort() };
        var coilChanges = new List<(int, int)>();
        server.CoilsChanged += (coil, count) => coilChanges.Add((coil, count));
        server.Listen();
        try
        {
            using var client = new RawModbusClient(server.Port);
            Assert.Equal(new byte[] { 16, 0, 10, 0, 2 }, client.Send(16, 0, 10, 0, 2, 4, 0x01, 0x02, 0xFF, 0xFE));
            Assert.Equal((short)0x0102, server.holdingRegisters[11]);
            Assert.Equal(new byte[] { 3, 4, 0x01, 0x02, 0xFF, 0xFE }, client.Send(3, 0, 10, 0, 2));

            Assert.Equal(new byte[] { 15, 0, 5, 0, 3 }, client.Send(15, 0, 5, 0, 3, 1, 0b101));
            Assert.Equal(new[] { (6, 3) }, coilChanges);
            Assert.Equal(new byte[] { 1, 1, 0b101 }, client.Send(1, 0, 5, 0, 3));
        }
        finally
        {
            server.StopListening();
        }
    }

    [Fact]
    public void UnknownFunctionAndRangePastTheArraysGetExceptions()
    {
        var server = new ModbusServer { Port = RawModbusClient.FreePort() };
        server.Listen();
        try
        {
            using var client = new RawModbusClient(server.Port);
            Assert.Equal(new byte[] { 0x87, 1 }, client.Send(7));
            Assert.Equal(new byte[] { 0x83, 2 }, client.Send(3, 0xFF, 0xFF, 0, 2));
        }
        finally
        {
            server.StopListening();
        }
    }

    [Fact]
    public void LogLandsInTheDatabaseOnlyWhileSaveLogIsOn()
    {
        var log = CLogHelper.Instance;
        var on = Guid.NewGuid().ToString();
        var off = Guid.NewGuid().ToString();
        log.SaveLog = true;
        log.Information(on);
        log.SaveLog = false;
        log.Information(off);

        Assert.EndsWith(Path.Combine("ModBusLog", "LogInfo.db"), CLogHelper.DbFilePath);
        using var connection = new SQLiteConnection(log.DbConnStr);
        connection.Open();
        using var command = new SQLiteCommand("select count(*) from ModBus where Text in (@on, @off)", connection);
        command.Parameters.AddWithValue("@on", on);
        command.Parameters.AddWithValue("@off", off);
        Assert.Equal(1L, Convert.ToInt64(command.ExecuteScalar()));
    }
}
