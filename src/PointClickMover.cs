using UnityEngine;

public interface IInteractable // add script to all objects
{
    void Interact(); // change method depending on object to trigger their action
}

/// <summary>
/// Returns a minigame to its starting state. UIDrawingCanvas clears its drawing.
/// </summary>
public interface IMinigameResettable
{
    void ResetMinigameState();
}
