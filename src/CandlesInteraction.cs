/*
 * Starts the candles minigame through the game controller's shared instance.
 */
using UnityEngine;

public class CandlesInteraction : StageAwareInteractionBase
{
    protected override void PerformInteraction()
    {
        GameConroller.Instance.StartCandlesMinigame();
    }
}
