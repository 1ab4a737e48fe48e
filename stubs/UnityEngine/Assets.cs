// Stand-in for the engine: assets (ScriptableObject, Resources, Sprite, Shader, Material, AssetBundle).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        // Awake and OnEnable are sent by name, as the engine does when it creates the asset.
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so;
            try
            {
                so = (ScriptableObject)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            Host.Send(so, "Awake");
            Host.Send(so, "OnEnable");
            return so;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            Host.Send(this, "OnDisable");
            Host.Send(this, "OnDestroy");
            m_Destroyed = true;
        }
    }

    // Loads the assets that the host registered with Host.AddResource.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) => s_Assets.TryGetValue(path, out Object o) && o ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        /// <summary>
        /// Nothing is unloaded here, and the registered assets stay in s_Assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public sealed class Sprite : Object
    {
        // Host way to make one: a named sprite of the given pixel size.
        public Sprite(string name, float width, float height)
        {
            this.name = name;
            rect = new Rect(0f, 0f, width, height);
        }

        public Rect rect { get; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            // Any name yields a shader, made and cached on first request. Unity's Shader.Find
            // returns null for a shader it cannot find.
            if (!s_Shaders.TryGetValue(name, out Shader s) || !s)
                s_Shaders[name] = s = new Shader(name);
            return s;
        }
    }

    // Keeps its properties by name; nothing is rendered.
    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public Shader shader { get; set; }

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public int GetInt(string name) => (int)GetFloat(name);
    }

    public sealed class AssetBundle : Object { }
}
