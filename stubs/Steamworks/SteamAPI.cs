// Stand-in for Steam: SteamAPI and its callbacks. Callbacks and call results wait in a queue, in the
// order they happened, until SteamAPI.RunCallbacks delivers them, each as the user it is meant for.
using System;
using System.Collections.Generic;

namespace Steamworks {
    public static class SteamAPI {
        static readonly Queue<(ulong user, Action run)> _queue = new Queue<(ulong, Action)>();
        static ulong _nextCall = 1;

        public static bool Init() {
            return SteamHost.Me != 0;
        }

        // Delivers what was queued before this call; what handlers queue waits for the next one.
        public static void RunCallbacks() {
            ulong user = SteamHost.Me;
            try {
                foreach (ulong local in SteamHost.LocalUsers) {
                    SteamHost.ReceiveInbox(local);
                    SteamNetworking.RequestSessions(local);
                }
                for (int n = _queue.Count; n > 0 && _queue.Count > 0; n--) {
                    (ulong target, Action run) = _queue.Dequeue();
                    SteamHost.Me = target;
                    run();
                }
            } finally {
                SteamHost.Me = user;
            }
        }

        internal static void Enqueue(ulong user, Action run) { _queue.Enqueue((user, run)); }

        internal static void ClearQueue() { _queue.Clear(); }

        // Starts an asynchronous call of the current user whose result a CallResult<T> receives.
        internal static SteamAPICall_t Call<T>(T result, bool ioFailure = false) {
            SteamAPICall_t call = new SteamAPICall_t(_nextCall++);
            Enqueue(SteamHost.Me, () => CallResult<T>.Complete(call, result, ioFailure));
            return call;
        }
    }

    public sealed class Callback<T> {
        static readonly List<Callback<T>> _registered = new List<Callback<T>>();

        readonly Action<T> _handler;
        readonly ulong _user;

        public Callback(Action<T> handler) {
            _handler = handler;
            _user = SteamHost.Me;
            _registered.Add(this);
        }

        public static Callback<T> Create(Action<T> handler) {
            return new Callback<T>(handler);
        }

        public void Unregister() {
            _registered.Remove(this);
        }

        internal static void Dispatch(ulong user, T data) {
            foreach (Callback<T> callback in _registered.ToArray()) {
                if (callback._user == user && _registered.Contains(callback)) {
                    callback._handler(data);
                }
            }
        }
    }

    public sealed class CallResult<T> {
        static readonly List<CallResult<T>> _pending = new List<CallResult<T>>();

        Action<T, bool> _handler;
        SteamAPICall_t _call;

        public CallResult(Action<T, bool> handler = null) {
            _handler = handler;
        }

        public void Set(SteamAPICall_t call, Action<T, bool> handler = null) {
            _call = call;
            if (handler != null) {
                _handler = handler;
            }
            if (!_pending.Contains(this)) {
                _pending.Add(this);
            }
        }

        internal static void Complete(SteamAPICall_t call, T result, bool ioFailure) {
            CallResult<T> target = _pending.Find(c => c._call.m_SteamAPICall == call.m_SteamAPICall);
            if (target != null) {
                _pending.Remove(target);
                target._handler?.Invoke(result, ioFailure);
            }
        }
    }
}
