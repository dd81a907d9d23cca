// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI), which runs only inside the game.
// It holds what the plug-in and its host call: GameObjects with components and a hierarchy, Awake on AddComponent,
// Destroy, layers, a raycast against sphere colliders and a frame that runs Update. UI components only hold what is
// set on them; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        private bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>
        /// Destruction takes effect at once here, whereas Unity destroys at the end of the frame.
        /// Also, a destroyed component is only flagged in this stub and stays attached, where Unity
        /// removes it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, true);
                gameObject.MarkDestroyed();
            }
            else if (!ReferenceEquals(obj, null)) obj.destroyed = true;
        }

        internal void MarkDestroyedSelf() => destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, so UI code finds one wherever it asks.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        /// <summary>
        /// Unlike Unity, this stub sends no OnEnable or OnDisable when activation changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component
        {
            if (transform is T existing) return existing;
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            // Awake is sent even when the object is inactive, whereas Unity delays it until the
            // object becomes active.
            Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal void MarkDestroyed()
        {
            MarkDestroyedSelf();
            all.Remove(this);
            components.ForEach(c => c.MarkDestroyedSelf());
            foreach (Transform child in transform) child.gameObject.MarkDestroyed();
        }

        internal IEnumerable<Component> Components => components;

        // Calls a Unity message such as Awake or Update, private or inherited, as the engine does.
        internal static void Send(Component component, string message)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                    return;
                }
            }
        }

        // The host's game loop: one frame runs Update on every live behaviour of an active object.
        public static void RunFrame()
        {
            foreach (GameObject gameObject in all.ToList().Where(g => g.activeInHierarchy))
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (behaviour != null) Send(behaviour, "Update");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        // World position and facing; a parent does not move its children.
        public Vector3 position;
        public Vector3 forward = new Vector3(0f, 0f, 1f);
        public int childCount => children.Count;

        /// <summary>
        /// worldPositionStays is ignored, since positions here are never relative to a parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched by exact name, whereas Unity's Find also accepts a path
        /// separated by /.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        // A copy, so children may be destroyed while they are enumerated.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => this * (1f / magnitude);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Sprite : Object { }

    public class Font : Object { }

    public class Camera : MonoBehaviour { }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        // The nearest sphere collider of an active object on the mask that the ray enters within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (GameObject gameObject in GameObject.all.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0))
            {
                foreach (SphereCollider sphere in gameObject.Components.OfType<SphereCollider>())
                {
                    Vector3 toCentre = sphere.transform.position - ray.origin;
                    float along = Vector3.Dot(toCentre, ray.direction);
                    float missSquared = Vector3.Dot(toCentre, toCentre) - along * along;
                    float radiusSquared = sphere.radius * sphere.radius;
                    if (missSquared > radiusSquared) continue;
                    float halfChord = MathF.Sqrt(radiusSquared - missSquared);
                    // A ray that starts inside a sphere hits it where it exits, whereas Unity does
                    // not report a collider that contains the ray's origin. Only sphere colliders
                    // are tested.
                    float distance = along - halfChord >= 0f ? along - halfChord : along + halfChord;
                    if (distance < 0f || distance > maxDistance || (hitInfo.collider != null && distance >= hitInfo.distance)) continue;
                    hitInfo = new RaycastHit { collider = sphere, distance = distance };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        // This stand-in's layer table, as a project's settings name them.
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "character", "character_net", "character_ghost", "terrain" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public float spacing;
        public bool childControlWidth, childControlHeight;
        public TextAnchor childAlignment;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }
}
