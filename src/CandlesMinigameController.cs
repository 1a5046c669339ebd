using UnityEngine;

public class CandlesMinigameController : MonoBehaviour, IMinigameResettable
{
    [SerializeField]
    private GameObject[] candleFlames;

    [Header("Runtime Debug")]
    [SerializeField]
    private int litCount;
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
        litCount = 0;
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
        if (!isRunning || index < 0 || index >= candleFlames.Length || candleFlames[index] == null || candleFlames[index].activeSelf)
        {
            return;
        }

        candleFlames[index].SetActive(true);
        litCount++;
        if (litCount >= CountValidCandles())
        {
            isRunning = false;
            if (GameConroller.Instance != null)
            {
                GameConroller.Instance.OnCandlesLit();
            }
        }
    }

    private int CountValidCandles()
    {
        int valid = 0;
        for (int i = 0; i < candleFlames.Length; i++)
        {
            if (candleFlames[i] != null)
            {
                valid++;
            }
        }
        return valid;
    }
}
