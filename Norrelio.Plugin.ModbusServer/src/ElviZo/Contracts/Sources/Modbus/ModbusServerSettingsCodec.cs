using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElviZo.Contracts.Sources;

namespace ElviZo.Contracts.Sources.Modbus
{
    /// <summary>
    /// Round-trips <see cref="ModbusSourceEditorModel"/> and <see cref="SourceDto"/>.
    /// Points are JSON-encoded into the source's settings dict under <see cref="PointsJsonKey"/>.
    /// </summary>
    public static class ModbusServerSettingsCodec
    {
        /// <summary>Settings-map key holding the points JSON.</summary>
        public const string PointsJsonKey = "modbus.pointsJson";

        /// <summary>Settings-map key holding the unit id.</summary>
        public const string UnitIdKey = "modbus.unitId";

        /// <summary>
        /// Must equal the plugin definition's SourceTypeId and the editor's SourceType, since other
        /// types are rejected below.
        /// </summary>
        private const string SourceTypeId = "norrelio.plugin.modbusserver";

        /// <summary>
        /// These options define the stored JSON format: case-insensitive names and enums as names.
        /// Changing them affects existing data.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = false,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>Builds an editor model from a saved <see cref="SourceDto"/>.</summary>
        public static ModbusSourceEditorModel ToEditorModel(SourceDto source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            if (source.SourceType != SourceTypeId)
                throw new InvalidOperationException($"Source '{source.Name}' is not a ModbusServer source.");

            // A source with no settings reads as no points, unit id 0 and no extras.
            var settings = source.Settings ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var model = new ModbusSourceEditorModel
            {
                Id = source.Id,
                Name = source.Name,
                Enabled = source.Enabled,
                HostOrUrl = "0.0.0.0",
                Port = source.Port > 0 ? source.Port : 502,
                UnitId = settings.TryGetValue(UnitIdKey, out var unitId) && int.TryParse(unitId, out var id) ? id : 0,
                Notes = source.Notes,
                Points = ReadPoints(settings),
                ExtraSettings = CopyExtraSettings(settings)
            };
            return model;
        }

        /// <summary>
        /// Writes <paramref name="model"/> into <paramref name="target"/> (or a fresh DTO if null)
        /// preserving every extra settings entry. Points are serialized back into
        /// <see cref="PointsJsonKey"/>, the unit id into <see cref="UnitIdKey"/>.
        /// </summary>
        public static SourceDto ToSourceDto(ModbusSourceEditorModel model, SourceDto? target = null)
        {
            if (model is null) throw new ArgumentNullException(nameof(model));

            var dto = target ?? new SourceDto();
            dto.Id = model.Id;
            dto.Name = model.Name;
            dto.SourceType = SourceTypeId;
            dto.Enabled = model.Enabled;
            dto.HostOrUrl = "";
            dto.Port = model.Port > 0 ? model.Port : 502;
            dto.Notes = model.Notes ?? "";

            // A copy is made so the model's dictionary is left untouched. Any points or unit id
            // keys in it are overwritten below.
            var settings = model.ExtraSettings is null
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(model.ExtraSettings, StringComparer.OrdinalIgnoreCase);

            settings[UnitIdKey] = model.UnitId.ToString();
            // A null points list is stored as "[]".
            settings[PointsJsonKey] = JsonSerializer.Serialize(model.Points ?? new List<ModbusPointDto>(), JsonOptions);

            dto.Settings = settings;
            return dto;
        }

        /// <summary>Reads the points list from a saved source's settings dict.</summary>
        public static List<ModbusPointDto> ReadPoints(SourceDto source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            return ReadPoints(source.Settings ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>Same as <see cref="ReadPoints(SourceDto)"/> but takes the settings map directly.</summary>
        public static List<ModbusPointDto> ReadPoints(IDictionary<string, string> settings)
        {
            // Missing, blank or malformed JSON yields an empty list. A later save then stores "[]"
            // in its place.
            if (settings.TryGetValue(PointsJsonKey, out var json) && !string.IsNullOrWhiteSpace(json))
            {
                try
                {
                    var list = JsonSerializer.Deserialize<List<ModbusPointDto>>(json, JsonOptions);
                    return list ?? new List<ModbusPointDto>();
                }
                catch
                {
                    return new List<ModbusPointDto>();
                }
            }
            return new List<ModbusPointDto>();
        }

        /// <summary>
        /// Keys are matched ignoring case, consistent with the dictionaries built here.
        /// </summary>
        private static Dictionary<string, string> CopyExtraSettings(IDictionary<string, string> settings)
        {
            // Preserve everything verbatim except the points and unit id keys (we rewrite those on save).
            return settings
                .Where(kv => !string.Equals(kv.Key, PointsJsonKey, StringComparison.OrdinalIgnoreCase)
                          && !string.Equals(kv.Key, UnitIdKey, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.OrdinalIgnoreCase);
        }
    }
}
