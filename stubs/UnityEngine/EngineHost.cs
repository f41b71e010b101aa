// Stand-in for Unity's player loop: the scene, the frame (Start, FixedUpdate, Update, coroutines, LateUpdate, destroys) and Reset for hosts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        private struct PendingInvoke
        {
            public MonoBehaviour owner;
            public string methodName;
            public double dueTime;
        }

        // Hooks run on the main thread after the frame's Start calls, before its Update calls (Loom
        // drains its queue here).
        public static event Action BeforeUpdate;

        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        private static int s_Frame;

        // One frame of the game with the given (unscaled) delta time in seconds.
        public static void RunFrame(float deltaTime)
        {
            s_Frame++;
            Time.Advance(deltaTime);
            Application.CompletePendingLoads();

            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (IsLive(mb) && !mb.m_Started)
                {
                    RunStart(mb);
                }
            }

            int steps = 0;
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7 && Time.fixedDeltaTime > 0f)
            {
                if (++steps > 20)
                {
                    Time.s_FixedTime = Time.s_Time;
                    break;
                }
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    CallOnLive("FixedUpdate");
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            if (BeforeUpdate != null)
            {
                BeforeUpdate();
            }
            CallOnLive("Update");
            RunInvokes();
            RunCoroutines(false);
            CallOnLive("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        // Destroys every object (OnDisable/OnDestroy run) and resets Time, Input, the level and PlayerPrefs.
        public static void Reset()
        {
            s_PendingDestroy.Clear();
            // An OnDestroy may create objects again (a singleton's getter); those go too.
            for (int pass = 0; pass < 10 && s_Roots.Count > 0; pass++)
            {
                foreach (GameObject root in s_Roots.ToArray())
                {
                    DestroyNow(root);
                }
                ProcessDestroys();
            }
            s_PendingDestroy.Clear();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Frame = 0;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        private static bool IsLive(MonoBehaviour mb)
        {
            return !mb.m_IsDestroyed && mb.m_Enabled && mb.m_Awoken && mb.m_GameObject.m_InScene
                && mb.m_GameObject.activeInHierarchy;
        }

        private static void RunStart(MonoBehaviour mb)
        {
            mb.m_Started = true;
            IEnumerator routine = Messages.Call(mb, "Start") as IEnumerator;
            if (routine != null && IsLive(mb))
            {
                StartCoroutine(mb, routine);
            }
        }

        private static void CallOnLive(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!IsLive(mb))
                {
                    continue;
                }
                if (!mb.m_Started)
                {
                    RunStart(mb);
                    if (!IsLive(mb))
                    {
                        continue;
                    }
                }
                Messages.Call(mb, message);
            }
        }

        // ---- scene ----

        internal static void AddRoot(GameObject gob)
        {
            if (!s_Roots.Contains(gob))
            {
                s_Roots.Add(gob);
            }
        }

        internal static void RemoveRoot(GameObject gob)
        {
            s_Roots.Remove(gob);
        }

        internal static void Register(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                s_Behaviours.Add(mb);
            }
        }

        // Components of the type on active scene objects.
        internal static IEnumerable<Component> SceneComponents(Type type)
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                foreach (Component c in ComponentsUnder(root.transform, type))
                {
                    yield return c;
                }
            }
        }

        private static IEnumerable<Component> ComponentsUnder(Transform t, Type type)
        {
            GameObject gob = t.m_GameObject;
            if (gob.m_IsDestroyed || !gob.m_ActiveSelf)
            {
                yield break;
            }
            foreach (Component c in gob.m_Components.ToArray())
            {
                if (type.IsInstanceOfType(c) && !c.m_IsDestroyed)
                {
                    yield return c;
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                foreach (Component c in ComponentsUnder(child, type))
                {
                    yield return c;
                }
            }
        }

        // Roots of the scene that are not kept by DontDestroyOnLoad.
        internal static void DestroySceneObjects()
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.m_DontDestroyOnLoad)
                {
                    DestroyNow(root);
                }
            }
        }

        // ---- activation ----

        // Awake once, then OnEnable when enabled.
        internal static void Activate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_IsDestroyed)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_IsDestroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        private static void Deactivate(Component c, bool stopCoroutines)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            if (stopCoroutines)
            {
                StopCoroutines(mb);
            }
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject gob = b.m_GameObject;
            if (gob == null || !gob.m_InScene || b.m_IsDestroyed || !gob.activeInHierarchy)
            {
                return;
            }
            if (b.m_Enabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b, false);
            }
        }

        // The object became active or inactive in the hierarchy: OnEnable/OnDisable down the tree.
        internal static void HierarchyActiveChanged(GameObject gob, bool active)
        {
            if (!gob.m_InScene)
            {
                return;
            }
            if (active)
            {
                ActivateTree(gob.m_Transform);
            }
            else
            {
                DeactivateTree(gob.m_Transform);
            }
        }

        internal static void ActivateTree(Transform t)
        {
            GameObject gob = t.m_GameObject;
            foreach (Component c in gob.m_Components.ToArray())
            {
                if (!gob.activeInHierarchy)
                {
                    return;
                }
                Activate(c);
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    ActivateTree(child);
                }
            }
        }

        private static void DeactivateTree(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                Deactivate(c, true);
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    DeactivateTree(child);
                }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            GameObject gob = obj as GameObject;
            if (gob != null)
            {
                if (gob.m_InScene && gob.activeInHierarchy)
                {
                    DeactivateTree(gob.m_Transform);
                }
                CallOnDestroyTree(gob.m_Transform);
                Transform parent = gob.m_Transform.m_Parent;
                if (parent != null)
                {
                    parent.m_Children.Remove(gob.m_Transform);
                    gob.m_Transform.m_Parent = null;
                }
                else
                {
                    RemoveRoot(gob);
                }
                MarkDestroyedTree(gob.m_Transform);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Deactivate(mb, true);
                    if (mb.m_Awoken)
                    {
                        Messages.Call(mb, "OnDestroy");
                    }
                    s_Behaviours.Remove(mb);
                }
                c.m_GameObject.m_Components.Remove(c);
                c.m_IsDestroyed = true;
                return;
            }
            obj.m_IsDestroyed = true;
        }

        private static void CallOnDestroyTree(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_Awoken && !mb.m_IsDestroyed)
                {
                    StopCoroutines(mb);
                    Messages.Call(mb, "OnDestroy");
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                CallOnDestroyTree(child);
            }
        }

        private static void MarkDestroyedTree(Transform t)
        {
            GameObject gob = t.m_GameObject;
            foreach (Component c in gob.m_Components)
            {
                c.m_IsDestroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    s_Behaviours.Remove(mb);
                }
            }
            gob.m_IsDestroyed = true;
            foreach (Transform child in t.m_Children)
            {
                MarkDestroyedTree(child);
            }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (owner.m_IsDestroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(co.m_Owner, owner))
                {
                    co.m_Done = true;
                    co.m_Stopped = true;
                    s_Coroutines.Remove(co);
                }
            }
        }

        // Runs the routine to its next yield and records what it waits for.
        private static void Step(Coroutine co)
        {
            co.m_LastStepFrame = s_Frame;
            co.m_WaitingOn = null;
            co.m_Operation = null;
            bool more;
            try
            {
                more = co.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (co.m_Stopped)
            {
                return;
            }
            if (!more)
            {
                Finish(co);
                return;
            }
            object current = co.m_Routine.Current;
            co.m_Wait = Coroutine.Wait.NextFrame;
            if (current is WaitForSeconds)
            {
                co.m_Wait = Coroutine.Wait.Seconds;
                co.m_ResumeAt = Time.s_Time + ((WaitForSeconds)current).m_Seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                co.m_Wait = Coroutine.Wait.EndOfFrame;
            }
            else if (current is AsyncOperation)
            {
                co.m_Wait = Coroutine.Wait.Operation;
                co.m_Operation = (AsyncOperation)current;
            }
            else if (current is Coroutine || current is IEnumerator)
            {
                Coroutine nested = current as Coroutine;
                if (nested == null)
                {
                    nested = StartCoroutine(co.m_Owner, (IEnumerator)current);
                }
                if (nested != null && !nested.m_Done)
                {
                    co.m_Wait = Coroutine.Wait.Nested;
                    co.m_WaitingOn = nested;
                }
            }
        }

        // A finished coroutine resumes the coroutines that yielded it.
        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            foreach (Coroutine waiter in s_Coroutines.ToArray())
            {
                if (waiter.m_WaitingOn == co && !waiter.m_Done && OwnerRuns(waiter))
                {
                    Step(waiter);
                }
            }
        }

        private static bool OwnerRuns(Coroutine co)
        {
            MonoBehaviour owner = co.m_Owner;
            return !owner.m_IsDestroyed && owner.m_GameObject.m_InScene && owner.m_GameObject.activeInHierarchy;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (!OwnerRuns(co))
                {
                    co.m_Done = true;
                    co.m_Stopped = true;
                    s_Coroutines.Remove(co);
                    continue;
                }
                bool resume;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.EndOfFrame:
                        resume = endOfFrame;
                        break;
                    case Coroutine.Wait.NextFrame:
                        resume = !endOfFrame && co.m_LastStepFrame < s_Frame;
                        break;
                    case Coroutine.Wait.Seconds:
                        resume = !endOfFrame && co.m_LastStepFrame < s_Frame && Time.s_Time >= co.m_ResumeAt;
                        break;
                    case Coroutine.Wait.Operation:
                        resume = !endOfFrame && co.m_Operation.isDone;
                        break;
                    default:
                        resume = false;
                        break;
                }
                if (resume)
                {
                    Step(co);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
        {
            PendingInvoke invoke;
            invoke.owner = owner;
            invoke.methodName = methodName;
            invoke.dueTime = Time.s_Time + time;
            s_Invokes.Add(invoke);
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_Invokes.ToArray())
            {
                if (Time.s_Time < invoke.dueTime)
                {
                    continue;
                }
                s_Invokes.Remove(invoke);
                if (!invoke.owner.m_IsDestroyed && invoke.owner.m_GameObject.activeInHierarchy)
                {
                    Messages.Send(invoke.owner, invoke.methodName, null);
                }
            }
        }
    }
}
