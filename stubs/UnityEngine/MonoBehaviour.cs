// Stand-in for the Unity engine (not the engine): only what the game's code calls.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A script: the host calls its messages (Awake, OnEnable, Start, Update, ...) by name, and runs
    /// its coroutines and Invoke timers.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _awaking;
        internal bool _started;
        internal bool _live;

        /// <summary>
        /// Runs the routine to its first yield now, then resumes it as its yields say: null = next
        /// frame, WaitForSeconds, WaitForEndOfFrame, a nested IEnumerator or Coroutine = when done.
        /// On an inactive object it is not started (the engine logs an error and returns null).
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        /// <summary>Calls the method by name after time seconds (scaled game time).</summary>
        public void Invoke(string methodName, float time)
        {
            Host.AddInvoke(this, methodName, time);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Handle of a running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal Coroutine _waitingFor;
        internal float _resumeTime;
        internal int _resumeFrame;
        internal bool _endOfFrame;
        internal bool _done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A data object outside the scene; Awake and OnEnable are called when it is created.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.AwakeScriptable(so);
            return so;
        }
    }
}
