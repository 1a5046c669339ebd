// The host's part: loads the scene and plays it from typed commands, one a line, as Unity and a player would.
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Starts the scene once, then runs each line of standard input as a command until the input
    /// ends.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            Execute(line, System.Console.Out);
        }
    }

    /// <summary>
    /// Engine's Frame builds a pending scene only after its updates and sends Start in the next
    /// Frame, hence two calls.
    /// </summary>
    public static void Start()
    {
        Engine.RegisterScene(0, RoomScene.Build);
        SceneManager.LoadScene(0);
        Engine.Frame();
        Engine.Frame();
    }

    public static void Execute(string line, TextWriter output)
    {
        string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        string argument = words.Length > 1 ? words[1] : "";
        // Each word after the command is parsed with the invariant culture, and unreadable words
        // become NaN: "drag 10 20 x 40" gives 10, 20, NaN, 40, which the drag guard rejects.
        float[] numbers = words.Skip(1).Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : float.NaN).ToArray();
        switch (words[0])
        {
            // With no active object of that name, this case is skipped and the next one reports
            // it.
            case "click" when Find(argument) != null:
                Engine.Click(Find(argument));
                Engine.Frame();
                break;
            case "click":
                output.WriteLine($"no active object named '{argument}'");
                break;
            // Each X Y pair is held for one frame, then the last point is released in one more
            // frame, so "drag 0 0 10 10" runs three frames.
            case "drag" when numbers.Length >= 4 && numbers.Length % 2 == 0 && !numbers.Any(float.IsNaN):
                for (int i = 0; i < numbers.Length; i += 2)
                {
                    Engine.SetMouse(new Vector2(numbers[i], numbers[i + 1]), true);
                    Engine.Frame();
                }
                Engine.SetMouse(new Vector2(numbers[^2], numbers[^1]), false);
                Engine.Frame();
                break;
            case "key" when argument == "right" || argument == "left":
                Engine.PressKey(argument == "right" ? KeyCode.RightArrow : KeyCode.LeftArrow);
                Engine.Frame();
                break;
            case "wait" when numbers.Length == 1 && numbers[0] >= 0f:
                // Frames run in FrameSeconds steps until the total reaches the request: "wait
                // 0.02" runs two frames, "wait 0" runs none.
                for (float waited = 0f; waited < numbers[0]; waited += Engine.FrameSeconds)
                {
                    Engine.Frame();
                }
                break;
            case "load" when argument != "":
                // Inactive objects are searched too, so the evaluator is found even while it is
                // hidden.
                bool loaded = Object.FindFirstObjectByType<Drawing.DrawingAccuracyEvaluator>(FindObjectsInactive.Include).LoadReferenceFromFile(argument);
                output.WriteLine(loaded ? $"loaded {argument}" : $"not loaded: {argument}");
                break;
            case "show":
                Show(output);
                break;
            // Also reached when a guard above fails, such as an odd-length drag list or an unknown
            // key.
            default:
                output.WriteLine($"unknown command: {line.Trim()} (click NAME, drag X1 Y1 X2 Y2 ..., key right|left, wait SECONDS, load PATH, show)");
                break;
        }
    }

    /// <summary>
    /// Returns the first object in Engine's list that has this name and is active in the hierarchy;
    /// inactive objects are skipped.
    /// </summary>
    public static GameObject Find(string name)
    {
        return Engine.Objects.FirstOrDefault(gameObject => gameObject.name == name && gameObject.activeInHierarchy);
    }

    private static void Show(TextWriter output)
    {
        GameConroller game = GameConroller.Instance;
        output.WriteLine($"stage: {game.CurrentStage}");
        output.WriteLine("flags: " + string.Join(", ", System.Enum.GetValues<GameFlag>().Where(flag => flag != GameFlag.None && game.HasFlag(flag))));
        // Only switched-on root objects count as open.
        output.WriteLine("open: " + string.Join(", ", Engine.Objects.Where(gameObject => gameObject.transform.parent == null && gameObject.activeSelf).Select(gameObject => gameObject.name)));
        foreach (GameObject gameObject in Engine.Objects.Where(gameObject => gameObject.activeInHierarchy))
        {
            TMP_Text text = gameObject.GetComponent<TMP_Text>();
            if (text != null)
            {
                output.WriteLine($"{gameObject.name}: {text.text?.Replace("\n", " | ")}");
            }
        }
    }
}
