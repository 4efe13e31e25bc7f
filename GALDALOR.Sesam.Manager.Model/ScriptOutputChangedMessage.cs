/*
 * Immutable message carrying only a Guid identifier, set once in the constructor.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public class ScriptOutputChangedMessage
    {
        public Guid Id { get; private set; }

        public ScriptOutputChangedMessage(Guid id)
        {
            Id = id;
        }
    }
}
