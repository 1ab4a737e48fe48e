// Stand-in for the engine: GameObject, its components, activation and hierarchy look-ups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no tag, layer, CompareTag, SendMessage, GetComponent(string) or
    /// TryGetComponent, and Unity's GameObject offers all of them.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static GameObject s_Constructing;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;

        /// <summary>
        /// Unity also offers a parameterless GameObject() constructor, which this stub lacks.
        /// </summary>
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, false)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool rectTransform, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            CreateComponentRaw(rectTransform ? typeof(RectTransform) : typeof(Transform));
            Host.s_Roots.Add(this);
        }

        public Transform transform => m_Components.Count > 0 ? (Transform)m_Components[0] : null;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf)
                        return false;
                return !m_Destroyed;
            }
        }

        // Live: in the scene (not under a prefab asset), active in the hierarchy and not destroyed.
        internal bool IsLive => activeInHierarchy && !transform.root.gameObject.m_IsAsset;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
                return;
            m_ActiveSelf = value;
            Host.UpdateLifeTree(this);
        }

        internal Component CreateComponentRaw(Type type)
        {
            GameObject previous = s_Constructing;
            s_Constructing = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally
            {
                s_Constructing = previous;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                    transform.ReplaceWithRectTransform();
                return transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { req.m_Type0 })
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
            Component c = CreateComponentRaw(componentType);
            c.UpdateLife();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(typeof(T), includeInactive, true, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(typeof(T), includeInactive, true, false).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(Collect<T>(typeof(T), includeInactive, true, false)); }

        public T GetComponentInParent<T>(bool includeInactive) { var l = Collect<T>(typeof(T), includeInactive, false, true); return l.Count > 0 ? l[0] : default; }

        // Children: this object then its descendants depth first; parents: this object then its ancestors.
        List<T> Collect<T>(Type type, bool includeInactive, bool children, bool firstOnly)
        {
            var result = new List<T>();
            var objects = new List<GameObject>();
            if (children)
                Host.AddPreOrder(this, objects, !includeInactive);
            else
                for (Transform t = transform; t != null; t = t.m_Parent)
                    objects.Add(t.gameObject);
            foreach (GameObject go in objects)
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c))
                        continue;
                    result.Add((T)(object)c);
                    if (firstOnly)
                        return result;
                }
            }
            return result;
        }

        public static GameObject Find(string name)
        {
            var all = new List<GameObject>();
            foreach (GameObject root in Host.s_Roots.ToArray())
                if (!root.m_IsAsset)
                    Host.AddPreOrder(root, all, true);
            // Only an exact name matches here; Unity's GameObject.Find also reads a name that
            // contains '/' as a path down the hierarchy.
            return all.Find(g => g.name == name && g.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            var objects = new List<GameObject>();
            Host.AddPreOrder(this, objects, false);
            foreach (GameObject go in objects)
                foreach (Component c in go.m_Components.ToArray())
                    c.SendDisable();
            foreach (GameObject go in objects)
                foreach (Component c in go.m_Components.ToArray())
                    c.SendDestroy();
            foreach (GameObject go in objects)
                go.m_Destroyed = true;
            transform.LinkParent(null);
            Host.s_Roots.Remove(this);
        }
    }
}
