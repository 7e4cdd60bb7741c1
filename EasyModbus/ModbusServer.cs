using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace EasyModbus
{
    /// <summary>
    /// Modbus TCP 服务器: 数组从1开始, 协议地址 a 对应数组下标 a + 1
    /// </summary>
    public class ModbusServer
    {
        public int Port { get; set; } = 502;

        /// <summary>
        /// The arrays have 65537 entries so that protocol address 65535 maps to index 65536. Index
        /// 0 is never used by requests.
        /// </summary>
        public bool[] coils = new bool[65537];
        public bool[] discreteInputs = new bool[65537];
        public short[] holdingRegisters = new short[65537];
        public short[] inputRegisters = new short[65537];

        /// <summary>
        /// Raised on the connection's task after the array has already been written; arguments are
        /// array indices (address + 1).
        /// </summary>
        public event Action<int, int> CoilsChanged;              // (首个下标, 数量)
        public event Action<int, int> HoldingRegistersChanged;   // (首个下标, 数量)
        public event Action NumberOfConnectedClientsChanged;

        private TcpHandler tcpHandler;

        /// <summary>
        /// Counts the current snapshot of connected clients, or 0 when not listening.
        /// </summary>
        public int NumberOfConnections
        {
            get { return tcpHandler == null ? 0 : tcpHandler.tcpClientLastRequestList.Count; }
        }

        /// <summary>
        /// 在所有网卡上后台监听客户端
        /// </summary>
        public void Listen()
        {
            // Listens on all interfaces. Port must be set before this call.
            TcpListener listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            tcpHandler = new TcpHandler(listener);
            Task.Run(() => AcceptClients(tcpHandler));
        }

        /// <summary>
        /// 停止监听并关闭所有客户端
        /// </summary>
        public void StopListening()
        {
            // The handler is taken locally and the field cleared first, so a repeated call returns
            // early.
            TcpHandler handler = tcpHandler;
            if (handler == null)
            {
                return;
            }
            tcpHandler = null;
            handler.listener.Stop();
            // Closing each socket makes its pending read throw, which ends that client's loop.
            foreach (Client client in handler.tcpClientLastRequestList)
            {
                client.tcpClient.Close();
            }
        }

        private async Task AcceptClients(TcpHandler handler)
        {
            while (true)
            {
                TcpClient tcpClient;
                try
                {
                    // This throws once the listener is stopped, which ends the loop.
                    tcpClient = await handler.listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // 已停止监听
                }
                // Each client runs on its own task and is not awaited.
                _ = Task.Run(() => HandleClient(handler, tcpClient));
            }
        }

        private async Task HandleClient(TcpHandler handler, TcpClient tcpClient)
        {
            // The endpoint is captured while the socket is open so the disconnect log can still
            // use it.
            string endPoint = tcpClient.Client.RemoteEndPoint.ToString();
            Client client = new Client { tcpClient = tcpClient };
            handler.Change(client, true);
            CLogHelper.Instance.Information("Client connected: " + endPoint);
            NumberOfConnectedClientsChanged?.Invoke();
            try
            {
                NetworkStream stream = tcpClient.GetStream();
                // The 7-byte MBAP header holds transaction id (2), protocol id (2), length (2) and
                // unit id (1). Length counts the unit id plus the PDU.
                byte[] header = new byte[7];
                while (true)
                {
                    await stream.ReadExactlyAsync(header, 0, 7);
                    int length = (header[4] << 8) | header[5];
                    // Below 2 there is no function code, so the connection is dropped. Length 6
                    // gives a 5-byte PDU.
                    if (length < 2)
                    {
                        break;
                    }
                    byte[] pdu = new byte[length - 1];
                    await stream.ReadExactlyAsync(pdu, 0, pdu.Length);
                    byte[] responsePdu = ProcessRequest(pdu);
                    byte[] response = new byte[7 + responsePdu.Length];
                    Array.Copy(header, response, 4);            // 事务号与协议号原样返回
                    // The length field is the PDU plus the unit id byte. A 2-byte exception reply
                    // gives length 3.
                    response[4] = (byte)((responsePdu.Length + 1) >> 8);
                    response[5] = (byte)(responsePdu.Length + 1);
                    // The unit id is echoed and never checked, so every unit id is answered.
                    response[6] = header[6];                     // 单元号
                    Array.Copy(responsePdu, 0, response, 7, responsePdu.Length);
                    await stream.WriteAsync(response, 0, response.Length);
                }
            }
            catch (Exception)
            {
                // 客户端断开或已停止
            }
            // The socket is closed before the client leaves the list.
            tcpClient.Close();
            handler.Change(client, false);
            CLogHelper.Instance.Information("Client disconnected: " + endPoint);
            NumberOfConnectedClientsChanged?.Invoke();
        }

        /// <summary>
        /// 处理一个请求 (功能码 + 数据), 返回应答 (功能码 + 数据)
        /// </summary>
        private byte[] ProcessRequest(byte[] pdu)
        {
            byte functionCode = pdu[0];
            // Only codes 1–6, 15 and 16 are served. Any other code gets exception 1.
            if (functionCode < 1 || (functionCode > 6 && functionCode != 15 && functionCode != 16))
            {
                return ExceptionResponse(functionCode, 1);
            }
            // Every served request has at least a code, a start and a quantity or value: 5 bytes.
            if (pdu.Length < 5)
            {
                return ExceptionResponse(functionCode, 3);
            }
            int start = (pdu[1] << 8) | pdu[2];
            int value = (pdu[3] << 8) | pdu[4];
            // For codes 5 and 6 the second word is the value written, so quantity is 1.
            int quantity = functionCode == 5 || functionCode == 6 ? 1 : value;
            // Limits are 2000 bits or 125 registers per read, and 1968 coils or 123 registers per
            // write.
            int maxQuantity = functionCode <= 2 ? 2000 : functionCode <= 4 ? 125 : functionCode == 15 ? 1968 : 123;
            // Writes need 6 bytes plus the payload; for example, code 16 with 2 registers needs 10
            // bytes. The -1 leaves the other codes at the 5-byte check. The byte-count byte itself
            // is not compared.
            if (quantity < 1 || quantity > maxQuantity || pdu.Length < 6 + (functionCode == 15 ? (quantity + 7) / 8 : functionCode == 16 ? quantity * 2 : -1))
            {
                return ExceptionResponse(functionCode, 3);
            }
            // Start 65535 with quantity 1 passes (65536) and uses index 65536.
            if (start + quantity > 65536)
            {
                return ExceptionResponse(functionCode, 2);
            }

            byte[] response;
            switch (functionCode)
            {
                case 1:
                case 2:
                    bool[] bits = functionCode == 1 ? coils : discreteInputs;
                    // Bits are packed LSB first. With quantity 10 there are 2 data bytes, and bit
                    // 9 goes to byte 1, bit 1.
                    response = new byte[2 + (quantity + 7) / 8];
                    for (int i = 0; i < quantity; i++)
                    {
                        if (bits[start + 1 + i])
                        {
                            response[2 + i / 8] |= (byte)(1 << (i % 8));
                        }
                    }
                    break;
                case 3:
                case 4:
                    short[] registers = functionCode == 3 ? holdingRegisters : inputRegisters;
                    response = new byte[2 + quantity * 2];
                    for (int i = 0; i < quantity; i++)
                    {
                        // Registers are sent big-endian, high byte first.
                        response[2 + i * 2] = (byte)(registers[start + 1 + i] >> 8);
                        response[3 + i * 2] = (byte)registers[start + 1 + i];
                    }
                    break;
                case 5:
                    // Only FF00 (on) and 0000 (off) are accepted.
                    if (value != 0xFF00 && value != 0)
                    {
                        return ExceptionResponse(functionCode, 3);
                    }
                    coils[start + 1] = value == 0xFF00;
                    CoilsChanged?.Invoke(start + 1, 1);
                    // Single writes echo the request as the reply.
                    return pdu;
                case 6:
                    holdingRegisters[start + 1] = (short)value;
                    HoldingRegistersChanged?.Invoke(start + 1, 1);
                    return pdu;
                case 15:
                    for (int i = 0; i < quantity; i++)
                    {
                        coils[start + 1 + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                    }
                    CoilsChanged?.Invoke(start + 1, quantity);
                    // Multiple writes reply with code, start and quantity, which are the first 5
                    // PDU bytes.
                    return pdu[..5];
                default:
                    for (int i = 0; i < quantity; i++)
                    {
                        holdingRegisters[start + 1 + i] = (short)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                    }
                    HoldingRegistersChanged?.Invoke(start + 1, quantity);
                    return pdu[..5];
            }
            response[0] = functionCode;
            // The byte count excludes the code and count bytes.
            response[1] = (byte)(response.Length - 2);
            return response;
        }

        private static byte[] ExceptionResponse(byte functionCode, byte exceptionCode)
        {
            // Every exception reply is logged as Error, subject to SaveLog.
            CLogHelper.Instance.Error("Request with function code " + functionCode + " not handled, exception " + exceptionCode);
            return new byte[] { (byte)(functionCode | 0x80), exceptionCode };
        }

        private class TcpHandler
        {
            public readonly TcpListener listener;
            // 写时复制, 读者可放心遍历
            public List<Client> tcpClientLastRequestList = new List<Client>();

            public TcpHandler(TcpListener listener)
            {
                this.listener = listener;
            }

            public void Change(Client client, bool add)
            {
                lock (this)
                {
                    List<Client> list = new List<Client>(tcpClientLastRequestList);
                    if (add)
                    {
                        list.Add(client);
                    }
                    else
                    {
                        list.Remove(client);
                    }
                    tcpClientLastRequestList = list;
                }
            }
        }

        /// <summary>
        /// The wrapper lets Remove match by reference.
        /// </summary>
        private class Client
        {
            public TcpClient tcpClient;
        }
    }
}
