// Stand-in for the Unity engine: Transform and RectTransform, plain values and plain math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;
        [NonSerialized] Transform _parent;
        [NonSerialized] internal List<Transform> Children = new List<Transform>();

        internal Transform() { }

        #region Hierarchy
        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public int childCount { get { return Children.Count; } }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            SetParentNoNotify(parent, worldPositionStays);
            if (was != go.activeInHierarchy) go.PropagateActive(!was);
        }

        internal void SetParentNoNotify(Transform parent, bool worldPositionStays)
        {
            // Only parenting a transform to itself is refused here. A descendant given as the new
            // parent is not checked, whereas Unity rejects that with an error and keeps the old
            // parent.
            if (parent == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (_parent != null) _parent.RemoveChild(this);
            _parent = parent;
            if (parent != null)
            {
                parent.Children.Add(this);
                if (!gameObject._isAsset && !parent.gameObject._isAsset) gameObject.MoveToScene(parent.gameObject._scene);
            }
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
            }
        }

        internal void TakeLinksFrom(Transform old)
        {
            _parent = old._parent;
            if (_parent != null) _parent.Children[_parent.IndexOfChild(old)] = this;
            Children = old.Children;
            foreach (Transform c in Children) c._parent = this;
        }

        internal void CopyLocalFrom(Transform src)
        {
            _localPosition = src._localPosition;
            _localRotation = src._localRotation;
            _localScale = src._localScale;
        }

        internal int IndexOfChild(Transform child) { return Children.FindIndex(c => ReferenceEquals(c, child)); }
        internal void RemoveChild(Transform child) { int i = IndexOfChild(child); if (i >= 0) Children.RemoveAt(i); }

        public Transform GetChild(int index) { return Children[index]; }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.Children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// A root transform reports 0 here, and SetSiblingIndex leaves roots unchanged. In Unity,
        /// roots have their own order among the scene's root objects, which these calls read and
        /// change.
        /// </summary>
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.IndexOfChild(this); }
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            List<Transform> l = _parent.Children;
            _parent.RemoveChild(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return Children.ToArray().GetEnumerator(); }
        #endregion

        #region Space
        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        internal virtual Vector3 GetLocalPosition() { return _localPosition; }
        internal virtual void SetLocalPosition(Vector3 value) { _localPosition = value; }

        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        /// <summary>
        /// This is read-only here. Unity also lets it be set, converting the Euler angles into
        /// localRotation.
        /// </summary>
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            return Unscale(Quaternion.Inverse(_localRotation) * (p - localPosition));
        }

        public Vector3 TransformVector(Vector3 v)
        {
            v = _localRotation * Vector3.Scale(_localScale, v);
            return _parent == null ? v : _parent.TransformVector(v);
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        Vector3 Unscale(Vector3 v)
        {
            return new Vector3(_localScale.x == 0f ? 0f : v.x / _localScale.x,
                               _localScale.y == 0f ? 0f : v.y / _localScale.y,
                               _localScale.z == 0f ? 0f : v.z / _localScale.z);
        }

        public void Translate(Vector3 translation) { position += TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 eulers) { _localRotation = _localRotation * Quaternion.Euler(eulers); }
        #endregion
    }

    /// <summary>Anchored layout kept as Unity stores it: anchoredPosition and sizeDelta are the
    /// primary values; localPosition and rect follow from the parent's rect.</summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        internal Vector2 _anchoredPosition;

        internal RectTransform() { }

        public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; } }
        public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; } }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }
        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }
        public Vector2 anchoredPosition { get { return _anchoredPosition; } set { _anchoredPosition = value; } }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(_anchoredPosition.x, _anchoredPosition.y, _localPosition.z); }
            set { _anchoredPosition = new Vector2(value.x, value.y); _localPosition.z = value.z; }
        }

        Rect ParentRect { get { RectTransform p = parent as RectTransform; return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot);
                return pr.position + Vector2.Scale(pr.size, a);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = _sizeDelta + Vector2.Scale(ParentRect.size, _anchorMax - _anchorMin);
                return new Rect(-Vector2.Scale(_pivot, size), size);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = _anchoredPosition + AnchorReference;
            return new Vector3(p.x, p.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            _localPosition.z = value.z;
        }

        public Vector2 offsetMin
        {
            get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                _sizeDelta -= d;
                _anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                _sizeDelta += d;
                _anchoredPosition += Vector2.Scale(d, _pivot);
            }
        }
    }
}
