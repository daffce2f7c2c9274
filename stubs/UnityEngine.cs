// Stand-in for the engine (Unity): objects, components and a transform tree with no rendering, the values that
// the plug-in reads, the keys the host presses and the frame loop that the host drives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        public virtual string name { get; set; }

        // A copy of the object and its own components (their fields copied), under the parent given.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            var from = (RectTransform) original.transform;
            var to = (RectTransform) copy.transform;
            (to.localPosition, to.localScale, to.sizeDelta, to.pivot) = (from.localPosition, from.localScale, from.sizeDelta, from.pivot);
            to.parent = parent;
            foreach (var component in original.Components.Skip(1))
            {
                var clone = component.Clone();
                clone.gameObject = copy;
                clone.Pointer = NewPointer();
                copy.Components.Add(clone);
                if (clone is MonoBehaviour behaviour) MonoBehaviour.Live.Add(behaviour);
            }
            return copy;
        }

        /// <summary>
        /// Marks the object collected at once and leaves its child objects uncollected, whereas
        /// Unity destroys at the end of the frame and takes the children too.
        /// </summary>
        public static void Destroy(Object gone)
        {
            gone.WasCollected = true;
            if (gone is not GameObject go) return;
            go.SetActive(false);
            go.transform.parent = null;
            foreach (var component in go.Components) component.WasCollected = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, so casts to RectTransform always succeed; in
            // Unity a plain GameObject has an ordinary Transform.
            Components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform => (Transform) Components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            foreach (var child in transform.Children)
                if (found == null) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        public T AddComponent<T>() where T : Component
        {
            var native = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            var component = (T) (native != null ? native.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(typeof(T)));
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal Component Clone() => (Component) MemberwiseClone();
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> Children = new();
        public Vector3 localPosition;
        public Vector3 localScale = new(1, 1, 1);

        public Transform parent
        {
            get => _parent;
            set { _parent?.Children.Remove(this); _parent = value; value?.Children.Add(this); }
        }

        /// <summary>
        /// Sums local positions only; Unity's world position also applies the parents' rotation and
        /// scale.
        /// </summary>
        public Vector3 position => (parent?.position ?? default) + localPosition;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new(100, 30), pivot = new(0.5f, 0.5f);
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> Live = new();
        public MonoBehaviour() => Live.Add(this);
        public MonoBehaviour(IntPtr pointer) : this() { }
    }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static float Angle(Vector3 from, Vector3 to)
        {
            var lengths = from.magnitude * to.magnitude;
            var cos = lengths == 0 ? 1 : (from.x * to.x + from.y * to.y + from.z * to.z) / lengths;
            return MathF.Acos(Math.Clamp(cos, -1f, 1f)) * 180f / MathF.PI;
        }
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public float yMin => y;
        public float yMax => y + height;
        public Vector2 size => new(width, height);
    }

    public record struct Color(float r, float g, float b, float a);

    public static class ColorUtility
    {
        // #RGB, #RGBA, #RRGGBB or #RRGGBBAA.
        public static bool TryParseHtmlString(string text, out Color colour)
        {
            colour = default;
            if (text == null || !text.StartsWith('#')) return false;
            var hex = text[1..];
            if (hex.Length is 3 or 4) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out var v)) return false;
            colour = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public enum KeyCode { A, D, S, W, Escape, UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown }

    public static class Input
    {
        // The keys pressed in this frame, and the wheel's turn.
        public static readonly HashSet<KeyCode> Down = new();
        public static Vector2 mouseScrollDelta;
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    // The engine's frame loop as the host drives it: time goes on, every live MonoBehaviour's Update runs, and the
    // keys of that frame are let go.
    public static class Engine
    {
        public static void Frame(float seconds = 0.1f)
        {
            Time.unscaledTime += seconds;
            foreach (var behaviour in MonoBehaviour.Live.ToArray())
                if (!behaviour.WasCollected && behaviour.gameObject.activeInHierarchy)
                    behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            Input.Down.Clear();
            Input.mouseScrollDelta = default;
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>
    /// Has no members, unlike Unity's, which holds listeners and raises them with Invoke.
    /// </summary>
    public class UnityEvent { }
}
