/*
 * Sends informational messages to System.Diagnostics.Trace listeners.
 */
namespace Calvirel.BrabeLor.Utils
{
    public static class Trace
    {
        public static void Information(string message)
        {
            System.Diagnostics.Trace.TraceInformation(message);
        }
    }
}
