/*
 * Opens the configured book through the game controller's shared instance. It does nothing if the
 * canvas controller or that instance is missing, and the controller prefers a non-blank book id
 * over the index.
 */
using UnityEngine;

public class BookInteraction : StageAwareInteractionBase
{
    [SerializeField] private BooksCanvasController booksCanvasController;
    [SerializeField] private int bookIndex;
    [SerializeField] private string bookId;

    protected override void PerformInteraction()
    {
        if (booksCanvasController == null || GameConroller.Instance == null)
        {
            return;
        }

        GameConroller.Instance.OpenBookCanvas(booksCanvasController, bookIndex, bookId);
    }
}
