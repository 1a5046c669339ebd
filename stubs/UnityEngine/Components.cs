// Stand-in for Unity: attributes, logging, and the components that hold art and sound.
namespace UnityEngine
{
    public sealed class SerializeField : System.Attribute
    {
    }

    public sealed class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class TooltipAttribute : System.Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class MinAttribute : System.Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public sealed class RangeAttribute : System.Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class CreateAssetMenuAttribute : System.Attribute
    {
        public string menuName { get; set; }
    }

    public sealed class ContextMenuAttribute : System.Attribute
    {
        public ContextMenuAttribute(string itemName)
        {
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            System.Console.WriteLine("Warning: " + message);
        }

        /// <summary>
        /// The context is ignored here; Unity uses it to highlight the object in the editor
        /// console.
        /// </summary>
        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop; in Unity it turns false by itself when a
            // non-looping clip ends.
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Camera : Behaviour
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}
