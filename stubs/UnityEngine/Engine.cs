// Stand-in for the Unity engine: the internal runtime (message dispatch, frame loop, coroutines, cloning, destruction, scenes, trigger contacts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour Owner;
        internal readonly string Name;
        internal object Wait;
        internal float ResumeAt;
        internal int YieldFrame;
        internal bool YieldedAtEnd, Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string name) { Owner = owner; Name = name; Stack.Push(root); }

        internal void Stop()
        {
            Done = true;
            Owner._coroutines.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            switch (Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame && (YieldFrame < Time.frameCount || !YieldedAtEnd);
                case WaitForSeconds _: return !endOfFrame && Time.time >= ResumeAt;
                case Coroutine c: return !endOfFrame && c.Done;
                default: return !endOfFrame && Time.frameCount > YieldFrame;
            }
        }

        internal void Advance()
        {
            while (!Done)
            {
                IEnumerator top = Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!more)
                {
                    Stack.Pop();
                    if (Stack.Count == 0) Stop();
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested) { Stack.Push(nested); continue; }
                Wait = cur;
                YieldFrame = Time.frameCount;
                YieldedAtEnd = Engine.InEndOfFrame;
                if (cur is WaitForSeconds w) ResumeAt = Time.time + w.Seconds;
                return;
            }
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        static readonly List<(Object obj, float at)> _destroyQueue = new List<(Object, float)>();
        static readonly List<GameObject> _pending = new List<GameObject>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();
        internal static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();
        static int _defer;
        internal static bool InEndOfFrame;
        static bool _quitSent;
        internal static string ActiveScene = "", PendingScene;

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (argc < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argc));
            return _methods[key] = found;
        }

        internal static object Call(MethodInfo m, object target, params object[] args)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            catch (ArgumentException e) { Debug.LogException(e); return null; }
        }

        internal static bool Message(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            object r = Call(m, mb, args);
            if (r is IEnumerator routine && !mb._destroyed) StartCoroutine(mb, routine, null);
            return true;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo m = FindMethod(mb.GetType(), name, value == null ? 0 : 1) ?? FindMethod(mb.GetType(), name, -1);
                if (m == null) continue;
                if (value != null && m.GetParameters().Length == 1 && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                    m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == name
                        && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value)) ?? m;
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value ?? (m.GetParameters()[0].ParameterType.IsValueType ? Activator.CreateInstance(m.GetParameters()[0].ParameterType) : null) };
                Call(m, mb, args);
            }
            return received;
        }

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go._components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform._children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb._destroyed) return;
            GameObject go = mb.gameObject;
            if (_defer > 0) { if (!_pending.Contains(go)) _pending.Add(go); return; }
            bool active = go.InScene && go.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Behaviours.Add(mb);
                Message(mb, "Awake");
                if (mb._destroyed) return;
            }
            bool enable = active && mb._enabled;
            if (enable && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Message(mb, "OnEnable");
            }
            else if (!enable && mb._onEnabled)
            {
                mb._onEnabled = false;
                Message(mb, "OnDisable");
            }
            if (!go.activeInHierarchy) mb.StopAllCoroutines();
        }

        internal static void Deferred(Action build)
        {
            _defer++;
            try { build(); }
            finally
            {
                if (--_defer == 0)
                {
                    var pending = _pending.ToArray();
                    _pending.Clear();
                    foreach (GameObject go in pending) if (!go._destroyed) Refresh(go);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine(owner, routine, name);
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.Done = true;
                return c;
            }
            owner._coroutines.Add(c);
            Coroutines.Add(c);
            c.Advance();
            return c;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            InEndOfFrame = endOfFrame;
            foreach (Coroutine c in Coroutines.ToArray())
                if (!c.Done && c.Ready(endOfFrame)) c.Advance();
            Coroutines.RemoveAll(c => c.Done);
            InEndOfFrame = false;
        }

        static void Each(string message, Func<MonoBehaviour, bool> filter)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (!mb._destroyed && mb._onEnabled && filter(mb)) Message(mb, message);
        }

        internal static void RunFrame(float dt)
        {
            if (PendingScene != null) LoadSceneNow();
            Time.Advance(dt);
            Each("Start", mb => !mb._started && (mb._started = true));
            Each("FixedUpdate", mb => mb._started);
            StepPhysics();
            Each("Update", mb => mb._started);
            StepCoroutines(false);
            Each("LateUpdate", mb => mb._started);
            StepCoroutines(true);
            foreach (var d in _destroyQueue.ToArray())
                if (d.at <= Time.time)
                {
                    _destroyQueue.Remove(d);
                    DestroyNow(d.obj);
                }
            if (Application.quitRequested && !_quitSent)
            {
                _quitSent = true;
                Each("OnApplicationQuit", mb => true);
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj._destroyQueued && t <= 0 && _destroyQueue.Any(d => d.obj == (object)obj && d.at <= Time.time)) return;
            obj._destroyQueued = true;
            _destroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
                foreach (GameObject g in all)
                    foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToArray()) Finish(mb);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components) c._destroyed = true;
                    g._destroyed = true;
                    Objects.Remove(g);
                }
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb) Finish(mb);
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
            else if (!(obj is Transform)) obj._destroyed = true;
        }

        static void Finish(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (mb._onEnabled)
            {
                mb._onEnabled = false;
                Message(mb, "OnDisable");
            }
            mb.StopAllCoroutines();
            if (mb._awoken) Message(mb, "OnDestroy");
            mb._destroyed = true;
            Behaviours.Remove(mb);
        }

        internal static void LoadSceneNow()
        {
            string name = PendingScene;
            PendingScene = null;
            foreach (GameObject go in Objects.ToArray())
                if (go.InScene && go.transform.parent == null && !go.SurvivesLoad) DestroyNow(go);
            ActiveScene = name;
            Deferred(Scenes[name]);
        }

        internal static void Reset()
        {
            for (int pass = 0; pass < 10 && Objects.Count > 0; pass++)
                foreach (GameObject go in Objects.OrderBy(o => o.IsPrefab).ThenBy(o => o.SurvivesLoad).ToArray())
                    if (go.transform.parent == null) DestroyNow(go);
            foreach (GameObject go in Objects) go._destroyed = true;
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            _destroyQueue.Clear();
            _pending.Clear();
            _contacts.Clear();
            Ignored.Clear();
            Scenes.Clear();
            ActiveScene = "";
            PendingScene = null;
            Time.Reset();
            Input.Clear();
            Application.quitRequested = _quitSent = false;
        }

        // Cloning (Instantiate)
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)CloneValue(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject result = null;
            Deferred(() =>
            {
                var pairs = new List<(Component, Component)>();
                result = CopyObject(source, map, pairs);
                foreach (var (from, to) in pairs) CopyFields(from, to, map, true);
                result.name = source.name + "(Clone)";
                result.transform.SetParent(parent, false);
                if (position.HasValue) result.transform.position = position.Value;
                if (rotation.HasValue) result.transform.rotation = rotation.Value;
                if (!position.HasValue && parent == null) result.transform.localPosition = source.transform.position;
                if (!rotation.HasValue && parent == null) result.transform.localRotation = source.transform.rotation;
                if (!_pending.Contains(result)) _pending.Add(result);
            });
            return original is Component comp ? (Object)map[comp] : result;
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, _activeSelf = src._activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src._components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform._children)
            {
                GameObject cc = CopyObject(child.gameObject, map, pairs);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        static readonly Type[] _coreTypes = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

        static void CopyFields(object from, object to, Dictionary<object, object> map, bool serializedOnly)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (_coreTypes.Contains(t)) continue;
                bool engine = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (serializedOnly && !engine && (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, false));
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool force)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object && !force) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, false), i);
                return copy;
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[v] = list;
                foreach (object item in (IList)v) list.Add(CloneValue(item, map, false));
                return list;
            }
            if (!force && (type.Attributes & TypeAttributes.Serializable) == 0) return v;
            object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[v] = clone;
            CopyFields(v, clone, map, false);
            return clone;
        }

        // Trigger and collision messages (colliders of one rigidbody never meet each other)
        internal static bool LayersMeet(int a, int b)
        {
            bool fa = a >= 9 && a <= 18, fb = b >= 9 && b <= 18;
            return !(fa && fb) || (a - 9) % 5 == (b - 9) % 5;
        }

        internal static IEnumerable<Collider> LiveColliders()
        {
            foreach (GameObject go in Objects)
                if (go.InScene && go.activeInHierarchy)
                    foreach (Component c in go._components)
                        if (c is Collider col && col.enabled) yield return col;
        }

        static void StepPhysics()
        {
            var all = LiveColliders().ToArray();
            var solid = all.Where(c => !c.isTrigger && (c.attachedRigidbody == null || c.attachedRigidbody.isKinematic)).ToArray();
            var boxes = solid.Select(c => c.bounds).ToArray();
            foreach (Rigidbody rb in Objects.Where(go => go.InScene && go.activeInHierarchy).SelectMany(go => go._components.OfType<Rigidbody>()).ToArray())
            {
                if (rb.isKinematic) continue;
                PushOut(rb, solid, boxes);
                if (rb.IsSleeping() || rb.velocity == Vector3.zero) continue;
                Vector3 step = rb.velocity * Time.deltaTime;
                Move(rb, new Vector3(step.x, 0, 0), solid);
                Move(rb, new Vector3(0, step.y, 0), solid);
                rb.transform.position += new Vector3(0, 0, step.z);
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                Collider a = all[i];
                if (a.attachedRigidbody == null) continue;
                for (int j = 0; j < all.Length; j++)
                {
                    Collider b = all[j];
                    if (j == i || j < i && b.attachedRigidbody != null || a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (!LayersMeet(a.gameObject.layer, b.gameObject.layer) || Ignored.Contains((a, b)) || Ignored.Contains((b, a))) continue;
                    if (a.Overlaps(b)) now.Add((a, b));
                }
            }
            foreach (var pair in now)
                Contact(pair.Item1, pair.Item2, _contacts.Contains(pair) || _contacts.Contains((pair.Item2, pair.Item1)) ? "Stay" : "Enter");
            foreach (var pair in _contacts.ToArray())
                if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1))) Contact(pair.Item1, pair.Item2, "Exit");
            _contacts.Clear();
            _contacts.UnionWith(now);
        }

        // The pairs of a rigidbody's solid colliders and the static solid ones they overlap.
        static HashSet<(Collider, Collider)> Overlapping(Rigidbody rb, Collider[] solid)
        {
            var own = rb.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToArray();
            bool Blocked(Collider c, Collider o) => rb.detectCollisions && o.attachedRigidbody != rb && LayersMeet(c.gameObject.layer, o.gameObject.layer)
                && !Ignored.Contains((c, o)) && !Ignored.Contains((o, c)) && c.Overlaps(o);
            return own.SelectMany(c => solid.Where(o => Blocked(c, o)).Select(o => (c, o))).ToHashSet();
        }

        // Moves a rigidbody along one axis unless its solid colliders would newly overlap a static solid one.
        static void Move(Rigidbody rb, Vector3 delta, Collider[] solid)
        {
            var before = Overlapping(rb, solid);
            rb.transform.position += delta;
            if (!before.IsSupersetOf(Overlapping(rb, solid))) rb.transform.position -= delta;
        }

        // A body set inside static solids (jumped or spawned there) is pushed toward the nearest free place within 5 units,
        // at up to 10 units a second, as Unity's depenetration does.
        static void PushOut(Rigidbody rb, Collider[] solid, Bounds[] boxes)
        {
            Transform t = rb.transform;
            Vector3 start = t.position;
            var near = solid.Where((o, i) => Math.Abs(boxes[i].center.x - start.x) < boxes[i].extents.x + 6f && Math.Abs(boxes[i].center.y - start.y) < boxes[i].extents.y + 6f).ToArray();
            if (Overlapping(rb, near).Count == 0) return;
            for (float r = 0.05f; r <= 5f; r += 0.05f)
                for (int i = 0; i < 16; i++)
                {
                    Vector3 way = new Vector3(Mathf.Cos(i * Mathf.PI / 8), Mathf.Sin(i * Mathf.PI / 8), 0);
                    t.position = start + way * r;
                    if (Overlapping(rb, near).Count == 0)
                    {
                        t.position = start + way * Math.Min(r, 10f * Time.deltaTime);
                        return;
                    }
                }
            t.position = start;
        }

        static void Contact(Collider a, Collider b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                SendContact(a, "OnTrigger" + phase, b);
                SendContact(b, "OnTrigger" + phase, a);
            }
            else
            {
                SendContact(a, "OnCollision" + phase, new Collision(b));
                SendContact(b, "OnCollision" + phase, new Collision(a));
            }
        }

        static void SendContact(Collider target, string message, object arg)
        {
            if (target == null || !target.gameObject.activeInHierarchy) return;
            foreach (MonoBehaviour mb in target.gameObject._components.OfType<MonoBehaviour>().ToArray())
                if (mb._onEnabled) Message(mb, message, arg);
        }
    }
}
