// Stand-in for the Unity player loop: MonoBehaviour messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy, application events), coroutines, Time, the main-thread
// SynchronizationContext, [RuntimeInitializeOnLoadMethod], scenes registered by the host with
// their root types, placeholders for unset scene fields, Instantiate, Destroy, Application,
// Resources.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        internal bool awoken;
        internal bool enabledCalled;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines() => Player.StopCoroutines(this);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// A plain class here, matched by its type in Coroutine.Step; in Unity it derives from
    /// CustomYieldInstruction.
    /// </summary>
    public class WaitForSecondsRealtime
    {
        private readonly double until;

        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartupAsDouble + time;

        public bool keepWaiting => Time.realtimeSinceStartupAsDouble < until;
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal double resumeAt;
        internal int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop() => done = true;

        /// <summary>Runs the routine until its next yield that must wait; false once it is over.</summary>
        internal bool Step()
        {
            while (!done)
            {
                switch (waitingOn)
                {
                    case WaitForSeconds _ when Time.timeAsDouble < resumeAt:
                    case WaitForSecondsRealtime realtime when realtime.keepWaiting:
                    case Coroutine inner when !inner.done:
                    case AsyncOperation operation when !operation.isDone:
                        return true;
                    case null when Time.frameCount < resumeFrame:
                        return true;
                }
                waitingOn = null;
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    break;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // Every other yielded value waits just one frame here, whatever its type, while
                // Unity gives its other yield instructions, such as WaitForEndOfFrame or one with
                // keepWaiting, their own waits.
                waitingOn = current;
                if (current is WaitForSeconds seconds) resumeAt = Time.timeAsDouble + seconds.seconds;
                resumeFrame = Time.frameCount + 1;
                return true;
            }
            return false;
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad)
        {
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;

        public RuntimeInitializeLoadType loadType { get; }
    }

    public static class Time
    {
        public static double timeAsDouble { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static double unscaledTimeAsDouble { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 1 and read-only here; Unity lets timeScale be set to slow, speed up or pause
        /// scaled time.
        /// </summary>
        public static float timeScale => 1f;
        public static int frameCount { get; internal set; }
        public static double realtimeSinceStartupAsDouble => Player.Clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        private static string dataFolder;

        /// <summary>The folder that stands for the player's data: GAME_DATA_DIR, or a folder under the user's home.</summary>
        public static string DataFolder
        {
            get
            {
                if (dataFolder == null)
                {
                    var folder = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    if (string.IsNullOrEmpty(folder))
                    {
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".classijeu");
                    }
                    dataFolder = Path.GetFullPath(folder);
                }
                return dataFolder;
            }
        }

        private static string Folder(string name)
        {
            var path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath => Folder("persistent");
        public static string temporaryCachePath => Folder("cache");
        public static string dataPath => Folder("data");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Fixed here whatever the machine; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.OSXPlayer;
        public static bool isPlaying => true;
        /// <summary>
        /// Settable here; Unity's version is read-only, taken from the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        public static string productName => "Classijeu";
        /// <summary>
        /// Only stored: Player.Run paces frames by its own argument, while Unity uses this value to
        /// cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action quitting;

        /// <summary>
        /// Only logged here; Unity hands the address to the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>Asks to quit: each wantsToQuit handler may cancel, as when the window is closed.</summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler()) return;
                }
            }
            Player.quitRequested = true;
        }

        internal static void RaiseFocusChanged(bool focus) => focusChanged?.Invoke(focus);

        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static class Resources
    {
        /// <summary>No art ships with this build: every load answers a blank placeholder asset.</summary>
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            // Unity returns null when nothing of the type lies at the path.
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }

    /// <summary>The player loop; the host registers the scenes, starts it and runs its frames.</summary>
    public static class Player
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, double at)> PendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>();
        private static readonly List<(string name, AsyncOperation operation)> PendingLoads = new List<(string, AsyncOperation)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<Component> SceneRoots = new List<Component>();
        private static MainThreadContext context;
        private static int suspended;
        private static int sceneCount;
        private static bool firstSceneLoaded;
        internal static volatile bool quitRequested;
        internal static Scene SceneForNewObjects;
        internal static Scene ActiveScene;

        public static bool HasQuit { get; private set; }

        public static Thread MainThread { get; private set; }

        /// <summary>Declares what a scene holds: one root object per type, named after it.</summary>
        public static void RegisterScene(string sceneName, params Type[] rootTypes) => Scenes[sceneName] = rootTypes;

        /// <summary>Takes the calling thread as the main thread and loads the boot scene.</summary>
        public static void Start(string bootScene)
        {
            MainThread = Thread.CurrentThread;
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            ActivateScene(bootScene);
        }

        /// <summary>Runs frames at about the given rate until the application quits.</summary>
        public static void Run(int framesPerSecond = 60)
        {
            var frameTime = TimeSpan.FromSeconds(1.0 / framesPerSecond);
            while (!HasQuit)
            {
                var begin = Clock.Elapsed;
                Frame();
                var left = frameTime - (Clock.Elapsed - begin);
                if (left > TimeSpan.Zero) context.WaitForWork(left);
            }
        }

        /// <summary>Queues an action to run on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) => context.Post(_ => action(), null);

        /// <summary>Ends the loop at the end of the frame without asking, as when the process is stopped.</summary>
        public static void Exit() => quitRequested = true;

        /// <summary>Raises the window's focus change, as the OS would.</summary>
        public static void SetFocus(bool focus)
        {
            Application.RaiseFocusChanged(focus);
            Broadcast("OnApplicationFocus", focus);
        }

        /// <summary>One frame: posted work, Start, Update, coroutines, LateUpdate, end of frame, destroys, scene loads.</summary>
        public static void Frame()
        {
            if (HasQuit) return;
            var now = Clock.Elapsed.TotalSeconds;
            Time.unscaledDeltaTime = Time.frameCount == 0 ? 0f : (float)Math.Min(now - Time.unscaledTimeAsDouble, 0.3333);
            Time.unscaledTimeAsDouble = now;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.timeAsDouble += Time.deltaTime;
            Time.frameCount++;
            context.Drain();
            foreach (var behaviour in Behaviours().ToList())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    if (Send(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
                }
            }
            SendToEnabled("Update");
            StepCoroutines();
            SendToEnabled("LateUpdate");
            // Unity resumes yield-null and WaitForSeconds coroutines once, after Update and before
            // LateUpdate; this second pass also lets coroutines whose wait ended during LateUpdate
            // resume in the same frame.
            StepCoroutines();
            foreach (var pending in PendingDestroys.Where(p => p.at <= Time.timeAsDouble).ToList())
            {
                PendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
            foreach (var load in PendingLoads.ToList())
            {
                load.operation.progress = 0.9f;
                if (!load.operation.allowSceneActivation) continue;
                PendingLoads.Remove(load);
                ActivateScene(load.name);
                load.operation.Complete();
            }
            Input.EndFrame();
            if (quitRequested) Quit();
        }

        private static void Quit()
        {
            Broadcast("OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var go in Objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(go);
            HasQuit = true;
            context.Wake();
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static IEnumerable<GameObject> LiveObjects() => Objects.Where(o => !o.destroyed).ToList();

        internal static IEnumerable<T> FindObjects<T>(bool includeInactive) where T : Object
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T found) yield return found;
                foreach (var component in go.components.OfType<T>().ToList()) yield return component;
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
            => Objects.SelectMany(o => o.components).OfType<MonoBehaviour>();

        private static void SendToEnabled(string message)
        {
            foreach (var behaviour in Behaviours().ToList())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled && !behaviour.destroyed) Send(behaviour, message);
            }
        }

        private static void Broadcast(string message, params object[] args)
        {
            foreach (var behaviour in Behaviours().ToList())
            {
                if (behaviour.awoken && !behaviour.destroyed) Send(behaviour, message, args);
            }
        }

        internal static void SendMessage(GameObject go, string message)
        {
            if (suspended > 0) return;
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.awoken) Send(behaviour, message);
            }
        }

        private static object Send(MonoBehaviour target, string message, params object[] args)
        {
            var type = target.GetType();
            MethodInfo method;
            lock (Methods)
            {
                if (!Methods.TryGetValue((type, message), out method))
                {
                    for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length && !m.IsGenericMethod);
                    }
                    Methods[(type, message)] = method;
                }
            }
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Brings the messages of a subtree up to date with its active and enabled flags.</summary>
        internal static void Refresh(GameObject go)
        {
            if (suspended > 0 || go.destroyed) return;
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.destroyed) continue;
                if (go.activeInHierarchy && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                var shouldBeEnabled = go.activeInHierarchy && behaviour.enabled && !behaviour.destroyed;
                if (shouldBeEnabled && !behaviour.enabledCalled)
                {
                    behaviour.enabledCalled = true;
                    Send(behaviour, "OnEnable");
                }
                else if (!shouldBeEnabled && behaviour.enabledCalled)
                {
                    behaviour.enabledCalled = false;
                    Send(behaviour, "OnDisable");
                }
                if (!go.activeInHierarchy) StopCoroutines(behaviour);
            }
            foreach (var child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.resumeFrame = Time.frameCount;
            if (!coroutine.Step()) Coroutines.Remove(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => c.owner == (object)owner))
            {
                coroutine.Stop();
            }
        }

        private static void StepCoroutines()
        {
            foreach (var coroutine in Coroutines.ToList())
            {
                if (coroutine.done || coroutine.owner.destroyed || !coroutine.Step()) Coroutines.Remove(coroutine);
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target is null) return;
            PendingDestroys.Add((target, Time.timeAsDouble + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed) return;
            switch (target)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                    foreach (var component in go.components.Skip(1).ToList()) DestroyComponent(component);
                    go.transform.parentTransform?.children.Remove(go.transform);
                    go.transform.destroyed = true;
                    go.destroyed = true;
                    Objects.Remove(go);
                    break;
                // Destroying a Transform destroys its whole object here; Unity refuses and logs an
                // error asking to destroy the game object instead.
                case Transform _:
                    DestroyNow(((Component)target).gameObject);
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject.components.Remove(component);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.enabledCalled)
                {
                    behaviour.enabledCalled = false;
                    Send(behaviour, "OnDisable");
                }
                StopCoroutines(behaviour);
                if (behaviour.awoken) Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        internal static string SceneName(int buildIndex) => Scenes.Keys.ElementAt(buildIndex);

        internal static void LoadScene(string sceneName, AsyncOperation operation)
        {
            // For a scene it cannot load, Unity logs an error and returns null rather than
            // throwing.
            if (!Scenes.ContainsKey(sceneName)) throw new ArgumentException($"Scene '{sceneName}' is not registered by the host.");
            PendingLoads.Add((sceneName, operation));
        }

        private static void ActivateScene(string sceneName)
        {
            if (!Scenes.TryGetValue(sceneName, out var rootTypes)) throw new ArgumentException($"Scene '{sceneName}' is not registered by the host.");
            var previous = ActiveScene;
            foreach (var go in Objects.Where(o => o.transform.parent == null && o.scene == previous && previous.IsValid()).ToList())
            {
                DestroyNow(go);
            }
            var scene = new Scene(++sceneCount);
            SceneForNewObjects = scene;
            ActiveScene = scene;
            suspended++;
            var roots = rootTypes.Select(type => new GameObject(type.Name).AddComponent(type)).ToList();
            SceneRoots = roots;
            foreach (var root in roots) FillPlaceholders(root, new HashSet<Type>(rootTypes));
            suspended--;
            foreach (var root in roots) Refresh(root.gameObject);
            SceneManager.RaiseLoaded(previous, scene);
            if (!firstSceneLoaded)
            {
                firstSceneLoaded = true;
                RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            }
        }

        /// <summary>
        /// Stands in for the scene data: each unset public or [SerializeField] field of a GameObject or
        /// component type gets a new child object named after the field (a field of a root's type points at
        /// that root, a GameObject field named like the component's own object at that object); other assets
        /// get a blank one; lists and arrays are left empty.
        /// </summary>
        internal static void FillPlaceholders(Component component, HashSet<Type> path)
        {
            suspended++;
            try
            {
                if (component is UI.Button || component is UI.Toggle)
                {
                    // Unity's Button and Toggle come with their label child.
                    var label = new GameObject(component is UI.Toggle ? "Label" : "Text (TMP)");
                    label.transform.SetParent(component.transform, false);
                    label.AddComponent<TMPro.TextMeshProUGUI>();
                }
                var fields = SerializedFields(component.GetType()).OrderBy(f => f.FieldType == typeof(GameObject) ? 0 : 1).ToList();
                foreach (var field in fields)
                {
                    if (field.GetValue(component) != null) continue;
                    var type = field.FieldType;
                    object value = null;
                    if (type == typeof(GameObject))
                    {
                        // A field named like the object that holds the component stands for that object itself.
                        value = string.Equals(field.Name, component.name, StringComparison.OrdinalIgnoreCase)
                            ? component.gameObject
                            : Placeholder(field.Name, component.transform).gameObject;
                    }
                    else if (typeof(Component).IsAssignableFrom(type))
                    {
                        value = SceneRoots.FirstOrDefault(r => !r.destroyed && type.IsInstanceOfType(r));
                        var concrete = Concrete(type);
                        if (value == null && typeof(Transform).IsAssignableFrom(type))
                        {
                            value = Placeholder(field.Name, component.transform);
                        }
                        else if (value == null && concrete != null && path.Any(type.IsAssignableFrom))
                        {
                            // A type already being filled higher up (a tile's own BaseTile): the field points at that holder.
                            for (var t = component.transform; t != null && value == null; t = t.parent)
                            {
                                value = t.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
                            }
                        }
                        else if (value == null && concrete != null)
                        {
                            // By the scenes' naming, the object of field X sits in the object of field XLayout.
                            var layout = fields.FirstOrDefault(f => f.Name == field.Name + "Layout" && f.FieldType == typeof(GameObject))?.GetValue(component) as GameObject;
                            var holder = Placeholder(field.Name, layout != null ? layout.transform : component.transform);
                            var added = (Component)Activator.CreateInstance(concrete, true);
                            added.owner = holder.gameObject;
                            holder.gameObject.components.Add(added);
                            path.Add(concrete);
                            FillPlaceholders(added, path);
                            path.Remove(concrete);
                            value = added;
                        }
                    }
                    else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var asset = (Object)Activator.CreateInstance(type);
                        asset.name = field.Name;
                        value = asset;
                    }
                    else if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
                    {
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    }
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                             && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
                    {
                        value = Activator.CreateInstance(type);
                    }
                    if (value != null) field.SetValue(component, value);
                }
            }
            finally
            {
                suspended--;
            }
        }

        private static readonly Dictionary<Type, Type> ConcreteTypes = new Dictionary<Type, Type>();

        /// <summary>The type itself, or for an abstract one (TMP_Text, Graphic, LayoutGroup ...) its first concrete subclass.</summary>
        internal static Type Concrete(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            lock (ConcreteTypes)
            {
                if (!ConcreteTypes.TryGetValue(type, out var concrete))
                {
                    concrete = type.Assembly.GetTypes()
                        .Where(t => !t.IsAbstract && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                        .OrderBy(t => t.Namespace == type.Namespace ? 0 : 1).ThenBy(t => t.Name).FirstOrDefault();
                    ConcreteTypes[type] = concrete;
                }
                return concrete;
            }
        }

        private static Transform Placeholder(string name, Transform parent)
        {
            var go = new GameObject(name) { isPlaceholder = true };
            go.transform.SetParent(parent, false);
            // It spans the screen, as the scenes' panels and layouts stretched across their canvas do.
            ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            return go.transform;
        }

        /// <summary>The fields the Inspector would show: public or [SerializeField], of the project's own types.</summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && IsProjectType(t); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (field.IsPublic || field.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField")) yield return field;
                }
            }
        }

        private static bool IsProjectType(Type type) => type.Assembly != typeof(Object).Assembly && type.Assembly.GetName().Name != "Plugins";

        private static readonly HashSet<string> EngineFields = new HashSet<string>
        {
            "instanceId", "objectName", "destroyed", "owner", "awoken", "enabledCalled", "started", "parentTransform", "children"
        };

        /// <summary>Instantiate: copies the object and its children, their components with their field values.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            suspended++;
            GameObject clone;
            try
            {
                clone = CloneTree(sourceObject, map);
                clone.name = sourceObject.name + "(Clone)";
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, !IsProjectType(pair.Key.GetType()));
                }
                clone.transform.SetParent(parent, false);
            }
            finally
            {
                suspended--;
            }
            Refresh(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { isPlaceholder = source.isPlaceholder, layer = source.layer, tag = source.tag };
            if (!source.activeSelf) clone.SetActive(false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.owner = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, bool allFields)
        {
            for (var t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (EngineFields.Contains(field.Name) && field.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    if (!allFields && IsProjectType(t) && !field.IsPublic && !field.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField")) continue;
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case UnityEventBase e:
                    // The copy gets a new, empty event, so no listener carries over; Unity's
                    // Instantiate keeps the persistent listeners set in the Inspector, as they are
                    // serialized data.
                    return Activator.CreateInstance(e.GetType());
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                default:
                    // Other references, instances of serializable classes included, are shared
                    // with the original here; Unity's Instantiate gives the copy its own instances
                    // of serialized class fields.
                    return value;
            }
        }

        private static void RunInitializers(RuntimeInitializeLoadType loadType)
        {
            var engine = typeof(Object).Assembly.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine));
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute == null || attribute.loadType != loadType) continue;
                    try
                    {
                        method.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }

        /// <summary>The main thread's context: work posted from any thread runs between two frames.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> queue =
                new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();
            private readonly SemaphoreSlim signal = new SemaphoreSlim(0);

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state, null));
                signal.Release();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                queue.Enqueue((d, state, done));
                signal.Release();
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void WaitForWork(TimeSpan timeout) => signal.Wait(timeout);

            internal void Wake() => signal.Release();

            internal void Drain()
            {
                for (var count = queue.Count; count > 0 && queue.TryDequeue(out var work); count--)
                {
                    try
                    {
                        work.callback(work.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    finally
                    {
                        work.done?.Set();
                    }
                }
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    /// <summary>
    /// Only the handle is kept here; Unity's Scene also answers name, buildIndex, path, isLoaded
    /// and its root objects.
    /// </summary>
    public readonly struct Scene : IEquatable<Scene>
    {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene(-1);

        internal Scene(int handle) => this.handle = handle;

        public int handle { get; }
        public bool IsValid() => handle != 0;

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>The build index is the order in which the host registered the scenes.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(Player.SceneName(sceneBuildIndex));

        /// <summary>
        /// mode is ignored here: every load replaces the active scene and sceneLoaded always
        /// reports Single, while Unity keeps the scenes already loaded for Additive.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Player.LoadScene(sceneName, operation);
            return operation;
        }

        internal static void RaiseLoaded(Scene previous, Scene scene)
        {
            activeSceneChanged?.Invoke(previous, scene);
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Device
{
    /// <summary>Stand-in for UnityEngine.Device.Application: forwards to UnityEngine.Application.</summary>
    public static class Application
    {
        public static string version => UnityEngine.Application.version;
        public static void Quit() => UnityEngine.Application.Quit();
        public static void OpenURL(string url) => UnityEngine.Application.OpenURL(url);
    }
}
