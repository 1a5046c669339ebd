/*
 * Base for clickable world objects. A mouse-down or an Interact call runs the subclass's action
 * only if the controller exists, CanUseWorldInteraction accepts this object, and the
 * IsAnyStageAllowed and HasAllFlags checks pass for the serialized stages and flags.
 */
using UnityEngine;

public abstract class StageAwareInteractionBase : MonoBehaviour, IInteractable
{
    [SerializeField] private GameStage[] allowedStages;
    [SerializeField] private GameFlag[] requiredFlags;

    public void Interact()
    {
        GameConroller game = GameConroller.Instance;
        if (game == null
            || !game.CanUseWorldInteraction(this)
            || !game.IsAnyStageAllowed(allowedStages)
            || !game.HasAllFlags(requiredFlags))
        {
            return;
        }

        PerformInteraction();
    }

    protected abstract void PerformInteraction();

    private void OnMouseDown()
    {
        Interact();
    }
}
