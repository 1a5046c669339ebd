/*
 * Steps through the frames of a Scenario asset, showing each frame's character sprite and, for
 * dialogue frames, its text, speaker name and audio. SetScenario restarts at the first frame.
 * NextFrame, BackFrame and the arrow keys move the index, and each move goes through SetFrame,
 * which clamps the index and refreshes the UI. Going past the last frame, or having no usable
 * scenario when advancing, asks GameConroller.Instance to close the dialogue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FramesController : MonoBehaviour
{
    [SerializeField]
    private CharacterSpriteDatabase characterDatabase;

    [SerializeField]
    private Image character;

    [SerializeField]
    private TMP_Text text;
    [SerializeField]
    private CharacterNameDatabase nameDatabase;
    [SerializeField]
    private TMP_Text nameCharacter;
    /// <summary>
    /// Index into currentScenario.Frames. It is serialized, so a value set in the Inspector reaches
    /// SetFrame in Awake, which clamps it into range.
    /// </summary>
    [SerializeField]
    private int currentFrame;
    [SerializeField]
    private Scenario currentScenario;

    [SerializeField]
    private Button backButton;

    [SerializeField]
    private AudioSource musicSource;

    [SerializeField]
    private AudioSource sfxSource;



    private void Awake()
    {
        character.preserveAspect = true;
        // Shows an Inspector-assigned scenario, if any; with none, SetFrame returns without
        // touching the UI.
        SetFrame();
    }

    public void SetScenario(Scenario scenario)
    {
        currentScenario = scenario;
        // The index is reset before validation, so even a rejected scenario leaves it at 0.
        currentFrame = 0;

        if (!HasValidScenario())
        {
            Debug.LogWarning("FramesController: scenario is null or has no frames.", this);
            GameConroller.Instance.CloseDialogue();
            return;
        }

        SetFrame();
    }


    public void NextFrame()
    {
        if (!HasValidScenario())
        {
            GameConroller.Instance.CloseDialogue();
            return;
        }

        // Example: with 3 frames, indices 0 and 1 advance, while at index 2 the dialogue closes
        // instead.
        if (currentFrame < currentScenario.Frames.Count - 1)
        {
            currentFrame++;
            SetFrame();
            return;
        }
        GameConroller.Instance.CloseDialogue();


    }
    public void BackFrame()
    {
        if (!HasValidScenario())
        {
            return;
        }

        // At frame 0 nothing happens; the index never wraps around.
        if (currentFrame > 0)
        {
            currentFrame--;
            SetFrame();
        }


    }


    void Update()
    {
        // Arrow keys are ignored while the game is paused with a timeScale of 0.
        if (Time.timeScale != 0)
        {
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                NextFrame();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                BackFrame();
            }
        }
    }
    private void SetFrame()
    {
        if (!HasValidScenario())
        {
            return;
        }

        if (currentFrame < 0 || currentFrame >= currentScenario.Frames.Count)
        {
            // Example: with 3 frames, an index of 5 becomes 2 and -1 becomes 0.
            currentFrame = Mathf.Clamp(currentFrame, 0, currentScenario.Frames.Count - 1);
        }

        Frame frame = currentScenario.Frames[currentFrame];

        Sprite characterSprite = characterDatabase.Get(frame.CharacterId);

        character.sprite = characterSprite;
        // A null sprite makes the image transparent, so a frame without a character shows nothing
        // instead of a solid rectangle.
        character.color = characterSprite ? Color.white : Color.clear;

        // Only dialogue frames change text, name and audio; other frame types leave the previous
        // values on screen.
        if (frame is DialogueFrame dialogFrame)
        {
            SetDialogFrame(dialogFrame);
        }


        if (backButton != null)
            backButton.gameObject.SetActive(currentFrame > 0);

    }

    private void SetDialogFrame(DialogueFrame frame)
    {
        text.text = frame.Text;
        var nameEntry = nameDatabase.Get(frame.NameCharacterId);
        if (nameEntry != null)
        {
            nameCharacter.text = nameEntry.displayName;
            nameCharacter.color = nameEntry.color;
        }
        else
        {
            // An unknown speaker clears the name but leaves the previous name color.
            nameCharacter.text = "";
        }

        if (frame.BackgroundMusic != null && musicSource != null)
        {
            // Music restarts only when the clip changes, so consecutive frames with the same track
            // play on uninterrupted; a frame without music leaves the current track running.
            if (musicSource.clip != frame.BackgroundMusic)
            {
                musicSource.clip = frame.BackgroundMusic;
                musicSource.Play();
            }
        }

        if (frame.SFX != null && sfxSource != null)
        {
            // The effect replays every time the frame is shown, including when returning to it
            // with BackFrame.
            sfxSource.clip = frame.SFX;
            sfxSource.Play();

        }
    }

    public void StopBackgroundMusic()
    {
        if (musicSource == null)
        {
            return;
        }

        musicSource.Stop();
        // Clearing the clip means the next frame with music, even the same clip, starts it again.
        musicSource.clip = null;
    }

    private bool HasValidScenario()
    {

        return currentScenario != null && currentScenario.Frames != null && currentScenario.Frames.Count > 0;
    }
}
