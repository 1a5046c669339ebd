/*
 * Named progress flags and the ordered stages of the game. Both use 0 for None, so a default value
 * means no flag or stage.
 */
using UnityEngine;
using Drawing;

public enum GameFlag
{
    None = 0,
    GuideWasClosed,
    PentagramCompleted,
    TapestryTaken,
    WindowCleaned,
    CurtainsTaken,
    WindowCovered,
    CandlesLit,
    SoupIngredientsFound,
    SoupCooked,
    DemonNameFound,
    MidnightReached
}

public enum GameStage
{
    None = 0,
    IntroGuide,
    DrawPentagram,
    AnswerMagicBall,
    CleanWindow,
    FindCurtains,
    CoverWindow,
    LightCandles,
    AnswerSecondCall,
    FindSoupIngredients,
    ThrowIngredientsIntoPot,
    FindDemonName,
    SetClockToMidnight,
    FinalSummon,
    End
}
