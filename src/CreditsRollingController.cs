/*
 * Moves a UI rect from startPosition to endPosition at speed units per real second, then calls the
 * given callback. Calling Play during a roll stops the old roll, and its callback never runs.
 */
using System.Collections;
using UnityEngine;

public class CreditsRollingController : MonoBehaviour
{
    [SerializeField] private RectTransform content;
    [SerializeField] private Vector2 startPosition;
    [SerializeField] private Vector2 endPosition;
    [SerializeField, Min(0.01f)] private float speed = 100f;

    private Coroutine rollCoroutine;

    public void Play(System.Action onFinished)
    {
        if (rollCoroutine != null)
        {
            StopCoroutine(rollCoroutine);
        }

        rollCoroutine = StartCoroutine(RollCoroutine(onFinished));
    }

    private IEnumerator RollCoroutine(System.Action onFinished)
    {
        content.anchoredPosition = startPosition;
        while (content.anchoredPosition != endPosition)
        {
            yield return null;
            // Unscaled time keeps the roll moving while timeScale is 0; at speed 100, a 500-unit
            // gap takes about five seconds.
            content.anchoredPosition = Vector2.MoveTowards(content.anchoredPosition, endPosition, speed * Time.unscaledDeltaTime);
        }

        rollCoroutine = null;
        onFinished?.Invoke();
    }
}
