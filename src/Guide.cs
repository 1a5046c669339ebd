/*
 * Toggles a guide panel on click. Closing needs no permission, while opening happens only when
 * GameConroller.Instance exists and its CanOpenGuide allows it. Each change is passed on to the
 * controller.
 */
using UnityEngine;

public class Guide : MonoBehaviour
{
    [SerializeField] private GameObject panel;

    [Header("Runtime Debug")]
    [SerializeField] private bool isOpen;

    public bool IsOpen => isOpen;

    public void Click()
    {
        if (isOpen)
        {
            isOpen = false;
            SetPanel(false);
            GameConroller.Instance.CloseGuide();
            return;
        }

        // A refused open changes nothing: neither the flag nor the panel.
        if (GameConroller.Instance == null || !GameConroller.Instance.CanOpenGuide)
        {
            return;
        }

        isOpen = true;
        SetPanel(true);
        GameConroller.Instance.OpenGuide();
    }

    private void SetPanel(bool isActive)
    {
        if (panel != null)
        {
            panel.SetActive(isActive);
        }
    }
}
