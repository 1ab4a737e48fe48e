// Stand-in for the engine: Instantiate, copying what the engine serializes and remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position)
        {
            if (Object.IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
                var pairs = new List<KeyValuePair<Component, Component>>();
                var clones = new List<GameObject>();
                GameObject root = CloneTree(srcRoot, map, pairs, clones);
                root.name = srcRoot.name + "(Clone)";
                foreach (var pair in pairs)
                    CopyFields(pair.Key, pair.Value, map, 0);
                Transform src = srcRoot.transform, dst = root.transform;
                Vector3 worldPosition = src.position, worldScale = src.lossyScale;
                dst.LinkParent(parent);
                if (hasPose)
                {
                    // Only the position is applied, because the rotation given to Instantiate
                    // never reaches Cloner; Unity gives the clone that rotation too.
                    dst.position = position;
                }
                else if (parent == null || worldPositionStays)
                {
                    dst.SetWorldPose(worldPosition, worldScale);
                }
                foreach (GameObject go in clones)
                    go.m_IsAsset = false;
                Host.UpdateLifeTree(root);
                return original is GameObject ? root : map[original];
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)CreateObject(so.GetType());
                CopyFields(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                Host.Send(copy, "Awake");
                Host.Send(copy, "OnEnable");
                return copy;
            }
            if (original is Material material)
                return new Material(material) { name = material.name + "(Clone)" };
            Object raw = original.CloneRaw();
            raw.name = original.name + "(Clone)";
            return raw;
        }

        // The copies are built as assets (no messages) and linked as the original hierarchy is.
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> clones)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform, true);
            clones.Add(dst);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            src.transform.CopyTo(dst.transform);
            map[src.transform] = dst.transform;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                Component copy = dst.CreateComponentRaw(c.GetType());
                if (c is Behaviour b)
                    ((Behaviour)copy).m_EnabledFlag = b.m_EnabledFlag;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.m_Children)
                CloneTree(child.gameObject, map, pairs, clones).transform.LinkParent(dst.transform);
            return dst;
        }

        static object CreateObject(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        static bool IsEngineBase(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(t);

        // What the engine serializes: public or [SerializeField] fields, not static, readonly, [NonSerialized] or delegates.
        // The stand-ins' own types keep all their instance fields, as the engine's built-in components keep their state.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly)
                return true;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f) && TryCopy(f.GetValue(src), f.FieldType, map, depth, out object value))
                        f.SetValue(dst, value);
                }
            }
        }

        static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (declared.IsInterface || declared == typeof(object))
                return false;
            // A null stays null in the copy, while Unity's serializer gives a clone an empty array
            // or list, or a new instance of a serializable class, in place of null.
            if (value == null)
                return true;
            Type t = value.GetType();
            if (value is Object o)
            {
                result = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
                return true;
            if (value is Delegate || depth >= MaxDepth)
                return false;
            if (t.IsArray)
            {
                var array = (Array)value;
                Type element = t.GetElementType();
                if (t.GetArrayRank() != 1)
                    return false;
                var copy = Array.CreateInstance(element, array.Length);
                // Arrays of arrays, and lists of arrays or lists, are copied here too, though
                // Unity does not serialize such nested collections, so its clones would not get
                // them.
                for (int i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), element, map, depth + 1, out object item))
                        copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    copy.Add(TryCopy(item, element, map, depth + 1, out object c) ? c : item);
                result = copy;
                return true;
            }
            // Any struct is copied whole with all its fields, whereas Unity serializes a custom
            // struct only when it is marked [Serializable], and then only its public or
            // [SerializeField] fields.
            if (t.IsValueType)
            {
                object box = value;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && TryCopy(f.GetValue(box), f.FieldType, map, depth + 1, out object fv))
                        f.SetValue(box, fv);
                result = box;
                return true;
            }
            if (t.IsSerializable && !t.IsAbstract && (t.Namespace == null || !t.Namespace.StartsWith("System")))
            {
                object copy = CreateObject(t);
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
