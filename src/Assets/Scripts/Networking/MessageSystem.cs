using System;
using System.Collections.Generic;
using System.Reflection;

namespace Alsatix.Networking {
    // Knows each message type by its MessageId and pools message objects.
    public static class MessageSystem {
        private static Dictionary<short, Type> _types;
        private static readonly Dictionary<Type, Stack<Message>> _pool = new Dictionary<Type, Stack<Message>>();
        private static readonly Dictionary<Type, Message> _blanks = new Dictionary<Type, Message>();

        public static void InitializeIfNeeded() {
            if (_types != null) {
                return;
            }

            _types = new Dictionary<short, Type>();
            foreach (Type type in typeof(Message).Assembly.GetTypes()) {
                FieldInfo id = type.GetField("MessageId", BindingFlags.Public | BindingFlags.Static);
                if (type.IsSubclassOf(typeof(Message)) && !type.IsAbstract && id != null) {
                    _types[(short)id.GetValue(null)] = type;
                }
            }
        }

        public static T GetMessageObject<T>() where T : Message {
            return (T)GetMessageObject(typeof(T));
        }

        internal static Message GetMessageObject(short messageId) {
            InitializeIfNeeded();
            Type type;
            return _types.TryGetValue(messageId, out type) ? GetMessageObject(type) : null;
        }

        // A pooled message comes back with the field values of a new one (its arrays are kept).
        private static Message GetMessageObject(Type type) {
            Stack<Message> pool;
            if (!_pool.TryGetValue(type, out pool) || pool.Count == 0) {
                return (Message)Activator.CreateInstance(type);
            }

            Message msg = pool.Pop();
            Message blank;
            if (!_blanks.TryGetValue(type, out blank)) {
                blank = _blanks[type] = (Message)Activator.CreateInstance(type);
            }

            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (!field.FieldType.IsArray) {
                    field.SetValue(msg, field.GetValue(blank));
                }
            }

            return msg;
        }

        public static void ReturnMessageObject(Message msg) {
            if (msg == null) {
                return;
            }

            Stack<Message> pool;
            if (!_pool.TryGetValue(msg.GetType(), out pool)) {
                pool = _pool[msg.GetType()] = new Stack<Message>();
            }

            if (!pool.Contains(msg)) {
                pool.Push(msg);
            }
        }

        public static Message CloneMessage(Message toClone) {
            Message copy = GetMessageObject(toClone.GetType());
            copy.Clone(toClone);
            return copy;
        }
    }
}
