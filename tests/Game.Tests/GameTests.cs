using System.IO;
using System.Reflection;
using Drawing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartAndGuideTests : GameTest
{
    [Fact]
    public void TheGameStartsWithTheGuideOpen()
    {
        Assert.Equal(GameStage.IntroGuide, Game.CurrentStage);
        Assert.True(IsOpen("guide-panel"));
        Assert.False(Game.CanInteract);
    }

    [Fact]
    public void ClosingTheGuideFirstPlaysTheIntroThenDrawPentagram()
    {
        Play("click guide");
        Assert.False(IsOpen("guide-panel"));
        Assert.Equal("Tonight, at midnight, the demon comes.", Active<TMP_Text>("dialogue-text").text);
        Play("click guide");
        Assert.False(IsOpen("guide-panel"));

        ReadDialogue();
        Assert.Equal(GameStage.DrawPentagram, Game.CurrentStage);
        Play("click guide");
        Assert.True(IsOpen("guide-panel"));
        Play("click guide");
        Assert.False(IsOpen("guide-panel"));
        Assert.False(IsOpen("dialogue"));
        Assert.Equal(GameStage.DrawPentagram, Game.CurrentStage);
    }

    [Fact]
    public void TheGuideDoesNotOpenWhileAMinigameOrABookIsOpen()
    {
        Begin();
        Play("click book-demons", "click guide");
        Assert.False(IsOpen("guide-panel"));
        Play("click books-close", "click pentagram", "click guide");
        Assert.False(IsOpen("guide-panel"));
    }
}

public class DialogueTests : GameTest
{
    [Fact]
    public void FramesMoveOnAndBackWithSpeakerSpriteMusicAndSound()
    {
        Play("click guide");
        Assert.Equal("Summoner", Active<TMP_Text>("dialogue-name").text);
        Assert.Equal("summoner", Active<Image>("dialogue-character").sprite.name);
        Assert.Equal(Color.white, Active<Image>("dialogue-character").color);
        Assert.False(IsOpen("dialogue-back"));
        AudioSource music = Active<AudioSource>("dialogue-music");
        Assert.Equal("intro-music", music.clip.name);
        Assert.True(music.isPlaying);

        Play("key right");
        Assert.Equal("Voice", Active<TMP_Text>("dialogue-name").text);
        Assert.Equal(Color.red, Active<TMP_Text>("dialogue-name").color);
        Assert.Equal("Draw the pentagram on the floor first.", Active<TMP_Text>("dialogue-text").text);
        Assert.Equal("voice-sfx", Active<AudioSource>("dialogue-sfx").clip.name);
        Assert.True(IsOpen("dialogue-back"));

        Play("key left");
        Assert.Equal("Summoner", Active<TMP_Text>("dialogue-name").text);
        Play("click dialogue-next", "click dialogue-back");
        Assert.Equal("Summoner", Active<TMP_Text>("dialogue-name").text);
        Assert.Equal(GameStage.IntroGuide, Game.CurrentStage);

        ReadDialogue();
        Assert.Equal(GameStage.DrawPentagram, Game.CurrentStage);
    }

    [Fact]
    public void ADialogueWithNoFramesIsSkippedAndTheStageMovesOn()
    {
        Begin(GameStage.LightCandles, GameFlag.WindowCovered);
        ((Scenario)typeof(GameConroller).GetField("candlesLitScenario", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game)).Frames.Clear();
        Play("click candles-table", "click candle-1", "click candle-2", "click candle-3");
        Assert.False(IsOpen("dialogue"));
        Assert.Equal(GameStage.FindSoupIngredients, Game.CurrentStage);
    }
}

