/*
 * Shows one book's pages at a time. Opening a book by id or by index first hides every book's
 * pages and then activates the chosen book's pages. An unknown id or index only logs a warning.
 */
using UnityEngine;

public class BooksCanvasController : MonoBehaviour
{
    [System.Serializable]
    public class BookEntry
    {
        public string id;
        public GameObject pagesRoot;
    }

    [SerializeField]
    private BookEntry[] books;

    public void OpenBookById(string bookId)
    {
        // With duplicate ids, the first match in the array is opened.
        for (int i = 0; i < books.Length; i++)
        {
            if (books[i] != null && books[i].id == bookId)
            {
                OpenBookByIndex(i);
                return;
            }
        }

        Debug.LogWarning("BooksCanvasController: no book with id '" + bookId + "'.", this);
    }

    public void OpenBookByIndex(int index)
    {
        if (index < 0 || index >= books.Length || books[index] == null)
        {
            Debug.LogWarning("BooksCanvasController: no book at index " + index + ".", this);
            return;
        }

        // Hiding all books first keeps at most one book open, so a chosen entry with no pagesRoot
        // leaves every book closed.
        CloseBookSilently();
        if (books[index].pagesRoot != null)
        {
            books[index].pagesRoot.SetActive(true);
        }
    }

    public void CloseBookSilently()
    {
        for (int i = 0; i < books.Length; i++)
        {
            if (books[i] != null && books[i].pagesRoot != null)
            {
                books[i].pagesRoot.SetActive(false);
            }
        }
    }
}
