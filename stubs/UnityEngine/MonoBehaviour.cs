// Stand-in for the engine: MonoBehaviour with coroutines and Invoke timers (run by Host.Frame).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // The body runs at once up to its first yield; a coroutine needs a live object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (m_Destroyed || !gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        // Only the coroutines this behaviour started are stopped, as in the engine.
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
                CoroutineRunner.Stop(routine);
        }

        public void Invoke(string methodName, float time) => CoroutineRunner.AddInvoke(this, methodName, time);
    }
}
