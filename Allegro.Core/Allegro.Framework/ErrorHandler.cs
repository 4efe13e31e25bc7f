/*
 * Reports framework errors by throwing an AllegroException whose message carries an ERROR: prefix.
 * It also ranks log levels as integers, so that a level can be compared against a threshold that
 * starts at Error.
 */
using Allegro.TaskExecution;

namespace Allegro.Framework
{
	public class ErrorHandler
	{
        private static LogLevel minTraceLevel = LogLevel.Off;
        /// <summary>
        /// Threshold rank that DoTrace and Warning compare against; it starts at Error (3), so only
        /// Error (3) and Off (4) reach it.
        /// </summary>
        private static int minLevel = NumericLevel(LogLevel.Error);


        public static LogLevel MinimumTraceLevel
        {
            get { return minTraceLevel; }
            set { minTraceLevel = value; }
        }

        readonly static int offLevel = NumericLevel(LogLevel.Off);
        readonly static int errorLevel = NumericLevel(LogLevel.Error);
        readonly static int warningLevel = NumericLevel(LogLevel.Warning);
        readonly static int infoLevel = NumericLevel(LogLevel.Info);
        readonly static int verboseLevel = NumericLevel(LogLevel.Verbose);

		/// <summary>
		/// Custom error handler for the Allegro.Framework.
		/// </summary>
		public static void Error(string msg)
        {
            string message = string.Format("ERROR: {0}", msg);

            // Always throws, so a call to Error never returns normally; the exception message is
            // msg with the ERROR: prefix.
            throw (new AllegroException(message));
        }

		public static void Warning(string msg)
		{
            if (warningLevel >= minLevel)
            {
                string message = string.Format("WARNING: {0}", msg);
            }
		}

		public static void Info(string msg)
		{
            string message = string.Format("INFO: {0}", msg);
		}

        private static bool DoTrace(LogLevel level)
        {
            bool result = false;
            int iLevel = NumericLevel(level);

            // Higher ranks are more severe: with the default threshold of 3, Warning (2) gives
            // false and Error (3) gives true.
            result = iLevel >= minLevel;

            return result;
        }

        public static int NumericLevel(LogLevel level)
        {
            int result = 0;

            // Ranks follow the order of the LogLevel enum, from Verbose 0 to Off 4; a value
            // outside these cases keeps the initial 0, the same rank as Verbose.
            switch (level)
            {
                case LogLevel.Verbose:
                    result = 0;
                    break;

                case LogLevel.Info:
                    result = 1;
                    break;

                case LogLevel.Warning:
                    result = 2;
                    break;

                case LogLevel.Error:
                    result = 3;
                    break;

                case LogLevel.Off:
                    result = 4;
                    break;
            }
            return result;
        }
    }
}
