// Stand-in for Unity's Transform and RectTransform: parent and children in sibling order, local and
// world position (world is the parent's position plus the local one), scale, rotation and size.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // The parent's scale and rotation are ignored here, while Unity applies them when
            // turning a local position into a world one.
            get => parentT == null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT == null ? value : value - parentT.position;
        }

        public Transform parent
        {
            get => parentT;
            set => SetParent(value);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            SetParentRaw(newParent);
            if (worldPositionStays)
                position = world;
            Runtime.HierarchyChanged(gameObject, was);
        }

        internal void SetParentRaw(Transform newParent)
        {
            if (parentT != null)
                parentT.children.Remove(this);
            else
                Runtime.roots.Remove(gameObject);
            parentT = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            else if (!gameObject.isPrefab && !gameObject.destroyed)
                Runtime.roots.Add(gameObject);
        }

        public void SetAsFirstSibling() => MoveTo(0);

        public void SetAsLastSibling() => MoveTo(int.MaxValue);

        void MoveTo(int index)
        {
            // A root object keeps its place here; in Unity it is moved among the scene's root
            // objects.
            if (parentT == null)
                return;
            parentT.children.Remove(this);
            parentT.children.Insert(System.Math.Min(index, parentT.children.Count), this);
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The rect is always centred on the position, as with a middle pivot; Unity's rect follows
        /// the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}
