// Stand-in for Unity: Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject,
// with the life cycle run by reflection as Unity runs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj)
        {
            if (obj is not null)
                Runtime.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Runtime.Instantiate(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Runtime.Instantiate(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Runtime.Instantiate(original, null, false, (position, rotation));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeSelfValue = true;
        internal bool isPrefab;
        /// <summary>Builds a fresh copy of this prefab; Instantiate calls it again.</summary>
        internal Func<GameObject> builder;

        public RectTransform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            isPrefab = Runtime.buildingPrefab > 0;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform unless
            // a UI component asks for a RectTransform.
            transform = new RectTransform();
            transform.gameObjectRef = this;
            components.Add(transform);
            if (!isPrefab)
                Runtime.roots.Add(this);
        }

        /// <summary>Stand-in only: makes a prefab whose copies are built by the same function.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            Runtime.buildingPrefab++;
            GameObject template;
            try { template = build(); }
            finally { Runtime.buildingPrefab--; }
            template.builder = build;
            return template;
        }

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy =>
            !destroyed && !isPrefab && activeSelfValue && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Runtime.HierarchyChanged(this, was);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObjectRef = this;
            components.Add(c);
            Runtime.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy && !isPrefab)
                return default;
            var own = GetComponent<T>();
            if (own != null)
                return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public override string name { get => gameObjectRef.name; set => gameObjectRef.name = value; }
        public GameObject gameObject => gameObjectRef;
        public RectTransform transform => gameObjectRef.transform;

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                Runtime.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObjectRef.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.stopped = true;
        }

        public void StopAllCoroutines() => Runtime.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The instance is named after its type here, whereas Unity leaves a new instance's name
        /// empty.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }
}
