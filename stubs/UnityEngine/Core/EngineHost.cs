// Stand-in only: the host's control of the engine (the player loop), and the lifecycle and coroutine bookkeeping behind it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>> invokes = new List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>>();
        static readonly List<KeyValuePair<float, Object>> destroyQueue = new List<KeyValuePair<float, Object>>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static bool inEndOfFrame;

        static partial void OnFrameStart();
        static partial void OnReset();

        // Runs one frame in Unity's order.
        public static void Step()
        {
            Time.Advance();
            RunPosted();
            OnFrameStart();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled || mb.destroyed) continue;
                mb.started = true;
                IEnumerator routine = Messages.Call(mb, "Start") as IEnumerator;
                if (routine != null && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
            }
            CallOnStarted("Update");
            ResumeCoroutines(false);
            RunInvokes();
            CallOnStarted("LateUpdate");
            inEndOfFrame = true;
            ResumeCoroutines(true);
            inEndOfFrame = false;
            RunDestroyQueue();
            sceneObjects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            coroutines.RemoveAll(c => c.finished);
        }

        // Steps until that much game time has passed.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        // Thread-safe: runs the action on the main thread at the start of the next frame.
        public static void Post(Action action)
        {
            lock (posted) posted.Enqueue(action);
        }

        // Sends OnApplicationPause(paused) to every active object, as the phone does when the app goes to the background and back.
        public static void ApplicationPause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
        }

        // For tests: destroys every object, clears the queues and sets the time back to 0.
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            lock (posted) posted.Clear();
            Resources.ClearCache();
            Application.ClearRecords();
            Time.Reset();
            OnReset();
        }

        internal static bool TryLoadScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build)) return false;
            build();
            return true;
        }

        internal static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, value);
        }

        static void RunPosted()
        {
            int count;
            lock (posted) count = posted.Count;
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (posted) action = posted.Dequeue();
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void CallOnStarted(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Messages.Call(mb, message);
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed) yield return go;
        }

        internal static void RegisterObject(GameObject go)
        {
            sceneObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
        }

        // Puts a tree built outside the scene (a clone) into the scene, then runs its lifecycle.
        internal static void AddToScene(GameObject root)
        {
            foreach (GameObject go in Tree(root))
            {
                go.inScene = true;
                RegisterObject(go);
                foreach (Component c in go.components) RegisterComponent(c);
            }
            Refresh(root);
        }

        internal static List<GameObject> Tree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddTree(root, list);
            return list;
        }

        static void AddTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children) AddTree(child.gameObject, list);
        }

        // Brings the messages of a tree in line with its state: Awake and OnEnable for what became
        // active, OnDisable (and the end of its coroutines) for what became inactive.
        internal static void Refresh(GameObject go)
        {
            if (!go.inScene || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || mb.destroying) continue;
                if (go.activeInHierarchy)
                {
                    if (!mb.awoken)
                    {
                        mb.awoken = true;
                        Messages.Call(mb, "Awake");
                    }
                    if (mb.enabled && !mb.enableSent && go.activeInHierarchy && !mb.destroyed)
                    {
                        mb.enableSent = true;
                        Messages.Call(mb, "OnEnable");
                    }
                    else if (!mb.enabled && mb.enableSent)
                    {
                        mb.enableSent = false;
                        Messages.Call(mb, "OnDisable");
                    }
                }
                else
                {
                    if (mb.enableSent)
                    {
                        mb.enableSent = false;
                        Messages.Call(mb, "OnDisable");
                    }
                    StopCoroutines(mb, r => true);
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        static void RunDestroyQueue()
        {
            foreach (KeyValuePair<float, Object> entry in destroyQueue.ToArray())
            {
                if (!Due(entry.Key)) continue;
                destroyQueue.Remove(entry);
                if (entry.Value) DestroyNow(entry.Value);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroying || obj.destroyed) return;
            obj.destroying = true;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                List<GameObject> tree = Tree(go);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) BeforeDestroy(c);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray()) Destroyed(c);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                go.transform.Detach();
            }
            else if (component is Transform)
            {
                obj.destroying = false;
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            }
            else if (component != null)
            {
                BeforeDestroy(component);
                Destroyed(component);
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                // Any other object, such as a ScriptableObject, is only marked destroyed here,
                // with no OnDisable or OnDestroy, which Unity does send to a ScriptableObject.
                obj.destroyed = true;
            }
        }

        static void BeforeDestroy(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            c.destroying = true;
            if (mb.enableSent)
            {
                mb.enableSent = false;
                Messages.Call(mb, "OnDisable");
            }
            StopCoroutines(mb, r => true);
            invokes.RemoveAll(i => i.Value.Key == mb);
        }

        static void Destroyed(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.awoken) Messages.Call(mb, "OnDestroy");
        }

        internal static void StartCoroutine(Coroutine c)
        {
            coroutines.Add(c);
            Advance(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner && match(c)) c.Stop();
        }

        // Runs a coroutine to its next yield and notes what it waits for.
        static void Advance(Coroutine c)
        {
            if (c.finished) return;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
            {
                c.Stop();
                return;
            }
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c.finished)
            {
                c.Stop();
                // Whoever waits for this coroutine goes on at once, as in Unity.
                foreach (Coroutine waiting in coroutines.ToArray())
                    if (waiting.waitFor == c && !waiting.finished) Advance(waiting);
                return;
            }
            object current = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.yieldAtEndOfFrame = inEndOfFrame;
            WaitForSeconds wait = current as WaitForSeconds;
            if (wait != null) c.resumeTime = Time.time + wait.seconds;
            IEnumerator nested = current as IEnumerator;
            if (nested != null && !(current is CustomYieldInstruction))
                current = c.owner.StartCoroutine(nested);
            c.waitFor = current;
        }

        static bool IsReady(Coroutine c, bool endOfFrame)
        {
            object w = c.waitFor;
            if (w is WaitForEndOfFrame)
                return endOfFrame && (c.yieldFrame < Time.frameCount || !c.yieldAtEndOfFrame);
            if (endOfFrame || c.yieldFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Due(c.resumeTime);
            if (w is Coroutine) return ((Coroutine)w).finished;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return true;
        }

        // Game time is a whole number of frames; the margin keeps float sums such as 0.05 + 0.1 on their frame.
        static bool Due(float time)
        {
            return Time.time + 1e-4f >= time;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.finished && IsReady(c, endOfFrame)) Advance(c);
        }

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float delay)
        {
            invokes.Add(new KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>(Time.time + delay, new KeyValuePair<MonoBehaviour, string>(mb, methodName)));
        }

        static void RunInvokes()
        {
            foreach (KeyValuePair<float, KeyValuePair<MonoBehaviour, string>> entry in invokes.ToArray())
            {
                if (!Due(entry.Key)) continue;
                invokes.Remove(entry);
                MonoBehaviour mb = entry.Value.Key;
                if (!mb.destroyed) Messages.Call(mb, entry.Value.Value);
            }
        }
    }
}