public class PentagramTests : GameTest
{
    [Fact]
    public void TracingTheStarAndFinishingCompletesThePentagram()
    {
        Begin();
        Play("click pentagram");
        Assert.False(IsOpen("main-room"));
        Assert.False(IsOpen("drawing-finish"));
        Play(Star, "wait 0.3");
        Assert.Contains("100.0%", Active<TMP_Text>("drawing-accuracy").text);

        Play("click drawing-finish");
        Assert.True(Game.HasFlag(GameFlag.PentagramCompleted));
        Assert.True(IsOpen("completed-pentagram"));
        Assert.False(IsOpen("drawing"));
        ReadDialogue();
        Assert.Equal(GameStage.AnswerMagicBall, Game.CurrentStage);
    }

    [Fact]
    public void TheBrushTakesTheSwatchColourAndClearWipesTheDrawing()
    {
        Begin();
        Play("click pentagram", "drag 600 360 680 360");
        UIDrawingCanvas canvas = Active<UIDrawingCanvas>("drawing-area");
        Assert.Equal((byte)255, canvas.PixelBuffer[100 * 200 + 90].r);

        Play("click color-black", "drag 600 360 680 360");
        Assert.Equal(new Color32(0, 0, 0, 255), canvas.PixelBuffer[100 * 200 + 90]);
        Play("click color-red", "drag 600 300 680 300");
        Assert.Equal((byte)255, canvas.PixelBuffer[70 * 200 + 90].r);

        Play("click drawing-clear");
        Assert.DoesNotContain(canvas.PixelBuffer, pixel => pixel.a > 0);
    }

    [Fact]
    public void AnUnfinishedStarCannotBeFinished()
    {
        Begin();
        Play("click pentagram", "drag 640 520 546 230.6", "wait 0.3");
        Assert.False(IsOpen("drawing-finish"));
        Active<DrawingUIController>("drawing").OnFinishButtonPressed();
        Assert.False(Game.HasFlag(GameFlag.PentagramCompleted));
        Assert.False(IsOpen("screamer"));
    }
}

public class FailedPentagramTests : GameTest
{
    private void FailThePentagram()
    {
        Begin();
        Play("click pentagram", Star,
            "drag 445 555 520 555 445 530 520 530 445 505 520 505 445 480 520 480",
            "drag 760 555 835 555 760 530 835 530 760 505 835 505 760 480 835 480",
            "wait 0.3", "click drawing-finish");
        Assert.True(IsOpen("screamer"));
        Assert.False(Game.HasFlag(GameFlag.PentagramCompleted));
    }

    [Fact]
    public void TheScreamerShowsAndTheSceneRestarts()
    {
        FailThePentagram();
        GameConroller failed = Game;
        Play("wait 2.9");
        Assert.Same(failed, Game);
        Play("wait 0.2");
        Assert.NotSame(failed, Game);
        Assert.Equal(GameStage.IntroGuide, Game.CurrentStage);
        Assert.False(Game.HasFlag(GameFlag.GuideWasClosed));
        Assert.True(IsOpen("guide-panel"));
        Assert.False(IsOpen("screamer"));
    }

    [Fact]
    public void WithoutRestartTheScreamerClosesAndTheDrawingIsCleared()
    {
        RoomScene.Set(Game, "restartSceneOnFailure", false);
        FailThePentagram();
        Play("wait 3.1");
        Assert.False(IsOpen("screamer"));
        Assert.Equal(GameStage.DrawPentagram, Game.CurrentStage);
        Assert.DoesNotContain(Active<UIDrawingCanvas>("drawing-area").PixelBuffer, pixel => pixel.a > 0);
    }
}

public class ReferenceTests : GameTest
{
    [Fact]
    public void AReferencePngLoadsAndAnythingElseIsRefused()
    {
        string notPng = Path.GetTempFileName();
        File.WriteAllText(notPng, "not a picture");
        Begin();
        Play("click pentagram",
            "load " + Path.Combine(System.AppContext.BaseDirectory, "Art", "pentagram.png"),
            "load " + notPng,
            "load " + notPng + ".missing");
        string[] lines = output.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("loaded ", lines[0]);
        Assert.Equal("Warning: Unable to decode PNG bytes.", lines[1].Trim());
        Assert.StartsWith("not loaded: ", lines[2]);
        Assert.StartsWith("Warning: Reference PNG not found: ", lines[3]);
        Assert.StartsWith("not loaded: ", lines[4]);

        Play(Star, "wait 0.3", "click drawing-finish");
        Assert.True(Game.HasFlag(GameFlag.PentagramCompleted));
    }
}

