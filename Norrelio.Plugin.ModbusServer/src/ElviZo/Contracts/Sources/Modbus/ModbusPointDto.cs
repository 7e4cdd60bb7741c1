using ElviZo.Contracts.Sources;

namespace ElviZo.Contracts.Sources.Modbus
{
    /// <summary>Modbus data area a point lives in.</summary>
    public enum ModbusPointArea
    {
        /// <summary>
        /// The codec stores these names as strings, so renaming a member breaks saved points.
        /// </summary>
        Coil,
        DiscreteInput,
        HoldingRegister,
        InputRegister
    }

    /// <summary>One configured point of a ModbusServer source, stored as JSON in its settings.</summary>
    public class ModbusPointDto
    {
        /// <summary>
        /// The editor requires a non-empty Id that is unique within the source.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public ModbusPointArea Area { get; set; }
        /// <summary>Zero-based protocol address.</summary>
        public int Address { get; set; }
        public SourceItemAccess Access { get; set; }
        /// <summary>Null means automatic (by area).</summary>
        public SourceValueType? ValueType { get; set; }
        public string? Category { get; set; }
        public string? Unit { get; set; }
        public string? Notes { get; set; }
    }
}
