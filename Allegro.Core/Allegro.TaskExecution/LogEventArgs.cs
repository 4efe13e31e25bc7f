/*
 * Carries one log event's source, type, message and level as read-only properties, with LogEvent
 * as the matching handler signature.
 */
using System;

namespace Allegro.TaskExecution
{
    public delegate void LogEvent(object eventSource, LogEventArgs eventInfo);

    public enum LogEventTypes { OtherEvent, TaskEvent, ActivityEvent, ApplicationEvent, FailureEvent, User }

    public class LogEventArgs : EventArgs
    {
        private object _eventSource;
        private LogEventTypes _eventType;
        private string _eventMessage;
        private LogLevel _traceLevel;

        /// <summary>
        /// Internal, so only this assembly creates instances, as Log._Log does; the values are
        /// stored as passed, including a null source.
        /// </summary>
        internal LogEventArgs(object eventSource, LogEventTypes eventType, string eventMessage, LogLevel traceLevel)
        {
            _eventSource = eventSource;
            _eventType = eventType;
            _eventMessage = eventMessage;
            _traceLevel = traceLevel;
        }

        public object EventSource
        {
            get { return _eventSource; }
        }

        public LogEventTypes EventType
        {
            get { return _eventType; }
        }

        public string Message
        {
            get { return _eventMessage; }
        }

        public LogLevel TraceLevel
        {
            get { return _traceLevel; }
        }
    }
}
