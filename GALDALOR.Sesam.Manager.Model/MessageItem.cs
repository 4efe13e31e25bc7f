/*
 * Plain data record of one message: its MessageType, description text and source.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public class MessageItem
    {
        public MessageType Type { get; set; }

        public string Description { get; set; }

        public string Source { get; set; }
    }
}
