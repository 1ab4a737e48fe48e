// Stand-in for the engine: Component and Behaviour, with the life-cycle state the host drives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        static long s_NextSeq;
        internal GameObject m_GameObject = GameObject.s_Constructing;
        internal readonly long m_Seq = ++s_NextSeq;
        internal bool m_Awoken;
        internal bool m_OnEnabled;
        internal bool m_Started;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

        /// <summary>
        /// Only generic look-ups exist here; Unity's Component also has GetComponent(Type),
        /// TryGetComponent, CompareTag and SendMessage, and this stub defines none of them.
        /// </summary>
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);


        internal virtual bool IsEnabledFlag => true;

        // Sends Awake (first time live), then OnEnable or OnDisable to match live && enabled.
        internal void UpdateLife()
        {
            if (m_Destroyed || this is Transform)
                return;
            bool live = m_GameObject.IsLive;
            if (live && !m_Awoken)
            {
                m_Awoken = true;
                if (this is Behaviour b)
                    Host.s_Behaviours.Add(b);
                Host.Send(this, "Awake");
                if (m_Destroyed)
                    return;
                live = m_GameObject.IsLive;
            }
            bool shouldBeEnabled = live && IsEnabledFlag;
            if (shouldBeEnabled && !m_OnEnabled)
            {
                m_OnEnabled = true;
                Host.Send(this, "OnEnable");
            }
            else if (!shouldBeEnabled && m_OnEnabled)
            {
                SendDisable();
            }
            if (!live && this is MonoBehaviour mb)
                CoroutineRunner.StopAll(mb);
        }

        internal void SendDisable()
        {
            if (!m_OnEnabled)
                return;
            m_OnEnabled = false;
            Host.Send(this, "OnDisable");
        }

        internal void SendDestroy()
        {
            if (m_Destroyed)
                return;
            if (this is MonoBehaviour mb)
            {
                CoroutineRunner.StopAll(mb);
                CoroutineRunner.CancelInvokes(mb);
            }
            if (m_Awoken)
                Host.Send(this, "OnDestroy");
            m_Destroyed = true;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
                return;
            }
            SendDisable();
            SendDestroy();
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_EnabledFlag = true;

        // Enabling sends OnEnable and disabling sends OnDisable when the object is live.
        public bool enabled
        {
            get { return m_EnabledFlag; }
            set
            {
                if (m_EnabledFlag == value)
                    return;
                m_EnabledFlag = value;
                UpdateLife();
            }
        }

        internal override bool IsEnabledFlag => m_EnabledFlag;

        public bool isActiveAndEnabled => m_EnabledFlag && !m_Destroyed && m_GameObject.IsLive;
    }
}
