// Stand-in for the Unity engine's player loop: the host's few calls (run a frame, run frames until a condition
// or a time-out, find objects, reset everything), the scripts' lifecycle, coroutines, and a main-thread
// SynchronizationContext on which async continuations run in frames, as under Unity.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> Objects = new();
        private static MainThreadContext Context = new();

        /// <summary>Raised by Reset, for the stand-in services to forget their state.</summary>
        internal static event Action Resetting;

        internal static void Register(GameObject go) => Objects.Add(go);
        internal static void Unregister(GameObject go) => Objects.Remove(go);

        /// <summary>Makes the calling thread Unity's main thread: async continuations come back to it in frames.</summary>
        public static void EnsureMainThread()
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Runs one frame: queued continuations, Start of new scripts, Update, coroutines.</summary>
        public static void Frame()
        {
            EnsureMainThread();
            Context.RunPending();
            var live = Behaviours().ToList();
            foreach (var mb in live)
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Invoke(mb, "Start");
                }
            foreach (var mb in live)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Invoke(mb, "Update");
            foreach (var mb in live)
                foreach (var co in mb.coroutines.ToList())
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) co.Step();
            Context.RunPending();
        }

        /// <summary>Runs frames until the condition holds or the time-out passes; says whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var end = Time.realtimeSinceStartup + timeoutSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup > end) return false;
                Frame();
                Context.Wait(5);
            }
            return true;
        }

        /// <summary>Every live component of the type, active or not.</summary>
        public static List<T> FindObjectsOfType<T>() =>
            Objects.ToList().SelectMany(o => o.components).OfType<T>().ToList();

        /// <summary>Destroys every object and drops queued work, and what is still on its way: a fresh scene.</summary>
        public static void Reset()
        {
            EnsureMainThread();
            foreach (var go in Objects.ToList().Where(o => o.transform.parent == null)) go.DestroyTree();
            Objects.Clear();
            Context = new MainThreadContext();
            EnsureMainThread();
            Resetting?.Invoke();
        }

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            Objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>());

        internal static void Activate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (var c in root.components.ToList())
                if (c is MonoBehaviour mb) Activate(mb);
            foreach (var child in root.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            EnsureMainThread();
            if (!mb.awoken)
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, "OnEnable");
        }

        internal static void Deactivate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (var child in root.transform.children.ToList()) Deactivate(child.gameObject);
            foreach (var c in root.components.ToList())
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled && mb.awoken) Invoke(mb, "OnDisable");
                }
        }

        internal static void Teardown(MonoBehaviour mb, bool active)
        {
            mb.StopAllCoroutines();
            if (active && mb.enabled && mb.awoken) Invoke(mb, "OnDisable");
            if (mb.awoken) Invoke(mb, "OnDestroy");
        }

        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> Methods = new();

        internal static void Invoke(MonoBehaviour mb, string method)
        {
            var m = Methods.GetOrAdd((mb.GetType(), method), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var found = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null) return found;
                }
                return null;
            });
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, null);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();
            private readonly SemaphoreSlim _signal = new(0);

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue((d, state));
                _signal.Release();
            }

            /// <summary>
            /// Send runs the callback at once on whichever thread calls it. Unity's context does
            /// that only on the main thread; from other threads it queues the callback and blocks
            /// until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void RunPending()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Wait(int milliseconds)
            {
                if (_queue.IsEmpty) _signal.Wait(milliseconds);
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> _stack = new();
        private readonly MonoBehaviour _owner;
        private object _waitingFor;
        internal bool done;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            _stack.Push(routine);
            _owner = owner;
        }

        internal void Step()
        {
            if (done) return;
            if (_waitingFor is WaitForSecondsRealtime w && Time.realtimeSinceStartup < w.until) return;
            if (_waitingFor is Coroutine c && !c.done) return;
            _waitingFor = null;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    _stack.Clear();
                }
                if (!more)
                {
                    if (_stack.Count > 0) _stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSecondsRealtime wait:
                        wait.until = Time.realtimeSinceStartup + wait.waitTime;
                        _waitingFor = wait;
                        return;
                    // Any other yielded value, null included, resumes on the next Step, so the
                    // routine waits just one frame. Unity instead keeps a routine that yields an
                    // AsyncOperation waiting until that operation is done.
                    default:
                        _waitingFor = top.Current;
                        return;
                }
            }
            done = true;
            _owner.coroutines.Remove(this);
        }
    }

    public class WaitForSecondsRealtime
    {
        internal float until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
    }
}
