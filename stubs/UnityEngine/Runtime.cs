// Stand-in for Unity's player loop: scene roots, the life cycle by reflection, coroutines on
// simulated game time, deferred Destroy, Instantiate through prefab builders, and the frame step
// that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal object waitingFor;
        internal bool stopped, done;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForFixedUpdate : YieldInstruction { }

    public static class Runtime
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> roots = new();
        internal static int buildingPrefab;
        static int loading;
        static readonly List<Coroutine> coroutines = new();
        static readonly List<Object> destroyQueue = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>Forgets the scene, so that a new one can be built (a restart).</summary>
        public static void Reset()
        {
            // Unloading destroys the old scene's objects, so that they compare equal to null.
            foreach (var root in roots)
                MarkDestroyed(root);
            roots.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            time = 0;
            frameCount = 0;
            Input.pressed = KeyCode.None;
            Application.quitRequested = false;
        }

        /// <summary>
        /// Builds a scene as Unity loads one: every object is made first, then Awake and OnEnable
        /// run depth-first in sibling order.
        /// </summary>
        public static void Load(Action build)
        {
            loading++;
            try { build(); }
            finally { loading--; }
            foreach (var root in roots.ToList())
                Activate(root);
        }

        /// <summary>Runs one frame: Start, Update, coroutines, then the deferred destroys.</summary>
        public static void Frame()
        {
            frameCount++;
            time += FrameTime;
            var live = new List<MonoBehaviour>();
            foreach (var root in roots.ToList())
                Collect(root, live);
            foreach (var b in live)
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            // Only Start and Update are sent each frame; Unity also sends FixedUpdate and
            // LateUpdate, which no script receives here.
            foreach (var b in live)
                if (b.isActiveAndEnabled && !b.destroyed)
                    Call(b, "Update");
            foreach (var c in coroutines.ToList())
                if (Ready(c))
                    Step(c);
            coroutines.RemoveAll(c => c.done || c.stopped);
            FlushDestroyed();
            Input.pressed = KeyCode.None;
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !Application.quitRequested; i++)
                Frame();
        }

        static void Collect(GameObject go, List<MonoBehaviour> into)
        {
            if (!go.activeInHierarchy)
                return;
            into.AddRange(go.components.OfType<MonoBehaviour>());
            foreach (var child in go.transform.children.ToList())
                Collect(child.gameObject, into);
        }

        internal static void Call(Behaviour b, string method)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var t = b.GetType(); t != null && info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                        BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            try
            {
                // A Start declared to return IEnumerator is only invoked here, so its body never
                // runs, whereas Unity runs such a Start as a coroutine.
                info?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a script is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Awake (once) then OnEnable for each component, then the children in order.</summary>
        internal static void Activate(GameObject go)
        {
            if (loading > 0 || !go.activeInHierarchy)
                return;
            foreach (var c in go.components.OfType<Behaviour>().ToList())
            {
                if (!go.activeInHierarchy)
                    return;
                if (!c.destroyed)
                    Wake(c);
            }
            foreach (var child in go.transform.children.ToList())
                Activate(child.gameObject);
        }

        /// <summary>Awake once, then OnEnable while the component is enabled on an active object.</summary>
        static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Sleep(Behaviour b)
        {
            if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable");
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.OfType<Behaviour>().ToList())
            {
                Sleep(c);
                if (c is MonoBehaviour m)
                    StopCoroutines(m);
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Deactivate(child.gameObject);
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive)
                Activate(go);
            else if (!now && wasActive)
                Deactivate(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b && c.gameObject.activeInHierarchy && loading == 0)
                Wake(b);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy || loading > 0)
                return;
            if (b.enabled)
                Wake(b);
            else
                Sleep(b);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
                if (ReferenceEquals(c.owner, owner))
                    c.stopped = true;
        }

        static bool Ready(Coroutine c)
        {
            if (c.stopped || c.done)
                return false;
            return c.waitingFor switch
            {
                float until => time >= until - 1e-5f,
                Coroutine inner => inner.done || inner.stopped,
                int frame => frameCount >= frame,
                _ => true
            };
        }

        static void Step(Coroutine c)
        {
            while (!c.stopped && c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        c.waitingFor = time + w.seconds;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine inner:
                        c.waitingFor = inner;
                        return;
                    // WaitForFixedUpdate, like null or any other value, resumes on the next frame
                    // here, whereas Unity resumes it after the next physics step.
                    default:
                        c.waitingFor = frameCount + 1;
                        return;
                }
            }
            c.done = true;
        }

        internal static void QueueDestroy(Object obj) => destroyQueue.Add(obj);

        /// <summary>
        /// OnDestroy is never sent here; a destroyed object gets OnDisable at most, whereas Unity
        /// sends OnDestroy to each destroyed script that was awoken.
        /// </summary>
        static void FlushDestroyed()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var obj in queue)
            {
                if (obj.destroyed)
                    continue;
                if (obj is GameObject go)
                {
                    if (go.activeInHierarchy)
                        Deactivate(go);
                    go.transform.SetParentRaw(null);
                    roots.Remove(go);
                    MarkDestroyed(go);
                }
                else if (obj is Component c)
                {
                    if (c is Behaviour b)
                        Sleep(b);
                    if (c is MonoBehaviour m)
                        StopCoroutines(m);
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
                else
                {
                    obj.destroyed = true;
                }
            }
        }

        /// <summary>
        /// Reset marks the old scene this way with no OnDisable either, whereas Unity sends
        /// OnDisable and OnDestroy when a scene unloads.
        /// </summary>
        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour m)
                    StopCoroutines(m);
            }
            foreach (var child in go.transform.children)
                MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// Copies a prefab by calling its builder again, then finds the same component in the copy.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays,
            (Vector3 position, Quaternion rotation)? placement) where T : Object
        {
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            var path = new List<int>();
            GameObject template = source;
            while (template.builder == null)
            {
                // Copying needs a GameObject.Prefab ancestor and throws otherwise, whereas Unity
                // copies any object, a scene object included.
                var up = template.transform.parentT ?? throw new InvalidOperationException(
                    $"'{source.name}' is not part of a prefab made with GameObject.Prefab");
                path.Insert(0, up.children.IndexOf(template.transform));
                template = up.gameObject;
            }

            GameObject copy;
            loading++;
            try
            {
                // The copy is built afresh, so changes made to the prefab or its parts after it
                // was built are not carried over, whereas Unity clones the object as it currently
                // stands.
                copy = template.builder();
                copy.builder = template.builder;
                if (placement is { } p)
                {
                    copy.transform.position = p.position;
                    copy.transform.localRotation = p.rotation;
                }
                if (parent != null)
                    copy.transform.SetParent(parent, worldPositionStays);
            }
            finally { loading--; }
            Activate(copy);

            GameObject target = copy;
            foreach (int index in path)
                target = target.transform.children[index].gameObject;
            if (original is GameObject)
                return (T)(Object)target;
            int nth = source.components.Where(x => x.GetType() == original.GetType()).ToList().IndexOf((Component)(Object)original);
            return (T)(Object)target.components.Where(x => x.GetType() == original.GetType()).ElementAt(nth);
        }
    }
}
