// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
// and the Transform hierarchy, with real state (names, active flags, parents, components) and the
// null-equality of destroyed objects. The life-cycle messages are sent by Player (CorePlayer.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public partial class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            // A destroyed object's name still reads here; Unity throws MissingReferenceException
            // for it.
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString() => (IsNull(this) ? "null" : name) + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = IsNull(a);
            var bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Player.Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of target's hierarchy is moved here even when target is a child, and only
            // that root's own scene changes, not its children's; Unity warns for a non-root
            // object.
            if (go != null) go.transform.root.gameObject.scene = Scene.DontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        /// <summary>
        /// instantiateInWorldSpace is ignored here; Unity uses it to keep the world placement or to
        /// place the copy relative to the parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Player.Clone(original, parent);

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => Player.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();

        /// <summary>
        /// sortMode is ignored here and results keep the player's object list order; Unity sorts by
        /// instance ID when InstanceID is asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => Player.FindObjects<T>(false).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Player.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
    }

    public sealed partial class GameObject
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeFlag = true;
        public Scene scene { get; internal set; }
        /// <summary>Set on placeholders made for unset scene fields: a component asked of them is added.</summary>
        internal bool isPlaceholder;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            scene = Player.SceneForNewObjects;
            // Each object gets a RectTransform here, where Unity gives a plain Transform unless a
            // UI component needs a RectTransform.
            var t = new RectTransform();
            t.owner = this;
            this.components.Add(t);
            Player.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public int layer { get; set; }

        /// <summary>
        /// Any string is taken here; Unity throws for a tag missing from its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy => !destroyed && activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            Player.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            // DisallowMultipleComponent is not checked here; Unity refuses a second such
            // component.
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var field in require.GetType().GetFields().Where(f => f.FieldType == typeof(Type)))
                {
                    var required = (Type)field.GetValue(require);
                    if (required != null && GetComponent(required) == null) AddComponent(required);
                }
            }
            if (isPlaceholder) Player.FillPlaceholders(component, new HashSet<Type> { componentType });
            Player.Refresh(this);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            var found = components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
            if (found == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && Player.Concrete(type) != null)
            {
                found = AddComponent(Player.Concrete(type));
            }
            return found;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)components.FirstOrDefault(c => !c.destroyed && c is T);
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            Collect(this, includeInactive, results);
            return results.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            results.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return default;
        }
    }

    public partial class Component
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner?.name;
            set
            {
                if (owner != null) owner.name = value;
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (owner != null) Player.Refresh(owner);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && owner != null && owner.activeInHierarchy;
    }

    public partial class Transform : IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// worldPositionStays is ignored and nothing is moved; when it is true, Unity adjusts local
        /// position, rotation and scale to keep the world placement.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            for (var t = newParent; t != null; t = t.parentTransform)
            {
                if (t == this) throw new InvalidOperationException("A transform cannot be parented to its own child.");
            }
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                SetScene(this, newParent.gameObject.scene);
            }
            Player.Refresh(gameObject);
            // Only the moved object gets OnTransformParentChanged here; Unity also tells its
            // children, and sends OnTransformChildrenChanged to the old and new parents.
            Player.SendMessage(gameObject, "OnTransformParentChanged");
        }

        private static void SetScene(Transform t, Scene scene)
        {
            t.gameObject.scene = scene;
            foreach (var child in t.children) SetScene(child, scene);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// A root answers 0 here; Unity gives its place among its scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parentTransform)
            {
                if (t == other) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
