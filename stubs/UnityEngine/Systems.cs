// Stand-in for Unity: the Input System's mouse, scene loading, and the rendering namespace.
namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed => Engine.mousePressed;
        public bool wasPressedThisFrame => Engine.mousePressed && !Engine.mousePressedLastFrame;
        public bool wasReleasedThisFrame => !Engine.mousePressed && Engine.mousePressedLastFrame;
    }

    public class Vector2Control
    {
        public Vector2 ReadValue() => Engine.mousePosition;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };

        // Takes effect at the end of the frame, as in Unity.
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.pendingScene = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.Rendering
{
    // The game imports this namespace and calls nothing in it.
    internal static class RenderingNamespace
    {
    }
}
