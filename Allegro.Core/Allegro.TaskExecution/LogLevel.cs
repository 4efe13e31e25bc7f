/*
 * Log severities in rising order; ErrorHandler.NumericLevel ranks them 0 to 4.
 */
namespace Allegro.TaskExecution
{
    public enum LogLevel { Verbose, Info, Warning, Error, Off }
}
