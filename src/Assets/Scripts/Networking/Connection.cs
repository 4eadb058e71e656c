using System;
using System.Collections.Generic;

namespace Alsatix.Networking {
    // A session's link to one endpoint: hands each message received from it to the handler of its type.
    public abstract class Connection {
        public delegate bool MessageTypeHandler(string channel, Message msg);

        public readonly ulong EndpointId;
        public long SynchronizedTime;
        public int PingTime;
        public int LastPing;
        public bool IsConnectionLive;

        protected readonly Session Session;

        private readonly Dictionary<Type, MessageTypeHandler> _handlers = new Dictionary<Type, MessageTypeHandler>();

        protected Connection(Session session, ulong endpointId) {
            Session = session;
            EndpointId = endpointId;
            SynchronizedTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public void AddMessageHandler(Type msgType, MessageTypeHandler handler) {
            _handlers[msgType] = handler;
        }

        public abstract void WriteMessage(string channel, Message msg, MessageReliability reliability = MessageReliability.Reliable);

        public virtual bool ProcessMessage(string channel, byte[] data) {
            return false;
        }

        // A message without a handler goes back to the pool.
        public virtual bool ProcessMessage(string channel, Message msg) {
            IsConnectionLive = true;
            MessageTypeHandler handler;
            if (_handlers.TryGetValue(msg.GetType(), out handler)) {
                return handler(channel, msg);
            }

            MessageSystem.ReturnMessageObject(msg);
            return false;
        }

        public virtual void Close() {
            IsConnectionLive = false;
        }

        // The endpoints share this machine's clock.
        public virtual void UpdateConnection(long deltaMs) {
            SynchronizedTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
