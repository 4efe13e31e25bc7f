/*
 * Keeps messages in memory per Guid and notifies subscribers through MessageListChangedMessage
 * when a list grows or one type is cleared. Lists are created on the first write, and GetMessages
 * returns the stored list itself, so later writes show through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALDALOR.Sesam.Manager.Model
{
    public class MessageListCache : IMessageListCache
    {
        private readonly Common.IEventAggregator _eventAggregator;
        private readonly IDictionary<Guid, List<MessageItem>> _messagesDict =
            new Dictionary<Guid, List<MessageItem>>();

        public MessageListCache(Common.IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void WriteMessage(Guid id, MessageItem item)
        {
            WriteMessage(id, new List<MessageItem> { item });
        }

        public void WriteMessage(Guid id, IEnumerable<MessageItem> items)
        {
            if (!_messagesDict.ContainsKey(id))
            {
                _messagesDict.Add(id, new List<MessageItem>());
            }
            _messagesDict[id].AddRange(items);
            // NeedActivate is true when any written item has a type other than plain Message, so a
            // batch of only Message items publishes false.
            var activate = items.Any(x => x.Type != MessageType.Message);
            _eventAggregator.Publish(new MessageListChangedMessage(id, activate));
        }

        public IEnumerable<MessageItem> GetMessages(Guid id)
        {
            if (!_messagesDict.ContainsKey(id))
            {
                return Enumerable.Empty<MessageItem>();
            }
            return _messagesDict[id];
        }

        public void ClearMessage(Guid id)
        {
            // Drops the whole list without publishing, unlike the type-filtered overload.
            _messagesDict.Remove(id);
        }

        public void ClearMessage(Guid id, MessageType type)
        {
            if (!_messagesDict.ContainsKey(id))
            {
                return;
            }
            var list = _messagesDict[id];
            list.RemoveAll(m => m.Type == type);
            // Published even when no item matched the type, with NeedActivate false.
            _eventAggregator.Publish(new MessageListChangedMessage(id, false));
        }
    }
}
