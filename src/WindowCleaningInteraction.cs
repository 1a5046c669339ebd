/*
 * Interaction that starts window cleaning through the controller. ApplyDisableAfterSuccessfulUse
 * hides this object only when disableAfterSuccessfulUse is set.
 */
using UnityEngine;

public class WindowCleaningInteraction : StageAwareInteractionBase
{
    [SerializeField] private bool disableAfterSuccessfulUse = true;

    protected override void PerformInteraction()
    {
        GameConroller.Instance.StartWindowCleaning();
    }

    public void ApplyDisableAfterSuccessfulUse()
    {
        if (disableAfterSuccessfulUse)
        {
            gameObject.SetActive(false);
        }
    }
}
