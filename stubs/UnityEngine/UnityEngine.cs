// Stand-in for the Unity engine's UnityEngine assemblies: game objects and their components, keys, scenes and UI text.
// AddComponent runs the component's Awake, SendMessage runs a method such as Update, Object.Destroy runs OnDestroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object {
        public string name;

        /// <summary>
        /// This stub destroys at once and leaves child objects alone, while Unity waits for the end
        /// of the frame and destroys children too.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject gameObject) {
                foreach (var component in gameObject.m_components.ToArray()) Destroy(component);
            } else if (obj is Component component && component.gameObject.m_components.Remove(component)) {
                Call(component, "OnDestroy");
            }
        }

        internal static void Call(object target, string methodName) =>
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
    }

    public class GameObject : Object {
        internal readonly List<Component> m_components = new();
        public readonly Transform transform;

        public GameObject(string name = "") {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            m_components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Includes components on inactive objects, unlike Unity's default, which skips them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            m_components.OfType<T>().Concat(transform.m_children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        public void SendMessage(string methodName) {
            foreach (var component in m_components.ToArray()) Call(component, methodName);
        }
    }

    public class Component : Object {
        public GameObject gameObject;
    }

    public class Transform : Component {
        internal readonly List<Transform> m_children = new();

        /// <summary>
        /// The old parent keeps this child here, unlike Unity, which moves it.
        /// </summary>
        public void SetParent(Transform parent) => parent.m_children.Add(this);
    }

    public class MonoBehaviour : Component { }

    public enum KeyCode { BackQuote, A, D, S, W, LeftShift, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8 }

    public static class Input {
        private static KeyCode[] s_keysDown = Array.Empty<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => Array.IndexOf(s_keysDown, key) >= 0;

        // The host's part: one frame of a game object, its components' Update, with these keys pressed down in it.
        public static void RunFrame(GameObject gameObject, params KeyCode[] keys) {
            s_keysDown = keys;
            try {
                gameObject.SendMessage("Update");
            } finally {
                s_keysDown = Array.Empty<KeyCode>();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene {
        public string name { get; internal set; }
    }

    public static class SceneManager {
        private static Scene s_activeScene;

        public static Scene GetActiveScene() => s_activeScene;

        public static void LoadScene(string sceneName) => s_activeScene = new Scene { name = sceneName };
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour {
        public string text = "";
        public int resizeTextMaxSize;
        public int resizeTextMinSize;
    }
}
