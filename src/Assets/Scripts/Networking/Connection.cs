using System;
using System.Collections.Generic;
using Alsatix.Networking.Messages;

namespace Alsatix.Networking {
    // A session's link to one endpoint: hands each message received from it to the handler of its type, and pings
    // the endpoint: LastPing is the last round trip (ms), PingTime their average, SynchronizedTime the endpoint's
    // clock (ms) as its last answer gave it (through the host's connection, the session's ServerTime).
    public abstract class Connection {
        public delegate bool MessageTypeHandler(string channel, Message msg);

        public const long PingInterval = 1000;

        public readonly ulong EndpointId;
        public long SynchronizedTime;
        public int PingTime;
        public int LastPing;
        public bool IsConnectionLive;

        protected readonly Session Session;

        private readonly Dictionary<Type, MessageTypeHandler> _handlers = new Dictionary<Type, MessageTypeHandler>();
        private long _clockOffset;
        private long _sinceLastPing = PingInterval;
        private bool _pingPending;

        protected Connection(Session session, ulong endpointId) {
            Session = session;
            EndpointId = endpointId;
            SynchronizedTime = Now();
            AddMessageHandler(typeof(PingMessage), ProcessPing);
        }

        private static long Now() {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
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
            msg.Sender = EndpointId;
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

        // Pings the endpoint once a PingInterval after the last answer.
        public virtual void UpdateConnection(long deltaMs) {
            SynchronizedTime = Now() + _clockOffset;
            _sinceLastPing += deltaMs;
            if (_pingPending || _sinceLastPing < PingInterval) {
                return;
            }

            PingMessage ping = MessageSystem.GetMessageObject<PingMessage>();
            ping.SentTime = Now();
            WriteMessage("default", ping, MessageReliability.Reliable);
            MessageSystem.ReturnMessageObject(ping);
            _pingPending = true;
        }

        // A ping is answered with the answerer's time; an answer gives the round trip and the endpoint's clock.
        private bool ProcessPing(string channel, Message msg) {
            PingMessage ping = (PingMessage)msg;
            long now = Now();
            if (!ping.IsAnswer) {
                PingMessage answer = MessageSystem.GetMessageObject<PingMessage>();
                answer.IsAnswer = true;
                answer.SentTime = ping.SentTime;
                answer.AnswerTime = now;
                WriteMessage(channel, answer, MessageReliability.Reliable);
                MessageSystem.ReturnMessageObject(answer);
            } else {
                LastPing = (int)(now - ping.SentTime);
                PingTime = PingTime == 0 ? LastPing : (PingTime * 3 + LastPing) / 4;
                _clockOffset = ping.AnswerTime + LastPing / 2 - now;
                SynchronizedTime = now + _clockOffset;
                _pingPending = false;
                _sinceLastPing = 0;
            }

            MessageSystem.ReturnMessageObject(msg);
            return true;
        }
    }
}
