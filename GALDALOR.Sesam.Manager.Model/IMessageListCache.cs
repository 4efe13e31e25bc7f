/*
 * Message store keyed by Guid: write single items or batches, read them back, and clear all
 * messages or only one MessageType.
 */
using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IMessageListCache
    {
        void WriteMessage(Guid id, MessageItem item);

        void WriteMessage(Guid id, IEnumerable<MessageItem> items);

        IEnumerable<MessageItem> GetMessages(Guid id);

        void ClearMessage(Guid id);

        void ClearMessage(Guid id, MessageType type);

    }

    public enum MessageType
    {
        Error,
        Warning,
        Message,
    }
}