public class RoomTests : GameTest
{
    [Fact]
    public void TheMagicBallLeadsToCleanWindow()
    {
        Begin(GameStage.AnswerMagicBall);
        Play("click magic-ball");
        Assert.Equal("The magic ball is ringing.", Active<TMP_Text>("dialogue-text").text);
        ReadDialogue();
        Assert.Equal(GameStage.CleanWindow, Game.CurrentStage);
    }

    [Fact]
    public void WipingTheWindowCleanFinishesItAndRemovesTheWindow()
    {
        Begin(GameStage.CleanWindow);
        Play("click window");
        Assert.True(IsOpen("window-cleaning"));
        Play("drag 450 220 830 220");
        Assert.True(IsOpen("window-cleaning"));
        Play(Wipe);
        Assert.False(IsOpen("window-cleaning"));
        Assert.False(IsOpen("window"));
        Assert.True(Game.HasFlag(GameFlag.WindowCleaned));
        ReadDialogue();
        Assert.Equal(GameStage.FindCurtains, Game.CurrentStage);
    }

    [Fact]
    public void TapestryCurtainsAndCoveringTheWindow()
    {
        Begin(GameStage.FindCurtains);
        Play("click tapestry", "click window-curtains");
        Assert.True(Game.HasFlag(GameFlag.TapestryTaken));
        Assert.False(IsOpen("dialogue"));
        Play("click curtains");
        Assert.Equal(GameStage.CoverWindow, Game.CurrentStage);
        Play("click window-curtains");
        ReadDialogue();
        Assert.Equal(GameStage.LightCandles, Game.CurrentStage);
    }

    [Fact]
    public void LightingEveryCandleOnceLeadsToTheSoup()
    {
        Begin(GameStage.LightCandles, GameFlag.WindowCovered);
        Play("click candles-table", "click candle-1", "click candle-1", "click candle-2");
        Assert.True(IsOpen("candles"));
        Assert.True(IsOpen("flame-1"));
        Play("click candle-3");
        Assert.False(IsOpen("candles"));
        Assert.True(Game.HasFlag(GameFlag.CandlesLit));
        ReadDialogue();
        Assert.Equal(GameStage.FindSoupIngredients, Game.CurrentStage);
    }

    [Fact]
    public void TheFridgeIngredientsAndThePotLeadToTheDemonName()
    {
        Begin(GameStage.FindSoupIngredients);
        Assert.False(IsOpen("soup-ingredients"));
        Play("click fridge-door", "click ingredient-1", "click ingredient-2");
        Assert.True(IsOpen("fridge"));
        Play("click ingredient-3");
        Assert.False(IsOpen("fridge"));
        Assert.True(IsOpen("soup-ingredients"));
        Assert.Equal(GameStage.ThrowIngredientsIntoPot, Game.CurrentStage);

        Play("click pot");
        Assert.True(Game.HasFlag(GameFlag.SoupCooked));
        ReadDialogue();
        Assert.Equal(GameStage.FindDemonName, Game.CurrentStage);
    }

    [Fact]
    public void BooksOpenByIdAndByIndexAndAnUnknownIdOpensNone()
    {
        Begin();
        Play("click book-recipes");
        Assert.True(IsOpen("book-page-recipes"));
        Assert.False(IsOpen("book-page-demons"));
        Play("click books-close");
        Assert.False(IsOpen("books"));
        Assert.True(Game.CanInteract);

        Play("click book-demons");
        Assert.True(IsOpen("book-page-demons"));
        Assert.False(IsOpen("book-page-recipes"));
        Play("click books-close");

        BooksCanvasController books = Object.FindFirstObjectByType<BooksCanvasController>(FindObjectsInactive.Include);
        Game.OpenBookCanvas(books, 0, "demons");
        Game.OpenBookCanvas(books, 1, null);
        Assert.True(IsOpen("book-page-recipes"));
        Assert.False(IsOpen("book-page-demons"));
        Game.OpenBookCanvas(books, 0, "spells");
        Game.OpenBookCanvas(books, 5, null);
        Assert.Contains("no book with id 'spells'", output.ToString());
        Assert.Contains("no book at index 5", output.ToString());
        Assert.False(IsOpen("book-page-demons"));
    }

