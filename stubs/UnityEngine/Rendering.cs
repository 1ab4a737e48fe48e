// Stand-in for the engine: rendering-side components with state only (Animator, renderers, TextMesh, Camera); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    // The controller asset, shared by the copies of an animator: it holds the clip of each state.
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<int, AnimationClip> m_Clips = new Dictionary<int, AnimationClip>();
    }

    // Keeps the state played, the parameters and the triggers set; clip lengths come from the host (SetClipLength).
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A stable hash: the same name always gives the same number.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "")
                    h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        int Hash(string name)
        {
            int h = StringToHash(name);
            m_Names[h] = name;
            return h;
        }

        // Host: the length of the clip that a state plays (kept in the controller, made if missing).
        public void SetClipLength(string stateName, float length)
        {
            runtimeAnimatorController = runtimeAnimatorController ?? new RuntimeAnimatorController();
            runtimeAnimatorController.m_Clips[StringToHash(stateName)] = new AnimationClip { name = stateName, length = length };
        }

        // Host: the name of the state last played on a layer, or null.
        public string GetCurrentStateName(int layer = 0) => m_States.TryGetValue(layer, out int h) && m_Names.TryGetValue(h, out string n) ? n : null;

        // Host: whether a trigger is set and not reset.
        public bool IsTriggerSet(string name) => m_Triggers.Contains(StringToHash(name));

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(Hash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_States[layer < 0 ? 0 : layer] = stateNameHash;
        }

        public void SetBool(string name, bool value) => m_Bools[Hash(name)] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        public void SetTrigger(int id) => m_Triggers.Add(id);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = null;
            if (!m_States.TryGetValue(layerIndex, out int state) || runtimeAnimatorController == null || !runtimeAnimatorController.m_Clips.TryGetValue(state, out clip))
                return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = clip } };
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1 }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        NotEqual = 6
    }
}
