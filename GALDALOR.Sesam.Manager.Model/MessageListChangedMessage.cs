/*
 * Signals that the message list for Id changed. NeedActivate defaults to false and is true when
 * written items include a non-Message type.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public class MessageListChangedMessage
    {
        public Guid Id { get; private set; }

        public bool NeedActivate { get; private set; }

        public MessageListChangedMessage(Guid id, bool needActivate = false)
        {
            Id = id;
            NeedActivate = needActivate;
        }
    }
}
