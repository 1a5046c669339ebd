using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example's scene as a player would, one typed command at a time.
public abstract class GameTest
{
    protected const string Star = "drag 640 520 546 230.6 792.2 409.4 487.8 409.4 734 230.6 640 520";
    protected const string Wipe = "drag 450 220 830 220 830 260 450 260 450 300 830 300 830 340 450 340 450 380 830 380 830 420 450 420 450 460 830 460 830 500 450 500";
    protected readonly StringWriter output = new();

    protected GameTest()
    {
        System.Console.SetOut(output);
        Program.Start();
    }

    protected static GameConroller Game => GameConroller.Instance;

    protected void Play(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Execute(line, output);
        }
    }

    protected static bool IsOpen(string name) => Program.Find(name) != null;

    protected static T Active<T>(string name) => Program.Find(name).GetComponent<T>();

    // Closes the guide and reads the intro dialogue: the stage is then DrawPentagram.
    protected void Begin(GameStage stage = GameStage.DrawPentagram, params GameFlag[] flags)
    {
        Play("click guide");
        ReadDialogue();
        Game.SetStage(stage);
        foreach (GameFlag flag in flags)
        {
            Game.SetFlag(flag, true);
        }
    }

    protected void ReadDialogue()
    {
        Assert.True(IsOpen("dialogue"));
        Play("click dialogue-next", "click dialogue-next");
        Assert.False(IsOpen("dialogue"));
    }
}
