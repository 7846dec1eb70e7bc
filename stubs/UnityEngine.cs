// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// plain objects with the members that the mod and the host's part call; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        /// <summary>
        /// Unity copies the whole hierarchy, adds "(Clone)" to the name and runs Awake on active
        /// copies; this stub copies only the source's own components, keeps the name and runs no
        /// Awake.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var source = (original as Component).gameObject;
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            T result = null;
            foreach (var component in source.GetComponents<Component>())
            {
                if (component is Transform) continue;
                var clone = component.CloneFor(copy);
                if (ReferenceEquals(component, original)) result = (T)(Object)clone;
            }
            copy.transform.parent = parent;
            copy.transform.position = position;
            return result;
        }

        /// <summary>As in Unity, a destroyed GameObject takes its components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            // The object is marked destroyed at once, whereas Unity waits until the end of the
            // frame, so an == null check made right after this call is already true here.
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (var component in go.GetComponents<Component>()) component.destroyed = true;
                for (int i = 0; i < go.transform.childCount; i++) Destroy(go.transform.GetChild(i).gameObject);
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(y, null)) return ReferenceEquals(x, null) || x.destroyed;
            if (ReferenceEquals(x, null)) return y.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public bool activeSelf = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>As in Unity, a MonoBehaviour's Awake runs when it is added.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            // Awake runs even on an inactive GameObject, whereas Unity waits until the object
            // first becomes active.
            typeof(T).GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)?.Invoke(component, null);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            var clone = (Component)MemberwiseClone();
            owner.Attach(clone);
            return clone;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 position;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>An integer from min to max, max excluded.</summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static void BeginVertical(string style, params GUILayoutOption[] options)
        {
        }

        /// <summary>
        /// The text is written to the console, whereas Unity draws it as an immediate-mode GUI
        /// label; the vertical group calls here do nothing.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options)
        {
            Console.WriteLine(text);
        }

        public static void EndVertical()
        {
        }
    }
}

namespace UnityEngine.Events
{
    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    public class UnityEvent
    {
        private List<Action> persistentCalls = new List<Action>();
        private List<UnityEventCallState> states = new List<UnityEventCallState>();

        /// <summary>A listener set in the editor: a clone of its object carries it along.</summary>
        public void AddPersistentListener(Action call)
        {
            persistentCalls.Add(call);
            states.Add(UnityEventCallState.RuntimeOnly);
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            states[index] = state;
        }

        public void Invoke()
        {
            for (int i = 0; i < persistentCalls.Count; i++)
            {
                if (states[i] != UnityEventCallState.Off) persistentCalls[i]();
            }
        }

        internal UnityEvent Copy()
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.persistentCalls = new List<Action>(persistentCalls);
            copy.states = new List<UnityEventCallState>(states);
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only interactable is checked; Unity's Button also ignores the click when it is not
            // active or when the pointer button is not the left one.
            if (interactable) onClick.Invoke();
        }

        internal override Component CloneFor(GameObject owner)
        {
            var clone = (Button)base.CloneFor(owner);
            clone.onClick = (ButtonClickedEvent)onClick.Copy();
            return clone;
        }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }
}
