// Stand-in for Unity: the scene, the frame loop, coroutines, time, the mouse and keys, and clicks,
// driven by the host that plays the scene.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;

        internal static readonly List<GameObject> objects = new();
        internal static int activeScene;
        internal static int? pendingScene;
        internal static Vector2 mousePosition;
        internal static bool mousePressed;
        internal static bool mousePressedLastFrame;
        internal static readonly HashSet<KeyCode> keysDown = new();

        private static readonly Dictionary<int, System.Action> sceneBuilders = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly Dictionary<(System.Type, string), MethodInfo> messages = new();
        private static bool building;

        public static IEnumerable<GameObject> Objects => objects;

        // The code that builds a scene, as Unity deserialises it: every field set before any Awake.
        public static void RegisterScene(int buildIndex, System.Action build)
        {
            sceneBuilders[buildIndex] = build;
        }

        public static void SetMouse(Vector2 position, bool leftButtonPressed)
        {
            mousePosition = position;
            mousePressed = leftButtonPressed;
        }

        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        // What Unity's event system sends for a click on this object.
        public static void Click(GameObject target)
        {
            // Only the target's own components get the click. Unity's event system passes the
            // click up to the nearest parent with a handler, and it sends OnMouseDown from
            // collider hits whether or not a handler exists.
            List<IPointerClickHandler> handlers = target.components.OfType<IPointerClickHandler>().ToList();
            handlers.ForEach(handler => handler.OnPointerClick(new PointerEventData()));
            if (handlers.Count == 0)
            {
                target.components.OfType<MonoBehaviour>().ToList().ForEach(behaviour => Send(behaviour, "OnMouseDown"));
            }
        }

        public static void Frame()
        {
            Time.Advance(FrameSeconds);
            List<MonoBehaviour> behaviours = objects
                .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>())
                .ToList();

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && IsRunnable(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && IsRunnable(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!IsRunnable(coroutine.owner))
                {
                    coroutine.stopped = true;
                }
                else if (!coroutine.stopped && coroutine.IsDue())
                {
                    Step(coroutine);
                }
            }

            coroutines.RemoveAll(coroutine => coroutine.stopped);
            keysDown.Clear();
            mousePressedLastFrame = mousePressed;
            if (pendingScene.HasValue)
            {
                LoadPendingScene();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Awake, once, for each component that is now active in the hierarchy.
        internal static void AwakeActive(GameObject gameObject)
        {
            if (building || !gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken && gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    // Awake is the only message sent on activation; Unity follows it with
                    // OnEnable, which this stub never sends.
                    Send(behaviour, "Awake");
                }
            }

            gameObject.transform.children.ToList().ForEach(child => AwakeActive(child.gameObject));
        }

        private static void LoadPendingScene()
        {
            activeScene = pendingScene.Value;
            pendingScene = null;
            objects.ForEach(Object.Destroy);
            objects.Clear();
            coroutines.Clear();

            building = true;
            sceneBuilders[activeScene]();
            building = false;

            objects.Where(gameObject => gameObject.transform.parent == null).ToList().ForEach(AwakeActive);
        }

        private static bool IsRunnable(MonoBehaviour behaviour)
        {
            return behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        private static void Step(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutine.stopped = true;
                return;
            }

            coroutine.Wait(coroutine.routine.Current);
        }

        // Unity's messages may be private, and may be declared on a base class.
        private static void Send(MonoBehaviour behaviour, string message)
        {
            System.Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (System.Type current = type; method == null && current != typeof(MonoBehaviour); current = current.BaseType)
                {
                    method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                }

                messages[(type, message)] = method;
            }

            // Exceptions propagate and end the frame; Unity logs an exception from a message and
            // carries on with the other scripts.
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        private int waitingSinceFrame;
        private float resumeAt;
        private bool realtime;

        internal void Wait(object instruction)
        {
            waitingSinceFrame = Time.frameCount;
            realtime = instruction is WaitForSecondsRealtime;
            // Any other yielded value, including a nested coroutine or enumerator, resumes in the
            // next frame; Unity waits for a nested one to finish.
            resumeAt = instruction switch
            {
                WaitForSeconds wait => Time.time + wait.seconds,
                WaitForSecondsRealtime wait => Time.unscaledTime + wait.seconds,
                _ => 0f
            };
        }

        internal bool IsDue()
        {
            return Time.frameCount > waitingSinceFrame && (realtime ? Time.unscaledTime : Time.time) >= resumeAt;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public static class Time
    {
        internal static float time;
        internal static int frameCount;

        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        internal static void Advance(float seconds)
        {
            // Every frame lasts exactly the given step; in Unity, frame times vary.
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            time += seconds * timeScale;
        }
    }

    public enum KeyCode
    {
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        public static Vector3 mousePosition => Engine.mousePosition;

        /// <summary>
        /// Only the left button is reported; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && Engine.mousePressed;

        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }
}
