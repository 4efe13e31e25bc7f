using System;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception
{
    /// <summary>
    /// Define the InvalidKeywordException that indicate the exception of input.
    /// </summary>
    [Serializable]
    public class InvalidKeywordException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidKeywordException" /> class.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="actual">The actual keyword.</param>
        /// <param name="number">The record counts.</param>
        public InvalidKeywordException(string statement, string actual, int number)
            : base(GenerateMessage(statement, actual, number))
        {
            // Only the statement is kept as a property; actual and number appear only in the
            // generated message text.
            Statement = statement;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidKeywordException" /> class.
        /// </summary>
        /// <param name="statement">The statement of error.</param>
        /// <param name="actual">The actual statement.</param>
        /// <param name="message">The message.</param>
        public InvalidKeywordException(string statement, string actual, string message)
            : base(message)
        {
            // The message is used exactly as given, so the statement is not added to it here,
            // unlike the record-count constructor.
            Statement = statement;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidKeywordException" /> class.
        /// </summary>
        /// <param name="statement">The statement of error.</param>
        /// <param name="actual">The actual statement.</param>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public InvalidKeywordException(string statement, string actual, string message, System.Exception inner)
            : base(message, inner)
        {
            // Same as the message-only constructor, but the cause is kept as InnerException.
            Statement = statement;
        }

        /// <summary>
        /// Gets the statement.
        /// </summary>
        /// <value>
        /// The statement.
        /// </value>
        public string Statement { get; set; }

        /// <summary>
        /// Generates the error message.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="actual">The actual keyword.</param>
        /// <param name="number">The record counts.</param>
        /// <returns>The generated message.</returns>
        private static string GenerateMessage(string statement, string actual, int number)
        {
            // The statement goes on its own line, with CRLF written out on every platform. For
            // example, statement "RUN A", actual "foo" and number 3 give "RUN A", a line break,
            // then "The input, foo is invalid or ambiguous keyword. Records: 3".
            return string.Format("{0}\r\nThe input, {1} is invalid or ambiguous keyword. Records: {2}", statement, actual, number);
        }
    }
}
