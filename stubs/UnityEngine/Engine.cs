// Stand-in for the Unity player loop, not part of Unity's API: the example (and a test) builds a
// scene in edit mode, calls Play, then runs Frame in real time on the thread that called Play.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly LoopContext context = new LoopContext();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame, gameTime;
        private static long fixedSteps;

        public static bool QuitRequested { get; internal set; }

        internal static bool Playing { get; private set; }

        internal static float RealTime => (float)clock.Elapsed.TotalSeconds;

        // Every component on an active object gets Awake; this thread becomes the loop's thread.
        public static void Play()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Playing = true;
            lastFrame = clock.Elapsed.TotalSeconds;
            foreach (var component in components.ToArray()) Awake(component);
        }

        // One frame: Start, the due FixedUpdate steps, Invokes, Update, awaited continuations,
        // coroutines, then the due Destroys.
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds, delta = Math.Min(now - lastFrame, 0.1) * Time.timeScale;
            lastFrame = now;
            foreach (var behaviour in Live<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            gameTime += delta;
            Time.deltaTime = Time.fixedDeltaTime;
            while ((fixedSteps + 1) * (double)Time.fixedDeltaTime <= gameTime)
            {
                Time.timeSinceLevelLoad = ++fixedSteps * Time.fixedDeltaTime;
                // Only FixedUpdate is sent on a step: no physics runs, so no collision or trigger
                // messages ever arrive, as Unity would send them.
                SendAll("FixedUpdate");
            }
            Time.timeSinceLevelLoad = (float)gameTime;
            Time.deltaTime = (float)delta;
            foreach (var invoke in invokes.Where(i => i.due <= gameTime).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.owner != null) Send(invoke.owner, invoke.method);
            }
            SendAll("Update");
            context.Run();
            foreach (var coroutine in coroutines.ToList())
                if (!Runs(coroutine.owner) || !Try(coroutine.routine.MoveNext)) coroutines.Remove(coroutine);
            FlushDestroys();
        }

        internal static IEnumerable<T> Live<T>() where T : Behaviour => components.OfType<T>().Where(Runs).ToList();

        internal static void Added(Component component)
        {
            components.Add(component);
            if (Playing) Awake(component);
            else Send(component, "OnValidate");
        }

        /// <summary>
        /// Sends only Awake, and only to components not yet awoken; Unity also sends OnEnable on
        /// every activation, which this stub never does.
        /// </summary>
        internal static void Activated(GameObject gameObject)
        {
            if (!Playing) return;
            foreach (var component in gameObject.components.ToList()) Awake(component);
            foreach (var child in gameObject.transform.children.ToList()) Activated(child.gameObject);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.timeSinceLevelLoad + time));

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Try(routine.MoveNext)) coroutines.Add((owner, routine));
        }

        internal static void Destroy(Object target, float time)
        {
            if (!(target is null)) destroys.Add((target, Time.timeSinceLevelLoad + time));
        }

        private static bool Runs(Behaviour behaviour) =>
            !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private static void Awake(Component component)
        {
            if (component.awoken || !component.gameObject.activeInHierarchy) return;
            component.awoken = true;
            Send(component, "Awake");
        }

        private static void SendAll(string message)
        {
            foreach (var behaviour in Live<MonoBehaviour>())
                if (behaviour.started && Runs(behaviour)) Send(behaviour, message);
        }

        // Messages are found by name, private or public, as Unity does.
        private static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null) Try(() => method.Invoke(component, null));
        }

        private static bool Try(Func<bool> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                Debug.Log("exception: " + ((e as TargetInvocationException)?.InnerException ?? e));
                return false;
            }
        }

        private static void Try(Action action) => Try(() => { action(); return true; });

        private static void FlushDestroys()
        {
            foreach (var destroy in destroys.Where(d => d.due <= gameTime).ToList())
            {
                destroys.Remove(destroy);
                DestroyNow(destroy.target);
            }
        }

        /// <summary>
        /// Sends no OnDisable or OnDestroy, which Unity would.
        /// </summary>
        private static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            target.destroyed = true;
            if (target is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToList()) DestroyNow(child.gameObject);
                gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                foreach (var component in gameObject.components) component.destroyed = true;
                components.RemoveAll(c => ReferenceEquals(c.gameObject, gameObject));
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                components.Remove(component);
            }
        }

        // Queues the continuations of awaited tasks to run on the loop's thread, as Unity's does.
        private sealed class LoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            internal void Run()
            {
                for (int count = queue.Count; count > 0 && queue.TryDequeue(out var item); count--)
                    Try(() => item.callback(item.state));
            }
        }
    }
}
