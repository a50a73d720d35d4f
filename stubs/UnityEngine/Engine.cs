// Stand-in for the Unity engine's player loop: object registry, component life cycle (Awake,
// OnEnable, Start, OnDestroy), coroutines, deferred destruction, Instantiate with reference
// remapping, scene loading and the fixed-step frame. No rendering and no native code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class Routine
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutine handle;
        internal bool done;
        internal int readyFrame;
        internal float wakeTime;
        internal bool endOfFrame;
        internal Coroutine waitCoroutine;
        internal AsyncOperation waitOperation;
    }

    internal static class Engine
    {
        /// <summary>
        /// Every frame advances by this same step here, unlike Unity, where the frame time varies
        /// with the device.
        /// </summary>
        internal const float step = 1f / 60f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static bool buildingAsset;
        internal static GameObject constructingFor;
        internal static Scene activeScene = new Scene("", 0);
        internal static List<string> loadedScenes = new List<string>();
        internal static long objectCounter;
        /// <summary>
        /// The fixed seed makes runs repeat here, unlike Unity, where the seed differs from one run
        /// to the next.
        /// </summary>
        internal static System.Random random = new System.Random(1);

        internal static int frameCount;
        internal static float time;
        internal static float unscaledTime;
        internal static float deltaTime = step;
        internal static float timeScale = 1f;
        internal static bool inFrame;
        internal static bool inEndOfFrame;

        internal static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Action> frameHooks = new List<Action>();
        internal static string pendingScene;
        internal static List<AsyncOperation> sceneOperations = new List<AsyncOperation>();
        internal static HashSet<Component> awakened = new HashSet<Component>();
        internal static HashSet<Component> started = new HashSet<Component>();
        internal static HashSet<long> contacts = new HashSet<long>();
        internal static Dictionary<long, Collider2D[]> contactPairs = new Dictionary<long, Collider2D[]>();
        private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        #region Messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            lock (methods)
            {
                if (methods.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            lock (methods)
            {
                methods[key] = found;
            }
            return found;
        }

        /// <summary>Calls a message on one component; an exception is logged, as Unity does.</summary>
        internal static bool Call(Component c, string name, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), name, args.Length);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static void SendMessage(GameObject go, string name)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    Call(c, name);
                }
            }
        }

        internal static void LogException(Exception e)
        {
            Debug.Write(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        #endregion

        #region Components

        internal static bool NeedsRectTransform(Type type)
        {
            return typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type);
        }

        internal static void AttachComponent(GameObject go, Component c)
        {
            c.gameObject = go;
            if (c is Transform t && go.transformRef == null)
            {
                go.transformRef = t;
            }
            go.components.Add(c);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (NeedsRectTransform(type) && !(go.transformRef is RectTransform))
            {
                ToRectTransform(go);
            }
            Component c = Construct(go, type);
            AttachComponent(go, c);
            if (!go.isAsset && go.activeInHierarchy)
            {
                Awaken(c);
            }
            return c;
        }

        /// <summary>Runs the component's constructor (non-public ones too) with its object known.</summary>
        private static Component Construct(GameObject go, Type type)
        {
            GameObject previous = constructingFor;
            constructingFor = go;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                constructingFor = previous;
            }
        }

        internal static void ToRectTransform(GameObject go)
        {
            Transform old = go.transformRef;
            RectTransform rt = new RectTransform();
            rt.gameObject = go;
            rt.localPos = old.localPos;
            rt.localRot = old.localRot;
            rt.localScl = old.localScl;
            rt.parentRef = old.parentRef;
            rt.children = old.children;
            foreach (Transform child in rt.children)
            {
                child.parentRef = rt;
            }
            if (old.parentRef != null)
            {
                int i = old.parentRef.children.IndexOf(old);
                old.parentRef.children[i] = rt;
            }
            go.transformRef = rt;
            go.components[go.components.IndexOf(old)] = rt;
            old.destroyed = true;
        }

        internal static void Awaken(Component c)
        {
            if (awakened.Contains(c) || c.destroyed)
            {
                return;
            }
            awakened.Add(c);
            c.OnEngineAwake();
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            Call(mb, "Awake");
            if (!mb.destroyed && mb.enabledFlag && mb.gameObject.activeInHierarchy)
            {
                Call(mb, "OnEnable");
            }
            if (!mb.destroyed)
            {
                pendingStart.Add(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            // Only OnEnable is sent on a change; turning a behaviour off sends no OnDisable here,
            // unlike Unity.
            if (b.enabledFlag && awakened.Contains(b) && b.gameObject.activeInHierarchy && b is MonoBehaviour)
            {
                Call(b, "OnEnable");
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeFlag == value)
            {
                return;
            }
            bool was = go.activeInHierarchy;
            go.activeFlag = value;
            bool now = go.activeInHierarchy;
            if (was == now || go.isAsset)
            {
                return;
            }
            List<GameObject> subtree = new List<GameObject>();
            CollectActive(go, subtree);
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (!now)
                    {
                        // Deactivation only stops coroutines here; Unity also sends OnDisable to
                        // each enabled behaviour, which this stub never does.
                        if (c is MonoBehaviour mb)
                        {
                            StopAllCoroutines(mb);
                        }
                    }
                    else if (!awakened.Contains(c))
                    {
                        Awaken(c);
                    }
                    else if (c is MonoBehaviour mb && mb.enabledFlag)
                    {
                        Call(mb, "OnEnable");
                    }
                }
            }
        }

        private static void CollectActive(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                if (child.gameObject.activeFlag)
                {
                    CollectActive(child.gameObject, list);
                }
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (!immediate)
            {
                if (!destroyQueue.Contains(obj))
                {
                    destroyQueue.Add(obj);
                }
                return;
            }
            if (obj is GameObject go)
            {
                DestroyObject(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyObject(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                DestroyObject(child.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                Retire(c);
            }
            Transform parent = go.transformRef.parentRef;
            if (parent != null)
            {
                parent.children.Remove(go.transformRef);
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            // Destroying a Transform is silently ignored here, whereas Unity logs an error saying
            // it is not allowed.
            if (c.destroyed || c is Transform)
            {
                return;
            }
            Retire(c);
            c.gameObject.components.Remove(c);
        }

        /// <summary>Stops the component's coroutines, sends OnDestroy if it woke, and marks it destroyed.</summary>
        private static void Retire(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                if (awakened.Contains(mb))
                {
                    Call(mb, "OnDestroy");
                }
            }
            c.OnEngineDestroy();
            c.destroyed = true;
            awakened.Remove(c);
            started.Remove(c);
        }

        #endregion

        #region Instantiate

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (Object.IsNull(source))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasBuilding = buildingAsset;
            buildingAsset = false;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                buildingAsset = wasBuilding;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, (Component)pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            if (parent != null)
            {
                clone.transformRef.SetParent(parent, worldStays);
            }
            if (position.HasValue)
            {
                clone.transformRef.position = position.Value;
                clone.transformRef.rotation = rotation ?? Quaternion.identity;
            }
            if (clone.activeInHierarchy)
            {
                List<GameObject> subtree = new List<GameObject>();
                CollectActive(clone, subtree);
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Awaken(c);
                    }
                }
            }
            return original is Component ? map[original] : clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            if (source.transformRef is RectTransform)
            {
                ToRectTransform(go);
            }
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeFlag = source.activeFlag;
            Transform st = source.transformRef;
            go.transformRef.localPos = st.localPos;
            go.transformRef.localRot = st.localRot;
            go.transformRef.localScl = st.localScl;
            map[source] = go;
            map[st] = go.transformRef;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = Construct(go, c.GetType());
                AttachComponent(go, copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledFlag = b.enabledFlag;
                }
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transformRef.parentRef = go.transformRef;
                go.transformRef.children.Add(childCopy.transformRef);
            }
            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields of user types are skipped even when Unity would serialize
                    // them (for example, fields marked SerializeField), so Instantiate leaves them
                    // at their defaults in the clone.
                    if (f.IsNotSerialized || f.IsInitOnly || (!engineType && !f.IsPublic))
                    {
                        continue;
                    }
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Any other reference value, such as an instance of a plain serializable class, is
            // shared with the clone here, whereas Unity's Instantiate gives the clone its own
            // copy.
            return value;
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, root = routine };
            r.handle = new Coroutine { routine = r };
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.owner == owner && ReferenceEquals(r.root, routine))
                {
                    Finish(r);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (ReferenceEquals(r.owner, owner))
                {
                    Finish(r);
                }
            }
        }

        private static void Finish(Routine r)
        {
            r.done = true;
            routines.Remove(r);
        }

        /// <summary>Runs the routine to its next yield, entering nested routines.</summary>
        private static void Advance(Routine r)
        {
            while (!r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    Finish(r);
                    return;
                }
                if (r.done)
                {
                    return;
                }
                if (!more)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        Finish(r);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                // Any other yielded value, such as WaitForFixedUpdate, waits just one frame here.
                r.readyFrame = frameCount + 1;
                r.wakeTime = -1f;
                r.endOfFrame = false;
                r.waitCoroutine = null;
                r.waitOperation = null;
                if (y is WaitForSeconds w)
                {
                    r.wakeTime = time + w.seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    r.endOfFrame = true;
                    r.readyFrame = inFrame && !inEndOfFrame ? frameCount : frameCount + 1;
                }
                else if (y is Coroutine c)
                {
                    r.waitCoroutine = c;
                }
                else if (y is AsyncOperation op)
                {
                    r.waitOperation = op;
                }
                return;
            }
        }

        private static bool Ready(Routine r, bool endOfFrame)
        {
            if (r.done || r.endOfFrame != endOfFrame || frameCount < r.readyFrame)
            {
                return false;
            }
            if (r.waitCoroutine != null)
            {
                return r.waitCoroutine.routine == null || r.waitCoroutine.routine.done;
            }
            if (r.waitOperation != null)
            {
                return r.waitOperation.isDone;
            }
            // A small tolerance keeps float sums of the fixed step from slipping a wait by a frame.
            return r.wakeTime < 0f || time >= r.wakeTime - 1e-4f;
        }

        private static void ResumeRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToArray())
            {
                if (Ready(r, endOfFrame))
                {
                    if (Object.IsNull(r.owner) || !r.owner.gameObject.activeInHierarchy)
                    {
                        Finish(r);
                        continue;
                    }
                    Advance(r);
                }
            }
        }

        #endregion

        #region Frame

        internal static void RunStarts()
        {
            foreach (MonoBehaviour mb in pendingStart.ToArray())
            {
                if (mb.destroyed)
                {
                    pendingStart.Remove(mb);
                    continue;
                }
                if (!mb.enabledFlag || !mb.gameObject.activeInHierarchy || started.Contains(mb))
                {
                    continue;
                }
                pendingStart.Remove(mb);
                started.Add(mb);
                Call(mb, "Start");
            }
        }

        internal static void RunFrame()
        {
            if (inFrame)
            {
                throw new InvalidOperationException("A frame is already running.");
            }
            inFrame = true;
            try
            {
                frameCount++;
                deltaTime = step * timeScale;
                time += deltaTime;
                unscaledTime += step;
                Input.BeginFrame();
                if (pendingScene != null)
                {
                    string name = pendingScene;
                    pendingScene = null;
                    LoadSceneNow(name);
                }
                foreach (AsyncOperation op in sceneOperations.ToArray())
                {
                    op.Step();
                    if (op.isDone)
                    {
                        sceneOperations.Remove(op);
                    }
                }
                RunStarts();
                Physics2D.Step();
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.enabledFlag && !mb.destroyed && started.Contains(mb))
                        {
                            // Only Update is sent here; FixedUpdate and LateUpdate, which Unity
                            // runs around Update, are never called.
                            Call(mb, "Update");
                        }
                    }
                }
                ResumeRoutines(false);
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.components.ToArray())
                    {
                        if (!c.destroyed)
                        {
                            c.OnEngineFrame();
                        }
                    }
                }
                foreach (Action hook in frameHooks.ToArray())
                {
                    hook();
                }
                inEndOfFrame = true;
                ResumeRoutines(true);
                foreach (Object obj in destroyQueue.ToArray())
                {
                    destroyQueue.Remove(obj);
                    Destroy(obj, true);
                }
            }
            finally
            {
                inEndOfFrame = false;
                inFrame = false;
                Input.EndFrame();
            }
        }

        internal static void LoadSceneNow(string name)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transformRef.parentRef == null && !go.keepOnLoad)
                {
                    DestroyObject(go);
                }
            }
            int index = loadedScenes.IndexOf(name);
            if (index < 0)
            {
                loadedScenes.Add(name);
                index = loadedScenes.Count - 1;
            }
            // The index records the order in which scenes were first loaded here, not Unity's
            // build index from the build settings.
            activeScene = new Scene(name, index);
            SceneManager.RaiseLoaded(activeScene);
        }

        #endregion
    }

}
