// Stand-in for the host's logger contract (ElviZo.Logging), which can't be had:
// only the members the plug-in calls.
using System;

namespace ElviZo.Logging;

public interface IAviLogger
{
    void Info(string message);
    void Debug(string message);
    void Error(Exception exception, string message);
    IAviLogger ForRegion(string region);
}

public sealed class NullAviLogger : IAviLogger
{
    public static readonly NullAviLogger Instance = new();

    public void Info(string message) { }
    public void Debug(string message) { }
    public void Error(Exception exception, string message) { }
    public IAviLogger ForRegion(string region) => this;
}
