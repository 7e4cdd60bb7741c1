/*
 * Serves a set of configured Modbus points through an EasyModbus TCP server, whose coil, discrete
 * input, holding register and input register arrays hold the live values. Points are loaded once
 * from the source definition and looked up by id. ReadPointValue and WritePointValue go straight
 * to the server arrays, and both store a zero-based point address at array index address plus one.
 * Client writes arrive as server events and internal writes come through OnWriteAsync; both end in
 * PublishChangedPoints, which publishes a partial snapshot of the affected configured points. A
 * pseudo item called Direct Access writes any area and address from a JSON payload, with no
 * configured point needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ElviZo.Contracts.Sources;
using ElviZo.Contracts.Sources.Modbus;
using ElviZo.Logging;
using EasyModbus;
using System.Net.Sockets;
using System.Net;
using System.Text.Json;

namespace TalmeDor.Sources.Modbus
{
    public sealed class ModbusServerSourceAdapter : SourceAdapterBase
    {
        /// <summary>
        /// Holds the value arrays for the adapter's whole lifetime; its port is set only in the
        /// constructor.
        /// </summary>
        private readonly ModbusServer _server;
        /// <summary>
        /// Case-insensitive id lookup, so "pump1" and "PUMP1" resolve to the same point.
        /// </summary>
        private readonly Dictionary<string, ModbusPointDto> _pointsById;
        private readonly IAviLogger _log;
        /// <summary>
        /// Holds the same points as the dictionary; PublishChangedPoints scans it by area and
        /// address.
        /// </summary>
        private readonly List<ModbusPointDto> _points;
        /// <summary>
        /// Endpoint strings seen at the last client-count change; it is read and replaced only
        /// under its own lock in OnNumberOfConnectedClientsChanged.
        /// </summary>
        private readonly HashSet<string> _connectedIps = new HashSet<string>();

        public ModbusServerSourceAdapter(SourceDto definition, IAviLogger log)
            : base(definition, new SourceCapabilities
            {
                CanBrowseCatalog = true,
                CanReadValues = true,
                CanWriteValues = true,
                CanExecuteCommands = false,
                CanRefreshInBackground = false,
                CanNotifyValueChanges = true
            })
        {
            // A null logger falls back to a no-op logger, so later logging calls need no null
            // checks.
            _log = log?.ForRegion("ModBusServer") ?? NullAviLogger.Instance;
            _points = ModbusServerSettingsCodec.ReadPoints(definition);
            // Two ids that differ only in case make ToDictionary throw ArgumentException, which
            // fails construction.
            _pointsById = _points.ToDictionary(x => x.Id, StringComparer.OrdinalIgnoreCase);
            // A port of zero or below falls back to 502, the standard Modbus TCP port; for
            // example, Port = 0 listens on 502.
            _server = new ModbusServer
            {
                Port = definition.Port > 0 ? definition.Port : 502
            };
        }

        protected override Task<SourceTestResult> OnTestConnectionAsync(CancellationToken ct)
        {
            // Reports success without opening a socket, so binding problems only show up in
            // OnStartAsync.
            return Task.FromResult(new SourceTestResult
            {
                Success = true,
                Detail = $"Modbus Server will listen on port {_server.Port}.",
                Timestamp = DateTimeOffset.UtcNow,
                Capabilities = Capabilities
            });
        }

        protected override async Task OnStartAsync(CancellationToken ct)
        {
            _log.Info($"[{SourceName}] Starting Modbus Server on port {_server.Port}");
            // Handlers are attached before Listen, so client writes that arrive right after
            // listening starts already reach PublishChangedPoints.
            _server.CoilsChanged += OnCoilsChanged;
            _server.HoldingRegistersChanged += OnHoldingRegistersChanged;
            _server.NumberOfConnectedClientsChanged += OnNumberOfConnectedClientsChanged;

            try
            {
                try
                {
                    // Binds and releases the port on all interfaces, so a busy port or missing
                    // privilege fails here with a clear message before Listen is called.
                    var tempListener = new TcpListener(IPAddress.Any, _server.Port);
                    tempListener.Start();
                    tempListener.Stop();
                }
                catch (Exception bindEx)
                {
                    _log.Error(bindEx, $"[{SourceName}] Failed to bind on port {_server.Port}");
                    // The wrapped exception is caught again by the outer catch, which logs it a
                    // second time and detaches the handlers.
                    throw new InvalidOperationException(
                        $"Port {_server.Port} is already in use, blocked, or requires elevated privileges. Detail: {bindEx.Message}",
                        bindEx);
                }

                _server.Listen();
                await SetConnectionStateAsync(
                    SourceConnectionState.Connected,
                    $"Modbus Server listening on port {_server.Port}.").ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Detaching the handlers on failure means a later retry of OnStartAsync does not
                // subscribe twice and publish each change twice.
                _log.Error(ex, $"[{SourceName}] Failed to start Modbus Server on port {_server.Port}");
                _server.CoilsChanged -= OnCoilsChanged;
                _server.HoldingRegistersChanged -= OnHoldingRegistersChanged;
                _server.NumberOfConnectedClientsChanged -= OnNumberOfConnectedClientsChanged;
                throw;
            }
        }

        protected override async Task OnStopAsync(CancellationToken ct)
        {
            _log.Info($"[{SourceName}] Stopping Modbus Server");
            // Listening stops before the handlers are detached, and the Disconnected state is set
            // only after both steps.
            _server.StopListening();
            _server.CoilsChanged -= OnCoilsChanged;
            _server.HoldingRegistersChanged -= OnHoldingRegistersChanged;
            _server.NumberOfConnectedClientsChanged -= OnNumberOfConnectedClientsChanged;
            await SetConnectionStateAsync(SourceConnectionState.Disconnected, "Server stopped.").ConfigureAwait(false);
        }

        protected override Task<SourceCatalogSnapshot> OnBrowseCatalogAsync(bool forceRefresh, CancellationToken ct)
        {
            // Sorts by area, then address. The Direct Access item goes last and is built on each
            // call.
            var items = _pointsById.Values.OrderBy(x => x.Area).ThenBy(x => x.Address)
                .Select(BuildDescriptor).ToList();

            items.Add(BuildDirectAccessDescriptor());

            return Task.FromResult(new SourceCatalogSnapshot
            {
                SourceId = SourceId,
                RefreshedAt = DateTimeOffset.UtcNow,
                Items = items
            });
        }

        protected override Task<SourceValuesSnapshot> OnRefreshValuesAsync(IReadOnlyCollection<string> itemIds, CancellationToken ct)
        {
            // A null or empty request reads every point and marks the snapshot as full. Unknown
            // ids are dropped without error, so the result can be shorter than the request.
            var pointsToRead = (itemIds == null || itemIds.Count == 0)
                ? _pointsById.Values.ToList()
                : itemIds.Select(id => _pointsById.TryGetValue(id, out var p) ? p : null)
                         .Where(p => p != null)
                         .Cast<ModbusPointDto>()
                         .ToList();

            var values = pointsToRead.Select(ReadPointValue).ToList();

            return Task.FromResult(new SourceValuesSnapshot
            {
                SourceId = SourceId,
                Timestamp = DateTimeOffset.UtcNow,
                FullSnapshot = itemIds == null || itemIds.Count == 0,
                Values = values
            });
        }

        protected override Task<SourceReadResult> OnReadAsync(SourceReadRequest request, CancellationToken ct)
        {
            // Direct Access is not in the dictionary, so reading it returns this failure rather
            // than a value.
            if (!_pointsById.TryGetValue(request.ItemId, out var point))
            {
                return Task.FromResult(new SourceReadResult
                {
                    Success = false,
                    Error = "Point not found."
                });
            }

            return Task.FromResult(new SourceReadResult
            {
                Success = true,
                ItemValue = ReadPointValue(point)
            });
        }

        protected override async Task<SourceWriteResult> OnWriteAsync(SourceWriteRequest request, CancellationToken ct)
        {
            // Both spellings are accepted; the catalog descriptor uses "Direct Access".
            if (string.Equals(request.ItemId, "Direct Access", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(request.ItemId, "DirectAccess", StringComparison.OrdinalIgnoreCase))
            {
                // JsonValue is preferred, and StringValue is the fallback when it is null.
                var jsonText = request.Value.JsonValue ?? request.Value.StringValue;
                if (string.IsNullOrWhiteSpace(jsonText))
                {
                    return new SourceWriteResult { Success = false, Error = "Invalid Direct Access payload." };
                }

                // These defaults mark fields as missing: an empty type and an address of -1 are
                // rejected after parsing.
                string typeStr = "";
                int address = -1;
                string valueStr = "";

                try
                {
                    // The root must be a JSON object; an array or scalar root makes
                    // EnumerateObject throw, which is reported as a parse failure. Names match
                    // case-insensitively, unknown properties are ignored, and a repeated name
                    // keeps the last value.
                    using var doc = JsonDocument.Parse(jsonText);
                    var root = doc.RootElement;
                    foreach (var prop in root.EnumerateObject())
                    {
                        if (string.Equals(prop.Name, "Type", StringComparison.OrdinalIgnoreCase))
                            typeStr = prop.Value.GetString() ?? "";
                        else if (string.Equals(prop.Name, "Address", StringComparison.OrdinalIgnoreCase))
                        {
                            // A number must fit in Int32; a fractional number such as 3.5 makes
                            // GetInt32 throw, which becomes a parse error. A string such as "10"
                            // is accepted, and an unparsable string leaves the address at -1.
                            if (prop.Value.ValueKind == JsonValueKind.Number)
                                address = prop.Value.GetInt32();
                            else if (prop.Value.ValueKind == JsonValueKind.String && int.TryParse(prop.Value.GetString(), out var addrParsed))
                                address = addrParsed;
                        }
                        else if (string.Equals(prop.Name, "Value", StringComparison.OrdinalIgnoreCase))
                        {
                            // Non-string values keep their JSON text, so 42 becomes "42" and a
                            // JSON boolean is left for bool.TryParse below.
                            if (prop.Value.ValueKind == JsonValueKind.String)
                                valueStr = prop.Value.GetString() ?? "";
                            else
                                valueStr = prop.Value.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    return new SourceWriteResult { Success = false, Error = "Failed to parse Direct Access arguments: " + ex.Message };
                }

                if (string.IsNullOrWhiteSpace(typeStr))
                    return new SourceWriteResult { Success = false, Error = "Direct Access 'Type' is required." };

                if (address < 0)
                    return new SourceWriteResult { Success = false, Error = "Direct Access 'Address' must be a non-negative integer." };

                // Several spellings per area are matched case-insensitively, and they include each
                // AllowedValues entry in the Type parameter descriptor.
                ModbusPointArea? area = null;
                if (string.Equals(typeStr, "Coils", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(typeStr, "Coil", StringComparison.OrdinalIgnoreCase))
                {
                    area = ModbusPointArea.Coil;
                }
                else if (string.Equals(typeStr, "Discrete Input", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "DiscreteInput", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "Diuscrete Input", StringComparison.OrdinalIgnoreCase))
                {
                    area = ModbusPointArea.DiscreteInput;
                }
                else if (string.Equals(typeStr, "Holding Register", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "HoldingRegister", StringComparison.OrdinalIgnoreCase))
                {
                    area = ModbusPointArea.HoldingRegister;
                }
                else if (string.Equals(typeStr, "Input registers", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "Input Register", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "InputRegister", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(typeStr, "InputRegisters", StringComparison.OrdinalIgnoreCase))
                {
                    area = ModbusPointArea.InputRegister;
                }

                if (area == null)
                {
                    return new SourceWriteResult { Success = false, Error = $"Unsupported or invalid Modbus Area type: '{typeStr}'." };
                }

                try
                {
                    SourceValueData valueToWrite;
                    // Booleans accept true or false in any case, or "1" and "0"; other text such
                    // as "2" or "yes" is rejected.
                    if (area.Value == ModbusPointArea.Coil || area.Value == ModbusPointArea.DiscreteInput)
                    {
                        bool boolVal;
                        if (bool.TryParse(valueStr, out boolVal))
                        {
                            // parsed fine
                        }
                        else if (string.Equals(valueStr, "1", StringComparison.OrdinalIgnoreCase))
                            boolVal = true;
                        else if (string.Equals(valueStr, "0", StringComparison.OrdinalIgnoreCase))
                            boolVal = false;
                        else
                            return new SourceWriteResult { Success = false, Error = $"Failed to convert '{valueStr}' to a boolean." };

                        valueToWrite = SourceValueData.FromBool(boolVal);
                    }
                    else
                    {
                        int intVal;
                        // Parses with the invariant culture, so "-5" is accepted and "1.5" is not.
                        // "true" gives 1 and "false" gives 0. No range check is done here;
                        // WritePointValue narrows the value to 16 bits.
                        if (!int.TryParse(valueStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out intVal))
                        {
                            bool bVal;
                            if (bool.TryParse(valueStr, out bVal))
                                intVal = bVal ? 1 : 0;
                            else
                                return new SourceWriteResult { Success = false, Error = $"Failed to convert '{valueStr}' to a register integer." };
                        }
                        valueToWrite = SourceValueData.FromInt32(intVal);
                    }

                    // When a configured point shares the area and address, its id is used, so
                    // subscribers see the configured item. This path does not check that point's
                    // Access flags.
                    var matchingPoint = _pointsById.Values.FirstOrDefault(p => p.Area == area.Value && p.Address == address);
                    // Without a match, a synthetic point such as
                    // "__direct_access_HoldingRegister_10" is used. It is not added to the
                    // dictionary, so a later read by that id fails.
                    var pointToWrite = matchingPoint ?? new ModbusPointDto
                    {
                        Id = $"__direct_access_{area.Value}_{address}",
                        Name = $"Direct {area.Value} {address}",
                        Area = area.Value,
                        Address = address,
                        ValueType = (area.Value == ModbusPointArea.Coil || area.Value == ModbusPointArea.DiscreteInput) ? SourceValueType.Bool : SourceValueType.Int32
                    };

                    // Besides writing the array, this publishes any configured points at that
                    // address through PublishChangedPoints.
                    WritePointValue(pointToWrite, valueToWrite);

                    var updatedItem = new SourceItemValue
                    {
                        ItemId = pointToWrite.Id,
                        Value = valueToWrite,
                        Timestamp = DateTimeOffset.UtcNow
                    };

                    // This publish carries the id used above, including a synthetic id, which
                    // PublishChangedPoints cannot produce because it scans only configured points.
                    // Unlike that method, this call is awaited.
                    await PublishValuesSnapshotAsync(new SourceValuesSnapshot
                    {
                        SourceId = SourceId,
                        Timestamp = DateTimeOffset.UtcNow,
                        FullSnapshot = false,
                        Values = new List<SourceItemValue> { updatedItem }
                    }).ConfigureAwait(false);

                    // ReadBackValue is the parsed value, not a re-read of the array, so it can
                    // differ from the stored 16-bit value.
                    return new SourceWriteResult
                    {
                        Success = true,
                        ReadBackValue = updatedItem
                    };
                }
                catch (Exception ex)
                {
                    return new SourceWriteResult { Success = false, Error = ex.Message };
                }
            }

            if (!_pointsById.TryGetValue(request.ItemId, out var point))
            {
                return new SourceWriteResult
                {
                    Success = false,
                    Error = "Point not found."
                };
            }

            // The InternalWrite bit must be set; a point that carries only other access bits is
            // rejected.
            if ((point.Access & SourceItemAccess.InternalWrite) != SourceItemAccess.InternalWrite)
            {
                return new SourceWriteResult
                {
                    Success = false,
                    Error = "Point is read-only for internal access."
                };
            }

            try
            {
                // ReadBackValue re-reads the array, so it shows the value as stored after
                // narrowing.
                WritePointValue(point, request.Value);
                return new SourceWriteResult
                {
                    Success = true,
                    ReadBackValue = ReadPointValue(point)
                };
            }
            catch (Exception ex)
            {
                // Errors such as an out-of-range index or an unsupported area come back as a
                // failed result instead of an exception.
                return new SourceWriteResult
                {
                    Success = false,
                    Error = ex.Message
                };
            }
        }

        private SourceItemValue ReadPointValue(ModbusPointDto point)
        {
            // Address 0 maps to index 1. An index past the array end throws from the indexer;
            // nothing here catches it, so read callers pass the exception on.
            var arrayIndex = point.Address + 1;
            SourceValueData value;

            switch (point.Area)
            {
                case ModbusPointArea.Coil:
                    value = SourceValueData.FromBool(_server.coils[arrayIndex]);
                    break;
                case ModbusPointArea.DiscreteInput:
                    value = SourceValueData.FromBool(_server.discreteInputs[arrayIndex]);
                    break;
                case ModbusPointArea.HoldingRegister:
                    value = SourceValueData.FromInt32(_server.holdingRegisters[arrayIndex]);
                    break;
                case ModbusPointArea.InputRegister:
                    value = SourceValueData.FromInt32(_server.inputRegisters[arrayIndex]);
                    break;
                default:
                    // An area outside the four handled cases throws, so one unexpected point fails
                    // a whole refresh or catalog-driven read.
                    throw new NotSupportedException($"Area {point.Area} not supported.");
            }

            return new SourceItemValue
            {
                ItemId = point.Id,
                Value = value,
                Timestamp = DateTimeOffset.UtcNow
            };
        }

        private void WritePointValue(ModbusPointDto point, SourceValueData value)
        {
            var arrayIndex = point.Address + 1;
            switch (point.Area)
            {
                case ModbusPointArea.Coil:
                    // A missing BoolValue writes false, so passing an Int32-only value to a coil
                    // clears it.
                    _server.coils[arrayIndex] = value.BoolValue ?? false;
                    break;
                case ModbusPointArea.DiscreteInput:
                    _server.discreteInputs[arrayIndex] = value.BoolValue ?? false;
                    break;
                case ModbusPointArea.HoldingRegister:
                    // The cast keeps the low 16 bits, so 40000 is stored as -25536 and 70000 as
                    // 4464; a missing Int32Value writes 0.
                    _server.holdingRegisters[arrayIndex] = (short)(value.Int32Value ?? 0);
                    break;
                case ModbusPointArea.InputRegister:
                    _server.inputRegisters[arrayIndex] = (short)(value.Int32Value ?? 0);
                    break;
                default:
                    throw new NotSupportedException($"Area {point.Area} not supported.");
            }

            // Publishes for this one address, for every area; the server's own events cover only
            // coils and holding registers.
            PublishChangedPoints(point.Area, point.Address, 1);
        }

        private void OnCoilsChanged(int coil, int numberOfCoils)
        {
            // Subtracting 1 turns the event's array-based start back into a point address; for
            // example, (5, 3) covers addresses 4, 5 and 6.
            PublishChangedPoints(ModbusPointArea.Coil, coil - 1, numberOfCoils);
        }

        private void OnHoldingRegistersChanged(int register, int numberOfRegisters)
        {
            // Uses the same one-based-to-address shift as coils; for example, (1, 2) covers
            // holding register addresses 0 and 1.
            PublishChangedPoints(ModbusPointArea.HoldingRegister, register - 1, numberOfRegisters);
        }

        private void OnNumberOfConnectedClientsChanged()
        {
            try
            {
                // The connection count is used only in the log lines below.
                var count = _server.NumberOfConnections;
                var currentIps = new HashSet<string>();

                // Reads non-public server fields by name through reflection. If any field or value
                // is missing, the set stays empty and every endpoint seen before is logged as
                // disconnected.
                var fieldInfo = typeof(ModbusServer).GetField("tcpHandler", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo != null)
                {
                    var tcpHandler = fieldInfo.GetValue(_server);
                    if (tcpHandler != null)
                    {
                        var listInfo = tcpHandler.GetType().GetField("tcpClientLastRequestList", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (listInfo != null)
                        {
                            var list = listInfo.GetValue(tcpHandler) as IEnumerable;
                            if (list != null)
                            {
                                foreach (var entry in list)
                                {
                                    var clientInfo = entry.GetType().GetField("tcpClient", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                    var client = clientInfo?.GetValue(entry) as TcpClient;
                                    if (client != null && client.Client?.RemoteEndPoint != null)
                                    {
                                        // The endpoint string includes the port, so two
                                        // connections from one host are tracked as separate
                                        // clients.
                                        currentIps.Add(client.Client.RemoteEndPoint.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                // The lock serializes concurrent runs of this handler. Each run diffs the new set
                // against the previous one, then replaces it.
                lock (_connectedIps)
                {
                    var connected = currentIps.Except(_connectedIps).ToList();
                    foreach (var ip in connected)
                    {
                        _log.Debug($"[{SourceName}] Client connected: {ip} (Total connections: {count})");
                    }

                    var disconnected = _connectedIps.Except(currentIps).ToList();
                    foreach (var ip in disconnected)
                    {
                        _log.Debug($"[{SourceName}] Client disconnected: {ip} (Total connections: {count})");
                    }

                    _connectedIps.Clear();
                    foreach (var ip in currentIps)
                    {
                        _connectedIps.Add(ip);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so they do not propagate back into the
                // server code that raised the event.
                _log.Error(ex, $"[{SourceName}] Failed to log Modbus connected clients.");
            }
        }

        private void PublishChangedPoints(ModbusPointArea area, int startAddress, int count)
        {
            // The range is half-open: [startAddress, startAddress + count). A count of zero
            // matches nothing, and the method returns before publishing.
            var changed = _points.Where(p => p.Area == area && p.Address >= startAddress && p.Address < startAddress + count).ToList();
            if (changed.Count == 0) return;

            var values = changed.Select(ReadPointValue).ToList();
            var snapshot = new SourceValuesSnapshot
            {
                SourceId = SourceId,
                Timestamp = DateTimeOffset.UtcNow,
                FullSnapshot = false,
                Values = values
            };

            // The returned task is discarded, so this method does not wait for publication and
            // does not observe its exceptions.
            _ = PublishValuesSnapshotAsync(snapshot);
        }

        private SourceItemDescriptor BuildDescriptor(ModbusPointDto point)
        {
            // Path combines area and address, such as "HoldingRegister/10". Category defaults to
            // the area name and ValueType to Int32 when unset.
            return new SourceItemDescriptor
            {
                Id = point.Id,
                DisplayName = point.Name,
                Path = $"{point.Area}/{point.Address}",
                Category = point.Category ?? point.Area.ToString(),
                Notes = point.Notes,
                Kind = SourceItemKind.Variable,
                Access = point.Access,
                ValueType = point.ValueType ?? SourceValueType.Int32,
                IsBrowsable = true,
                IsCached = true,
                SupportsMonitoring = true,
                Unit = point.Unit
            };
        }

        private SourceItemDescriptor BuildDirectAccessDescriptor()
        {
            // The Id matches the first name OnWriteAsync checks. The item is write-only, with no
            // caching or monitoring, because OnReadAsync does not recognize it.
            return new SourceItemDescriptor
            {
                Id = "Direct Access",
                DisplayName = "Direct Access",
                Path = "DirectAccess",
                Category = "System",
                Notes = "Directly write to any Modbus address without predefined points.",
                Kind = SourceItemKind.Variable,
                Access = SourceItemAccess.InternalWrite,
                ValueType = SourceValueType.Json,
                IsBrowsable = true,
                IsCached = false,
                SupportsMonitoring = false,
                Parameters = new List<SourceCommandParameterDescriptor>
                {
                    new SourceCommandParameterDescriptor
                    {
                        // Each AllowedValues entry maps to an area in OnWriteAsync; other
                        // spellings accepted there are not listed.
                        Name = "Type",
                        DisplayName = "Type",
                        ValueType = SourceValueType.Json,
                        Required = true,
                        AllowedValues = new List<string> { "Coils", "Discrete Input", "Holding Register", "Input registers" }
                    },
                    new SourceCommandParameterDescriptor
                    {
                        Name = "Address",
                        DisplayName = "Address",
                        ValueType = SourceValueType.Int32,
                        Required = true
                    },
                    new SourceCommandParameterDescriptor
                    {
                        Name = "Value",
                        DisplayName = "Value",
                        ValueType = SourceValueType.Json,
                        Required = true
                    }
                }
            };
        }
    }
}
