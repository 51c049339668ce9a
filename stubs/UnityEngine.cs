// Stand-in for Unity's engine core (UnityEngine), not Unity itself: the members the plug-in calls, doing
// their work plainly. Objects form a GameObject/Component/Transform tree with Unity's life cycle (Awake,
// OnEnable, OnDisable, OnDestroy, LateUpdate, coroutines); RectTransforms give 2D rects; nothing renders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Engine holds the shared lists of objects, queued destroys and running coroutines; Sync runs
    /// after any change of activity, enabling or parenting and sends Awake, OnEnable and OnDisable,
    /// while Step advances one frame by resuming coroutines, sending LateUpdate and then carrying
    /// out the queued destroys.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed, dying;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// The third argument is ignored, so the copy always keeps its local values, and the copy
        /// takes the original's name unchanged, where Unity appends "(Clone)".
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays = false) =>
            Engine.Clone(original, parent);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                obj.DestroyNow();
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            Engine.all.ToList().Where(go => includeInactive ? go.InScene : go.activeInHierarchy)
                .SelectMany(go => go.GetComponents<T>()).ToArray();
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        /// <summary>A prefab: its tree is never in the scene and never wakes.</summary>
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool active = true;

        /// <summary>
        /// With no name given the object is called "GameObject" here, while Unity's parameterless
        /// constructor names it "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            var transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.go = this;
            this.components.Add(transform);
            Engine.all.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        internal bool InScene => !dying && (transform.parent ? transform.parent.gameObject.InScene : !isAsset);
        public bool activeInHierarchy => active && InScene && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            Engine.Sync(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        /// <summary>This object, then its children depth first; below it, inactive objects only when asked.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform)
                if (includeInactive || child.gameObject.active)
                    foreach (var descendant in child.gameObject.Tree(includeInactive))
                        yield return descendant;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        /// <summary>
        /// This finds the component whatever the objects' active state, while Unity by default
        /// passes over components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
                if (t.gameObject.TryGetComponent<T>(out var component))
                    return component;
            return default;
        }

        internal override void DestroyNow()
        {
            if (dying)
                return;
            dying = true;
            foreach (Transform child in transform)
                child.gameObject.DestroyNow();
            foreach (var component in components.Skip(1).ToList())
                component.DestroyNow();
            transform.SetParent(null, false);
            destroyed = true;
            Engine.all.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (dying)
                return;
            dying = true;
            if (this is Behaviour behaviour)
            {
                behaviour.m_Enabled = false;
                Engine.Sync(behaviour);
                if (behaviour.awoken)
                    Engine.Call(behaviour, "OnDestroy");
            }
            go.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        [NonSerialized] internal bool awoken, live;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                Engine.Sync(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield now, then one step a frame while this is enabled.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever the routine yields is ignored, so a nested IEnumerator or a wait object
            // still resumes on the next frame, where Unity waits on it; no handle is returned for
            // stopping, and it starts even on an inactive object, which Unity refuses.
            var coroutine = new Engine.Coroutine { owner = this, routine = routine };
            if (Engine.Resume(coroutine))
                Engine.coroutines.Add(coroutine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        /// <summary>Places are kept as local values, whatever worldPositionStays says.</summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            Engine.Sync(gameObject);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>The origin of this transform in its parent's space.</summary>
        internal virtual Vector3 Origin => Vector3.zero;

        /// <summary>
        /// A plain Transform has no position or rotation of its own here, so only scales and
        /// RectTransform ancestors move a point, where Unity's Transform also applies localPosition
        /// and rotation.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            var local = Origin + Vector3.Scale(localScale, position);
            return parent ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var local = (parent ? parent.InverseTransformPoint(position) : position) - Origin;
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    /// <summary>Plain 2D: a rect from the anchors and offsets inside the parent's rect, no rotation.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : default;

        private Vector2 AnchorSize => Vector2.Scale(anchorMax - anchorMin, ParentRect.size);

        public Rect rect
        {
            get
            {
                var size = AnchorSize + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override Vector3 Origin =>
            ParentRect.min + Vector2.Scale(anchorMin, ParentRect.size) + Vector2.Scale(AnchorSize, pivot) + anchoredPosition;

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector2(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector2(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector2(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector2(r.xMax, r.yMin));
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float sqrMagnitude => x * x + y * y;

        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 min => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public enum KeyCode { Tab, LeftControl, RightControl }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine($"[Warning] {message}");
        public static void LogError(object message) => Console.Error.WriteLine($"[Error] {message}");
    }

    /// <summary>Answers the keys that the host holds.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key) => HG.Host.HeldKeys.Contains(key);
    }

    public class Sprite : Object { }

    public class Material : Object { }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the PNG's width and height from its header; no pixels are kept.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted: JPG data, which Unity also decodes, gives false here, and
            // nothing past the header is checked.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    /// <summary>Public fields only, no properties, as Unity's serializer; the work is Newtonsoft.Json's.</summary>
    public static class JsonUtility
    {
        private class PublicFields : DefaultContractResolver
        {
            /// <summary>
            /// Private fields marked SerializeField, which Unity's JsonUtility writes, are left out
            /// here.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new PublicFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }

    /// <summary>The life cycle behind the objects, and the frame that the host steps.</summary>
    internal static class Engine
    {
        internal class Coroutine
        {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
        }

        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls Unity's message NAME (Awake, OnEnable, ...) where the component's class declares it.</summary>
        internal static void Call(Component component, string name)
        {
            var key = (component.GetType(), name);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour) && type != typeof(Behaviour); type = type.BaseType)
                    method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Brings each behaviour of the tree in line with its object's state: Awake on the first
        /// activation, then OnEnable or OnDisable where that changed.</summary>
        internal static void Sync(GameObject go)
        {
            foreach (var component in go.components.ToList())
                Sync(component);
            foreach (Transform child in go.transform)
                Sync(child.gameObject);
        }

        internal static void Sync(Component component)
        {
            if (!(component is Behaviour behaviour) || !behaviour || !behaviour.go)
                return;
            if (!behaviour.awoken && behaviour.go.activeInHierarchy)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            var live = behaviour.awoken && behaviour.isActiveAndEnabled && !behaviour.dying;
            if (live == behaviour.live)
                return;
            behaviour.live = live;
            if (!live)
                coroutines.RemoveAll(c => c.owner == behaviour);
            Call(behaviour, live ? "OnEnable" : "OnDisable");
        }

        internal static bool Resume(Coroutine coroutine)
        {
            try
            {
                return coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        /// <summary>Copies the tree with its components; references inside the tree point at the copies.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = CopyTree(original, copies);
            foreach (var pair in copies)
                if (pair.Key is Component source && !(source is Transform))
                    CopyFields(source, (Component)pair.Value, copies);
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { active = source.active };
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            CopyFields(source.transform, copy.transform, copies);
            foreach (var component in source.components.Skip(1))
            {
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                added.go = copy;
                copy.components.Add(added);
                copies[component] = added;
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CopyTree(child.gameObject, copies).transform;
                childCopy.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy);
            }
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> copies)
        {
            // Every field not marked NonSerialized is copied, private ones included, where Unity
            // copies only serialized fields (public ones, or those marked SerializeField).
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized)
                        field.SetValue(target, CopyValue(field.GetValue(source), copies));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object obj:
                    return copies.TryGetValue(obj, out var copy) ? copy : obj;
                case Events.UnityEventBase unityEvent:
                    // Listeners added at run time are not copied.
                    return Activator.CreateInstance(unityEvent.GetType());
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), copies), i);
                    return arrayCopy;
                // Lists and other class values that are not Objects are shared with the original
                // here, where Unity gives the copy its own serialized lists and nested objects.
                default:
                    return value;
            }
        }

        /// <summary>
        /// Only LateUpdate is sent: Start and Update, which Unity sends to enabled behaviours,
        /// never run here.
        /// </summary>
        internal static void Step()
        {
            AddressableAssets.Addressables.FinishLoads();
            foreach (var coroutine in coroutines.ToList())
                if (coroutines.Contains(coroutine) && !Resume(coroutine))
                    coroutines.Remove(coroutine);
            foreach (var behaviour in all.ToList().SelectMany(go => go.GetComponents<Behaviour>()).Where(b => b.live).ToList())
                if (behaviour.live)
                    Call(behaviour, "LateUpdate");
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var obj in batch)
                    obj.DestroyNow();
            }
        }
    }
}
