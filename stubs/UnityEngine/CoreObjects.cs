// Part of the stand-in for the Unity engine: Object, GameObject, components, behaviours, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineRunner.Clone(original, parent);
        }

        public static void Destroy(Object obj)
        {
            EngineRunner.QueueDestroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true;
        private Transform _transform;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            this.components.Add(_transform);
            EngineRunner.Register(this);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                    AddComponent(t);
            }
        }

        internal GameObject(string name, Transform transform, bool activeSelf)
        {
            this.name = name;
            _activeSelf = activeSelf;
            _transform = transform;
            _transform._gameObject = this;
            components.Add(_transform);
            EngineRunner.Register(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            EngineRunner.UpdateHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (!(_transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return _transform;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            components.Add(c);
            EngineRunner.UpdateComponent(c);
            return c;
        }

        private void ReplaceTransform(Transform t)
        {
            Transform old = _transform;
            t._gameObject = this;
            t._parent = old._parent;
            t.Local = old.Local;
            t._localScale = old._localScale;
            if (old._parent != null)
                old._parent.children[old._parent.children.IndexOf(old)] = t;
            foreach (Transform child in old.children)
            {
                child._parent = t;
                t.children.Add(child);
            }
            components[components.IndexOf(old)] = t;
            _transform = t;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                    return found;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T found)
                    list.Add(found);
            }
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in _transform.children)
                child.gameObject.CollectInChildren(list, includeInactive);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public Component GetComponentInParent(Type t, bool includeInactive)
        {
            for (Transform p = transform; p != null; p = p._parent)
            {
                if (includeInactive || p.gameObject.activeInHierarchy)
                {
                    Component c = p.gameObject.GetComponent(t);
                    if (c != null)
                        return c;
                }
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                EngineRunner.UpdateComponent(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && _gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineRunner.StartCoroutine(this, routine);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int startFrame;
        internal bool done;
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, whereas Unity's base AsyncOperation reports whether the
        /// operation has actually finished.
        /// </summary>
        public virtual bool isDone
        {
            get { return true; }
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPos = position;
            Vector3 worldScale = lossyScale;
            if (_parent != null)
                _parent.children.Remove(this);
            _parent = p;
            if (p != null)
                p.children.Add(this);
            if (worldPositionStays)
            {
                Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
                _localScale = Divide(worldScale, parentScale);
                position = worldPos;
            }
            EngineRunner.UpdateHierarchy(gameObject);
        }

        internal virtual Vector3 Local
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localPosition
        {
            get { return Local; }
            set { Local = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? Local : _parent.TransformPoint(Local); }
            set { Local = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        /// <summary>
        /// There is no rotation in this stub, so points pass only through local scale and position.
        /// Unity also applies localRotation in TransformPoint, InverseTransformPoint and position.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = Local + Vector3.Scale(_localScale, p);
            return _parent == null ? q : _parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = _parent == null ? p : _parent.InverseTransformPoint(p);
            return Divide(q - Local, _localScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        internal Vector2 _anchoredPosition;

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = _parent is RectTransform p ? p.rect.size : Vector2.zero;
                float w = parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
                float h = parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        private Vector2 AnchorReference()
        {
            if (!(_parent is RectTransform p))
                return Vector2.zero;
            Rect pr = p.rect;
            float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
            float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        public Vector2 anchoredPosition
        {
            get { return _anchoredPosition; }
            set { _anchoredPosition = value; }
        }

        internal override Vector3 Local
        {
            get
            {
                Vector2 reference = AnchorReference();
                return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, _localPosition.z);
            }
            set
            {
                Vector2 reference = AnchorReference();
                _anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
                _localPosition = value;
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// This stub ignores cam, treats the screen point as a world point, inverts the rectangle's
        /// transform and always returns true. Unity casts a ray from the camera through the point
        /// and returns false when the ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
