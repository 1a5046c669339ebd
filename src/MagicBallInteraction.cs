/*
 * Interaction that hands nextStage to the controller's SetStageAfterDialogueClose before it opens
 * the scenario dialogue, and does both only after the base class has accepted the click.
 */
using UnityEngine;

public class MagicBallInteraction : StageAwareInteractionBase
{
    [SerializeField] private Scenario scenario;
    [SerializeField] private GameStage nextStage = GameStage.CleanWindow;

    protected override void PerformInteraction()
    {
        GameConroller.Instance.SetStageAfterDialogueClose(nextStage);
        GameConroller.Instance.OpenDialogue(scenario);
    }
}
