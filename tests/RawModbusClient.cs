/*
 * Opens a loopback TCP connection to a Modbus server and wraps each request PDU in an MBAP header
 * with transaction id 0x1234 and unit id 7. It then checks that the reply echoes that header and
 * returns only the reply's PDU. Tests in the assembly run one at a time.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>A bare Modbus TCP client: sends one PDU in an MBAP frame, returns the answer's PDU.</summary>
internal sealed class RawModbusClient : IDisposable
{
    private readonly TcpClient _client;

    public RawModbusClient(int port) => _client = new TcpClient("127.0.0.1", port);

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener is stopped so the server under test can bind the port it reported.
        listener.Stop();
        return port;
    }

    public byte[] Send(params byte[] pdu)
    {
        var stream = _client.GetStream();
        // The length byte counts the unit id plus the PDU, so a 5-byte PDU gives 6.
        var frame = new byte[] { 0x12, 0x34, 0, 0, 0, (byte)(pdu.Length + 1), 7 }.Concat(pdu).ToArray();
        stream.Write(frame);
        var header = new byte[7];
        stream.ReadExactly(header);
        Assert.Equal(new byte[] { 0x12, 0x34, 0, 0 }, header[..4]);
        Assert.Equal(7, header[6]);
        // The reply's length byte minus one, for the unit id, is the PDU size.
        var answer = new byte[header[5] - 1];
        stream.ReadExactly(answer);
        return answer;
    }

    public void Dispose() => _client.Dispose();
}
