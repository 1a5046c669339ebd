/*
 * Clock minigame: while it runs, each AdvanceHour moves a 1 to 12 hour on by one and shows it.
 * Reaching 12 stops the game and tells GameConroller.Instance, if there is one.
 */
using TMPro;
using UnityEngine;

public class ClockMinigameController : MonoBehaviour, IMinigameResettable
{
    [SerializeField, Range(1, 12)]
    private int startHour = 9;
    [SerializeField]
    private TMP_Text timeText;

    [Header("Runtime Debug")]
    [SerializeField]
    private int currentHour;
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
        currentHour = startHour;
        UpdateTimeText();
    }

    public void AdvanceHour()
    {
        if (!isRunning)
        {
            return;
        }

        // Wraps from 12 to 1: 9 becomes 10, 11 becomes 12 and 12 becomes 1, so a start hour of 12
        // needs twelve advances.
        currentHour = currentHour % 12 + 1;
        UpdateTimeText();
        if (currentHour == 12)
        {
            isRunning = false;
            if (GameConroller.Instance != null)
            {
                GameConroller.Instance.OnMidnightReached();
            }
        }
    }

    private void UpdateTimeText()
    {
        if (timeText != null)
        {
            // Pads to two digits, so 9 shows as "09:00".
            timeText.text = currentHour.ToString("00") + ":00";
        }
    }
}
