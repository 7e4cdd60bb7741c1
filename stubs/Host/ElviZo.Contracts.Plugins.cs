// Stand-in for the host's plug-in contract (ElviZo.Contracts.Plugins), which can't be had:
// the members a source plug-in defines for the host that loads it.
using System;
using ElviZo.Contracts.Sources;
using TalmeDor.Sources.Abstractions;

namespace ElviZo.Contracts.Plugins;

public interface ISourcePluginDefinition
{
    string SourceTypeId { get; }
    byte[] SourceImage { get; }
    ISourceAdapterFactory CreateAdapterFactory(IServiceProvider services);
    object CreateEditorViewModel(IServiceProvider services, SourceDto? source);
    Type? EditorViewType { get; }
    PluginRuleIntegration? RuleIntegration { get; }
}

public class PluginRuleIntegration
{
}
