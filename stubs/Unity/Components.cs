// Stand-in for the Unity engine's components and assets that only hold or play things (camera, UI,
// renderers, animator, audio, sprites), UnityEvent, and the attributes the scripts carry.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // An orthographic camera centred on its position; the screen is Screen.width x Screen.height.
    public class Camera : Component
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// Returns any camera found and ignores the MainCamera tag, which Unity's Camera.main
        /// requires.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                c.y + (p.y / Screen.height - 0.5f) * 2f * orthographicSize, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f) * Screen.width,
                ((p.y - c.y) / (2f * orthographicSize) + 0.5f) * Screen.height, p.z);
        }
    }

    public class Canvas : Component { }

    public class CanvasRenderer : Component { }

    public class GUIText : Component
    {
        public string text { get; set; }
    }

    public class SpriteRenderer : Component
    {
        public string sortingLayerName { get; set; }
    }

    public class Animator : Component
    {
        public string CurrentState;

        public void Play(string stateName) => CurrentState = stateName;
    }

    public class AudioSource : Component
    {
        /// <summary>
        /// Prints the clip's name instead of playing sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("Sound: " + clip.name);
    }

    public class AudioClip : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Ignores rect and pivot and keeps only the texture and its name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Does nothing here, whereas Unity adds the required components along with the script.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        internal readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; }
    }

    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Component
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A copy made by Instantiate gets its own event with the same listeners.
        internal override void OnCloned()
        {
            var clicked = new ButtonClickedEvent();
            clicked.calls.AddRange(onClick.calls);
            onClick = clicked;
        }
    }
}
