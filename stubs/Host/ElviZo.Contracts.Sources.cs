// Stand-in for the host's shared source contracts (ElviZo.Contracts.Sources), which can't be had:
// plain data types with only the members the plug-in uses.
using System;
using System.Collections.Generic;

namespace ElviZo.Contracts.Sources;

public class SourceDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string SourceType { get; set; } = "";
    public bool Enabled { get; set; }
    public string HostOrUrl { get; set; } = "";
    public int Port { get; set; }
    public string Notes { get; set; } = "";
    public Dictionary<string, string>? Settings { get; set; }
}

public class SourceCapabilities
{
    public bool CanBrowseCatalog { get; set; }
    public bool CanReadValues { get; set; }
    public bool CanWriteValues { get; set; }
    public bool CanExecuteCommands { get; set; }
    public bool CanRefreshInBackground { get; set; }
    public bool CanNotifyValueChanges { get; set; }
}

public class SourceTestResult
{
    public bool Success { get; set; }
    public string? Detail { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public SourceCapabilities? Capabilities { get; set; }
}

public class SourceCatalogSnapshot
{
    public Guid SourceId { get; set; }
    public DateTimeOffset RefreshedAt { get; set; }
    public List<SourceItemDescriptor> Items { get; set; } = new();
}

public class SourceItemDescriptor
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string? Path { get; set; }
    public string? Category { get; set; }
    public string? Notes { get; set; }
    public SourceItemKind Kind { get; set; }
    public SourceItemAccess Access { get; set; }
    public SourceValueType ValueType { get; set; }
    public bool IsBrowsable { get; set; }
    public bool IsCached { get; set; }
    public bool SupportsMonitoring { get; set; }
    public string? Unit { get; set; }
    public List<SourceCommandParameterDescriptor>? Parameters { get; set; }
}

public class SourceCommandParameterDescriptor
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public SourceValueType ValueType { get; set; }
    public bool Required { get; set; }
    public List<string>? AllowedValues { get; set; }
}

public enum SourceItemKind { Variable }

[Flags]
public enum SourceItemAccess
{
    None = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3,
    InternalWrite = 4
}

public enum SourceValueType { Bool, Int32, Json }

public class SourceValuesSnapshot
{
    public Guid SourceId { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public bool FullSnapshot { get; set; }
    public List<SourceItemValue> Values { get; set; } = new();
}

public class SourceItemValue
{
    public string ItemId { get; set; } = "";
    public SourceValueData Value { get; set; } = new();
    public DateTimeOffset Timestamp { get; set; }
}

public class SourceValueData
{
    public bool? BoolValue { get; set; }
    public int? Int32Value { get; set; }
    public string? StringValue { get; set; }
    public string? JsonValue { get; set; }

    public static SourceValueData FromBool(bool value) => new() { BoolValue = value };
    public static SourceValueData FromInt32(int value) => new() { Int32Value = value };
}

public class SourceReadRequest
{
    public string ItemId { get; set; } = "";
}

public class SourceReadResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public SourceItemValue? ItemValue { get; set; }
}

public class SourceWriteRequest
{
    public string ItemId { get; set; } = "";
    public SourceValueData Value { get; set; } = new();
}

public class SourceWriteResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public SourceItemValue? ReadBackValue { get; set; }
}

public enum SourceConnectionState { Disconnected, Connected }
