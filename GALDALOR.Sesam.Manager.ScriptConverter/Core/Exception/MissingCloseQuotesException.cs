using System;
using System.Runtime.Serialization;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception
{
   /// <summary>
   /// Define the MissingCloseQuotesException that the quotes do not match.
   /// </summary>
   [Serializable]
   public class MissingCloseQuotesException : System.Exception
   {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingCloseQuotesException"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public MissingCloseQuotesException(string expression) 
            : this(expression, "The quotes do not match.")
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingCloseQuotesException"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="message">The exception message.</param>
        public MissingCloseQuotesException(string expression, string message)
          : base(GenerateMessage(expression, message))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingCloseQuotesException"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public MissingCloseQuotesException(string expression, string message, System.Exception inner)
          : base(GenerateMessage(expression, message), inner)
        {   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingCloseQuotesException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult" /> is zero (0).</exception>
        public MissingCloseQuotesException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {   
        }

        /// <summary>
        /// Generates the message.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="msg">The message.</param>
        /// <returns></returns>
        private static string GenerateMessage(string expression, string msg)
        {
            // Every constructor except the serialization one builds its text here, so the
            // expression always comes first and a period is always appended. For example,
            // expression "x" and message "no end" give "x: no end.". With the default message, the
            // text already ends in a period, so it ends in two.
            return string.Format("{0}: {1}.", expression, msg);
        }
   }
}
