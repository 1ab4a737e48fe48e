// Stand-in for the engine: yield instructions, Coroutine and the scheduler that Host.Frame runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No WaitForFixedUpdate exists here, because Host.Frame runs no fixed step.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// This is empty here, so yielding one falls to the default case in Step and waits a single
    /// frame; Unity's AsyncOperation exposes isDone, progress and completed, and a coroutine that
    /// yields it waits until it completes.
    /// </summary>
    public class AsyncOperation : YieldInstruction { }

    // A yield instruction that is itself an enumerator: it waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_Until = -1;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0)
                    m_Until = Time.s_Real + waitTime;
                // Real time is Time.s_Real, which Time.Advance moves by each frame's dt, so it is
                // simulated frame time that timeScale does not touch, not Unity's wall-clock time.
                if (Time.s_Real < m_Until - CoroutineRunner.Epsilon)
                    return true;
                Reset();
                return false;
            }
        }

        public override void Reset() { m_Until = -1; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Other }

        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Wait m_Wait;
        internal int m_Frame;
        internal double m_Until;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    internal static class CoroutineRunner
    {
        internal const double Epsilon = 1e-5;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public bool cancelled;
        }

        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static bool s_InEndOfFrame;

        internal static void Clear()
        {
            foreach (Coroutine c in s_Coroutines)
                c.m_Done = true;
            s_Coroutines.Clear();
            s_Invokes.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c) { c.m_Done = true; }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
                if (ReferenceEquals(c.m_Owner, owner))
                    c.m_Done = true;
        }

        // Runs the coroutine until it yields something to wait for; nested enumerators run inline.
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    c.m_Done = true;
                    return;
                }
                if (c.m_Done)
                    return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                c.m_Frame = Time.frameCount;
                switch (yielded)
                {
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done)
                            continue;
                        other.m_Waiters.Add(c);
                        c.m_Wait = Coroutine.Wait.Other;
                        return;
                    case WaitForSeconds w:
                        c.m_Wait = Coroutine.Wait.Seconds;
                        c.m_Until = Time.s_Time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_Wait = Coroutine.Wait.EndOfFrame;
                        if (s_InEndOfFrame)
                            c.m_Frame++;
                        return;
                    default:
                        c.m_Wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            foreach (Coroutine waiter in c.m_Waiters.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Other && !waiter.m_Owner.m_Destroyed && waiter.m_Owner.gameObject.IsLive)
                    Step(waiter);
            c.m_Waiters.Clear();
        }

        // Resumes the coroutines whose wait is over (after Update, or at the end of the frame).
        internal static void Resume(bool endOfFrame)
        {
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_InEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine c in s_Coroutines.ToArray())
                {
                    if (c.m_Done)
                        continue;
                    if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.IsLive)
                    {
                        c.m_Done = true;
                        continue;
                    }
                    bool ready;
                    switch (c.m_Wait)
                    {
                        case Coroutine.Wait.Frame: ready = !endOfFrame && Time.frameCount > c.m_Frame; break;
                        case Coroutine.Wait.Seconds: ready = !endOfFrame && Time.frameCount > c.m_Frame && Time.s_Time >= c.m_Until - Epsilon; break;
                        case Coroutine.Wait.EndOfFrame: ready = endOfFrame && Time.frameCount >= c.m_Frame; break;
                        default: ready = false; break;
                    }
                    if (ready)
                        Step(c);
                }
            }
            finally
            {
                s_InEndOfFrame = false;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.s_Time + Math.Max(0f, time) });
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.owner, owner))
                    e.cancelled = true;
            s_Invokes.RemoveAll(e => e.cancelled);
        }

        // Calls the due Invoke methods by name (they keep running on inactive objects, as in the engine).
        internal static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.cancelled || Time.s_Time < e.due - Epsilon)
                    continue;
                if (e.owner.m_Destroyed)
                {
                    e.cancelled = true;
                    continue;
                }
                e.cancelled = true;
                if (Host.FindMethod(e.owner.GetType(), e.method) == null)
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else
                    Host.Send(e.owner, e.method);
            }
            s_Invokes.RemoveAll(e => e.cancelled);
        }
    }
}