    [Fact]
    public void TheDemonsNameLeadsToTheClock()
    {
        Begin(GameStage.FindDemonName);
        Play("click book-demons", "click demon-name");
        Assert.True(Game.HasFlag(GameFlag.DemonNameFound));
        ReadDialogue();
        Assert.Equal(GameStage.SetClockToMidnight, Game.CurrentStage);
    }
}

public class MidnightTests : GameTest
{
    private void ReachMidnight()
    {
        Begin(GameStage.SetClockToMidnight);
        Play("click clock-face");
        Assert.Equal("09:00", Active<TMP_Text>("clock-time").text);
        Play("click clock-hour", "click clock-hour");
        Assert.Equal("11:00", Active<TMP_Text>("clock-time").text);
        Play("click clock-hour");
        Assert.False(IsOpen("clock"));
        Assert.True(Game.HasFlag(GameFlag.MidnightReached));
        Assert.Equal("It is midnight.", Active<TMP_Text>("dialogue-text").text);
        ReadDialogue();
        Assert.True(IsOpen("credits"));
    }

    [Fact]
    public void TheClockAtTwelveRollsTheCreditsToTheEnd()
    {
        ReachMidnight();
        RectTransform content = (RectTransform)Program.Find("credits-content").transform;
        float start = content.anchoredPosition.y;
        Play("wait 1");
        Assert.True(content.anchoredPosition.y > start);
        Assert.True(IsOpen("credits"));
        Play("wait 2");
        Assert.False(IsOpen("credits"));
        Assert.Equal(GameStage.End, Game.CurrentStage);
    }

    [Fact]
    public void StaticCreditsCloseByTheirTimerOrByTheButton()
    {
        RoomScene.Set(Game, "useScrollingCredits", false);
        RoomScene.Set(Game, "autoCloseStaticCreditsAfterSeconds", 1f);
        ReachMidnight();
        Play("wait 0.9");
        Assert.True(IsOpen("credits"));
        Play("wait 0.2");
        Assert.False(IsOpen("credits"));
        Assert.Equal(GameStage.End, Game.CurrentStage);

        Program.Start();
        RoomScene.Set(Game, "useScrollingCredits", false);
        ReachMidnight();
        Play("wait 5");
        Assert.True(IsOpen("credits"));
        Play("click credits-finish");
        Assert.False(IsOpen("credits"));
        Assert.Equal(GameStage.End, Game.CurrentStage);
    }
}

public class InteractionRuleTests : GameTest
{
    [Fact]
    public void InteractionsAreRefusedOutOfStageWithoutFlagsOrWhileSomethingIsOpen()
    {
        Play("click magic-ball");
        Assert.False(IsOpen("dialogue"));

        Begin(GameStage.CleanWindow);
        Play("click magic-ball", "click candles-table");
        Assert.False(IsOpen("dialogue"));
        Assert.False(IsOpen("window-cleaning"));

        Game.SetStage(GameStage.LightCandles);
        Play("click candles-table");
        Assert.False(IsOpen("candles"));

        Game.SetStage(GameStage.AnswerMagicBall);
        Play("click book-demons", "click magic-ball");
        Assert.False(IsOpen("dialogue"));
        Play("click books-close", "click guide", "click magic-ball");
        Assert.False(IsOpen("dialogue"));
        Play("click guide", "click magic-ball");
        Assert.True(IsOpen("dialogue"));

        Game.SetStage(GameStage.CleanWindow);
        Play("click window");
        Assert.False(IsOpen("window-cleaning"));
    }
}
