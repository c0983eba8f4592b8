// Stand-in for Unity's coroutines, yield instructions and Invoke scheduling (the Unity engine can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done;
        internal object wait;
        internal float until;
        internal int yieldFrame;
        internal Coroutine child, waiter;

        internal Coroutine() { }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float end = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (end < 0f)
                {
                    end = Time.realtimeSinceStartup + waitTime;
                }
                bool w = Time.realtimeSinceStartup < end;
                if (!w)
                {
                    end = -1f;
                }
                return w;
            }
        }

        public override void Reset() => end = -1f;
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;
        bool allow = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        public bool allowSceneActivation
        {
            get => allow;
            set => allow = value;
        }

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            Action<AsyncOperation> c = completed;
            if (c != null)
            {
                try
                {
                    c(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();
        static readonly List<Inv> invokes = new List<Inv>();

        class Inv
        {
            public MonoBehaviour owner;
            public string name;
            public float due, rate;
            public bool dead;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                // A null routine is logged and gives null in this stub, where Unity throws a
                // NullReferenceException.
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!Object.Alive(owner) || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner is null ? "" : owner.name) + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            all.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.done)
            {
                return;
            }
            bool more;
            try
            {
                more = c.root.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done)
            {
                return;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            object y = c.root.Current;
            c.wait = y;
            c.yieldFrame = Time.frameCount;
            c.child = null;
            if (y is WaitForSeconds ws)
            {
                c.until = Time.time + ws.seconds;
            }
            else if (y is WaitForSecondsRealtime wr)
            {
                _ = wr.keepWaiting;
            }
            else if (y is Coroutine cc)
            {
                cc.waiter = c;
            }
            else if (y is IEnumerator e && !(y is CustomYieldInstruction))
            {
                Coroutine ch = Start(c.owner, e, null);
                c.wait = ch;
                c.child = ch;
                if (ch != null)
                {
                    ch.waiter = c;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            Coroutine w = c.waiter;
            if (w != null && !w.done && ReferenceEquals(w.wait, c) && Time.frameCount > w.yieldFrame)
            {
                Advance(w);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.yieldFrame)
            {
                return false;
            }
            switch (c.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= c.until;
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case Coroutine cc:
                    return cc.done;
                case CustomYieldInstruction cy:
                    try
                    {
                        return !cy.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        c.done = true;
                        return false;
                    }
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        static void Pass(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in all.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (!Object.Alive(c.owner) || !c.owner.go.activeInHierarchy)
                {
                    Kill(c);
                }
                else if (ready(c))
                {
                    Advance(c);
                }
            }
            all.RemoveAll(c => c.done);
        }

        internal static void UpdatePass()
        {
            Pass(Ready);
            foreach (Inv i in invokes.ToArray())
            {
                if (i.dead || !Object.Alive(i.owner))
                {
                    i.dead = true;
                    continue;
                }
                if (Time.time >= i.due)
                {
                    if (i.rate > 0f)
                    {
                        i.due += i.rate;
                    }
                    else
                    {
                        i.dead = true;
                    }
                    Runtime.Call(i.owner, i.name, null, false, out bool found);
                }
            }
            invokes.RemoveAll(i => i.dead);
        }

        internal static void FixedPass() => Pass(c => c.wait is WaitForFixedUpdate);

        internal static void EndOfFramePass() => Pass(c => c.wait is WaitForEndOfFrame);

        static void Kill(Coroutine c)
        {
            c.done = true;
            if (c.child != null)
            {
                Kill(c.child);
            }
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in all)
            {
                if (!c.done && ReferenceEquals(c.owner, owner) && match(c))
                {
                    Kill(c);
                }
            }
        }

        internal static void StopOwner(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            invokes.Add(new Inv { owner = owner, name = name, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (Inv i in invokes)
            {
                if (ReferenceEquals(i.owner, owner) && (name == null || i.name == name))
                {
                    i.dead = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name) => invokes.Exists(i => !i.dead && ReferenceEquals(i.owner, owner) && (name == null || i.name == name));

        internal static void Clear()
        {
            all.Clear();
            invokes.Clear();
        }
    }
}
