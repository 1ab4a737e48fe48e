// Stand-in for the FMOD audio engine's Unity API (FMODUnity): a plain device stand-in that records and logs each one-shot played.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>A reference to an audio event, by GUID and path.</summary>
    [Serializable]
    public struct EventReference
    {
        public Guid Guid;
        public string Path;

        public bool IsNull
        {
            get { return Guid == Guid.Empty && string.IsNullOrEmpty(Path); }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
        }
    }

    /// <summary>Marks a string field as holding an event path; no effect here.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    /// <summary>Plays one-shot events: each is recorded in Played and logged, no sound is made.</summary>
    public static class RuntimeManager
    {
        /// <summary>One one-shot played: its event (GUID or path), position, and the object it follows if attached.</summary>
        public class OneShot
        {
            public Guid Guid;
            public string Path;
            public Vector3 Position;
            public GameObject Attached;

            public override string ToString()
            {
                return string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
            }
        }

        /// <summary>Every one-shot played since the last Host.Reset, oldest first.</summary>
        public static readonly List<OneShot> Played = new List<OneShot>();

        static RuntimeManager()
        {
            Host.OnReset += () => Played.Clear();
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            Record(new OneShot { Guid = eventReference.Guid, Path = eventReference.Path, Position = position });
        }

        public static void PlayOneShotAttached(Guid guid, GameObject gameObject)
        {
            Record(new OneShot { Guid = guid, Attached = gameObject, Position = gameObject ? gameObject.transform.position : Vector3.zero });
        }

        private static void Record(OneShot oneShot)
        {
            Played.Add(oneShot);
            Debug.Log("[Audio] one-shot " + oneShot + (oneShot.Attached ? " attached to " + oneShot.Attached.name : " at " + oneShot.Position));
        }
    }
}
