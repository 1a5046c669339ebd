/*
 * Runs a find-all-ingredients minigame over a fixed array of FridgeIngredientItem objects. Awake
 * registers this controller with each item. StartMinigame resets every item and the counter before
 * enabling collection. Each found item increments foundCount, and when the count reaches the
 * number of non-null entries the minigame stops and notifies GameConroller.Instance.
 */
using UnityEngine;

public class FridgeIngredientsMinigameController : MonoBehaviour, IMinigameResettable
{
    [SerializeField]
    private FridgeIngredientItem[] ingredients;

    [Header("Runtime Debug")]
    [SerializeField]
    private int foundCount;
    [SerializeField]
    private bool isRunning;

    public bool IsRunning => isRunning;

    private void Awake()
    {
        for (int i = 0; i < ingredients.Length; i++)
        {
            if (ingredients[i] != null)
            {
                ingredients[i].Setup(this);
            }
        }
    }

    public void StartMinigame()
    {
        ResetMinigameState();
        // Collection is enabled only after the reset, so clicks cannot count against stale state.
        isRunning = true;
    }

    public void StopMinigame()
    {
        isRunning = false;
    }

    public void ResetMinigameState()
    {
        foundCount = 0;
        for (int i = 0; i < ingredients.Length; i++)
        {
            if (ingredients[i] != null)
            {
                ingredients[i].ResetItem();
            }
        }
    }

    public void NotifyIngredientFound(FridgeIngredientItem item)
    {
        if (!isRunning)
        {
            // Reports arriving after StopMinigame or completion are ignored.
            return;
        }

        foundCount++;
        // Example: 4 slots with one empty need 3 finds; null entries are recounted on every
        // report.
        if (foundCount >= CountValidIngredients())
        {
            isRunning = false;
            if (GameConroller.Instance != null)
            {
                GameConroller.Instance.OnFridgeIngredientsCollected();
            }
        }
    }

    private int CountValidIngredients()
    {
        int valid = 0;
        for (int i = 0; i < ingredients.Length; i++)
        {
            if (ingredients[i] != null)
            {
                valid++;
            }
        }
        return valid;
    }
}
