/*
 * Holds an editable copy of a Modbus point's fields as observable properties for a UI to bind to.
 * When no existing point is passed in, it starts with defaults and a new GUID id. The constructor
 * builds the value-type choices from "(auto)" followed by every SourceValueType name. GetPoint
 * turns the edited state back into a new ModbusPointDto, trimming the text fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ElviZo.Contracts.Sources;
using ElviZo.Contracts.Sources.Modbus;

namespace Norrelio.ViewModels
{
    /// <summary>
    /// Local editable view of a ModbusPointDto exposed by the ModbusServer plugin. 
    /// </summary>
    public partial class ModbusPointEditViewModel : ObservableObject
    {
        [ObservableProperty] private string _id = string.Empty;
        [ObservableProperty] private string _name = string.Empty;
        [ObservableProperty] private ModbusPointArea _area = ModbusPointArea.HoldingRegister;
        [ObservableProperty] private int _address = 0;
        [ObservableProperty] private SourceItemAccess _access = SourceItemAccess.ReadWrite;
        /// <summary>
        /// "(auto)" means no explicit value type: the constructor uses it when the point has none,
        /// and GetPoint maps it back to null.
        /// </summary>
        [ObservableProperty] private string _valueTypeString = "(auto)";
        [ObservableProperty] private string _category = string.Empty;
        [ObservableProperty] private string _unit = string.Empty;
        [ObservableProperty] private string _notes = string.Empty;

        public List<ModbusPointArea> Areas { get; } = Enum.GetValues<ModbusPointArea>().ToList();
        public List<SourceItemAccess> Accesses { get; } = Enum.GetValues<SourceItemAccess>().ToList();

        /// <summary>
        /// "(auto)" stays first because the constructor appends each SourceValueType name after it.
        /// </summary>
        public List<string> ValueTypes { get; } = new List<string> { "(auto)" };

        public ModbusPointEditViewModel(ModbusPointDto? point = null)
        {
            foreach (var vt in Enum.GetValues<SourceValueType>())
            {
                ValueTypes.Add(vt.ToString());
            }

            if (point != null)
            {
                Id = point.Id ?? string.Empty;
                Name = point.Name ?? string.Empty;
                Area = point.Area;
                Address = point.Address;
                Access = point.Access;
                // The enum's ToString gives its name, which matches an entry in ValueTypes and
                // parses back in GetPoint.
                ValueTypeString = point.ValueType?.ToString() ?? "(auto)";
                Category = point.Category ?? string.Empty;
                Unit = point.Unit ?? string.Empty;
                Notes = point.Notes ?? string.Empty;
            }
            else
            {
                // A new point gets a fresh GUID, so its Id does not start empty.
                Id = Guid.NewGuid().ToString();
            }
        }

        public ModbusPointDto GetPoint()
        {
            SourceValueType? vt = null;
            // A string that is not "(auto)" and does not parse as a SourceValueType also leaves
            // the value type null.
            if (ValueTypeString != "(auto)")
            {
                if (Enum.TryParse<SourceValueType>(ValueTypeString, out var parsed))
                    vt = parsed;
            }

            // Id and Name are trimmed but kept even when empty. Category, Unit and Notes become
            // null when blank, so a Unit of "  " gives null and " V " gives "V".
            return new ModbusPointDto
            {
                Id = Id.Trim(),
                Name = Name.Trim(),
                Area = Area,
                Address = Address,
                Access = Access,
                ValueType = vt,
                Category = string.IsNullOrWhiteSpace(Category) ? null : Category.Trim(),
                Unit = string.IsNullOrWhiteSpace(Unit) ? null : Unit.Trim(),
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim()
            };
        }
    }
}
