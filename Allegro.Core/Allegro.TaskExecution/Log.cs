/*
 * Funnels every logging call into _Log, which wraps the message, source, event type and level in a
 * LogEventArgs and passes it to Fire_LogEvent before branching on the level. Info, Warning and
 * Error each fix the level, while LogAtTraceLevel takes it from the caller. No level is filtered
 * out before the event is handed on.
 */
namespace Allegro.TaskExecution
{
    public static class Log
    {
        public static void LogAtTraceLevel(string message, object eventSource, LogEventTypes eventType, LogLevel traceLevel)
        {
            _Log(message, eventSource, eventType, traceLevel);
        }

        public static void Info(string message, object eventSource, LogEventTypes eventType)
        {
            _Log(message, eventSource, eventType, LogLevel.Info);
        }

        public static void Warning(string message, object eventSource, LogEventTypes eventType)
        {
            _Log(message, eventSource, eventType, LogLevel.Warning);
        }

        /// <summary>
        /// For messages with no source, the source is null and the event type is OtherEvent.
        /// </summary>
        public static void Error(string message)
        {
            _Log(message, null, LogEventTypes.OtherEvent, LogLevel.Error);
        }

        public static void Error(string message, object eventSource, LogEventTypes eventType)
        {
            _Log(message, eventSource, eventType, LogLevel.Error);
        }

        private static void _Log(string message, object eventSource, LogEventTypes eventType, LogLevel level)
        {
            // fire the event
            LogEventArgs args = new LogEventArgs(eventSource, eventType, message, level);
            // The event is handed off before the level switch, so it goes out for every level, Off
            // included.
            Fire_LogEvent(eventSource, args);

            switch (level)
            {
                case LogLevel.Verbose:
                    
                    break;

                case LogLevel.Info:
                    
                    break;

                case LogLevel.Warning:
                    
                    break;

                case LogLevel.Error:
                    
                    break;

                case LogLevel.Off:
                default:
                    break;
            }
        }

        private static void Fire_LogEvent(object eventSource, LogEventArgs eventInfo)
        {
            // by default, this does nothing
        }
    }
}
