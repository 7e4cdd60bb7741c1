using System;
using System.Collections.Generic;

namespace ElviZo.Contracts.Sources.Modbus
{
    /// <summary>Editor-side view of a ModbusServer source; see <see cref="ModbusServerSettingsCodec"/>.</summary>
    public class ModbusSourceEditorModel
    {
        /// <summary>
        /// On save the editor reuses the loaded source's id or creates a new Guid.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public string HostOrUrl { get; set; } = string.Empty;
        public int Port { get; set; }
        public int UnitId { get; set; }
        public string? Notes { get; set; }
        public List<ModbusPointDto> Points { get; set; } = new();
        /// <summary>Settings entries other than the points, kept as they are.</summary>
        public Dictionary<string, string>? ExtraSettings { get; set; }
    }
}
