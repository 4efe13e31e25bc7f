/*
 * Exception type for framework errors, carrying only a message.
 */
using System;

namespace Allegro.Framework
{
    public class AllegroException : Exception
    {
        public AllegroException(string message) : base(message)
        {
        }
    }
}
