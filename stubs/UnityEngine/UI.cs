// Stand-in for the Unity engine (UnityEngine): UI widgets, events and the event system.
using System;

namespace UnityEngine.UI
{
    /// <summary>A label; each change prints "[object name] text" as the stand-in's screen.</summary>
    public class Text : MonoBehaviour
    {
        string shown = "";

        public string text
        {
            get => shown;
            set
            {
                value = value ?? "";
                if (value == shown) return;
                shown = value;
                Console.WriteLine("[" + name + "] " + value.Replace("\n", " | "));
            }
        }
    }

    /// <summary>A slider; the host sets its value.</summary>
    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    /// <summary>Shows a texture.</summary>
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
        public Material material { get; set; } = new Material();
    }
}

namespace UnityEngine.Events
{
    /// <summary>A parameterless listener.</summary>
    public delegate void UnityAction();

    /// <summary>A list of listeners set up by the scene.</summary>
    public class UnityEvent
    {
        UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Nothing lays out UI here, so no pointer is ever over it.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; internal set; }

        void OnEnable() => current = this;

        public bool IsPointerOverGameObject() => false;
    }
}
