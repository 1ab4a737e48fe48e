// Stand-in for the engine: Transform and RectTransform hierarchy and layout values (rotation only as local Euler angles).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Vector3 m_LocalEulerAngles;
        Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                    t = t.m_Parent;
                return t;
            }
        }

        public Transform GetChild(int index) => m_Children[index];

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
                yield return m_Children[i];
        }

        // A direct child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.m_Children.Find(c => c.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent))
                return;
            Vector3 worldPosition = position, worldScale = lossyScale;
            LinkParent(p);
            if (worldPositionStays)
                SetWorldPose(worldPosition, worldScale);
            Host.UpdateLifeTree(gameObject);
        }

        // Changes the links only (no position change).
        internal void LinkParent(Transform p)
        {
            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            else
                Host.s_Roots.Remove(gameObject);
            m_Parent = p;
            if (p != null)
                p.m_Children.Add(this);
            else if (!gameObject.m_Destroyed)
                Host.s_Roots.Add(gameObject);
        }

        internal void SetWorldPose(Vector3 worldPosition, Vector3 worldScale)
        {
            position = worldPosition;
            Vector3 ps = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
            localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
        }

        static float Div(float a, float b) => b != 0f ? a / b : 0f;

        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : null;

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                Host.s_Roots.Remove(gameObject);
                Host.s_Roots.Insert(Mathf.Clamp(index, 0, Host.s_Roots.Count), gameObject);
                return;
            }
            List<Transform> list = Siblings;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        // World position: the local positions summed up the hierarchy, each scaled by its parent's lossyScale.
        public Vector3 position
        {
            // Parent rotations play no part here, unlike in Unity. A parent at (1,0,0) with
            // lossyScale (2,2,2) puts a local position of (1,0,0) at (3,0,0), however the parent
            // is turned.
            get { return m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_Parent.lossyScale, m_LocalPosition); }
            set
            {
                if (m_Parent == null)
                {
                    m_LocalPosition = value;
                    return;
                }
                Vector3 d = value - m_Parent.position, s = m_Parent.lossyScale;
                m_LocalPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 localEulerAngles
        {
            // Read back exactly as set, whereas Unity derives the angles from the rotation, so a
            // value set to -90 reads back as 270.
            get { return m_LocalEulerAngles; }
            set { m_LocalEulerAngles = value; }
        }

        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

        internal virtual void CopyTo(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalEulerAngles = m_LocalEulerAngles;
            other.m_LocalScale = m_LocalScale;
        }

        // Puts a RectTransform in this Transform's place, keeping values, parent and children.
        internal void ReplaceWithRectTransform()
        {
            GameObject go = gameObject;
            var rt = (RectTransform)go.CreateComponentRaw(typeof(RectTransform));
            go.m_Components.Remove(rt);
            go.m_Components[0] = rt;
            CopyTo(rt);
            rt.m_Parent = m_Parent;
            if (m_Parent != null)
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
            rt.m_Children = m_Children;
            foreach (Transform child in m_Children)
                child.m_Parent = rt;
            m_Children = new List<Transform>();
            m_Parent = null;
            m_Destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        RectTransform() { }

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }

        // The anchor point is taken as the parent's pivot, so anchoredPosition is the local xy.
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 max = offsetMax;
                m_SizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(m_SizeDelta, m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 min = offsetMin;
                m_SizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(m_SizeDelta, m_Pivot);
            }
        }

        /// <summary>
        /// The size is sizeDelta alone, but Unity adds the parent's size times (anchorMax -
        /// anchorMin), so the two agree only when the anchors meet at a point. For example, pivot
        /// (0.5,0.5) and sizeDelta (100,40) give x -50, y -20, width 100, height 40.
        /// </summary>
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = m_SizeDelta;
            // Sets sizeDelta straight to the size, while Unity first subtracts the parent's size
            // times the anchor spread on that axis, which is zero only with point anchors.
            s[(int)axis] = size;
            m_SizeDelta = s;
        }

        internal override void CopyTo(Transform other)
        {
            base.CopyTo(other);
            if (other is RectTransform rt)
            {
                rt.m_SizeDelta = m_SizeDelta;
                rt.m_Pivot = m_Pivot;
                rt.m_AnchorMin = m_AnchorMin;
                rt.m_AnchorMax = m_AnchorMax;
            }
        }
    }

    // Screen space is world space (overlay canvases); the camera argument is ignored.
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null)
                return false;
            Rect r = rect.rect;
            Vector3 a = rect.TransformPoint(r.min), b = rect.TransformPoint(r.max);
            return screenPoint.x >= Mathf.Min(a.x, b.x) && screenPoint.x <= Mathf.Max(a.x, b.x)
                && screenPoint.y >= Mathf.Min(a.y, b.y) && screenPoint.y <= Mathf.Max(a.y, b.y);
        }
    }
}
