/*
 * Stand-in for Unity's UnityEngine, the engine that hosts the game: scene objects and components,
 * RectTransform geometry under a screen-space-overlay canvas whose world units are screen pixels,
 * the mouse, and PlayerLoop.RunFrame, the one call with which the host runs a frame. Nothing is
 * drawn. Only the members that the plug-in, the other stand-ins and the example call are here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Object.Destroy acts at once in this stub: children are unparented, components are flagged
    /// and the object leaves the list before the call returns. Unity waits until after the current
    /// frame's update loop to destroy anything.
    /// </summary>
    public class Object {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) {
            if (o is GameObject gameObject) {
                foreach (Transform child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                gameObject.transform.SetParent(null, false);
                foreach (Component component in gameObject.components) component.destroyed = true;
                GameObject.All.Remove(gameObject);
            } else if (o is Component component) {
                component.gameObject.components.Remove(component);
            }
            o.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> components = new();
        bool active = true;

        public GameObject(string name, params Type[] components) {
            this.name = name;
            All.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components) if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This stub only flips the flag. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours and on those of its children.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        Component Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Awake runs as the component is added, as in Unity.
        public Component AddComponent(Type type) {
            Component component = Attach((Component)Activator.CreateInstance(type));
            component.Call("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => transform.GetComponent<T>();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Call(string message) {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
        public Component GetComponent(string type) => gameObject.components.FirstOrDefault(c => c.GetType().Name == type);

        public T GetComponentInChildren<T>(bool includeInactive) {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            T found = GetComponent<T>();
            foreach (Transform child in transform.children) if (found == null) found = child.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) if (t.GetComponent<T>() is T found) return found;
            return default;
        }
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    // The host's side of Unity's player loop.
    public static class PlayerLoop {
        // Runs LateUpdate on every enabled behaviour of every active object, in the order they were made.
        public static void RunFrame() {
            foreach (GameObject gameObject in GameObject.All.ToArray()) {
                if (gameObject.destroyed || !gameObject.activeInHierarchy) continue;
                foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray()) {
                    if (behaviour.enabled && !behaviour.destroyed) behaviour.Call("LateUpdate");
                }
            }
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new();
        Transform parentTransform;
        public virtual Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // Only the form that keeps the local place, the one every caller here uses, is stood in for.
        public void SetParent(Transform newParent, bool worldPositionStays) {
            if (worldPositionStays) throw new NotSupportedException("Only SetParent(parent, false) is stood in for.");
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        // A name, or a path of names split by '/', below this transform.
        public Transform Find(string path) {
            Transform found = this;
            foreach (string part in path.Split('/')) {
                found = found.children.FirstOrDefault(child => child.name == part);
                if (found is null) return null;
            }
            return found;
        }

        /// <summary>
        /// Unity reorders the scene's root objects when the parent is null. In this stub, parent is
        /// null for a root, so the call throws a NullReferenceException.
        /// </summary>
        public void SetAsFirstSibling() {
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        /// <summary>
        /// This stub keeps no rotation, so a point is only scaled and shifted at each level up to
        /// the root. Unity's TransformPoint also applies each level's rotation.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) {
            Vector3 inParent = localPosition + Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 inParent = (parent == null ? point : parent.InverseTransformPoint(point)) - localPosition;
            return new Vector3(inParent.x / localScale.x, inParent.y / localScale.y, inParent.z / localScale.z);
        }
    }

    // Unity's rules: the anchors mark a reference point in the parent's rect, the pivot is the
    // point of this rect that anchoredPosition places there, and the size is the anchors' span
    // plus sizeDelta.
    public sealed class RectTransform : Transform {
        float z;
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }

        Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : default;

        public Rect rect {
            get {
                Vector2 size = ParentRect.size * (anchorMax - anchorMin) + sizeDelta;
                return new Rect(-(pivot * size), size);
            }
        }

        public override Vector3 localPosition {
            get {
                Rect area = ParentRect;
                Vector2 point = area.min + area.size * (anchorMin + (anchorMax - anchorMin) * pivot) + anchoredPosition;
                return new Vector3(point.x, point.y, z);
            }
            set {
                anchoredPosition += (Vector2)(value - localPosition);
                z = value.z;
            }
        }

        public Vector2 offsetMin {
            get => anchoredPosition - sizeDelta * pivot;
            set {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += change * (Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += change * pivot;
            }
        }

        // Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] corners) {
            Rect area = rect;
            corners[0] = TransformPoint(area.min);
            corners[1] = TransformPoint(new Vector2(area.min.x, area.max.y));
            corners[2] = TransformPoint(area.max);
            corners[3] = TransformPoint(new Vector2(area.max.x, area.min.y));
        }
    }

    public static class RectTransformUtility {
        // Only the overlay canvas, the one the game's UI uses, is worked out: its camera is null.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
            if (cam != null) throw new NotSupportedException("Only screen-space-overlay canvases are stood in for.");
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() is Canvas canvas) root = canvas;
                return root;
            }
        }

        // A root overlay canvas covers a 1920 by 1080 screen, with world point (0, 0) at its
        // bottom left.
        void Awake() {
            if (transform is RectTransform screen && transform.parent == null) {
                screen.sizeDelta = new Vector2(1920, 1080);
                screen.anchoredPosition = screen.sizeDelta * 0.5f;
            }
        }
    }

    public static class Input {
        // Set by the host as the mouse moves.
        public static Vector3 mousePosition { get; set; }
    }

    public struct Rect {
        public Vector2 min, size;
        public Rect(Vector2 position, Vector2 size) { min = position; this.size = size; }
        public Vector2 max => min + size;
        public float width => size.x;
        public float height => size.y;
        public bool Contains(Vector2 point) => point.x >= min.x && point.y >= min.y && point.x < max.x && point.y < max.y;
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        // Unity's equality: closer than 1e-5.
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a);
    }

    public static class ColorUtility {
        // Reads #RGB, #RGBA, #RRGGBB and #RRGGBBAA.
        public static bool TryParseHtmlString(string htmlString, out Color color) {
            color = Color.clear;
            string hex = htmlString != null && htmlString.StartsWith("#") ? htmlString.Substring(1) : "";
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(digit => new string(digit, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex.Length == 6 ? hex + "FF" : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            color = new Color((value >> 24) / 255f, (value >> 16 & 255) / 255f, (value >> 8 & 255) / 255f, (value & 255) / 255f);
            return true;
        }
    }
}
