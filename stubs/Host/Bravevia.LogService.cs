// Stand-in for Bravevia.Phoenix.LogService, an outside logging service that can't be had:
// only the member CLogHelper calls, writing the message to standard error.
namespace Bravevia.Phoenix.LogService
{
    public static class Log
    {
        public static void Warning(string message, object? source)
        {
            System.Console.Error.WriteLine("WARN " + message + source);
        }
    }
}
