// Stand-in for the Unity engine: coroutines and the yield instructions the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_YieldFrame;
        internal Func<bool> m_Ready;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        public static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var c in s_Running.ToArray())
                if (c.m_Owner == (object)owner && which(c)) Finish(c);
        }

        public static void Clear()
        {
            foreach (var c in s_Running.ToArray()) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            s_Running.Remove(c);
        }

        /// <summary>Resumes every coroutine whose wait is over (after Update, as Unity does).</summary>
        public static void Step()
        {
            foreach (var c in s_Running.ToArray())
            {
                if (c.m_Done || c.m_YieldFrame >= Engine.FrameCount) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.m_Ready == null || c.m_Ready()) Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_YieldFrame = Engine.FrameCount;
                c.m_Ready = WaitFor(y);
                return;
            }
        }

        static Func<bool> WaitFor(object y)
        {
            switch (y)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.m_Seconds;
                    return () => Time.time >= until;
                case WaitForSecondsRealtime r:
                    float real = Time.unscaledTime + r.m_Seconds;
                    return () => Time.unscaledTime >= real;
                case Coroutine other:
                    return () => other.m_Done;
                case AsyncOperation op:
                    return () => op.isDone;
                default:
                    return null;
            }
        }
    }
}
