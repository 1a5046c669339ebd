/*
 * Runs a candle-lighting minigame. Starting it turns every flame off and makes LightCandle calls
 * count. The call that lights the last flame stops the game and reports to GameConroller.Instance,
 * if there is one, exactly once.
 */
using UnityEngine;

public class CandlesMinigameController : MonoBehaviour, IMinigameResettable
{
    [SerializeField]
    private GameObject[] candleFlames;

    [Header("Runtime Debug")]
    [SerializeField]
    private bool isRunning;

    public void StartMinigame()
    {
        ResetMinigameState();
        isRunning = true;
    }

    public void StopMinigame()
    {
        isRunning = false;
    }

    public void ResetMinigameState()
    {
        for (int i = 0; i < candleFlames.Length; i++)
        {
            if (candleFlames[i] != null)
            {
                candleFlames[i].SetActive(false);
            }
        }
    }

    public void LightCandle(int index)
    {
        // Calls are ignored before the game starts or after the win, and for indexes outside the
        // array or empty slots.
        if (!isRunning || index < 0 || index >= candleFlames.Length || candleFlames[index] == null)
        {
            return;
        }

        candleFlames[index].SetActive(true);
        if (AreAllCandlesLit())
        {
            // Cleared before the callback, so later calls cannot report the win again.
            isRunning = false;
            if (GameConroller.Instance != null)
            {
                GameConroller.Instance.OnCandlesLit();
            }
        }
    }

    private bool AreAllCandlesLit()
    {
        for (int i = 0; i < candleFlames.Length; i++)
        {
            // Empty slots count as lit, so only real flames decide the win.
            if (candleFlames[i] != null && !candleFlames[i].activeSelf)
            {
                return false;
            }
        }
        return true;
    }
}
