/*
 * Clickable ingredient in the fridge minigame. The first click while its owning controller is
 * running hides its visual and reports it once to that controller, and ResetItem makes it visible
 * and collectable again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FridgeIngredientItem : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private GameObject visualRoot;

    private FridgeIngredientsMinigameController owner;
    private bool isFound;

    public bool IsFound => isFound;

    private void Awake()
    {
        if (visualRoot == null)
        {
            // Without an assigned visual, the whole GameObject is hidden when collected.
            visualRoot = gameObject;
        }
    }

    public void Setup(FridgeIngredientsMinigameController controller)
    {
        owner = controller;
    }

    public void ResetItem()
    {
        isFound = false;
        if (visualRoot != null)
        {
            visualRoot.SetActive(true);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        TryCollect();
    }

    /// <summary>
    /// UI pointer clicks and collider mouse clicks both lead to TryCollect, where isFound blocks a
    /// second report.
    /// </summary>
    private void OnMouseDown()
    {
        TryCollect();
    }

    private void TryCollect()
    {
        if (isFound || owner == null || !owner.IsRunning)
        {
            return;
        }

        isFound = true;
        if (visualRoot != null)
        {
            visualRoot.SetActive(false);
        }

        owner.NotifyIngredientFound(this);
    }
}
