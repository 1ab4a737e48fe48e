// Stand-in for the editor-attribute library (Sirenix.OdinInspector / Sirenix.Serialization): the members src/ uses, no editor.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>An element an editor list search can filter.</summary>
    public interface ISearchFilterable
    {
        bool IsMatch(string searchString);
    }

    /// <summary>A ScriptableObject whose extra fields the library would serialize; here a plain ScriptableObject.</summary>
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    /// <summary>Marks a field for the library's serializer; no effect here.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}
