/*
 * Builds Modbus server source adapters for definitions whose source type matches one fixed
 * identifier, compared case-insensitively, and hands each adapter the logger given to the factory.
 */
using System;

using ElviZo.Contracts.Sources;
using ElviZo.Logging;

using TalmeDor.Sources.Abstractions;

namespace TalmeDor.Sources.Modbus {
    public sealed class ModbusServerSourceAdapterFactory : ISourceAdapterFactory {
        private readonly IAviLogger _log;

        public ModbusServerSourceAdapterFactory(IAviLogger log) {
            // A null logger fails here at construction, not later in Create.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public bool CanCreate(string sourceType) {
            return string.Equals(sourceType, "norrelio.plugin.modbusserver", StringComparison.OrdinalIgnoreCase);
        }

        public ISourceAdapter Create(SourceDto definition) {
            if (definition == null) {
                throw new ArgumentNullException(nameof(definition));
            }

            // Create repeats the CanCreate test, so a mismatched definition throws rather than
            // yielding an adapter; "NORRELIO.PLUGIN.MODBUSSERVER" still passes.
            if (!string.Equals(definition.SourceType, "norrelio.plugin.modbusserver", StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidOperationException($"Factory {nameof(ModbusServerSourceAdapterFactory)} cannot create adapter for source type '{definition.SourceType}'.");
            }

            // Each call builds a separate adapter sharing this factory's logger.
            return new ModbusServerSourceAdapter(definition, _log);
        }
    }
}
